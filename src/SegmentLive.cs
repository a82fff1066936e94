using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Odcinki na czas w trakcie jazdy, z pozycji i czasu telemetrii mostka. Odcinek liczy się od
    /// przecięcia linii startu (czas interpolowany między próbkami) do linii mety; na pętli każde
    /// okrążenie to osobny przejazd. Na żywo mierzony jest odcinek uzbrojony przyciskiem START przed
    /// linią albo najpóźniej 25 m za nią (czas wtedy i tak od linii). Pauza na odcinku go unieważnia.
    /// Linia startu dalej niż 0,5 m za miejscem startu jazdy nie była przecięta, więc się nie liczy.
    /// Ligę o wyniki pyta mostek po zapisie jazdy; tutaj tylko czasy gry.
    /// </summary>
    public class SegmentLive : MonoBehaviour
    {
        /// <summary>Z tej odległości przed linią baner startu zaczyna odliczać.</summary>
        const float Zasieg = 250f;
        /// <summary>Tyle metrów za linią startu da się jeszcze uzbroić czas.</summary>
        const float Lapka = 25f;
        const float PonowSek = 10f;

        public BridgeClient bridge;
        public SegmentsClient client;

        public struct Race
        {
            public bool on;
            public SegDto seg;
            /// <summary>Dystans trasy mety odcinka.</summary>
            public float b;
            /// <summary>Prognoza / rekord; 1 bez rekordu.</summary>
            public float ratio;
            public float coveredM, lenM, projectedS, recordS;
        }

        public struct Approach
        {
            public bool on, armed, started;
            public SegDto seg;
            public int pass;
            /// <summary>Metry do linii startu; ujemne za linią.</summary>
            public float distM;
            public float etaS;
        }

        public class Effort
        {
            public SegDto seg;
            public int ms;
            public bool pb, kom;
            public int pass;
        }

        /// <summary>Pomiar na żywo tej jazdy jest włączony (jazda, nie bieg; odcinki i CdA jak w rankingach).</summary>
        public static bool Enabled { get; private set; }
        public static event Action<SegDto> RaceStarted;
        public static event Action RideReset;
        public static event Action Changed;

        public SegToast Toast { get; private set; }
        public SegRouteResp Defs { get; private set; }
        public Race Current { get; private set; }
        public Approach Next { get; private set; }
        public readonly List<Effort> Results = new List<Effort>();
        public readonly HashSet<string> PausedSegs = new HashSet<string>();
        public float RideStartD { get; private set; }
        /// <summary>Czas (unscaled) ostatniej telemetrii jazdy bez pauzy; -1 = jeszcze żadnej.</summary>
        public float RideAt { get; private set; } = -1f;

        string trasa, uzbrojony;
        /// <summary>Przejazdy tej jazdy już zmierzone albo przerwane pauzą.</summary>
        readonly HashSet<string> zrobione = new HashSet<string>();
        float ponow, lastT = -1f, lastD;
        // Odcinek mierzony teraz i linia przecięta bez uzbrojenia (do uzbrojenia w łapce 25 m).
        SegDto raceSeg, pendSeg;
        int racePass, pendPass;
        float raceStart, raceT0, pendT;

        void Awake() { Toast = gameObject.AddComponent<SegToast>(); }
        void OnEnable() { if (bridge != null) bridge.OnTelemetry += Telemetria; }
        void OnDisable() { if (bridge != null) bridge.OnTelemetry -= Telemetria; }

        void Update()
        {
            // Definicje odcinków wybranej trasy, gdy mostek jest połączony; bez odpowiedzi Ligi ponawiane co 10 s.
            string rid = client != null ? client.CurrentRouteId() : "";
            if (rid != trasa) { trasa = rid; Defs = null; ponow = 0f; Zeruj(); Changed?.Invoke(); }
            if (Defs != null || rid.Length == 0 || Time.unscaledTime < ponow || bridge == null || !bridge.Connected) return;
            ponow = Time.unscaledTime + PonowSek;
            client.Route(rid, false, r =>
            {
                if (r == null || rid != trasa) return;
                Defs = r;
                Changed?.Invoke();
            });
        }

        /// <summary>Rekord trasy i mój najlepszy czas w jednym wierszu; "" bez odcinka.</summary>
        public static string RecordLine(SegDto s)
        {
            if (s == null) return "";
            string kto = s.kom == null ? "" : s.kom.me ? "TY" : Odcinki.ShortName(s.kom.name);
            string l = s.kom != null && s.kom.time_ms > 0
                ? "REKORD " + Odcinki.Fmt(s.kom.time_ms) + (kto.Length > 0 ? " · " + kto : "")
                : "BEZ REKORDU — BĄDŹ PIERWSZY";
            return s.pb_ms > 0 ? l + " · TWÓJ " + Odcinki.Fmt(s.pb_ms) : l;
        }

        /// <summary>Uzbraja czas najbliższego odcinka; za linią (w łapce) wyścig rusza od razu, z czasem od linii.</summary>
        public bool ArmNext()
        {
            Approach a = Next;
            if (!a.on || a.armed) return false;
            uzbrojony = Klucz(a.seg, a.pass);
            if (pendSeg == a.seg && pendPass == a.pass && raceSeg == null) Start(pendSeg, pendPass, pendT);
            else { a.armed = true; Next = a; }
            return true;
        }

        void Telemetria(BridgeMsg m)
        {
            // Pierwsza telemetria albo zegar od nowa: nowa jazda. Linia do 0,5 m za startem jazdy jeszcze się liczy.
            if (lastT < 0f || m.t < lastT - 0.5f)
            {
                Zeruj();
                Results.Clear();
                PausedSegs.Clear();
                zrobione.Clear();
                RideStartD = m.d;
                lastT = m.t;
                lastD = m.d - 0.5f;
                RideOptsState o = RideOptions.Active;
                Enabled = m.sport != "run" && !o.SegsOff && o.StandardCda;
                RideReset?.Invoke();
                Changed?.Invoke();
            }
            if (m.paused)
            {
                Pauza(m.d);
                lastT = m.t;
                return;
            }
            RideAt = Time.unscaledTime;
            Krok(lastT, lastD, m.t, m.d, m.v);
            lastT = m.t;
            lastD = m.d;
        }

        /// <summary>Pauza na odcinku: odcinek oznaczony, a mierzony na żywo unieważniony.</summary>
        void Pauza(float d)
        {
            foreach (var (s, pass, a) in Przejazdy())
                if (a >= RideStartD - 0.5f && d > a && d < a + s.len_m) PausedSegs.Add(s.id);
            if (raceSeg == null) return;
            Toast.Show(Odcinki.TypeLabel(raceSeg.type) + " · PRZERWANY", raceSeg.name, "PAUZA NA ODCINKU — CZAS SIĘ NIE LICZY", false, 4f);
            zrobione.Add(Klucz(raceSeg, racePass));
            raceSeg = null;
            Current = default;
        }

        void Krok(float t0, float d0, float t, float d, float v)
        {
            if (!Enabled || Defs == null) { Next = default; return; }
            // Linie startu przecięte w tym kroku: uzbrojony rusza, inny czeka na uzbrojenie w łapce.
            foreach (var (s, pass, a) in Przejazdy())
            {
                if (!(d0 <= a && d > a) || zrobione.Contains(Klucz(s, pass))) continue;
                float tc = Lerp(t0, t, (a - d0) / (d - d0));
                if (Klucz(s, pass) == uzbrojony && raceSeg == null) Start(s, pass, tc);
                else { pendSeg = s; pendPass = pass; pendT = tc; }
            }
            if (pendSeg != null && d - (pendSeg.start_m + pendPass * Petla()) > Lapka) pendSeg = null;
            if (raceSeg != null)
            {
                float end = raceStart + raceSeg.len_m;
                if (d >= end) Meta(Lerp(t0, t, (end - d0) / (d - d0)));
                else
                {
                    float cov = d - raceStart, el = t - raceT0, len = raceSeg.len_m;
                    float proj = cov >= 10f ? el * len / cov : el + (len - cov) / Mathf.Max(v, 1f);
                    float rec = raceSeg.kom != null ? raceSeg.kom.time_ms / 1000f : 0f;
                    Current = new Race { on = true, seg = raceSeg, b = end, coveredM = cov, lenM = len, projectedS = proj, recordS = rec, ratio = rec > 0f ? proj / rec : 1f };
                }
            }
            // Najbliższy odcinek przed linią (do 250 m) albo świeżo za nią (łapka), jeszcze nie mierzony.
            Approach n = default;
            foreach (var (s, pass, a) in Przejazdy())
            {
                string k = Klucz(s, pass);
                if (a < RideStartD - 0.5f || a - d > Zasieg || d - a > Lapka || zrobione.Contains(k)
                    || (s == raceSeg && pass == racePass) || (n.on && a >= n.seg.start_m + n.pass * Petla())) continue;
                n = new Approach { on = true, seg = s, pass = pass, armed = k == uzbrojony, started = d >= a, distM = a - d, etaS = v > 0.3f ? (a - d) / v : 99f };
            }
            Next = n;
        }

        void Start(SegDto s, int pass, float t0)
        {
            raceSeg = s;
            racePass = pass;
            raceStart = s.start_m + pass * Petla();
            raceT0 = t0;
            pendSeg = null;
            Current = new Race { on = true, seg = s, b = raceStart + s.len_m, lenM = s.len_m, recordS = s.kom != null ? s.kom.time_ms / 1000f : 0f, ratio = 1f };
            Next = default;
            RaceStarted?.Invoke(s);
        }

        /// <summary>Meta: czas, rekord trasy (lepszy od rekordu albo pierwszy) i osobisty (lepszy od poprzedniego).</summary>
        void Meta(float tf)
        {
            SegDto s = raceSeg;
            int ms = Mathf.RoundToInt((tf - raceT0) * 1000f);
            int rec = s.kom != null ? s.kom.time_ms : 0;
            bool kom = rec <= 0 || ms < rec, pb = s.pb_ms > 0 && ms < s.pb_ms;
            if (kom) s.kom = new SegDto.Kom { me = true, time_ms = ms };
            if (pb || s.pb_ms <= 0) s.pb_ms = ms;
            Results.Add(new Effort { seg = s, ms = ms, pb = pb, kom = kom, pass = racePass });
            zrobione.Add(Klucz(s, racePass));
            raceSeg = null;
            Current = default;
            Toast.Show(Odcinki.TypeLabel(s.type) + " · META · " + s.name.ToUpperInvariant(), Odcinki.Fmt(ms),
                kom ? "REKORD TRASY!" : pb ? "REKORD OSOBISTY!" : "REKORD " + Odcinki.Fmt(rec) + " · " + SegPace.Delta((ms - rec) / 1000f),
                kom || pb, 5f);
            Changed?.Invoke();
        }

        void Zeruj()
        {
            raceSeg = pendSeg = null;
            uzbrojony = null;
            Current = default;
            Next = default;
        }

        /// <summary>Długość pętli wczytanej trasy; 0 dla trasy z metą.</summary>
        float Petla()
        {
            RoadPath p = client != null && client.routes != null ? client.routes.CurrentPath : null;
            return p != null && p.loop ? p.TotalLength : 0f;
        }

        /// <summary>Przejazdy odcinków do bieżącego miejsca: (odcinek, okrążenie, linia startu).</summary>
        IEnumerable<(SegDto, int, float)> Przejazdy()
        {
            if (Defs == null || Defs.segments == null) yield break;
            float l = Petla();
            foreach (SegDto s in Defs.segments)
                for (int pass = 0; pass == 0 || (l > 0f && s.start_m + pass * l <= lastD + Zasieg + l); pass++)
                    yield return (s, pass, s.start_m + pass * l);
        }

        static string Klucz(SegDto s, int pass) => s.id + "#" + pass;
        static float Lerp(float a, float b, float f) => a + (b - a) * Mathf.Clamp01(f);
    }
}
