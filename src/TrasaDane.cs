using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Dane trasy z Resources/Trasy/&lt;id&gt;.json: nazwa, miasto, punkty osi z wysokością.
    /// Długość, przewyższenie i nachylenia liczone są z punktów.
    /// </summary>
    [Serializable]
    public class TrasaDane
    {
        /// <summary>Punkt osi trasy: x, z w metrach od środka mapy, h = wysokość.</summary>
        [Serializable]
        public class Punkt
        {
            public float x;
            public float z;
            public float h;
        }

        public string name;
        public string city;
        /// <summary>Cykl (grupa kafli) przeglądarki tras.</summary>
        public string cykl;
        public bool loop;
        public bool tylkoBieg;
        /// <summary>Mnożnik efektu nachylenia kamery (CameraRig.slopeGain); 0 = trasa jeszcze nieprzejechana.</summary>
        public float slopeGain;
        public Punkt[] points;

        /// <summary>Trasy już wczytane: RouteManager i RouteCatalog czytają te same pliki.</summary>
        private static readonly Dictionary<string, TrasaDane> wczytane = new Dictionary<string, TrasaDane>();

        /// <summary>Wczytuje trasę z Resources (raz na proces); null, gdy nie ma pliku.</summary>
        public static TrasaDane Wczytaj(string routeId)
        {
            if (wczytane.TryGetValue(routeId, out TrasaDane gotowa)) return gotowa;
            TextAsset plik = Resources.Load<TextAsset>("Trasy/" + routeId);
            if (plik == null)
            {
                Debug.LogError("[trasy] brak Resources/Trasy/" + routeId);
                return null;
            }
            return wczytane[routeId] = JsonUtility.FromJson<TrasaDane>(plik.text);
        }

        /// <summary>Punkty w świecie (y = wysokość).</summary>
        public Vector3[] Punkty()
        {
            int n = points != null ? points.Length : 0;
            var p = new Vector3[n];
            for (int i = 0; i < n; i++) p[i] = new Vector3(points[i].x, points[i].h, points[i].z);
            return p;
        }

        /// <summary>
        /// Długość [m] (jak RoadPath.TotalLength, z odcinkiem zamykającym pętlę), suma podjazdów [m]
        /// i największe nachylenie odcinka [%] (wzniesienie przez rzut poziomy).
        /// </summary>
        public void Statystyki(out float dlugoscM, out float podjazdyM, out float maxNachyleniePct)
        {
            Vector3[] p = Punkty();
            dlugoscM = podjazdyM = maxNachyleniePct = 0f;
            int odcinki = loop && p.Length > 1 ? p.Length : Mathf.Max(0, p.Length - 1);
            for (int i = 0; i < odcinki; i++)
            {
                Vector3 a = p[i], b = p[(i + 1) % p.Length];
                dlugoscM += Vector3.Distance(a, b);
                podjazdyM += Mathf.Max(0f, b.y - a.y);
                float poziomo = new Vector2(b.x - a.x, b.z - a.z).magnitude;
                if (poziomo > 0.01f) maxNachyleniePct = Mathf.Max(maxNachyleniePct, Mathf.Abs(b.y - a.y) / poziomo * 100f);
            }
        }
    }
}
