namespace GarvoRia
{
    /// <summary>Faza ustawienia na linii startu; kamera Bliska przechodzi wtedy w ujęcie startowe.</summary>
    public static class StartLine
    {
        public static bool Active;
    }
}
