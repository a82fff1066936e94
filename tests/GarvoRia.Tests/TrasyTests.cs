using GarvoRia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GarvoRia.Tests
{
    public class TrasyTests
    {
        /// <summary>Scena bazowa jak w programie; zwraca RouteManager po wczytaniu trasy idx.</summary>
        internal static RouteManager Scena(int idx)
        {
            // Reset comes first so each test starts from an empty scene.
            Player.Reset();
            ScenaBazowa.Zbuduj();
            RouteManager rm = Object.FindAnyObjectByType<RouteManager>();
            rm.Select(idx);
            // Ten frames at most; the assertion below fails if the route is still not ready.
            for (int f = 0; f < 10 && !rm.Ready; f++) Player.Frame();
            Assert.True(rm.Ready);
            return rm;
        }

        [Fact]
        public void KazdaTrasaWczytujeSieZZawodnikiemIKameraNaNiej()
        {
            RouteManager rm = Scena(0);
            RouteCatalog katalog = rm.GetComponent<RouteCatalog>();
            // This order fixes the indices the other tests use: 0 wulkan, 1 malbork, 2 bydgoszcz,
            // 3 sierakow.
            Assert.Equal(new[] { "wulkan", "malbork", "bydgoszcz", "sierakow" }, rm.routeIds);
            for (int i = 0; i < rm.routeIds.Length; i++)
            {
                rm.Select(i);
                // Ready drops right after Select, even on the first pass, where index 0 is already
                // loaded, so selecting the same route again still reloads it.
                Assert.False(rm.Ready);
                for (int f = 0; f < 10 && !rm.Ready; f++) Player.Frame();
                RoadPath path = rm.CurrentPath;
                Assert.True(rm.Ready);
                Assert.Equal(i, rm.Selected);
                // The rider and the camera rig must share the very path instance just loaded, not
                // a copy.
                Assert.Same(path, rm.rider.path);
                Assert.Same(path, rm.cameraRig.path);
                Assert.Same(rm.rider.transform, rm.cameraRig.target);
                Assert.Equal(TrasaDane.Wczytaj(rm.routeIds[i]).slopeGain, rm.cameraRig.slopeGain);
                Assert.Equal(rm.routeIds[i], path.name);
                Assert.True(path.TotalLength > 1f);
                // The rider is placed within 3 units of the path's start.
                Assert.True(Vector3.Distance(rm.rider.transform.position, path.SamplePos(0f)) < 3f);
                // Samples every 100 m of the path and requires each point to stay within 20000
                // units in x and z.
                for (float d = 0f; d < path.TotalLength; d += 100f)
                {
                    Vector3 p = path.SamplePos(d);
                    Assert.True(Mathf.Abs(p.x) < 20000f && Mathf.Abs(p.z) < 20000f);
                }
                RouteEntry e = katalog.entries[i];
                Assert.Equal(i, e.routeIndex);
                Assert.Equal(rm.routeNames[i], e.name);
                Assert.True(e.HasMap);
                // The catalogue length is the path length in kilometres to two decimals, e.g.
                // 12000 m gives 12.00 km.
                Assert.Equal(path.TotalLength / 1000f, e.km, 2);
                Assert.True(e.elevM > 0f && e.maxGradePct > 0f);
            }
            // The loop ends on the last route, index 3.
            Assert.Equal("sierakow", rm.SelectedId);
            // Postać zawodnika: kości dla Animatora i głowa podmieniona na uśmiech.
            Animator anim = rm.rider.GetComponentInChildren<Animator>();
            Assert.NotNull(anim.GetBoneTransform(HumanBodyBones.Chest));
            Assert.Equal("Male_Head_usmiech", rm.rider.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.name);
            // Each Select saves its index, so 3 remains stored after the loop.
            Assert.Equal(3, PlayerPrefs.GetInt(RouteManager.KluczTrasy, 0));
        }

        [Fact]
        public void ScenaWybieraZapamietanaTrase()
        {
            Player.Reset();
            // Set before the scene is built so the scene picks route 2, bydgoszcz, without a
            // Select call.
            PlayerPrefs.SetInt(RouteManager.KluczTrasy, 2);
            ScenaBazowa.Zbuduj();
            RouteManager rm = Object.FindAnyObjectByType<RouteManager>();
            Player.Frames(3);
            Assert.True(rm.Ready);
            Assert.Equal("bydgoszcz", rm.SelectedId);
            PlayerPrefs.DeleteKey(RouteManager.KluczTrasy);
        }

        [Fact]
        public void PetlaZawijaOdlegloscAZwyklaTrasaJaPrzycina()
        {
            RouteManager rm = Scena(1);
            RoadPath petla = rm.CurrentPath;
            // Malbork, index 1, is a loop.
            Assert.True(petla.loop);
            // On a loop, a point one full length further on is the same point.
            Assert.True(Vector3.Distance(petla.SamplePos(120f), petla.SamplePos(petla.TotalLength + 120f)) < 0.05f);
            // Wrap removes whole laps: 2 × length + 120 comes back to 120 (checked to one
            // decimal).
            Assert.Equal(120f, petla.Wrap(petla.TotalLength * 2f + 120f), 1);

            rm.Select(rm.IndexOf("wulkan"));
            Player.Frames(2);
            RoadPath trasa = rm.CurrentPath;
            Assert.False(trasa.loop);
            // Off a loop, distances past the end clamp to the end point and negative ones to the
            // start.
            Assert.Equal(trasa.SamplePos(trasa.TotalLength), trasa.SamplePos(trasa.TotalLength + 500f));
            Assert.Equal(trasa.SamplePos(0f), trasa.SamplePos(-50f));
        }

        [Fact]
        public void DevDriveJedzieZGazemIStajeBezGazu()
        {
            RouteManager rm = Scena(1);
            RiderController rider = rm.rider;
            // The first wheel's rotation is sampled to prove the wheels turn.
            Transform kolo = rider.GetComponent<BikeSync>().wheels[0];
            rider.SetDevDrive(true);
            rider.SetDevThrottle(60);
            Player.RunFor(8f);
            float d1 = rider.VisualDistance, v1 = rider.SmoothSpeed;
            Assert.True(d1 > 50f, "przejechane " + d1);
            // SmoothSpeed is in m/s; × 3.6 gives km/h, e.g. 8 m/s is 28.8 km/h, inside 25–38.
            Assert.InRange(v1 * 3.6f, 25f, 38f);
            Quaternion q = kolo.localRotation;
            Player.Frame();
            // A single frame must turn the wheel by more than 5 degrees.
            Assert.True(Quaternion.Angle(q, kolo.localRotation) > 5f);
            Vector3 naOsi = rm.CurrentPath.SamplePos(rider.VisualDistance);
            // Only the horizontal distance to the path point at VisualDistance is compared, as y
            // is zeroed on both sides.
            Assert.True(Vector3.Distance(new Vector3(naOsi.x, 0f, naOsi.z), new Vector3(rider.transform.position.x, 0f, rider.transform.position.z)) < 3f);

            // With the throttle at 0, speed must fall below 2 km/h within 3 s of game time,
            // coasting less than 25 m.
            rider.SetDevThrottle(0);
            Player.RunFor(3f);
            Assert.True(rider.SmoothSpeed * 3.6f < 2f);
            Assert.True(rider.VisualDistance - d1 < 25f);
            rider.SetDevDrive(false);
            Assert.False(rider.DevDrive);
        }

        [Fact]
        public void NaPodjezdzieTenSamGazDajeMniejszaPredkosc()
        {
            RouteManager rm = Scena(0);
            RiderController rider = rm.rider;
            rider.SetDevDrive(true);
            rider.SetDevThrottle(60);
            // At 7000 m on wulkan the grade over the next stretch is above 3 %.
            rider.TeleportTo(7000f);
            Assert.True(rider.GradeAheadPct(10f, 10f) > 3f);
            Player.RunFor(4f);
            float podjazd = rider.SmoothSpeed;

            rm.Select(rm.IndexOf("malbork"));
            Player.Frames(2);
            rider.SetDevThrottle(60);
            Player.RunFor(4f);
            // The climbing speed must be under 60 % of the speed malbork gives for the same
            // throttle.
            Assert.True(podjazd < rider.SmoothSpeed * 0.6f, podjazd + " vs " + rider.SmoothSpeed);
        }

        [Fact]
        public void WylaczonyZawodnikStoiAKolaKreciOverrideSpeed()
        {
            RiderController rider = Scena(2).rider;
            rider.SetDevDrive(true);
            rider.SetDevThrottle(80);
            // With the rider disabled, the position must not change, while BikeSync's override
            // speed alone still turns the wheels.
            rider.enabled = false;
            BikeSync bike = rider.GetComponent<BikeSync>();
            bike.overrideSpeed = 5f;
            Vector3 pos = rider.transform.position;
            Quaternion q = bike.wheels[0].localRotation;
            Player.Frame();
            Assert.Equal(pos, rider.transform.position);
            Assert.True(Quaternion.Angle(q, bike.wheels[0].localRotation) > 5f);
        }

        [Fact]
        public void BezDevDriveZawodnikJedzieZaTelemetriaMostka()
        {
            RouteManager rm = Scena(0);
            RiderController rider = rm.rider;
            BridgeClient mostek = Object.FindAnyObjectByType<BridgeClient>();
            // Telemetry reports 400 m at 8 m/s; the expected range after 120 frames starts above
            // 400, so the displayed distance moves on past the last reported value.
            mostek.InjectLocal("{\"type\":\"telemetry\",\"d\":400,\"v\":8,\"cadence\":90}");
            Player.Frames(120);
            Assert.InRange(rider.VisualDistance, 412f, 420f);
            Assert.InRange(rider.SmoothSpeed, 7f, 8f);
            // Bliski rozjazd jest doganiany płynnie, bez skoku.
            float przed = rider.VisualDistance;
            mostek.InjectLocal("{\"type\":\"telemetry\",\"d\":440,\"v\":8,\"cadence\":90}");
            Player.Frame();
            // A 40 m jump ahead in the report moves the rider at most 1 m in the next frame.
            Assert.InRange(rider.VisualDistance, przed, przed + 1f);
            Player.Frames(300);
            // After 300 more frames the rider has caught up and runs past 440 m, within 475–482 m.
            Assert.InRange(rider.VisualDistance, 475f, 482f);
        }
    }
}
