/*
 * Four named TMP font assets are created once, when the class is first used. Each is a new
 * instance with only its name set.
 */
using TMPro;

namespace GarvoRia
{
    /// <summary>Czcionki TMP tworzone w czasie działania (zastępcze zasoby bez glifów).</summary>
    public static class UiRuntimeFonts
    {
        public static readonly TMP_FontAsset Display = Czcionka("Display");
        public static readonly TMP_FontAsset DisplaySemi = Czcionka("DisplaySemi");
        public static readonly TMP_FontAsset Bold = Czcionka("Bold");
        public static readonly TMP_FontAsset Body = Czcionka("Body");

        static TMP_FontAsset Czcionka(string nazwa)
        {
            return new TMP_FontAsset { name = nazwa };
        }
    }
}
