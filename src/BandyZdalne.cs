using System.Collections.Generic;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Bandy zdalne: banery z panelu WP trzymane jako dane do odczytu.</summary>
    public class BandyZdalne : MonoBehaviour
    {
        static readonly List<BandaDto> bandy = new List<BandaDto>();

        public static BandyZdalne I { get; private set; }

        /// <summary>Banery z ostatniej udanej odpowiedzi panelu.</summary>
        public static IReadOnlyList<BandaDto> Bandy => bandy;

        void Awake()
        {
            I = this;
        }

        /// <summary>Zastępuje banery listą z panelu; null lub brak pola = brak banerów.</summary>
        public static void Ustaw(BandaDto[] nowe)
        {
            bandy.Clear();
            if (nowe != null)
                foreach (BandaDto b in nowe)
                    if (b != null) bandy.Add(b);
        }
    }
}
