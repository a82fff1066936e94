using System.Collections;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Jazda na kilku trasach po kolei: na końcu trasy (telemetria finished) wczytuje następną i zaczyna
    /// ją od linii startu z tymi samymi opcjami; po ostatniej wraca do pierwszej (jazda trwa w kółko).
    /// </summary>
    public static class KilkaTrasJazda
    {
        /// <summary>Indeks bieżącej trasy w Trasy.</summary>
        public static int Idx { get; private set; }
        /// <summary>Trwa przejście na następną trasę.</summary>
        public static bool Przejscie { get; private set; }
        public static string[] Trasy { get; private set; } = new string[0];

        static RideOptsState opcje;
        static RouteManager rm;
        static BridgeClient most;

        public static void Start(RideOptsState o, RouteManager routes, BridgeClient bridge)
        {
            Stop();
            opcje = o;
            Trasy = o.Trasy;
            rm = routes;
            most = bridge;
            if (most == null) return;
            most.OnTelemetry += Telemetria;
            most.OnResult += Wynik;
        }

        /// <summary>Kończy prowadzenie kolejności tras.</summary>
        public static void Stop()
        {
            if (most != null) { most.OnTelemetry -= Telemetria; most.OnResult -= Wynik; }
            most = null;
            Trasy = new string[0];
            Idx = 0;
            Przejscie = false;
        }

        /// <summary>Wynik bez końca trasy (przerwana jazda) kończy jazdę na kilku trasach.</summary>
        static void Wynik(BridgeMsg m)
        {
            if (!m.completed) Stop();
        }

        static void Telemetria(BridgeMsg m)
        {
            if (Przejscie || !m.finished || Trasy.Length < 2 || rm == null) return;
            Przejscie = true;
            Idx = (Idx + 1) % Trasy.Length;
            rm.StartCoroutine(Nastepna());
        }

        static IEnumerator Nastepna()
        {
            rm.Select(rm.IndexOf(Trasy[Idx]));
            while (!rm.Ready) yield return null;
            if (rm.rider != null) rm.rider.TeleportTo(0f);
            if (most != null)
            {
                most.SendRideOpts(opcje, rm.SelectedId, rm.CurrentPath.TotalLength, 0f);
                most.SendRideStart();
            }
            // Grupa jedzie dalej na każdej trasie; duszek był tylko na pierwszej.
            if (NpcRiders.RideMode == RideBots.Ghost) NpcRiders.SetRideMode(RideBots.None, 0, 75.0, 0f);
            else NpcRiders.SetRideMode(NpcRiders.RideMode, opcje.GroupN, PlayerPrefs.GetFloat("liga.weightKg", 75f), 0f);
            Debug.Log("[opcje] kilka tras: trasa " + (Idx + 1) + "/" + Trasy.Length + " " + rm.SelectedId);
            Przejscie = false;
        }
    }
}
