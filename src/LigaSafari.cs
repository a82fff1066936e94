using System;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Przeglądarka w aplikacji (stand-in): zwykły zastępnik, który otwiera stronę przez
    /// Application.OpenURL; Close zamyka otwartą stronę i zgłasza Dismissed.
    /// </summary>
    public static class LigaSafari
    {
        static bool otwarta;

        /// <summary>Strona została zamknięta.</summary>
        public static event Action Dismissed;

        public static void Open(string url)
        {
            otwarta = true;
            Application.OpenURL(url);
        }

        /// <summary>Zamyka otwartą stronę; bez otwartej nic nie robi.</summary>
        public static void Close()
        {
            if (!otwarta) return;
            otwarta = false;
            Dismissed?.Invoke();
        }
    }
}
