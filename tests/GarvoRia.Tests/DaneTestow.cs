using System.IO;
using System.Runtime.CompilerServices;

namespace GarvoRia.Tests
{
    /// <summary>Keeps the tests' PlayerPrefs, saved data and music folder in fresh temporary folders.</summary>
    internal static class DaneTestow
    {
        [ModuleInitializer]
        internal static void Ustaw()
        {
            System.Environment.SetEnvironmentVariable("STANDIN_DATA", Directory.CreateTempSubdirectory("garvoria-tests").FullName);
            System.Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", Directory.CreateTempSubdirectory("garvoria-music").FullName);
        }
    }
}
