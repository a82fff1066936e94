using System.Collections.Generic;
using System.Globalization;
using GarvoRia;
using GarvoRia.Ftp;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GarvoRia.Tests
{
    public class WorkoutJobsTests : System.IDisposable
    {
        /// <summary>No armed workout or FTP test is left for the other tests.</summary>
        public void Dispose()
        {
            WorkoutRun.Rozbroj();
            FtpTestRun.Active = false;
        }

        MainMenuController menu;
        BridgeClient mostek;

        /// <summary>The base scene with the bridge client pointed at the given bridge (none = a closed port).</summary>
        void Scena(string bridgeUrl)
        {
            Player.Reset();
            DyscyplinaGry.UstawTymczasowo(Dyscyplina.Rower);
            ScenaBazowa.Zbuduj();
            menu = Object.FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            mostek = Object.FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
            mostek.url = bridgeUrl ?? "ws://127.0.0.1:1";
            Player.Frames(2);
            if (bridgeUrl != null) Assert.True(Serwery.Czekaj(() => mostek.Connected));
        }

        static Vector2 Srodek(string nazwa)
        {
            Assert.True(StandInInput.CentreOf(nazwa, out Vector2 p), nazwa);
            return p;
        }

        static void Klik(string nazwa)
        {
            StandInInput.Click(Srodek(nazwa));
            Player.Frames(2);
        }

        static void Ciagnij(Vector2 z, Vector2 na)
        {
            StandInInput.MouseMove(z);
            Player.Frame();
            StandInInput.MouseDown();
            Player.Frame();
            StandInInput.MouseMove(Vector2.Lerp(z, na, 0.5f));
            Player.Frame();
            StandInInput.MouseMove(na);
            Player.Frame();
            StandInInput.MouseUp();
            Player.Frames(2);
        }

        static string Tekst(string sciezka) => GameObject.Find(sciezka).GetComponent<TMP_Text>().GetParsedText();

        [Fact]
        public void A_workout_built_in_the_editor_is_saved_with_its_name_and_listed_after_a_restart()
        {
            Scena(null);
            Klik("Btn2");
            Klik("NewBtn");
            WorkoutEditor ed = menu.workoutsPanel.GetComponent<WorkoutsScreen>().editor;
            Ciagnij(Srodek("Kafel0"), Srodek("Timeline"));
            Ciagnij(Srodek("Kafel2"), Srodek("Timeline") + new Vector2(400f, 0f));
            Assert.Equal(2, ed.WorkingBlockCount);
            Ciagnij(Srodek("Pasek0"), new Vector2(240f, Screen.height - 40f));
            Assert.Equal(1, ed.WorkingBlockCount);

            Klik("SaveBtn");
            Assert.Equal("PODAJ NAZWĘ TRENINGU", ed.messageText.GetParsedText());
            Klik("Name");
            StandInInput.Type("Moje interwały");
            Player.Frames(2);
            Klik("SaveBtn");
            Assert.False(ed.gameObject.activeSelf);

            Scena(null);
            Klik("Btn2");
            WorkoutDef zapisany = WorkoutLog.All().Find(d => d.name == "Moje interwały");
            Assert.Equal(480, WorkoutMath.TotalSec(zapisany));
            Srodek("Trening-" + zapisany.id);
        }

        [Fact]
        public void A_workout_ride_sends_ERG_targets_skips_a_step_and_ends_completed_with_the_report()
        {
            using Serwery s = Serwery.Z("--speed", "10");
            Scena(s.BridgeUrl);
            WorkoutLog.Zapisz(new WorkoutDef { id = "wt-erg", name = "Test ERG", blocks = new[] {
                new WorkoutBlock { segs = new[] { new WorkoutSeg { dur = 30, w = 150 } } },
                new WorkoutBlock { type = 1, segs = new[] { new WorkoutSeg { dur = 30, w = 150, w2 = 250 } } },
                new WorkoutBlock { segs = new[] { new WorkoutSeg { dur = 30, w = 120 } } } } });
            var cele = new HashSet<int>();
            BridgeMsg wynik = null;
            mostek.OnErgState += m => { if (m.on) cele.Add(Mathf.RoundToInt(m.watts)); };
            mostek.OnResult += m => wynik = m;
            Klik("Btn2");
            Klik("Trening-wt-erg");
            Klik("Trasa-wulkan");
            Assert.True(Serwery.Czekaj(() => cele.Contains(150)));
            Assert.Equal("CEL 150 W", Tekst("HudCanvas/WorkoutPanel/Target"));
            Klik("SkipBtn");
            Assert.True(WorkoutRun.Skipped > 0f);
            Assert.True(Serwery.Czekaj(() => wynik != null, 30f));
            Assert.True(wynik.completed);
            Assert.InRange(wynik.timeSec, 30f, 92f - WorkoutRun.Skipped);
            Assert.True(cele.Count >= 4);
            Assert.False(WorkoutRun.Active);
            Assert.False(menu.hudCanvas.GetComponent<WorkoutHud>().panel.activeSelf);
            Assert.True(RideReport.Current.IsShown);
        }

        [Fact]
        public void A_run_workout_sets_the_treadmill_pace_and_intensity_makes_it_faster()
        {
            using Serwery s = Serwery.Z("--run", "--speed", "10");
            Scena(s.BridgeUrl);
            DyscyplinaGry.UstawTymczasowo(Dyscyplina.Bieg);
            float v = 0f;
            mostek.OnTelemetry += m => v = m.v;
            Klik("Btn2");
            Klik("Trening-bieg_interwaly_1min");
            Klik("Trasa-wulkan");
            Assert.True(Serwery.Czekaj(() => Mathf.Abs(v - 1000f / 420f) < 0.01f));
            Assert.Equal("CEL 7:00 /km", Tekst("HudCanvas/WorkoutPanel/Target"));
            Klik("IntensityUp");
            Assert.Equal(105, WorkoutRun.IntensityPct);
            Assert.True(Serwery.Czekaj(() => Mathf.Abs(v - 1000f / 400f) < 0.01f));
            Assert.Equal("CEL 6:40 /km", Tekst("HudCanvas/WorkoutPanel/Target"));
        }

        static string Ramka(float t, float w, float kadencja) => string.Format(CultureInfo.InvariantCulture,
            "{{\"type\":\"telemetry\",\"power\":{1},\"power3s\":{1},\"cadence\":{2},\"v\":8,\"d\":{3},\"t\":{0}}}", t, w, kadencja, t * 8f);

        [Fact]
        public void The_FTP_test_ramps_warns_refuses_and_its_result_can_be_set_as_the_new_FTP()
        {
            Scena(null);
            var watty = new List<string>();
            string ftpmark = null;
            mostek.OnSend += j => { if (j.Contains("\"erg\"")) watty.Add(j); if (j.Contains("\"ftpmark\"")) ftpmark = j; };
            Klik("Btn2");
            Klik("FtpBtn");
            Klik("FtpRamp");
            Assert.True(menu.hudCanvas.activeSelf && FtpTestRun.Active);
            float t = 0.5f;
            for (; t <= 400f; t += 0.5f) mostek.InjectLocal(Ramka(t, WorkoutRun.TargetAt(t), 90f));
            Player.Frame();
            foreach (int w in new[] { 100, 120, 140, 160, 180, 200, 220 }) Assert.Contains(watty, j => j.Contains("\"watts\":" + w + "}"));
            FtpTestHud hud = menu.hudCanvas.GetComponent<FtpTestHud>();
            Assert.False(hud.warnBox.activeSelf);

            for (; t <= 402f; t += 0.5f) mostek.InjectLocal(Ramka(t, 100f, 40f));
            Player.Frame();
            Assert.True(hud.warnBox.activeSelf && !hud.DebugRefused);
            for (; t <= 412f; t += 0.5f) mostek.InjectLocal(Ramka(t, 100f, 40f));
            Player.Frame();
            Assert.True(hud.DebugRefused);
            FtpOutcome o = FtpTestRun.LastOutcome;
            Assert.True(o.valid);
            Assert.Equal((214, 160, 6), (o.best1MinW, o.ftpW, o.minutes));
            Assert.Contains("\"ftpW\":160", ftpmark);
            Assert.Equal(75f, WorkoutRun.TargetAt(t + 5f));

            mostek.InjectLocal("{\"type\":\"result\",\"timeSec\":420,\"distanceM\":3360,\"completed\":false}");
            Player.Frames(2);
            Assert.Equal("160 W", Tekst("HudCanvas/FtpResult/Card/FtpBig"));
            Klik("ApplyBtn");
            Assert.Equal(160f, PlayerPrefs.GetFloat("liga.ftp"));
        }
    }
}
