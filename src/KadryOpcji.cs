using System.Collections.Generic;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Kadry tras na kartach opcji (Resources/Trasy/&lt;id&gt;_mapa), wczytywane przy pierwszej prośbie.</summary>
    public static class KadryOpcji
    {
        static readonly Dictionary<string, Texture2D> kadry = new Dictionary<string, Texture2D>();

        /// <summary>Rośnie po wczytaniu każdego nowego kadru; otwarty ekran opcji się wtedy odświeża.</summary>
        public static int Wersja { get; private set; }

        /// <summary>Kadr trasy albo null, gdy trasa go nie ma.</summary>
        public static Texture2D Kadr(string routeId)
        {
            if (string.IsNullOrEmpty(routeId)) return null;
            if (kadry.TryGetValue(routeId, out var t)) return t;
            t = Resources.Load<Texture2D>("Trasy/" + routeId + "_mapa");
            kadry[routeId] = t;
            if (t != null) Wersja++;
            return t;
        }
    }
}
