using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Czytelność: bezpieczny obszar ekranu, układ telefonu i powiększenie tekstów na telefonie.</summary>
    public static class UiCzytelnosc
    {
        /// <summary>Powiększenie tekstów EventUi na telefonie.</summary>
        internal static float Boost { get { return Phone ? 1.15f : 1f; } }

        static readonly HashSet<TMP_Text> pominiete = new HashSet<TMP_Text>();

        public static Rect SafeArea { get { return Screen.safeArea; } }

        /// <summary>Telefon: platforma mobilna z krótszym bokiem ekranu poniżej 1200 px.</summary>
        public static bool Phone { get { return LigaPlatforma.Mobilna && Mathf.Min(Screen.width, Screen.height) < 1200; } }

        /// <summary>Cofa powiększenie tekstu (tekst ma już dobrany rozmiar); drugie wywołanie nic nie zmienia.</summary>
        public static void SkipBoost(TMP_Text t)
        {
            if (t != null && pominiete.Add(t)) t.fontSize /= Boost;
        }
    }
}
