/*
 * Tests FreeRidePanelHud and the ride HUD as bridge telemetry arrives. The constructor resets the
 * player, builds the base scene, opens free ride and finds the panel and BridgeClient. Most tests
 * push hand-made telemetry through InjectLocal using the Telemetria helper. Two tests instead use
 * a sim bridge from the Serwery fixture, one of them by running the program itself. The asserts
 * read the parsed on-screen text: distance, averages, time, ascent, progress and kilometre splits
 * for ride and run. They also check the pause overlay and how progress is chosen for loop routes,
 * workouts and events.
 */
using System.Globalization;
using System.IO;
using GarvoRia;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GarvoRia.Tests
{
    public class FreeRidePanelTests : IClassFixture<Serwery>
    {
        readonly Serwery serwery;
        readonly FreeRidePanelHud panel;
        readonly BridgeClient mostek;

        public FreeRidePanelTests(Serwery serwery)
        {
            this.serwery = serwery;
            Player.Reset();
            ScenaBazowa.Zbuduj();
            Object.FindAnyObjectByType<MainMenuController>().UiFreeRide();
            panel = Object.FindAnyObjectByType<FreeRidePanelHud>();
            mostek = Object.FindAnyObjectByType<BridgeClient>();
        }

        static string Widac(TMP_Text t) => t.GetParsedText();
        string Widac(string sciezka) => panel.transform.Find(sciezka).GetComponent<TMP_Text>().GetParsedText();

        void Telemetria(float t, float rd, float w, string sport = "ride", float ascent = 0f, float d = -1f, float progress = -1f)
        {
            // InvariantCulture keeps the dot decimal in the JSON whatever the locale; doubled
            // braces are literal braces in string.Format. A negative d falls back to rd, and a
            // negative progress becomes rd / 20000, so rd 2000 gives 0.1, shown as "10%".
            mostek.InjectLocal(string.Format(CultureInfo.InvariantCulture,
                "{{\"type\":\"telemetry\",\"t\":{0},\"d\":{1},\"rd\":{2},\"power3s\":{3},\"sport\":\"{4}\",\"ascent\":{5},\"progress\":{6}}}",
                t, d < 0f ? rd : d, rd, w, sport, ascent, progress < 0f ? rd / 20000f : progress));
        }

        [Fact]
        public void Sim_ride_from_the_bridge_stand_in_fills_the_panel()
        {
            mostek.url = serwery.BridgeUrl;
            BridgeMsg ostatnia = null;
            mostek.OnTelemetry += m => ostatnia = m;
            Assert.True(Serwery.Czekaj(() => mostek.Connected));
            mostek.SendSimMode(true);
            // Waits until the sim ride has run more than 3 s, so that the averages and time below
            // have data.
            Assert.True(Serwery.Czekaj(() => ostatnia != null && ostatnia.t > 3f));

            RouteManager rm = Object.FindAnyObjectByType<RouteManager>();
            Assert.Equal(rm.routeNames[rm.Selected], Widac(panel.subtitle));
            // The expected distance is RideD in km with two decimals and a comma separator, as the
            // panel prints it.
            Assert.Equal((ostatnia.RideD / 1000f).ToString("0.00").Replace('.', ',') + " KM", Widac(panel.distText));
            Assert.Matches(@"^\d+,\d KM/H$", Widac(panel.avgSpdText));
            // The regexes only pin ranges: average power 150 to 219 W, and a total time of 3 to 9
            // s.
            Assert.Matches(@"^(1[5-9]\d|2[0-1]\d) W$", Widac(panel.avgPwrText));
            Assert.Matches(@"^00:00:0[3-9]$", Widac(panel.totalTimeText));
            Assert.Equal("+" + Mathf.RoundToInt(ostatnia.ascent) + " M", Widac("AscBg/Asc"));
            Assert.Equal(ostatnia.progress, panel.progressFill.fillAmount, 4);
            Assert.True(panel.progressFill.fillAmount > 0f);
        }

        [Fact]
        public void Ride_hud_waits_for_telemetry_and_shows_the_bridge_pause()
        {
            HudV3Controller hud = Object.FindAnyObjectByType<RouteManager>().hud;
            Assert.True(hud.waitingOverlay.activeSelf);
            Assert.False(hud.pauseOverlay.activeSelf);
            // The asserts follow InjectLocal with no frame in between, so the overlays react
            // within the call itself.
            mostek.InjectLocal("{\"type\":\"telemetry\",\"t\":5,\"paused\":true}");
            Assert.False(hud.waitingOverlay.activeSelf);
            Assert.True(hud.pauseOverlay.activeSelf);
            mostek.InjectLocal("{\"type\":\"telemetry\",\"t\":6,\"paused\":false}");
            Assert.False(hud.pauseOverlay.activeSelf);
        }

        [Fact]
        public void Kilometre_splits_come_newest_first_and_a_clock_restart_clears_them()
        {
            Assert.Equal("PRZEWYŻSZENIE", Widac("AscBg/AscL"));
            // Trace: 100 s at 10 m/s and 200 W reach 1000 m, then 50 s at 20 m/s and 300 W reach
            // 2000 m. The average is 2000 m / 150 s = 48 km/h, power comes to about 233 W, and the
            // splits are 36 and 72 km/h.
            for (int s = 0; s <= 100; s++) Telemetria(s, 10f * s, 200f, ascent: 12.4f);
            for (int s = 101; s <= 150; s++) Telemetria(s, 1000f + 20f * (s - 100), 300f, ascent: 12.4f);

            Assert.Equal("2,00 KM", Widac(panel.distText));
            Assert.Equal("48,0 KM/H", Widac(panel.avgSpdText));
            Assert.Equal("233 W", Widac(panel.avgPwrText));
            Assert.Equal("00:02:30", Widac(panel.totalTimeText));
            Assert.Equal("+12 M", Widac("AscBg/Asc"));
            Assert.Equal("10%", Widac(panel.progressPct));
            Assert.Equal(new[] { "2 KM", "72,0 KM/H", "300 W" }, new[] { Widac("Split1/Km"), Widac("Split1/Spd"), Widac("Split1/Pwr") });
            Assert.Equal(new[] { "1 KM", "36,0 KM/H", "200 W" }, new[] { Widac("Split2/Km"), Widac("Split2/Spd"), Widac("Split2/Pwr") });
            Assert.False(panel.transform.Find("Split3").gameObject.activeSelf);

            // The clock jumping back from 150 to 2 counts as a restart: the splits are hidden and
            // distance, power and time start again from this message.
            Telemetria(2f, 20f, 250f);
            Assert.False(panel.transform.Find("Split1").gameObject.activeSelf);
            Assert.Equal("0,02 KM", Widac(panel.distText));
            Assert.Equal("0 W", Widac(panel.avgPwrText));
            Assert.Equal("00:00:02", Widac(panel.totalTimeText));

            // Two kilometres in one message: each split gets the time since the last one.
            Telemetria(100f, 2000f, 250f);
            Assert.Equal(new[] { "2 KM", "36,0 KM/H", "250 W" }, new[] { Widac("Split1/Km"), Widac("Split1/Spd"), Widac("Split1/Pwr") });
            Assert.Equal(new[] { "1 KM", "36,0 KM/H", "250 W" }, new[] { Widac("Split2/Km"), Widac("Split2/Spd"), Widac("Split2/Pwr") });
        }

        [Fact]
        public void By_hand_the_program_on_a_sim_treadmill_bridge_shows_the_run_in_a_shot()
        {
            using Serwery bieznia = Serwery.Z("--sim", "--run");
            string shot = Path.Combine(Directory.CreateTempSubdirectory("garvoria-shot").FullName, "a.png");
            // Runs the program with a script that waits, clicks JazdaBezLogowania, takes a shot
            // and quits, pointing it at a bridge started with "--sim --run". Exit code 0 is
            // required.
            var (code, _) = StartTests.Uruchom("wait 4\nclick JazdaBezLogowania\nwait 2\nshot " + shot + "\nquit\n", "-garvoria-bridge", bieznia.BridgeUrl);
            Assert.Equal(0, code);
            string widac = File.ReadAllText(shot + ".txt");
            Assert.Contains("FreeRidePanel/AvgSpdBg/AvgSpdL: ŚR. TEMPO", widac);
            Assert.Matches(@"FreeRidePanel/AvgSpdBg/AvgSpd: \d+:\d\d /KM", widac);
        }

        [Fact]
        public void A_run_shows_pace_instead_of_speed_and_power()
        {
            // Run at 3 m/s with power -1. The average pace is 1000 m at 3 m/s ≈ 333 s, giving
            // 5:33. The first kilometre is passed at s = 334 (1002 m), so the split shows 10.8
            // km/h and 5:34 /KM in the power column.
            for (int s = 0; s <= 334; s++) Telemetria(s, 3f * s, -1f, "run");

            Assert.Equal("ŚR. TEMPO", Widac("AvgSpdBg/AvgSpdL"));
            Assert.Equal("5:33 /KM", Widac(panel.avgSpdText));
            Assert.Equal(new[] { "1 KM", "10,8 KM/H", "5:34 /KM" }, new[] { Widac("Split1/Km"), Widac("Split1/Spd"), Widac("Split1/Pwr") });
        }

        [Fact]
        public void Progress_goes_to_the_event_finish_wraps_a_loop_route_and_follows_the_bridge_in_a_workout()
        {
            RouteManager rm = Object.FindAnyObjectByType<RouteManager>();
            // Loads the malbork route and waits up to 5 s for it, so that CurrentPath.TotalLength
            // is known.
            rm.Select(rm.IndexOf("malbork"));
            Assert.True(Serwery.Czekaj(() => rm.Ready, 5f));
            float dlugosc = rm.CurrentPath.TotalLength;
            try
            {
                // d is 1.25 route lengths, so the bar wraps to 0.25 and ignores the bridge's
                // progress of 0.9.
                Telemetria(10f, 100f, 200f, d: dlugosc * 1.25f, progress: 0.9f);
                Assert.Equal(0.25f, panel.progressFill.fillAmount, 3);
                // With a workout active, the panel shows the bridge's own progress (90 %).
                WorkoutRun.Active = true;
                Telemetria(11f, 110f, 200f, d: dlugosc * 1.25f, progress: 0.9f);
                Assert.Equal("90%", Widac(panel.progressPct));
                // An armed event with its finish at 4000 m takes over: 1000 / 4000 gives 25 %.
                EventRun.Armed = true;
                EventRun.FinishM = 4000f;
                Telemetria(12f, 120f, 200f, d: 1000f, progress: 0.9f);
                Assert.Equal("25%", Widac(panel.progressPct));
            }
            finally
            {
                // These are statics, so they are reset even on failure to keep them from leaking
                // into other tests.
                WorkoutRun.Active = false;
                EventRun.Armed = false;
                EventRun.FinishM = 0f;
            }
        }
    }
}
