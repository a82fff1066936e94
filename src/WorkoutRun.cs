namespace GarvoRia
{
    /// <summary>Trening uzbrojony na jazdę albo trwający.</summary>
    public static class WorkoutRun
    {
        public static bool Active;
    }
}
