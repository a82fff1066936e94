using System.Collections.Generic;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Boty na trasie gracza (obiekt "NpcRiders" przy RouteManagerze): brak, grupa N botów jadąca
    /// z graczem po dwóch ze zmianą na czele co 30 s, ruch (N botów po trasie swoim tempem) albo
    /// duszek jadący po GhostTrack. Sterowanie statyczne; obiekt w scenie stawia boty co klatkę.
    /// </summary>
    public class NpcRiders : MonoBehaviour
    {
        /// <summary>Bot w migawce: pozycja [m], jedzie w grupie gracza, moc [W] (duszek).</summary>
        public struct Snap
        {
            public float d;
            public bool companion;
            public float w;
        }

        const float ZmianaSek = 30f;
        const float ZjazdSek = 6f;
        const float RzadM = 2f;
        const float BokM = 0.6f;

        /// <summary>Bieżący tryb botów.</summary>
        public static RideBots RideMode { get; private set; }
        /// <summary>Liczba zmian na czele grupy od ustawienia trybu.</summary>
        public static int DevChanges { get; private set; }
        /// <summary>Ile metrów przed graczem jest bot zjeżdżający z czoła; NaN, gdy nikt nie zjeżdża.</summary>
        public static float DevFrontCross { get; private set; } = float.NaN;
        /// <summary>Prośba o zmianę na czele (&gt; 0); zmiana następuje od razu, prośba się zeruje.</summary>
        public static double DevBeltRequest;

        static int ile;
        static double masa = 75.0;
        static float startD;
        static GhostTrack duch;
        static string duchNazwa = "DUSZEK";
        static int wersja;

        public RouteManager routes;

        readonly List<Transform> boty = new List<Transform>();
        readonly List<int> kolejka = new List<int>();
        Snap[] snap = new Snap[0];
        int zastosowana = -1;
        float czas, doZmiany, zjazd = -1f;
        int zjezdza = -1;
        float[] ruchD = new float[0];

        /// <summary>Ustawia tryb: count botów o masie kg od pozycji startD [m]; zeruje licznik zmian.</summary>
        public static void SetRideMode(RideBots mode, int count, double kg, float startD)
        {
            RideMode = mode;
            ile = mode == RideBots.None ? 0 : mode == RideBots.Ghost ? 1 : Mathf.Max(0, count);
            masa = kg > 0 ? kg : 75.0;
            NpcRiders.startD = startD;
            if (mode != RideBots.Ghost) duch = null;
            DevChanges = 0;
            DevFrontCross = float.NaN;
            wersja++;
        }

        /// <summary>Ślad duszka i jego podpis; duszek rusza z pozycji trybu (SetRideMode).</summary>
        public static void SetGhost(GhostTrack track, string name, double kg)
        {
            duch = track;
            duchNazwa = string.IsNullOrEmpty(name) ? "DUSZEK" : name;
            if (kg > 0) masa = kg;
            wersja++;
        }

        /// <summary>Migawka botów (tablica współdzielona, ważne pierwsze n); zwraca n.</summary>
        public int FillShared(out Snap[] snap)
        {
            snap = this.snap;
            return boty.Count;
        }

        void Update()
        {
            RoadPath path = routes != null ? routes.CurrentPath : null;
            RiderController rider = routes != null ? routes.rider : null;
            if (zastosowana != wersja) Zastosuj(rider);
            // W grupie gracz jedzie w lewej kolumnie, za ostatnim rzędem.
            RiderController.PacelineOffset = RideMode == RideBots.Group && boty.Count > 0 ? -BokM : 0f;
            if (path == null || boty.Count == 0) return;
            float dt = Time.deltaTime;
            czas += dt;
            float gracz = rider != null ? rider.VisualDistance : startD;
            switch (RideMode)
            {
                case RideBots.Group: Grupa(gracz, dt); break;
                case RideBots.Ruch: Ruch(path, dt); break;
                case RideBots.Ghost:
                    snap[0].d = duch != null ? duch.DistAt(duch.TimeAt(startD) + czas) : startD;
                    snap[0].w = duch != null ? duch.WattsAt(duch.TimeAt(startD) + czas) : 0f;
                    break;
            }
            for (int i = 0; i < boty.Count; i++)
            {
                float bok = RideMode == RideBots.Group ? ((kolejka.IndexOf(i) % 2 == 0) ? -BokM : BokM) : RideMode == RideBots.Ruch ? (i % 3) * BokM : -BokM;
                path.Sample(snap[i].d, out Vector3 pos, out Quaternion rot);
                boty[i].SetPositionAndRotation(pos + rot * Vector3.right * (rider != null ? rider.laneBase + bok : bok), rot);
            }
        }

        /// <summary>Stawia tyle botów, ile chce tryb, na ich pozycjach startowych.</summary>
        void Zastosuj(RiderController rider)
        {
            zastosowana = wersja;
            while (boty.Count > ile) { Destroy(boty[boty.Count - 1].gameObject); boty.RemoveAt(boty.Count - 1); }
            while (boty.Count < ile)
            {
                var go = new GameObject("Bot" + boty.Count);
                go.transform.SetParent(transform, false);
                PostacKolarza.Zbuduj(go.transform);
                boty.Add(go.transform);
            }
            if (RideMode == RideBots.Ghost && boty.Count > 0) boty[0].name = duchNazwa;
            snap = new Snap[ile];
            kolejka.Clear();
            for (int i = 0; i < ile; i++) kolejka.Add(i);
            czas = 0f;
            doZmiany = ZmianaSek;
            zjazd = -1f;
            zjezdza = -1;
            ruchD = new float[ile];
            for (int i = 0; i < ile; i++)
            {
                ruchD[i] = startD + 40f + i * 120f;
                snap[i].d = RideMode == RideBots.Ruch ? ruchD[i] : startD;
                snap[i].companion = RideMode == RideBots.Group;
            }
        }

        /// <summary>
        /// Grupa jedzie tempem gracza: gracz za ostatnim rzędem, boty po dwóch przed nim. Co 30 s (albo
        /// na prośbę) bot z czoła zjeżdża na koniec przez ZjazdSek sekund.
        /// </summary>
        void Grupa(float gracz, float dt)
        {
            doZmiany -= dt;
            if (DevBeltRequest > 0) { DevBeltRequest = 0; doZmiany = 0f; }
            int rzedy = (kolejka.Count + 1) / 2;
            if (doZmiany <= 0f && kolejka.Count > 1 && zjazd < 0f)
            {
                doZmiany = ZmianaSek;
                zjezdza = kolejka[0];
                kolejka.RemoveAt(0);
                kolejka.Add(zjezdza);
                zjazd = 0f;
                DevChanges++;
            }
            for (int s = 0; s < kolejka.Count; s++)
                snap[kolejka[s]].d = gracz + (rzedy - s / 2) * RzadM;
            if (zjazd >= 0f)
            {
                zjazd += dt;
                float k = Mathf.Clamp01(zjazd / ZjazdSek);
                float z = gracz + rzedy * RzadM, doKonca = snap[zjezdza].d;
                snap[zjezdza].d = Mathf.Lerp(z, doKonca, k);
                DevFrontCross = k < 1f ? snap[zjezdza].d - gracz : float.NaN;
                if (k >= 1f) { zjazd = -1f; zjezdza = -1; }
            }
        }

        /// <summary>Ruch: każdy bot jedzie stałą mocą (2,2–3,4 W/kg) z prędkością z nachylenia pod nim.</summary>
        void Ruch(RoadPath path, float dt)
        {
            for (int i = 0; i < ruchD.Length; i++)
            {
                float moc = (float)masa * (2.2f + (i * 7 % 13) / 10f);
                ruchD[i] += Predkosc(moc, path.GradeAt(path.Wrap(ruchD[i])), (float)masa + 9f) * dt;
                if (!path.loop && ruchD[i] >= path.TotalLength) ruchD[i] = 0f;
                snap[i].d = path.Wrap(ruchD[i]);
            }
        }

        /// <summary>Prędkość ustalona [m/s] dla mocy na nachyleniu (ułamek) przy masie z rowerem [kg].</summary>
        static float Predkosc(float moc, float g, float kg)
        {
            float a = Mathf.Atan(g), sila = kg * 9.81f * (Mathf.Sin(a) + 0.004f * Mathf.Cos(a));
            float lo = 0f, hi = 25f;
            for (int i = 0; i < 40; i++)
            {
                float v = (lo + hi) * 0.5f;
                if (v * (sila + 0.192f * v * v) < moc) lo = v; else hi = v;
            }
            return lo;
        }
    }
}
