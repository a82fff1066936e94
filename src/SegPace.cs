using UnityEngine;

namespace GarvoRia
{
    /// <summary>Tempo na odcinku: kolor względem rekordu, km i różnica czasu; czy jazda trwa.</summary>
    public static class SegPace
    {
        public static readonly Color Green = new Color(0.2f, 0.9f, 0.45f, 1f);
        static readonly Color Yellow = new Color(1f, 0.82f, 0.15f, 1f);
        static readonly Color Red = new Color(1f, 0.3f, 0.25f, 1f);

        static HudV3Controller hud;

        /// <summary>Jazda trwa: HUD jazdy jest widoczny (nie menu ani bramka), a telemetria bez pauzy przyszła najwyżej holdSec sekund temu.</summary>
        public static bool RideOn(SegmentLive live, float holdSec)
        {
            if (hud == null) hud = Object.FindFirstObjectByType<HudV3Controller>(FindObjectsInactive.Include);
            return live != null && live.RideAt >= 0f && Time.unscaledTime - live.RideAt <= holdSec && hud != null && hud.isActiveAndEnabled;
        }

        /// <summary>ratio = prognoza / rekord: do 1 zielony, do 1,05 żółty, od 1,15 czerwony.</summary>
        public static Color For(float ratio)
        {
            if (ratio <= 1f) return Green;
            if (ratio <= 1.05f) return Color.Lerp(Green, Yellow, (ratio - 1f) / 0.05f);
            return Color.Lerp(Yellow, Red, (ratio - 1.05f) / 0.1f);
        }

        public static string Km(float metres)
        {
            return (Mathf.Max(0f, metres) / 1000f).ToString("0.00", System.Globalization.CultureInfo.GetCultureInfo("pl-PL"));
        }

        /// <summary>"-0:03,2" szybciej niż rekord, "+0:03,2" wolniej.</summary>
        public static string Delta(float seconds)
        {
            return (seconds < 0f ? "-" : "+") + Odcinki.Fmt(Mathf.RoundToInt(Mathf.Abs(seconds) * 1000f));
        }
    }
}
