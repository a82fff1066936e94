/*
 * Tests CameraRig in scenes built by TrasyTests.Scena. Key presses C and 1 to 5 must raise
 * OnModeChanged, and the HUD must show the mode name briefly. The scroll wheel must change the
 * follow distance, but not over UI and not in POV. The camera must keep its place around a moving
 * rider in each mode. Flyover must hang above the route and cut to a new spot. The Kamera helper
 * fetches the rig from the main camera and checks that it is the same object RouteManager holds.
 * NadTrasa decides whether a position is above the route.
 */
using System.Collections.Generic;
using GarvoRia;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace GarvoRia.Tests
{
    public class CameraRigTests
    {
        private static CameraRig Kamera(RouteManager rm)
        {
            // The rig must live on the camera that KameraSwiata.Glowna() returns, and it must be
            // the same instance as rm.cameraRig.
            CameraRig rig = KameraSwiata.Glowna().GetComponent<CameraRig>();
            Assert.Same(rm.cameraRig, rig);
            return rig;
        }

        [Fact]
        public void KlawiszeCI1do5WybierajaTrybyIZglaszajaZmiane()
        {
            CameraRig rig = Kamera(TrasyTests.Scena(0));
            var zmiany = new List<CameraRig.Mode>();
            rig.OnModeChanged += m => zmiany.Add(m);
            Assert.Equal(CameraRig.Mode.Bliska, rig.mode);

            // Each of the seven presses gets two frames and must add exactly one entry to zmiany,
            // in order. Starting from Bliska, the two "c" presses give POV then Bliska.
            foreach (string k in new[] { "c", "c", "2", "1", "3", "4", "5" })
            {
                StandInInput.PressKey(k);
                Player.Frames(2);
            }
            Assert.Equal(new[] { CameraRig.Mode.POV, CameraRig.Mode.Bliska, CameraRig.Mode.POV, CameraRig.Mode.Bliska,
                CameraRig.Mode.POV, CameraRig.Mode.Bliska, CameraRig.Mode.Bliska }, zmiany);
        }

        [Fact]
        public void NazwaTrybuKameryPokazujeSieNaHudzieIZnika()
        {
            Kamera(TrasyTests.Scena(0));
            Object.FindAnyObjectByType<MainMenuController>().UiFreeRide();
            // In this test setup, CaptureScreenshot also writes a text dump of visible UI text to
            // shot + ".txt", which the asserts read.
            string shot = System.IO.Path.Combine(System.IO.Directory.CreateTempSubdirectory("garvoria-kamera").FullName, "a.png");
            StandInInput.PressKey("c");
            Player.Frames(2);
            ScreenCapture.CaptureScreenshot(shot);
            Assert.Contains("HudCanvas/CameraModeLabel/Label: KAMERA: POV", System.IO.File.ReadAllText(shot + ".txt"));

            // After 2.5 s the mode label has disappeared again, so no "KAMERA:" text is left.
            Player.RunFor(2.5f);
            ScreenCapture.CaptureScreenshot(shot);
            Assert.DoesNotContain("KAMERA:", System.IO.File.ReadAllText(shot + ".txt"));
        }

        [Fact]
        public void ScrollZmieniaDystansPozaPovIPozaUi()
        {
            RouteManager rm = TrasyTests.Scena(1);
            Object.FindAnyObjectByType<MainMenuController>().UiFreeRide();
            CameraRig rig = Kamera(rm);
            Transform rider = rm.rider.transform;
            // Two seconds let the camera settle behind the rider before the baseline distance is
            // taken.
            Player.RunFor(2f);
            float d0 = Vector3.Distance(rig.transform.position, rider.position);

            // Scroll w dół oddala kamerę (o 10 % dystansu na ząbek).
            StandInInput.Scroll(-1f);
            Player.RunFor(2f);
            float d1 = Vector3.Distance(rig.transform.position, rider.position);
            // One notch down must push the camera at least 0.1 further from the rider than d0.
            Assert.True(d1 > d0 + 0.1f, d0 + " -> " + d1);

            // Nad UI scroll nie rusza kamery.
            var panel = new GameObject("Panel", typeof(RectTransform), typeof(Image));
            // A full-stretch Image on MenuCanvas covers the whole screen. The mouse is moved to
            // the centre (960, 540), so the pointer is over UI.
            panel.transform.SetParent(GameObject.Find("MenuCanvas").transform, false);
            var rt = (RectTransform)panel.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            StandInInput.MouseMove(new Vector2(960f, 540f));
            Player.Frame();
            StandInInput.Scroll(-1f);
            Player.RunFor(2f);
            // The distance must stay d1 to two decimals while scrolling over the panel.
            Assert.Equal(d1, Vector3.Distance(rig.transform.position, rider.position), 2);
            // The panel is removed and a frame run, so that the key press below is not blocked by
            // it.
            Object.Destroy(panel);
            Player.Frame();

            // W POV kamera zostaje w oczach zawodnika.
            StandInInput.PressKey("2");
            Player.Frames(2);
            // The eye point is povOffset taken in the rider's local space; scrolling in POV must
            // not move the camera off it.
            Vector3 oczy = rider.TransformPoint(rig.povOffset);
            Assert.True(Vector3.Distance(oczy, rig.transform.position) < 0.01f);
            StandInInput.Scroll(-1f);
            Player.Frames(2);
            Assert.True(Vector3.Distance(oczy, rig.transform.position) < 0.01f);
        }

        [Fact]
        public void KameraJedzieZaZawodnikiemWKazdymTrybie()
        {
            RouteManager rm = TrasyTests.Scena(3);
            CameraRig rig = Kamera(rm);
            RiderController rider = rm.rider;
            // Dev drive at throttle 70 moves the rider; in each mode the rider must cover more
            // than 15 units of VisualDistance in 3 s.
            rider.SetDevDrive(true);
            rider.SetDevThrottle(70);
            foreach (CameraRig.Mode m in new[] { CameraRig.Mode.Bliska, CameraRig.Mode.POV, CameraRig.Mode.Bok })
            {
                rig.SetMode(m);
                float start = rider.VisualDistance;
                Player.RunFor(3f);
                Assert.True(rider.VisualDistance - start > 15f);
                // The camera is measured in the rider's frame. Bliska must be behind (z below -1)
                // within 6 units, Bok must have x below -2.5 within 4 units, and POV must sit on
                // povOffset.
                Vector3 lokalnie = rider.transform.InverseTransformPoint(rig.transform.position);
                if (m == CameraRig.Mode.Bliska) Assert.True(lokalnie.z < -1f && lokalnie.magnitude < 6f, m + " " + lokalnie);
                if (m == CameraRig.Mode.POV) Assert.True(Vector3.Distance(lokalnie, rig.povOffset) < 0.01f, m + " " + lokalnie);
                if (m == CameraRig.Mode.Bok) Assert.True(lokalnie.x < -2.5f && lokalnie.magnitude < 4f, m + " " + lokalnie);
            }
        }

        [Fact]
        public void FlyoverLeciNadTrasaICinaDoNowegoMiejsca()
        {
            RouteManager rm = TrasyTests.Scena(1);
            CameraRig rig = Kamera(rm);
            RoadPath path = rm.CurrentPath;
            // A fixed seed makes the random flyover spots repeat from run to run.
            Random.InitState(7);
            rig.SetMode(CameraRig.Mode.Flyover);
            Player.Frame();
            Vector3 p0 = rig.transform.position;
            Assert.True(NadTrasa(path, p0));
            // A dot product above 0.99 with Vector3.down means the camera looks almost straight
            // down.
            Assert.True(Vector3.Dot(rig.transform.forward, Vector3.down) > 0.99f);

            // Half a second before flyCutEvery, the camera has drifted 50 to 1000 units but is
            // still above the route. One second later the cut has passed, and the camera jumps
            // more than 30 units.
            Player.RunFor(rig.flyCutEvery - 0.5f);
            Vector3 przed = rig.transform.position;
            Assert.True(NadTrasa(path, przed));
            Assert.InRange(Vector3.Distance(p0, przed), 50f, 1000f);
            Player.RunFor(1f);
            Vector3 po = rig.transform.position;
            Assert.True(NadTrasa(path, po));
            Assert.True(Vector3.Distance(przed, po) > 30f, "bez cięcia: " + Vector3.Distance(przed, po));
        }

        /// <summary>Kamera wisi pionowo nad jakimś punktem trasy.</summary>
        private static bool NadTrasa(RoadPath path, Vector3 kamera)
        {
            // Samples the path every 2 units, so a 100-unit route is checked at 0, 2, … 98. The
            // result is true when one sample is within 3 units horizontally and more than 3 units
            // below the camera.
            for (float d = 0f; d < path.TotalLength; d += 2f)
            {
                Vector3 p = path.SamplePos(d);
                if (new Vector2(p.x - kamera.x, p.z - kamera.z).magnitude < 3f && kamera.y > p.y + 3f) return true;
            }
            return false;
        }
    }
}
