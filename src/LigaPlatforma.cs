using System;

namespace GarvoRia
{
    /// <summary>Platforma gry; mobilną włącza flaga -garvoria-mobile.</summary>
    public static class LigaPlatforma
    {
        public static bool Mobilna { get; } = Array.IndexOf(Environment.GetCommandLineArgs(), "-garvoria-mobile") >= 0;
    }
}
