using System;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Mgła trasy: odległości mgły liniowej (RenderSettings) z profilu Resources/Trasy/&lt;id&gt;_mgla.json,
    /// liczone od pozycji obserwatora na trasie. Co klatkę mgła płynnie dochodzi do celu; trasa bez
    /// profilu jest bez mgły.
    /// </summary>
    public static class GarvoRiaMgla
    {
        /// <summary>Stała czasowa [s] dochodzenia mgły do celu.</summary>
        private const float Tau = 2f;
        /// <summary>Koniec mgły [m] na trasie bez profilu.</summary>
        private const float BezMgly = 2000f;

        [Serializable]
        private class Punkt
        {
            public float m, start, koniec;
        }

        [Serializable]
        private class Profil
        {
            public Punkt[] punkty;
        }

        private static Profil profil;
        private static RoadPath sciezka;
        private static float celStart, celKoniec = BezMgly;

        /// <summary>Pozycja [m] na trasie, od której liczona jest mgła; profil jest interpolowany liniowo.</summary>
        public static float ObserverD
        {
            set
            {
                Punkt[] p = profil?.punkty;
                if (p == null || p.Length == 0)
                {
                    celStart = 0f;
                    celKoniec = BezMgly;
                    return;
                }
                float d = sciezka != null ? sciezka.Wrap(value) : value;
                int i = 1;
                while (i < p.Length - 1 && p[i].m < d) i++;
                Punkt a = p[Mathf.Max(0, i - 1)], b = p[Mathf.Min(i, p.Length - 1)];
                float t = b.m > a.m ? Mathf.Clamp01((d - a.m) / (b.m - a.m)) : 0f;
                celStart = Mathf.Lerp(a.start, b.start, t);
                celKoniec = Mathf.Lerp(a.koniec, b.koniec, t);
            }
        }

        /// <summary>Mgła od razu w celu (bez dochodzenia), np. po przeskoku kamery.</summary>
        public static void Settle()
        {
            RenderSettings.fogStartDistance = celStart;
            RenderSettings.fogEndDistance = celKoniec;
        }

        /// <summary>Na obiekcie RouteManager: wczytuje profil bieżącej trasy i prowadzi mgłę za jadącym zawodnikiem.</summary>
        public sealed class Sledzenie : MonoBehaviour
        {
            private RouteManager rm;

            void Awake()
            {
                rm = GetComponent<RouteManager>();
            }

            void Update()
            {
                if (rm.CurrentPath != sciezka)
                {
                    sciezka = rm.CurrentPath;
                    TextAsset plik = sciezka != null ? Resources.Load<TextAsset>("Trasy/" + sciezka.name + "_mgla") : null;
                    profil = plik != null ? JsonUtility.FromJson<Profil>(plik.text) : null;
                }
                // Wyłączony zawodnik jest ustawiany ręcznie; wtedy obserwatora podaje ten, kto go ustawia.
                if (rm.rider != null && rm.rider.isActiveAndEnabled) ObserverD = rm.rider.VisualDistance;
                float a = 1f - Mathf.Exp(-Time.deltaTime / Tau);
                RenderSettings.fogStartDistance += (celStart - RenderSettings.fogStartDistance) * a;
                RenderSettings.fogEndDistance += (celKoniec - RenderSettings.fogEndDistance) * a;
            }
        }
    }
}
