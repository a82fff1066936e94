using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Fotoradary trasy: stacje z Resources/Trasy/&lt;id&gt;_fotoradary.json. Gdy zawodnik minie punkt
    /// wyzwolenia stacji (wyzwolM przed nią), HUD pokazuje zdarzenie z jego prędkością — raz na
    /// przejazd; stacja uzbraja się znowu, gdy zawodnik jest daleko przed punktem albo za stacją.
    /// </summary>
    public class GarvoRiaFotoradar : MonoBehaviour
    {
        /// <summary>Odległość [m] przed punktem wyzwolenia, od której stacja jest znów uzbrojona.</summary>
        private const float UzbrojenieM = 50f;
        private const float PokazSek = 4f;

        [Serializable]
        public class Stacja
        {
            public float km;
            /// <summary>Ograniczenie prędkości [km/h]; 0 = bez ograniczenia.</summary>
            public int limit;
        }

        [Serializable]
        private class Plik
        {
            public float wyzwolM;
            public List<Stacja> stacje;
        }

        public List<Stacja> stacje = new List<Stacja>();
        /// <summary>Punkt wyzwolenia [m] przed stacją.</summary>
        public float wyzwolM;
        /// <summary>Napis zdarzenia na HUD; ukryty, gdy nic nie błysnęło.</summary>
        public TMP_Text zdarzenie;

        private HashSet<int> fired = new HashSet<int>();
        private RiderController rider;
        private RoadPath trasa;
        private float ukryjO;

        void Awake()
        {
            rider = GetComponent<RouteManager>().rider;
        }

        void Update()
        {
            if (zdarzenie != null && zdarzenie.gameObject.activeSelf && Time.time >= ukryjO) zdarzenie.gameObject.SetActive(false);
            if (rider == null || rider.path == null) return;
            if (rider.path != trasa)
            {
                trasa = rider.path;
                TextAsset plik = Resources.Load<TextAsset>("Trasy/" + trasa.name + "_fotoradary");
                Plik p = plik != null ? JsonUtility.FromJson<Plik>(plik.text) : null;
                stacje = p?.stacje ?? new List<Stacja>();
                wyzwolM = p != null ? p.wyzwolM : 0f;
                fired.Clear();
            }
            float d = trasa.Wrap(rider.VisualDistance);
            for (int i = 0; i < stacje.Count; i++)
            {
                float s = stacje[i].km * 1000f, p = s - wyzwolM;
                if (d < p - UzbrojenieM || d > s) fired.Remove(i);
                else if (d >= p && fired.Add(i)) Fire(stacje[i], d);
            }
        }

        /// <summary>Błysk: prędkość zawodnika przy stacji na HUD (i w logu).</summary>
        private void Fire(Stacja s, float d)
        {
            float kmh = rider != null ? rider.SmoothSpeed * 3.6f : 0f;
            string napis = "FOTORADAR · " + kmh.ToString("0") + " KM/H" + (s.limit > 0 && kmh > s.limit ? " · LIMIT " + s.limit : "");
            Debug.Log("[fotoradar] km " + s.km.ToString("0.00") + " przy " + d.ToString("0") + " m: " + napis);
            if (zdarzenie == null) return;
            zdarzenie.text = napis;
            zdarzenie.gameObject.SetActive(true);
            ukryjO = Time.time + PokazSek;
        }
    }
}
