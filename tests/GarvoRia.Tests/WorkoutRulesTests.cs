/*
 * Checks the workout and FTP rules without a scene. It covers WorkoutMath flattening, target
 * lookup, zones and clock text, then WorkoutRun's skip and intensity limits. It also covers
 * FtpTest outcomes for each protocol, computed from sampled targets, and FtpTestRun's flow from
 * Begin through samples to Zakoncz. Tests arm WorkoutRun themselves, and Dispose clears its static
 * state and FtpTestRun's.
 */
using System.Collections.Generic;
using System.Linq;
using GarvoRia;
using GarvoRia.Ftp;
using UnityEngine;
using Xunit;

namespace GarvoRia.Tests
{
    public class WorkoutRulesTests : System.IDisposable
    {
        /// <summary>No armed workout or FTP test is left for the other tests.</summary>
        public void Dispose()
        {
            WorkoutRun.Rozbroj();
            FtpTestRun.Active = false;
        }

        static WorkoutSeg S(int dur, int w, int w2 = 0) => new WorkoutSeg { dur = dur, w = w, w2 = w2 };

        /// <summary>60 s at 150 W, a 100 s ramp 100→200 W, 2 × (30 s at 300 W, 30 s at 100 W).</summary>
        static WorkoutDef Trening(string sport = null) => new WorkoutDef { id = "t", name = "T", sport = sport, blocks = new[] {
            new WorkoutBlock { type = 0, segs = new[] { S(60, 150) } },
            new WorkoutBlock { type = 1, segs = new[] { S(100, 100, 200) } },
            new WorkoutBlock { type = 2, reps = 2, segs = new[] { S(30, 300), S(30, 100) } } } };

        [Fact]
        public void Target_at_time_follows_steady_ramp_and_repeat_blocks_and_zones_follow_FTP()
        {
            List<WorkoutMath.Flat> f = WorkoutMath.Flatten(Trening());
            // Six flat steps: one steady step, one ramp, and the repeat block's two segments
            // twice, for 60 + 100 + 2 × 60 = 280 s.
            Assert.Equal(6, f.Count);
            Assert.Equal(280, WorkoutMath.TotalSec(Trening()));
            // A null workout totals 0 s instead of failing.
            Assert.Equal(0, WorkoutMath.TotalSec(null));
            // Step bounds are half-open: 59.9 s is still the 150 W step, while 60 s already starts
            // the ramp at 100 W.
            Assert.Equal(150f, WorkoutMath.TargetAt(f, 59.9f));
            Assert.Equal(100f, WorkoutMath.TargetAt(f, 60f));
            // 50 s into the 100→200 W ramp of 100 s gives 100 + 100 × 50/100 = 150 W.
            Assert.Equal(150f, WorkoutMath.TargetAt(f, 110f), 3);
            // 160 s starts the first 300 W repeat, 190 s its 100 W half, 220 s the second repeat,
            // and 280 s is past the end, giving 0.
            Assert.Equal(300f, WorkoutMath.TargetAt(f, 160f));
            Assert.Equal(100f, WorkoutMath.TargetAt(f, 190f));
            Assert.Equal(300f, WorkoutMath.TargetAt(f, 220f));
            Assert.Equal(0f, WorkoutMath.TargetAt(f, 280f));
            // With an FTP of 200 W these watts are 50 %, 55 %, 80 %, 100 %, 110 % and 120 % of
            // FTP, and they fall in zones 1 to 6.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, new[] { 100f, 110f, 160f, 200f, 220f, 240f }.Select(w => WorkoutMath.ZoneOf(w, 200f)));
            // Below an hour the clock reads m:ss (280 s → 4:40), and from an hour up h:mm:ss (3665
            // s → 1:01:05).
            Assert.Equal("4:40", WorkoutMath.FmtClock(280));
            Assert.Equal("1:01:05", WorkoutMath.FmtClock(3665));
        }

        [Fact]
        public void Skip_jumps_to_the_next_step_and_intensity_scales_watts_up_and_pace_down_within_50_to_150_percent()
        {
            WorkoutRun.Arm(Trening());
            Assert.Equal(6, WorkoutRun.StepCount);
            Assert.Equal(280, WorkoutRun.TotalSec);
            // Pomin at 20 s jumps to the step boundary at 60 s, recording 40 s skipped. Run time
            // 30 s then maps to plan time 70 s, 10 s into the 100→200 W ramp, which gives 110 W.
            WorkoutRun.Pomin(20f);
            Assert.Equal(40f, WorkoutRun.Skipped);
            Assert.Equal(110f, WorkoutRun.TargetAt(30f), 3);
            WorkoutRun.SetIntensity(1.1f);
            Assert.Equal(110, WorkoutRun.IntensityPct);
            // Intensity 1.1 scales that 110 W to 121 W.
            Assert.Equal(121f, WorkoutRun.TargetAt(30f), 3);

            // Arming again resets intensity to 100 % and leaves no skip behind, since time 0 below
            // reads the first step.
            WorkoutRun.Arm(Trening("run"));
            Assert.Equal(100, WorkoutRun.IntensityPct);
            WorkoutRun.SetIntensity(1.25f);
            // For a run workout, intensity divides the target instead of multiplying it: 150 /
            // 1.25 = 120.
            Assert.Equal(120f, WorkoutRun.TargetAt(0f), 3);
            // Values out of range are clamped to 50 % and 150 %.
            WorkoutRun.SetIntensity(-0.05f);
            Assert.Equal(50, WorkoutRun.IntensityPct);
            WorkoutRun.SetIntensity(1.6f);
            Assert.Equal(150, WorkoutRun.IntensityPct);
        }

        /// <summary>
        /// Arms the FTP plan for protocol p at an FTP of 200 W and samples its target every 0.5 s
        /// up to koniec, as (time, watts) pairs a rider holding each target exactly would produce.
        /// </summary>
        static List<Vector2> Probki(FtpProtocol p, float koniec)
        {
            WorkoutRun.Arm(FtpTest.Plan(p, 200f));
            var l = new List<Vector2>();
            for (float t = 0.5f; t <= koniec; t += 0.5f) l.Add(new Vector2(t, WorkoutRun.TargetAt(t)));
            return l;
        }

        [Fact]
        public void FTP_outcome_figures_and_validity_follow_each_protocol()
        {
            // Each valid ftpW here matches 75 % of best1MinW rounded: 300 → 225, 240 → 180, and
            // 170 × 0.75 = 127.5 → 128.
            FtpOutcome o = FtpTest.Outcome(FtpProtocol.Ramp, Probki(FtpProtocol.Ramp, 659.5f), 659.5f);
            Assert.True(o.valid);
            Assert.Equal((300, 10, 300, 225), (o.best1MinW, o.minutes, o.lastStepW, o.ftpW));
            o = FtpTest.Outcome(FtpProtocol.Lite, Probki(FtpProtocol.Lite, 600f), 600f);
            Assert.Equal((170, 10, 180, 128), (o.best1MinW, o.minutes, o.lastStepW, o.ftpW));
            o = FtpTest.Outcome(FtpProtocol.Ftp20, Probki(FtpProtocol.Ftp20, 840f), 840f);
            Assert.Equal((240, 14, 260, 180), (o.best1MinW, o.minutes, o.lastStepW, o.ftpW));
            // A ramp stopped at 170 s is invalid, with 2 whole minutes counted and an FTP of 0.
            o = FtpTest.Outcome(FtpProtocol.Ramp, Probki(FtpProtocol.Ramp, 170f), 170f);
            Assert.False(o.valid);
            Assert.Equal((2, 0), (o.minutes, o.ftpW));

            // Test20 works from the 20-minute average; 210 W gives 200, which matches 95 % rounded
            // (199.5 → 200). Stopping at 750 s counts 12 minutes and is invalid.
            o = FtpTest.Outcome(FtpProtocol.Test20, Probki(FtpProtocol.Test20, 1200f), 1200f);
            Assert.True(o.valid);
            Assert.Equal((210, 20, 200), (o.avg20W, o.minutes, o.ftpW));
            o = FtpTest.Outcome(FtpProtocol.Test20, Probki(FtpProtocol.Test20, 750f), 750f);
            Assert.False(o.valid);
            Assert.Equal((12, 0), (o.minutes, o.ftpW));
        }

        [Fact]
        public void The_FTP_test_drives_the_targets_and_cools_down_at_75_W_after_it_ends()
        {
            FtpTestRun.Begin(FtpProtocol.Ramp);
            Assert.True(FtpTestRun.Active && WorkoutRun.Active);
            // The targets fit a ramp from 100 W adding 20 W a minute: 250 s is in minute 4, and
            // 100 + 4 × 20 = 180.
            Assert.Equal(100f, WorkoutRun.TargetAt(30f));
            Assert.Equal(180f, WorkoutRun.TargetAt(250f));
            // One sample per second, each exactly at its target.
            for (float t = 1f; t <= 250f; t++) FtpTestRun.Probka(t, WorkoutRun.TargetAt(t));
            FtpOutcome o = FtpTestRun.Zakoncz(250f);
            Assert.Equal(FtpTest.FtpFromBest(o.best1MinW), o.ftpW);
            // After Zakoncz the run goes on with a 75 W cool-down target.
            Assert.Equal(75f, WorkoutRun.TargetAt(260f));
            // A second Zakoncz returns the same outcome object rather than a new one.
            Assert.Same(o, FtpTestRun.Zakoncz(300f));
        }
    }
}
