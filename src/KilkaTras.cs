using System.Globalization;

namespace GarvoRia
{
    /// <summary>Napisy jazdy na kilku trasach.</summary>
    public static class KilkaTras
    {
        /// <summary>"3 TRASY · 42,1 KM" (2–4 TRASY, 5 TRAS).</summary>
        public static string Wartosc(int count, float km) =>
            count + (count >= 2 && count <= 4 ? " TRASY" : " TRAS") + " · " + km.ToString("0.0", CultureInfo.GetCultureInfo("pl-PL")) + " KM";
    }
}
