using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Start jazdy z opcjami (trasa, punkt startu, boty, duszek, kilka tras, opcje dla mostka) i miejsce,
    /// w którym skończyła się ostatnia jazda na trasie (PlayerPrefs liga.last.&lt;trasa&gt; = "m|unix s").
    /// </summary>
    public static class RideStart
    {
        const string Klucz = "liga.last.";
        const float ZapisCoSek = 5f;

        static RouteManager sledzona;
        static float nastepnyZapis;

        /// <summary>"dziś", "wczoraj", "3 dni temu" albo data dla chwili unixSec.</summary>
        public static string DayLabel(long unixSec)
        {
            DateTime d = DateTimeOffset.FromUnixTimeSeconds(unixSec).LocalDateTime.Date;
            int dni = (int)(DateTime.Now.Date - d).TotalDays;
            return dni <= 0 ? "dziś" : dni == 1 ? "wczoraj" : dni < 7 ? dni + " dni temu" : d.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>Gdzie [m] i kiedy skończyła się ostatnia niedokończona jazda na trasie.</summary>
        public static bool Ostatnia(string routeId, out float m, out long at)
        {
            m = 0f; at = 0;
            string[] s = PlayerPrefs.GetString(Klucz + routeId, "").Split('|');
            return s.Length == 2 && float.TryParse(s[0], NumberStyles.Float, CultureInfo.InvariantCulture, out m)
                && long.TryParse(s[1], out at) && m >= 1f;
        }

        /// <summary>
        /// Jedzie z opcjami o (już ograniczonymi): wczytuje pierwszą trasę, stawia zawodnika na starcie,
        /// wysyła opcje mostkowi, ustawia boty i duszka, a przy kilku trasach prowadzi ich kolejność.
        /// </summary>
        public static IEnumerator Jedz(RideOptsState o, RouteManager rm, BridgeClient bridge)
        {
            RideOptions.Active = o;
            string pierwsza = o.Trasy.Length > 0 ? o.Trasy[0] : rm.SelectedId;
            int idx = rm.IndexOf(pierwsza);
            if (idx >= 0 && (idx != rm.Selected || rm.CurrentPath == null)) rm.Select(idx);
            while (!rm.Ready) yield return null;
            float dl = rm.CurrentPath.TotalLength;
            float start = o.StartMode == RideStartMode.Od_nowa ? 0f : Mathf.Clamp(o.StartM, 0f, dl);
            if (rm.rider != null) rm.rider.TeleportTo(start);
            if (bridge != null)
            {
                bridge.SendRideOpts(o, rm.SelectedId, dl, start);
                bridge.SendRideStart();
            }
            float kg = PlayerPrefs.GetFloat("liga.weightKg", 75f);
            RideBots boty = o.EffectiveBots;
            NpcRiders.SetRideMode(boty, o.GroupN, kg, start);
            if (boty == RideBots.Ghost)
                RideGhosts.RequestTrack(bridge, o.GhostRide, t =>
                {
                    if (t != null) NpcRiders.SetGhost(t, "DUSZEK", kg);
                    else NpcRiders.SetRideMode(RideBots.None, 0, kg, start);
                });
            if (o.Trasy.Length > 1) KilkaTrasJazda.Start(o, rm, bridge);
            else KilkaTrasJazda.Stop();
            Sledz(rm, bridge);
            Debug.Log("[opcje] jazda: " + rm.SelectedId + " od " + start.ToString("0", CultureInfo.InvariantCulture) + " m, boty " + boty
                + (o.Trasy.Length > 1 ? ", trasy " + string.Join(">", o.Trasy) : ""));
        }

        /// <summary>Zapamiętuje pozycję jazdy na bieżącej trasie co kilka sekund; koniec trasy ją kasuje.</summary>
        static void Sledz(RouteManager rm, BridgeClient bridge)
        {
            if (bridge == null) return;
            sledzona = rm;
            nastepnyZapis = 0f;
            bridge.OnTelemetry -= Telemetria;
            bridge.OnTelemetry += Telemetria;
        }

        static void Telemetria(BridgeMsg m)
        {
            if (sledzona == null || sledzona.SelectedId == null || KilkaTrasJazda.Przejscie) return;
            if (m.finished) { PlayerPrefs.DeleteKey(Klucz + sledzona.SelectedId); return; }
            if (m.t < nastepnyZapis && m.t >= nastepnyZapis - 2 * ZapisCoSek) return;
            nastepnyZapis = m.t + ZapisCoSek;
            PlayerPrefs.SetString(Klucz + sledzona.SelectedId, m.d.ToString("0", CultureInfo.InvariantCulture) + "|" + DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }
    }
}
