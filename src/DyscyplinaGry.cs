using System;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Bieżąca dyscyplina. Zapisana wybiera PlayerPrefs "liga.dyscyplina"; UstawTymczasowo zmienia ją
    /// tylko na tę sesję, bez zapisu.
    /// </summary>
    public static class DyscyplinaGry
    {
        const string Klucz = "liga.dyscyplina";
        static bool tymczasowa;
        static Dyscyplina sesyjna;

        /// <summary>Raised when the current discipline changes.</summary>
        public static event Action Changed;

        public static Dyscyplina Aktualna => tymczasowa ? sesyjna : (Dyscyplina)PlayerPrefs.GetInt(Klucz, (int)Dyscyplina.Rower);

        public static bool Bieganie => Aktualna == Dyscyplina.Bieg;

        /// <summary>Sets the discipline for this session only; Changed is raised when it differs.</summary>
        public static void UstawTymczasowo(Dyscyplina d)
        {
            Dyscyplina przed = Aktualna;
            sesyjna = d;
            tymczasowa = true;
            if (d != przed) Changed?.Invoke();
        }

        /// <summary>The telemetry sport means running.</summary>
        public static bool TrybBiegu(string sport) => sport == "run";
    }
}
