/*
 * Checks the ride-option rules: a League config is sanitized and then clamps a requested ride
 * state, a recorded ghost track is accepted only if it covers the start and the run-up, and NPC
 * group riding rotates its front rider on a timer or when asked. The first test feeds the same
 * state through an ordered config and through one with every option turned off. The group test
 * drives the base scene frame by frame and reads NpcRiders' dev counters.
 */
using GarvoRia;
using UnityEngine;
using UnityEngine.StandIn;
using System.Linq;
using Xunit;
using Object = UnityEngine.Object;

namespace GarvoRia.Tests
{
    public class RideOptsRulesTests
    {
        [Fact]
        public void Clamp_trzyma_opcje_w_konfiguracji_Ligi()
        {
            // Reversed bounds come out ordered, 120/30 becoming 30/120, and an on-flag of 7
            // becomes 1. The CdA pair 0.9/0.3 ends as 0.3/0.6, so its upper bound is also capped.
            var cfg = new RideOptions.Konfig { ro_diff_min = 120, ro_diff_max = 30, ro_cda_on = 7, ro_cda_min = 0.9, ro_cda_max = 0.3, ro_ghost_on = 0 }.Sanitized();
            Assert.Equal((30, 120, 1), (cfg.ro_diff_min, cfg.ro_diff_max, cfg.ro_cda_on));
            Assert.Equal((0.3, 0.6), (cfg.ro_cda_min, cfg.ro_cda_max));
            // Each request is out of range: 150 % is cut to 120, CdA 0.2 is raised to 0.3, the
            // ghost (Duch) is dropped because ro_ghost_on is 0, 40 riders fall to MaxGrupa, gear 5
            // falls to 2, and six routes are cut to five.
            var o = RideOpts.Clamp(new RideOptsState
            {
                DiffPct = 150, Cda = 0.2, Bots = RideBots.Duch, GhostRide = "x", GroupN = 40, GearFast = 5,
                Trasy = new[] { "a", "b", "c", "d", "e", "f" },
            }, cfg);
            Assert.Equal((120, 0.3, RideBots.None, RideOpts.MaxGrupa, 2, 5), (o.DiffPct, o.Cda, o.Bots, o.GroupN, o.GearFast, o.Trasy.Length));

            // With the features off, Clamp resets each one to its neutral value rather than just
            // bounding it: no bots, 100 %, the rider's own CdA, ERG on, segments on, no solo, no
            // fast gears and an empty route list.
            var off = new RideOptions.Konfig { ro_bots_on = 0, ro_diff_on = 0, ro_kilka_on = 0, ro_erg_on = 0, ro_seg_on = 0, ro_solo_on = 0, ro_gearfast_on = 0 };
            o = RideOpts.Clamp(new RideOptsState { Bots = RideBots.Grupa, DiffPct = 40, Cda = 0.27, Erg = false, SegsOff = true, Solo = true, GearFast = 2, Trasy = new[] { "a", "b" } }, off);
            Assert.Equal((RideBots.None, 100, RideOpts.OwnCda, true, false, false, 0, 0),
                (o.Bots, o.DiffPct, o.Cda, o.Erg, o.SegsOff, o.Solo, o.GearFast, o.Trasy.Length));
            Assert.True(o.StandardCda);
        }

        [Fact]
        public void Duszek_jest_gdy_slad_obejmuje_start_i_rozbieg()
        {
            // Times 0/10/20 s against distances 0/100/200 m, starting 1000 m along the route. So
            // 1050 m aligns at 5 s, and 15 s maps to 1150 m.
            var g = GhostTrack.From(new[] { 0f, 10f, 20f }, new[] { 0f, 100f, 200f }, null, 1000);
            Assert.True(g.Align(1050f, 5000f, 100f, out float t0));
            Assert.Equal(5f, t0, 3);
            Assert.Equal(1150f, g.DistAt(15f), 3);
            // The trace ends at 1200 m. A start at 1150 m plus a 100 m run-up needs 1250 m and
            // fails, but it passes once the finish at 1190 m comes first. A start at 500 m lies
            // before the trace.
            Assert.False(g.Align(1150f, 5000f, 100f, out _));
            Assert.True(g.Align(1150f, 1190f, 100f, out _));
            Assert.False(g.Align(500f, 5000f, 100f, out _));
            Assert.Equal(RideBots.None, new RideOptsState { Bots = RideBots.Duszek }.EffectiveBots);

            // With no bridge, the list request ends in Error at once, and the route name is stored
            // lower-cased.
            RideGhosts.RequestList(null, "Wulkan");
            Assert.Equal((RideGhosts.ListState.Error, "wulkan"), (RideGhosts.State, RideGhosts.Route));
        }

        [Fact]
        public void Grupa_zmienia_czolo_co_30_s_i_na_prosbe()
        {
            Player.Reset();
            ScenaBazowa.Zbuduj();
            var rm = Object.FindAnyObjectByType<RouteManager>();
            while (!rm.Ready) Player.Frame();
            // Four NPCs in group mode. Fifty 0.5 s frames reach 25 s, short of the 30 s rotation,
            // so no change has happened yet.
            NpcRiders.SetRideMode(RideBots.Group, 4, 75.0, 0f);
            for (int i = 0; i < 50; i++) Player.Frame(0.5f);
            Assert.Equal(0, NpcRiders.DevChanges);
            Assert.Equal(4, rm.npcs.FillShared(out var snap));
            // The riders sit two by two, at depths 2 and 4.
            Assert.Equal(new[] { 2f, 2f, 4f, 4f }, new[] { snap[0].d, snap[1].d, snap[2].d, snap[3].d }.OrderBy(d => d));
            Assert.Equal(-0.6f, RiderController.PacelineOffset);
            // Six more seconds pass 30 s. The new front rider is crossing between the rows while
            // the change runs, and it is finished, with NaN, six seconds later.
            for (int i = 0; i < 12; i++) Player.Frame(0.5f);
            Assert.Equal(1, NpcRiders.DevChanges);
            Assert.InRange(NpcRiders.DevFrontCross, 2f, 4f);
            for (int i = 0; i < 12; i++) Player.Frame(0.5f);
            Assert.True(float.IsNaN(NpcRiders.DevFrontCross));
            // A belt request forces a change on the very next frame instead of waiting another 30
            // s.
            NpcRiders.DevBeltRequest = 0.35;
            Player.Frame(0.5f);
            Assert.Equal(2, NpcRiders.DevChanges);
        }
    }
}
