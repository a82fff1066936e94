using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Zawodnik gracza: jedzie po RoadPath z zadaną prędkością, ustawia się na torze jazdy,
    /// pochyla w zakrętach. DevDrive: gaz w % FTP zamieniany na prędkość prostym modelem jazdy.
    /// Wyłączony (enabled = false) nie rusza transformu — ustawia go ktoś inny.
    /// </summary>
    public class RiderController : MonoBehaviour
    {
        /// <summary>FTP [W], od którego liczony jest gaz DevDrive.</summary>
        private const float DevFtp = 250f;
        /// <summary>m·g [N] zawodnika z rowerem (83,5 kg).</summary>
        internal const float CiezarN = 819.135f;
        internal const float OporToczenia = 0.004f;
        /// <summary>½·ρ·CdA [kg/m].</summary>
        internal const float OporPowietrza = 0.192f;
        private const float MaxPredkosc = 25f;
        /// <summary>Stała czasowa [s] wygładzenia prędkości i kadencji.</summary>
        private const float TauPredkosci = 0.8f;
        /// <summary>Pół rozstawu kół [m]: nachylenie mierzone z czoła roweru.</summary>
        private const float CzoloM = 0.5f;

        /// <summary>Trasa, po której jedzie zawodnik.</summary>
        public RoadPath path;
        /// <summary>Wysokość transformu nad próbką osi drogi [m].</summary>
        public float rideHeight;
        /// <summary>Bazowy pas jazdy [m w prawo od osi].</summary>
        public float laneBase = 1.5f;
        /// <summary>Mostek: bez DevDrive telemetria (d, v) prowadzi zawodnika.</summary>
        public BridgeClient bridge;
        /// <summary>Odstęp [m] od pozycji z mostka, powyżej którego zawodnik przeskakuje zamiast doganiać.</summary>
        private const float SkokM = 50f;

        // Prędkość [m/s] i kadencja [rpm], do których dążą wartości wygładzone.
        private float speed;
        private float cadence;
        private int throttlePct;
        private float prevKurs;
        private bool kursInit;
        // Pozycja [m] z ostatniej telemetrii, przesuwana co klatkę jej prędkością; NaN = brak danych.
        private float mostD = float.NaN;

        /// <summary>Pozycja na trasie [m], którą widać na ekranie (na pętli rośnie dalej niż długość).</summary>
        public float VisualDistance { get; private set; }
        public float SmoothSpeed { get; private set; }
        public float SmoothCadence { get; private set; }
        /// <summary>Zmiana kursu [deg/s]; + = w prawo.</summary>
        public float YawRate { get; private set; }
        /// <summary>Przechył [deg] jak roll Eulera z: w prawym zakręcie ujemny.</summary>
        public float Lean { get; private set; }
        /// <summary>Obecne przesunięcie w bok od osi [m].</summary>
        public float LaneNow { get; private set; }
        public bool DevDrive { get; private set; }
        /// <summary>Przesunięcie w bok [m], by jechać w kolumnie grupy botów (NpcRiders); 0 poza grupą.</summary>
        public static float PacelineOffset;

        void OnEnable()
        {
            if (bridge != null) bridge.OnTelemetry += Telemetria;
        }

        void OnDisable()
        {
            if (bridge != null) bridge.OnTelemetry -= Telemetria;
        }

        private void Telemetria(BridgeMsg m)
        {
            if (DevDrive) return;
            speed = m.v;
            cadence = m.cadence;
            mostD = m.d;
        }

        public void SetDevDrive(bool on)
        {
            DevDrive = on;
            if (on) return;
            // Bez gazu zawodnik staje, dopóki prędkości nie poda telemetria.
            speed = 0f;
            cadence = 0f;
            mostD = float.NaN;
        }

        public void SetDevThrottle(int pct)
        {
            throttlePct = Mathf.Clamp(pct, 0, 100);
        }

        public void TeleportTo(float m)
        {
            VisualDistance = path != null && !path.loop ? path.Wrap(m) : m;
            kursInit = false;
            Ustaw(0f);
        }

        public void ResetToStart()
        {
            speed = cadence = 0f;
            SmoothSpeed = SmoothCadence = 0f;
            YawRate = Lean = 0f;
            TeleportTo(0f);
        }

        /// <summary>Zmiana kursu drogi [deg] od zawodnika do lookAheadM przed nim; znak jak YawRate.</summary>
        public float HeadingAheadDeg(float lookAheadM)
        {
            if (path == null) return 0f;
            return Mathf.DeltaAngle(path.Kurs(VisualDistance), path.Kurs(VisualDistance + lookAheadM));
        }

        /// <summary>Nachylenie [%] z czoła roweru: od windowM za nim do windowM2 przed nim.</summary>
        public float GradeAheadPct(float windowM, float windowM2)
        {
            if (path == null || path.TotalLength <= 0f) return 0f;
            float czolo = VisualDistance + CzoloM, a = czolo - windowM, b = czolo + windowM2;
            if (!path.loop)
            {
                a = Mathf.Clamp(a, 0f, path.TotalLength);
                b = Mathf.Clamp(b, 0f, path.TotalLength);
            }
            if (b - a < 0.5f) return 0f;
            return (path.SamplePos(b).y - path.SamplePos(a).y) / (b - a) * 100f;
        }

        void Update()
        {
            if (path == null) return;
            float dt = Time.deltaTime;
            if (DevDrive)
            {
                speed = throttlePct > 0 ? PredkoscZMocy(throttlePct * 0.01f * DevFtp, GradeAheadPct(10f, 10f) * 0.01f) : 0f;
                cadence = throttlePct > 0 ? 75f + 0.2f * throttlePct : 0f;
            }
            float a = 1f - Mathf.Exp(-dt / TauPredkosci);
            SmoothSpeed += (speed - SmoothSpeed) * a;
            SmoothCadence += (cadence - SmoothCadence) * a;
            // Pod 1 cm/s zawodnik stoi (wygładzanie wykładnicze samo nie dochodzi do zera).
            if (speed == 0f && SmoothSpeed < 0.01f) SmoothSpeed = 0f;
            float d = VisualDistance + SmoothSpeed * dt;
            if (!DevDrive && !float.IsNaN(mostD))
            {
                // Telemetria wyznacza pozycję: daleki rozjazd = skok, bliski = płynne doganianie.
                mostD += speed * dt;
                float blad = mostD - d;
                d = Mathf.Abs(blad) > SkokM ? mostD : d + blad * (1f - Mathf.Exp(-dt));
            }
            VisualDistance = path.loop ? d : path.Wrap(d);
            Ustaw(dt);
        }

        /// <summary>
        /// Prędkość ustalona [m/s] dla mocy P [W] na nachyleniu g (ułamek):
        /// P = v·(m·g·(sin α + Crr·cos α) + ½ρCdA·v²), rozwiązane bisekcją.
        /// </summary>
        private static float PredkoscZMocy(float moc, float g)
        {
            float alfa = Mathf.Atan(g);
            float sila = CiezarN * (Mathf.Sin(alfa) + OporToczenia * Mathf.Cos(alfa));
            float lo = 0f, hi = MaxPredkosc;
            if (hi * (sila + OporPowietrza * hi * hi) <= moc) return MaxPredkosc;
            for (int i = 0; i < 40; i++)
            {
                float v = (lo + hi) * 0.5f;
                if (v * (sila + OporPowietrza * v * v) < moc) lo = v;
                else hi = v;
            }
            return lo;
        }

        /// <summary>Stawia transform na trasie: pas jazdy, kurs, nachylenie, przechył.</summary>
        private void Ustaw(float dt)
        {
            if (path == null) return;
            path.Sample(VisualDistance, out Vector3 pos, out Quaternion rot);
            LaneProfile profil = path.GetComponent<LaneProfile>();
            float pas = (profil != null ? profil.Lane(VisualDistance, laneBase) : laneBase) + PacelineOffset;
            float kurs = path.Kurs(VisualDistance);
            if (!kursInit || dt <= 0f)
            {
                // Teleport albo pierwsza klatka: bez skoku pasa i bez fałszywego skrętu.
                LaneNow = pas;
                prevKurs = kurs;
                kursInit = true;
            }
            else
            {
                LaneNow = Mathf.Lerp(LaneNow, pas, 1f - Mathf.Exp(-1.5f * dt));
                float chwilowy = Mathf.DeltaAngle(prevKurs, kurs) / dt;
                prevKurs = kurs;
                YawRate = Mathf.Lerp(YawRate, chwilowy, 1f - Mathf.Exp(-dt / 0.25f));
                // Przechył równowagi: tan φ = v·ω / g; w prawym zakręcie roll ujemny.
                float cel = -Mathf.Atan(SmoothSpeed * YawRate * Mathf.Deg2Rad / 9.81f) * Mathf.Rad2Deg;
                Lean = Mathf.Lerp(Lean, Mathf.Clamp(cel, -35f, 35f), 1f - Mathf.Exp(-dt / 0.3f));
            }
            transform.position = pos + rot * Vector3.right * LaneNow + Vector3.up * rideHeight;
            transform.rotation = rot * Quaternion.Euler(0f, 0f, Lean);
        }
    }
}
