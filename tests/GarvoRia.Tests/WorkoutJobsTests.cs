/*
 * Runs whole-scene workout scenarios, each on its own Serwery instance. Scena rebuilds the base
 * scene, signs in and opens the menu, then the test drives the UI by object names through Klik,
 * drags and typed text. The tests cover saving in the editor, ERG targets sent over the bridge
 * during a ride, treadmill pace under an intensity change, and an FTP ramp test through to
 * applying its result. xUnit creates a class instance per test and disposes it afterwards, so
 * Dispose clears the static WorkoutRun and FtpTestRun state between tests.
 */
using System.Collections.Generic;
using GarvoRia;
using GarvoRia.Ftp;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

using static GarvoRia.Tests.Klikanie;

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

        /// <summary>The base scene on these stand-ins, signed in as the League's test rider, with the discipline chosen before.</summary>
        void Scena(Serwery s, Dyscyplina d = Dyscyplina.Rower)
        {
            Player.Reset();
            // The discipline goes into PlayerPrefs before ScenaBazowa.Zbuduj, so it is already
            // stored when the scene is built.
            PlayerPrefs.SetInt(DyscyplinaStart.Klucz, (int)d);
            ScenaBazowa.Zbuduj();
            // FindObjectsInactive.Include lets the menu and bridge be found even if their objects
            // are inactive at this point.
            menu = Object.FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            mostek = Object.FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
            mostek.url = s.BridgeUrl;
            Assert.True(Serwery.Czekaj(() => mostek.Connected));
            Zaloguj();
            LoginGate bramka = Object.FindFirstObjectByType<LoginGate>();
            // Sign-in counts as finished once the login gate has hidden its loginRoot.
            Assert.True(Serwery.Czekaj(() => !bramka.loginRoot.activeSelf));
            Klik("Btn2");
        }

        /// <summary>
        /// Returns the named object's screen centre and fails the test, with the name as message,
        /// when StandInInput cannot locate it.
        /// </summary>
        static Vector2 Srodek(string nazwa)
        {
            Assert.True(StandInInput.CentreOf(nazwa, out Vector2 p), nazwa);
            return p;
        }

        /// <summary>The stdin `drag` action's path through the stand-in's mouse.</summary>
        static void Ciagnij(Vector2 z, Vector2 na)
        {
            StandInInput.Drag(z, na);
            Player.Frames(7);
        }

        /// <summary>
        /// GetParsedText gives the TMP text with rich-text tags stripped, so assertions compare the
        /// visible string.
        /// </summary>
        static string Tekst(string sciezka) => GameObject.Find(sciezka).GetComponent<TMP_Text>().GetParsedText();

        [Fact]
        public void A_workout_built_in_the_editor_is_saved_with_its_name_and_listed_after_a_restart()
        {
            using Serwery s = Serwery.Z();
            Scena(s);
            Klik("NewBtn");
            WorkoutEditor ed = menu.workoutsPanel.GetComponent<WorkoutsScreen>().editor;
            // Two tiles dropped on the timeline make two blocks, and dragging Pasek0 out to (240,
            // Screen.height − 40) removes one.
            Ciagnij(Srodek("Kafel0"), Srodek("Timeline"));
            Ciagnij(Srodek("Kafel2"), Srodek("Timeline") + new Vector2(400f, 0f));
            Assert.Equal(2, ed.WorkingBlockCount);
            Ciagnij(Srodek("Pasek0"), new Vector2(240f, Screen.height - 40f));
            Assert.Equal(1, ed.WorkingBlockCount);

            Klik("SaveBtn");
            // Saving without a name is refused with this message and the editor stays open; with a
            // name typed, the editor closes.
            Assert.Equal("PODAJ NAZWĘ TRENINGU", ed.messageText.GetParsedText());
            Klik("Name");
            StandInInput.Type("Moje interwały");
            Player.Frames(2);
            Klik("SaveBtn");
            Assert.False(ed.gameObject.activeSelf);

            // Scena runs again on the same server as the restart; the saved workout must come back
            // from WorkoutLog with a 480 s total.
            Scena(s);
            WorkoutDef zapisany = WorkoutLog.All().Find(d => d.name == "Moje interwały");
            Assert.Equal(480, WorkoutMath.TotalSec(zapisany));
            // The return value is unused: this call only asserts that a Trening-<id> entry exists
            // on screen.
            Srodek("Trening-" + zapisany.id);
        }

        [Fact]
        public void A_workout_ride_sends_ERG_targets_skips_a_step_and_ends_completed_with_the_report()
        {
            using Serwery s = Serwery.Z("--speed", "5");
            // A 90 s plan: 30 s at 150 W, a 30 s ramp from 150 to 250 W, then 30 s at 120 W.
            WorkoutLog.Zapisz(new WorkoutDef { id = "wt-erg", name = "Test ERG", blocks = new[] {
                new WorkoutBlock { segs = new[] { new WorkoutSeg { dur = 30, w = 150 } } },
                new WorkoutBlock { type = 1, segs = new[] { new WorkoutSeg { dur = 30, w = 150, w2 = 250 } } },
                new WorkoutBlock { segs = new[] { new WorkoutSeg { dur = 30, w = 120 } } } } });
            Scena(s);
            var cele = new HashSet<int>();
            BridgeMsg wynik = null;
            // Only targets reported while ERG is on are collected, rounded to whole watts.
            mostek.OnErgState += m => { if (m.on) cele.Add(Mathf.RoundToInt(m.watts)); };
            mostek.OnResult += m => wynik = m;
            Klik("Trening-wt-erg");
            Klik("Trasa-wulkan");
            Assert.True(Serwery.Czekaj(() => cele.Contains(150)));
            Assert.Equal("CEL 150 W", Tekst("HudCanvas/WorkoutPanel/Target"));
            Klik("SkipBtn");
            // Skipped holds the seconds jumped over; in WorkoutRulesTests a skip at 20 s of a 60 s
            // step records 40.
            Assert.True(WorkoutRun.Skipped > 0f);
            Assert.True(Serwery.Czekaj(() => wynik != null, 30f));
            Assert.True(wynik.completed);
            // The 90 s plan minus the skipped seconds must land between 2 s under and 6 s over,
            // that is 88 to 96 s before the skip is taken off.
            Assert.InRange(wynik.timeSec, 88f - WorkoutRun.Skipped, 96f - WorkoutRun.Skipped);
            // At least four distinct rounded targets must have been seen across the steady steps
            // and the ramp.
            Assert.True(cele.Count >= 4);
            Assert.False(WorkoutRun.Active);
            Assert.False(menu.hudCanvas.GetComponent<WorkoutHud>().panel.activeSelf);
            Assert.True(RideReport.Current.IsShown);
        }

        [Fact]
        public void A_run_workout_sets_the_treadmill_pace_and_intensity_makes_it_faster()
        {
            using Serwery s = Serwery.Z("--run", "--speed", "10");
            Scena(s, Dyscyplina.Bieg);
            float v = 0f;
            mostek.OnTelemetry += m => v = m.v;
            Klik("Trening-bieg_interwaly_1min");
            Klik("Trasa-wulkan");
            // v is metres per second: 1000/420 ≈ 2.381 m/s is a 7:00 /km pace. At 105 % intensity
            // the pace becomes 420 / 1.05 = 400 s per km, that is 1000/400 = 2.5 m/s, shown as
            // 6:40 /km.
            Assert.True(Serwery.Czekaj(() => Mathf.Abs(v - 1000f / 420f) < 0.01f));
            Assert.Equal("CEL 7:00 /km", Tekst("HudCanvas/WorkoutPanel/Target"));
            Klik("IntensityUp");
            Assert.Equal(105, WorkoutRun.IntensityPct);
            Assert.True(Serwery.Czekaj(() => Mathf.Abs(v - 1000f / 400f) < 0.01f));
            Assert.Equal("CEL 6:40 /km", Tekst("HudCanvas/WorkoutPanel/Target"));
        }

        [Fact]
        public void The_FTP_test_ramps_warns_refuses_and_its_result_can_be_set_as_the_new_FTP()
        {
            // At 10x a telemetry step (0.2 s) is 2 s of ride: the 10 s refusal takes the next ERG step held back a whole second, not half of one.
            using Serwery s = Serwery.Z("--speed", "10", "--maxw", "230");
            Scena(s);
            var cele = new HashSet<int>();
            string ftpmark = null;
            mostek.OnErgState += m => cele.Add(Mathf.RoundToInt(m.watts));
            // ftpmark keeps the latest sent bridge message containing an ftpmark key, for the
            // check on ftpW below.
            mostek.OnSend += j => { if (j.Contains("\"ftpmark\"")) ftpmark = j; };
            FtpTestHud hud = menu.hudCanvas.GetComponent<FtpTestHud>();
            // The warning lasts a few telemetry steps at this clock: seen as each step leaves the HUD, not between frames.
            bool? odmowaPrzyOstrzezeniu = null;
            // ??= records DebugRefused only on the first telemetry step that finds the warning
            // shown, and ignores later steps.
            mostek.OnTelemetry += m => { if (hud.warnBox.activeSelf) odmowaPrzyOstrzezeniu ??= hud.DebugRefused; };
            Klik("FtpBtn");
            Klik("FtpRamp");
            Assert.True(Serwery.Czekaj(() => odmowaPrzyOstrzezeniu != null, 60f));
            // The warning comes before refusal: at the first warned step the rider has not refused
            // yet.
            Assert.False(odmowaPrzyOstrzezeniu.Value);
            Assert.True(Serwery.Czekaj(() => hud.DebugRefused, 60f));
            // With --maxw 230 given to the server, the ramp still asks for every 20 W step from
            // 100 to 240 W, while the best minute lands between 215 and 225 W.
            Assert.Subset(cele, new HashSet<int> { 100, 120, 140, 160, 180, 200, 220, 240 });
            FtpOutcome o = FtpTestRun.LastOutcome;
            Assert.True(o.valid);
            Assert.InRange(o.best1MinW, 215, 225);
            Assert.Equal(FtpTest.FtpFromBest(o.best1MinW), o.ftpW);
            Assert.Contains("\"ftpW\":" + o.ftpW, ftpmark);
            // 75 W is the cool-down target that follows the end of the test, as WorkoutRulesTests
            // also checks.
            Assert.True(Serwery.Czekaj(() => cele.Contains(75)));

            Klik("FinishBtn");
            Assert.True(Serwery.Czekaj(() => menu.hudCanvas.GetComponent<FtpResultPanel>().panel.activeSelf));
            Assert.Equal(o.ftpW + " W", Tekst("HudCanvas/FtpResult/Card/FtpBig"));
            Klik("ApplyBtn");
            // Applying stores the FTP in PlayerPrefs under liga.ftp.
            Assert.Equal(o.ftpW, PlayerPrefs.GetFloat("liga.ftp"));
        }
    }
}
