/*
 * Turns segment data and raw numbers into short uppercase HUD strings with independent static
 * formatters that share only the Polish culture.
 */
using System.Globalization;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Teksty odcinków: typ, fakty (długość, nachylenie), czas i skrócone nazwisko.</summary>
    public static class Odcinki
    {
        /// <summary>
        /// Polish culture gives a comma decimal separator, as in "1,20 KM".
        /// </summary>
        static readonly CultureInfo Pl = CultureInfo.GetCultureInfo("pl-PL");

        public static string TypeLabel(string type)
        {
            switch (type)
            {
                case "climb": return "PODJAZD";
                case "sprint": return "SPRINT";
                case "lap": return "OKRĄŻENIE";
                // Any other value, including null, gets the generic label.
                default: return "ODCINEK";
            }
        }

        /// <summary>"1,20 KM · 4,5 %"; nachylenie tylko od 0,5 %.</summary>
        public static string Facts(SegDto s)
        {
            if (s == null) return "";
            string f = (s.len_m / 1000f).ToString("0.00", Pl) + " KM";
            // The test uses the absolute value, so a falling grade also qualifies and keeps its
            // minus sign.
            return Mathf.Abs(s.grade) >= 0.5f ? f + " · " + s.grade.ToString("0.0", Pl) + " %" : f;
        }

        /// <summary>"m:ss,d", od godziny "h:mm:ss".</summary>
        public static string Fmt(int ms)
        {
            ms = Mathf.Max(0, ms);
            int s = ms / 1000;
            if (s >= 3600) return (s / 3600) + ":" + (s / 60 % 60).ToString("00") + ":" + (s % 60).ToString("00");
            // For example, 83 456 ms gives "1:23,4", and 3 725 000 ms takes the hour branch as
            // "1:02:05" with tenths dropped.
            return (s / 60) + ":" + (s % 60).ToString("00") + "," + (ms / 100 % 10);
        }

        /// <summary>"Jan Kowalski" → "J. KOWALSKI".</summary>
        public static string ShortName(string name)
        {
            string[] p = (name ?? "").Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) return "";
            // Middle words are dropped, so "Anna Maria Nowak" becomes "A. NOWAK"; a single word is
            // only uppercased.
            return (p.Length == 1 ? p[0] : p[0].Substring(0, 1) + ". " + p[p.Length - 1]).ToUpperInvariant();
        }
    }
}
