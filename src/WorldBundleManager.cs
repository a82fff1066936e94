namespace GarvoRia
{
    /// <summary>Światy tras na dysku: dane tras siedzą w Resources/Trasy.</summary>
    public static class WorldBundleManager
    {
        /// <summary>Świat trasy jest na dysku.</summary>
        public static bool Available(string routeId)
        {
            return TrasaDane.Wczytaj(routeId) != null;
        }
    }
}
