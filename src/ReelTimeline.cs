using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Scenariusz pokazu: jeden cykl jazdy ERG. Postój na starcie, rozpędzanie z narastającą mocą,
    /// jazda ze stałą mocą przez linię startu i mety, wytoczenie do zatrzymania. Czas liczony w cyklu
    /// (t modulo <see cref="CycleSeconds"/>).
    /// </summary>
    public static class ReelTimeline
    {
        public const float CycleSeconds = 60f;
        public const float StartLineM = 10f;
        public const float FinishLineM = 480f;

        private const float Postoj = 2.5f, KoniecRozpedu = 7.5f, KoniecMocy = 50f, Zatrzymanie = 56f;
        private const float Vmax = 11f, ErgW = 250f, Rpm = 90f;
        /// <summary>Metry na obrót korby (przełożenie pokazu).</summary>
        private const float RozwiniecieM = 7.5f;

        /// <summary>Bieg: meta bez flagi ukończenia (bieżnia sama kończy).</summary>
        public static bool BiegFinish => DyscyplinaGry.Bieganie;

        /// <summary>Prędkość [m/s] w chwili t.</summary>
        public static float PredkoscErgRide(float t)
        {
            t = Mathf.Repeat(t, CycleSeconds);
            if (t < Postoj) return 0f;
            if (t < KoniecRozpedu) return Vmax * (t - Postoj) / (KoniecRozpedu - Postoj);
            if (t < KoniecMocy) return Vmax;
            return Vmax * Mathf.Clamp01((Zatrzymanie - t) / (Zatrzymanie - KoniecMocy));
        }

        /// <summary>Dystans [m] od startu cyklu w chwili t (całka prędkości).</summary>
        public static float DystansErgRide(float t)
        {
            t = Mathf.Repeat(t, CycleSeconds);
            float rozped = KoniecRozpedu - Postoj, hamowanie = Zatrzymanie - KoniecMocy;
            float r = Mathf.Clamp(t - Postoj, 0f, rozped);
            float d = 0.5f * Vmax / rozped * r * r;
            d += Vmax * Mathf.Clamp(t - KoniecRozpedu, 0f, KoniecMocy - KoniecRozpedu);
            float h = Mathf.Clamp(t - KoniecMocy, 0f, hamowanie);
            return d + Vmax * h - 0.5f * Vmax / hamowanie * h * h;
        }

        /// <summary>Cel ERG [W]: narasta w rozpędzie, stały do końca jazdy, potem zero.</summary>
        public static float WattsAt(float t)
        {
            t = Mathf.Repeat(t, CycleSeconds);
            if (t < Postoj || t >= KoniecMocy) return 0f;
            return ErgW * Mathf.Clamp01((t - Postoj) / (KoniecRozpedu - Postoj));
        }

        public static float RpmAt(float t)
        {
            return WattsAt(t) > 0f ? Rpm : 0f;
        }

        /// <summary>
        /// Poza na dystansie d: lekki slalom (yaw) z przechyłem, faza korby i bioder, długość i numer
        /// kroku korby, kadencja [obr/s]. False poza przejazdem cyklu.
        /// </summary>
        public static bool Sample(float d, out float yaw, out float lean, out float biodroP, out float stepS, out float iStep, out float fCad)
        {
            stepS = RozwiniecieM;
            iStep = Mathf.Floor(d / RozwiniecieM);
            biodroP = d / RozwiniecieM - iStep;
            yaw = 2f * Mathf.Sin(d / 15f);
            lean = -1.5f * Mathf.Cos(d / 15f);
            fCad = d < DystansErgRide(KoniecMocy) ? Rpm / 60f : 0f;
            return d > 0f && d <= DystansErgRide(Zatrzymanie);
        }

        /// <summary>Cykl skończony w chwili t pętli pokazu.</summary>
        public static bool Finished(float t)
        {
            return t >= CycleSeconds;
        }
    }
}
