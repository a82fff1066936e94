using System.IO;
using System.Runtime.CompilerServices;

namespace GarvoRia.Tests
{
    /// <summary>Keeps the tests' PlayerPrefs and saved data in a fresh temporary folder.</summary>
    internal static class DaneTestow
    {
        [ModuleInitializer]
        internal static void Ustaw()
        {
            System.Environment.SetEnvironmentVariable("STANDIN_DATA", Directory.CreateTempSubdirectory("garvoria-tests").FullName);
        }
    }
}
