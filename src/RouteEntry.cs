using System;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Wpis katalogu tras: dane do listy tras i kart tras.</summary>
    [Serializable]
    public class RouteEntry
    {
        public string routeId;
        /// <summary>Indeks w RouteManager.routeIds; &lt; 0 = trasa niegrywalna.</summary>
        public int routeIndex;
        public string name;
        public string city;
        /// <summary>Nazwa cyklu, w którym trasa stoi w przeglądarce tras.</summary>
        public string cykl;
        public float km;
        public float elevM;
        public float maxGradePct;
        public bool tylkoBieg;

        /// <summary>Tło minimapy (Resources/Trasy/&lt;id&gt;_mapa).</summary>
        [NonSerialized] internal Texture2D mapa;

        public bool HasMap => mapa != null;
    }
}
