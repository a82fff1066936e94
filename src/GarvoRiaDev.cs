using System;

namespace GarvoRia
{
    /// <summary>Tryb deweloperski, włączany flagą -garvoria-dev.</summary>
    public static class GarvoRiaDev
    {
        public static bool IsDev { get; } = Array.IndexOf(Environment.GetCommandLineArgs(), "-garvoria-dev") >= 0;
    }
}
