/*
 * Checks multiplayer and ride-scene behaviour against one shared Serwery fixture. For each test
 * the constructor rebuilds the base scene, points the bridge client at the fixture's bridge,
 * starts a free ride, and waits for the route and the connection. Tests then inject bridge
 * messages or connect a second WebSocket client. They check remote riders on the route and in the
 * HUD list, suit textures from two hosts, speed-camera events, fog along the route profile, the
 * replay show run to the finish, and the dev drive panel run through StartTests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GarvoRia;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace GarvoRia.Tests
{
    /// <summary>
    /// IClassFixture shares one Serwery across all tests in the class, while the constructor and
    /// its scene rebuild run again for each test.
    /// </summary>
    public class ZawodnicyTests : IClassFixture<Serwery>
    {
        readonly Serwery serwery;
        readonly BridgeClient mostek;
        readonly RouteManager rm;
        readonly Transform hud;
        /// <summary>The show's router as the scene builds it, before any ride (the reel mode opens the show from the start).</summary>
        readonly ControllerRouter router;

        public ZawodnicyTests(Serwery serwery)
        {
            this.serwery = serwery;
            Player.Reset();
            ScenaBazowa.Zbuduj();
            router = ControllerRouter.Instance;
            mostek = Object.FindAnyObjectByType<BridgeClient>();
            mostek.url = serwery.BridgeUrl;
            rm = Object.FindAnyObjectByType<RouteManager>();
            // UiFreeRide starts a ride before rm.hud is read and readiness is awaited.
            Object.FindAnyObjectByType<MainMenuController>().UiFreeRide();
            hud = rm.hud.transform;
            Assert.True(Serwery.Czekaj(() => rm.Ready && mostek.Connected));
        }

        [Fact]
        public void Two_riders_on_one_bridge_see_each_other_on_the_route_and_in_the_list()
        {
            // The local name falls back to Zawodnik Ligi when liga.playerName is not stored, and
            // the bridge's world message is matched on it.
            string ja = PlayerPrefs.GetString("liga.playerName", "Zawodnik Ligi");
            using var drugi = new ClientWebSocket();
            drugi.ConnectAsync(new Uri(serwery.BridgeUrl), default).Wait();
            byte[] buf = new byte[65536];
            string odebrane = "";
            // One receive stays pending. Czytaj appends every completed receive to odebrane and
            // starts the next without blocking, then matches against all text gathered so far.
            // This way a message spread over several receives is still found.
            Task<WebSocketReceiveResult> rx = drugi.ReceiveAsync(buf, default);
            string Czytaj(string wzor)
            {
                for (; rx.IsCompleted; rx = drugi.ReceiveAsync(buf, default)) odebrane += Encoding.UTF8.GetString(buf, 0, rx.Result.Count);
                return Regex.Match(odebrane, wzor).Value;
            }
            Assert.True(Serwery.Czekaj(() => Czytaj("\"type\":\"world\".*\"name\":\"" + ja + "\"").Length > 0));

            // The second client announces rider 77, 25 m along the route, at 210 W and 3.1 W/kg,
            // with two riders in total.
            string swiat = "{\"type\":\"world\",\"riders\":[{\"id\":77,\"userId\":5,\"name\":\"DRUGI\",\"d\":25,\"v\":0,\"power\":210,\"wkg\":3.1}],\"total\":2}";
            drugi.SendAsync(Encoding.UTF8.GetBytes(swiat), WebSocketMessageType.Text, true, default).Wait();
            Assert.True(Serwery.Czekaj(() => GameObject.Find("RemoteRider_77") != null));
            Player.Frame();
            rm.CurrentPath.Sample(25f, out Vector3 pos, out _);
            // The remote rider must stand within 3 m of the route point sampled at 25 m.
            Assert.True(Vector3.Distance(pos, GameObject.Find("RemoteRider_77").transform.position) < 3f);
            Transform lista = hud.Find("RidersList");
            // The rider 25 m ahead is listed first with its gap, and the local player second.
            Assert.Equal("1. DRUGI  +25 M", lista.Find("Wiersz1/Label").GetComponent<TMP_Text>().text);
            Assert.Equal("2. " + ja, lista.Find("Wiersz2/Label").GetComponent<TMP_Text>().text);

            lista.Find("Wiersz1").GetComponent<Button>().onClick.Invoke();
            RiderProfilePopup popup = hud.GetComponent<RiderProfilePopup>();
            Assert.True(popup.panel.activeSelf);
            Assert.Equal("DRUGI", popup.nameText.text);
            // The stats text uses a comma as decimal separator, so 3.1 shows as 3,1.
            Assert.StartsWith("210 W · 3,1 W/KG", popup.statsText.text);

            // This game's own message, sent back as another game's rider 25 m ahead: W/kg of its power and weight, its sport, no #id without sign-in.
            int id = Object.FindAnyObjectByType<RemoteRiders>().myId;
            // With power3s 240 and 80 kg, the bridge's world echo must carry wkg 3.00, that is 240
            // / 80.
            mostek.InjectLocal("{\"type\":\"telemetry\",\"t\":1,\"d\":0,\"v\":0,\"power3s\":240,\"kg\":80}");
            Dyscyplina przed = DyscyplinaGry.Aktualna;
            try
            {
                // For each discipline the echo must carry that discipline's sport tag. It is
                // rewritten as rider 77 at 25 m and sent back from the second client. The popup
                // must then show the discipline name and its stats: W/kg for a ride, TEMPO for a
                // run.
                foreach (var (d, sport, info, staty) in new[] { (Dyscyplina.Rower, "ride", "ROWER", "240 W · 3,0 W/KG"), (Dyscyplina.Bieg, "run", "BIEG", "TEMPO") })
                {
                    DyscyplinaGry.UstawTymczasowo(d);
                    // Clearing odebrane makes only messages received after the discipline change
                    // count.
                    odebrane = "";
                    string wzor = "\\{\"type\":\"world\",\"riders\":\\[\\{\"id\":" + id + ",[^}]*\"power\":240,\"wkg\":3.00,[^}]*\"sport\":\"" + sport + "\"}],\"total\":1}";
                    Assert.True(Serwery.Czekaj(() => Czytaj(wzor).Length > 0));
                    // Group 1 keeps everything from after the id up to the d key; the id becomes
                    // 77 and the distance 25.
                    string odbity = Regex.Replace(Czytaj(wzor), "\"id\":\\d+(.*\"d\":)[\\d.]+", "\"id\":77${1}25");
                    drugi.SendAsync(Encoding.UTF8.GetBytes(odbity), WebSocketMessageType.Text, true, default).Wait();
                    Assert.True(Serwery.Czekaj(() => Object.FindAnyObjectByType<RemoteRiders>().Widoczni.Exists(z => z.dane.sport == sport)));
                    lista.Find("Wiersz1").GetComponent<Button>().onClick.Invoke();
                    Assert.Equal(info, popup.infoText.text);
                    Assert.StartsWith(staty, popup.statsText.text);
                }
            }
            finally { DyscyplinaGry.UstawTymczasowo(przed); }
        }

        [Fact]
        public void Nearest_riders_up_to_the_limit_stand_at_their_distances_and_a_suit_from_outside_the_League_is_refused()
        {
            // Starting a listener on port 0 and stopping it again gives a free loopback port for
            // the HttpListener.
            var wolny = new TcpListener(IPAddress.Loopback, 0);
            wolny.Start();
            int port = ((IPEndPoint)wolny.LocalEndpoint).Port;
            wolny.Stop();
            using var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            // Every request gets the same 1×1 PNG. The loop ends when disposing the listener makes
            // GetContext throw one of the two caught exceptions.
            byte[] png = new Texture2D(1, 1).EncodeToPNG();
            Task.Run(() =>
            {
                try { for (;;) { HttpListenerContext c = http.GetContext(); c.Response.OutputStream.Write(png); c.Response.Close(); } }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            });
            // Both hosts resolve to the same local server, so a missing texture for evil.example
            // cannot come from an unreachable host.
            Environment.SetEnvironmentVariable("STANDIN_HOSTS", $"stroje.example=http://127.0.0.1:{port},evil.example=http://127.0.0.1:{port}");
            try
            {
                // With maxRiders 2, only the two nearest of the three riders appear: C at 20 m and
                // A at 40 m, but not B at 300 m.
                Object.FindAnyObjectByType<RemoteRiders>().maxRiders = 2;
                string looks = "{\"type\":\"looks\",\"looks\":[{\"id\":1,\"look\":{\"suit\":\"remote:a\",\"suitUrl\":\"https://stroje.example/a.png\",\"skin\":\"tint:2\",\"helmet\":\"tt\"}},"
                    + "{\"id\":3,\"look\":{\"suit\":\"remote:b\",\"suitUrl\":\"https://evil.example/b.png\",\"skin\":\"tint:1\"}}]}";
                // The looks message has its quotes escaped into the json string of a worldmsg
                // envelope.
                mostek.InjectLocal("{\"type\":\"worldmsg\",\"json\":\"" + looks.Replace("\"", "\\\"") + "\"}");
                mostek.InjectLocal("{\"type\":\"world\",\"riders\":[{\"id\":1,\"name\":\"A\",\"d\":40,\"v\":2},{\"id\":2,\"name\":\"B\",\"d\":300},{\"id\":3,\"name\":\"C\",\"d\":20}]}");
                Assert.Null(GameObject.Find("RemoteRider_2"));
                GameObject a = GameObject.Find("RemoteRider_1"), c = GameObject.Find("RemoteRider_3");
                // Half a second at v = 2 moves rider A from 40 to 41 m, and it must sit laneBase
                // to the right of that route point.
                Player.Frame(0.5f);
                rm.CurrentPath.Sample(41f, out Vector3 pos, out Quaternion rot);
                Assert.True(Vector3.Distance(pos + rot * Vector3.right * rm.rider.laneBase, a.transform.position) < 0.01f);

                Material Stroj(GameObject g) => g.transform.Find("Stroj").GetComponent<SkinnedMeshRenderer>().sharedMaterial;
                Assert.True(Serwery.Czekaj(() => Stroj(a).mainTexture != null));
                // The loaded texture is named after the suit key, and helmet tt selects the
                // Kask_tt mesh.
                Assert.Equal("remote:a", Stroj(a).mainTexture.name);
                Assert.Equal("Kask_tt", a.transform.Find("Postac/Helmet").GetComponent<SkinnedMeshRenderer>().sharedMesh.name);
                // The wait's result is ignored; it only gives C's suit a second to arrive. C must
                // still have no texture, yet its skin tint has changed the head colour from white.
                Serwery.Czekaj(() => false, 1f);
                Assert.Null(Stroj(c).mainTexture);
                Assert.NotEqual(Color.white, c.transform.Find("Postac/Male_Head").GetComponent<SkinnedMeshRenderer>().sharedMaterial.color);

                // A solo ride shows nobody.
                RideOptions.Active.Solo = true;
                mostek.InjectLocal("{\"type\":\"world\",\"riders\":[{\"id\":3,\"name\":\"C\",\"d\":20}]}");
                Player.Frame();
                Assert.Null(GameObject.Find("RemoteRider_3"));

                // After two more frames of 6 s each, rider A is gone as well.
                Player.Frames(2, 6f);
                Assert.Null(GameObject.Find("RemoteRider_1"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("STANDIN_HOSTS", null);
                RideOptions.Active.Solo = false;
            }
        }

        [Fact]
        public void Passing_a_speed_camera_shows_the_riders_speed_on_the_hud()
        {
            GameObject zdarzenie = hud.Find("FotoradarEvent").gameObject;
            // Telemetry at 60 m and 10 m/s; 10 m/s is 36 km/h, and the regex requires a figure
            // from 10 to 99.
            mostek.InjectLocal("{\"type\":\"telemetry\",\"t\":1,\"d\":60,\"v\":10}");
            Assert.True(Serwery.Czekaj(() => zdarzenie.activeSelf));
            Assert.Matches(@"^FOTORADAR · [1-9]\d KM/H", zdarzenie.GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void A_speed_camera_fires_once_per_pass_and_again_on_the_next_pass()
        {
            GameObject zdarzenie = hud.Find("FotoradarEvent").gameObject;
            // Na teleports the rider and runs one frame. The event fires between 85 and 95 m, does
            // not fire again at 110 m on the same pass, and fires once more after going back to 0
            // and past 95 m.
            void Na(float d) { rm.rider.TeleportTo(d); Player.Frame(); }
            Na(85f);
            Assert.False(zdarzenie.activeSelf);
            Na(95f);
            Assert.True(zdarzenie.activeSelf);
            zdarzenie.SetActive(false);
            Na(110f);
            Assert.False(zdarzenie.activeSelf);
            Na(0f);
            Na(95f);
            Assert.True(zdarzenie.activeSelf);
        }

        [Fact]
        public void Fog_follows_the_rider_along_the_route_profile()
        {
            // After 300 frames of 0.1 s, 30 s in all, at 9000 m the fog has reached a start of 10
            // m and an end of 140 m.
            mostek.InjectLocal("{\"type\":\"telemetry\",\"t\":1,\"d\":9000,\"v\":0}");
            Player.Frames(300, 0.1f);
            Assert.Equal(10f, RenderSettings.fogStartDistance, 1);
            Assert.Equal(140f, RenderSettings.fogEndDistance, 1);
        }

        [Fact]
        public void Fog_settles_at_once_between_the_profile_points()
        {
            // With the rider component disabled, ObserverD is set by hand to 2000 m. Settle
            // applies the fog for that point at once, with a start of 105 m and an end of 850 m.
            rm.rider.enabled = false;
            GarvoRiaMgla.ObserverD = 2000f;
            GarvoRiaMgla.Settle();
            Assert.Equal(105f, RenderSettings.fogStartDistance, 3);
            Assert.Equal(850f, RenderSettings.fogEndDistance, 3);
        }

        [Fact]
        public void The_replay_show_rides_its_erg_cycle_from_the_start_line_to_the_finish()
        {
            // The replay file is deleted first so the line count below covers only this run.
            File.Delete(mostek.showReplayPath);
            TelemetryReplay.ShowUrl = "file://" + mostek.showReplayPath;
            router.OpenShowDebug();
            Assert.True(ReelShowState.ReelRideActive());
            float kol = 0f;
            // Steps the reel timeline by 0.05 s until it finishes. Start and finish flags are set
            // in the fake telemetry once the distance passes each line, and the rider is posed
            // from each timeline sample. kol keeps the last wheel angle returned.
            for (float t = 0f; !ReelTimeline.Finished(t); t += 0.05f)
            {
                float d = ReelTimeline.DystansErgRide(t);
                mostek.FakeTelemetry(d, ReelTimeline.WattsAt(t), ReelTimeline.RpmAt(t), d >= ReelTimeline.StartLineM, d >= ReelTimeline.FinishLineM, ReelTimeline.PredkoscErgRide(t));
                if (ReelTimeline.Sample(d, out float yaw, out float lean, out float biodro, out float krok, out float iKrok, out float fCad))
                {
                    var (k, air) = TelemetryReplay.Instance.UstawReel(t, yaw, lean, biodro, krok, iKrok, fCad, d, false);
                    PlayCadEffect.Instance.OnCadence(kol = k, air);
                }
                Player.Frame(0.05f);
            }
            Assert.InRange(rm.rider.VisualDistance, ReelTimeline.FinishLineM, ReelTimeline.FinishLineM + 60f);
            Assert.EndsWith(" M · META", hud.Find("PokazDebug").GetComponent<TMP_Text>().text);
            Assert.InRange(File.ReadAllLines(mostek.showReplayPath).Length, 1199, 1201);
            // wheels[0] must end at the X rotation kol that UstawReel returned last.
            Assert.True(Quaternion.Angle(Quaternion.Euler(kol, 0f, 0f), rm.rider.GetComponent<BikeSync>().wheels[0].localRotation) < 0.1f);

            // The reel mode's own show loop poses the rider: the hips swing.
            new GameObject("GarvoRiaReel").AddComponent<SmokeRunner>().reelMode = true;
            Transform biodra = rm.rider.transform.Find("Postac/Hips");
            var katy = new System.Collections.Generic.HashSet<float>();
            var zegar = System.Diagnostics.Stopwatch.StartNew();
            // Frames run until three distinct hip Z rotations are seen or 60 real seconds pass, as
            // timed by the Stopwatch.
            while (katy.Count < 3 && zegar.Elapsed.TotalSeconds < 60) { Player.Frame(0.05f); katy.Add(biodra.localRotation.z); }
            Assert.True(katy.Count >= 3);
        }

        [Fact]
        public void Dev_flag_shows_the_drive_panel_whose_steps_set_the_speed()
        {
            string shot = Path.Combine(Directory.CreateTempSubdirectory("garvoria-dev").FullName, "dev.png");
            // StartTests.Uruchom runs the game with -garvoria-dev and a script of wait, click,
            // shot and quit commands. The exit code must be 0, and the text dump written beside
            // the screenshot (shot + .txt) is checked.
            var (code, _) = StartTests.Uruchom("wait 2\nclick JazdaBezLogowania\nclick DevDriveToggle\nclick DevPlus\nclick DevPlus\nclick DevPlus\nwait 4\nshot " + shot + "\nquit\n", "-garvoria-dev");
            Assert.Equal(0, code);
            string widac = File.ReadAllText(shot + ".txt");
            Assert.Contains("GearPanel/DevDriveToggle/Label: [X] DEV DRIVE", widac);
            // After three DevPlus clicks the panel shows GAZ 30 % and a two-digit speed with a
            // comma decimal.
            Assert.Matches(@"GearPanel/DevGaz: GAZ 30% · [1-9]\d,\d KM/H", widac);
        }
    }
}
