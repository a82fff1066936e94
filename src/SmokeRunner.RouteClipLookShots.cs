/*
 * Scripted capture runs that drive the built game and then quit with exit code 0, or 1 when a
 * required scene object is missing. ShotRoutine opens the route browser, logs what a click on the
 * first cycle tile would hit, and saves two screenshots. ClipRoutine finds the steepest kilometre
 * of a route and writes it out as numbered PNG frames at a fixed capture framerate.
 * LookShotRoutine feeds look and world messages through BridgeClient.InjectLocal so that fake
 * riders appear, then hides every canvas and saves one screenshot. The static helpers build JSON
 * message strings and place cameras along a RoadPath.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace GarvoRia
{
    /// <summary>
    /// Narzędzie demo-buildu: samoczynnie otwiera wybór trasy i robi zrzuty ekranu
    /// do Application.persistentDataPath/shot-*.png, po czym kończy proces.
    /// </summary>
    public partial class SmokeRunner : MonoBehaviour
    {
        [HideInInspector] public string pasShotRoute = "bydgoszcz";

        [HideInInspector] public string shotVariant = "";

        [HideInInspector] public string fpsRouteId = "";
        [HideInInspector] public List<float> fpsKm = new List<float>();

        [HideInInspector] public string cornerRouteId = "sierakow";
        [HideInInspector] public float cornerKm0 = 12.30f;
        [HideInInspector] public float cornerKm1 = 12.62f;
        [HideInInspector] public int cornerThrottle = 20;

        [HideInInspector] public float tourKm0 = -1;
        [HideInInspector] public float tourKm1 = -1;
        [HideInInspector] public string tourLookAt = "";

        /// <summary>
        /// Index into rm.routeIds; ClipRoutine clamps it to the valid range.
        /// </summary>
        [HideInInspector] public int clipRoute = 4;

        [HideInInspector] public string reelRouteId = "bydgoszcz";
        [HideInInspector] public string reelSport = "";
        [HideInInspector] public float reelV = 3.0f;
        [HideInInspector] public List<string> reelSegs = new List<string>();
        [HideInInspector] public float reelWatts = 240f;
        [HideInInspector] public int reelW = 1920, reelH = 1080;

        [HideInInspector] public string svRouteId = "bydgoszcz";
        [HideInInspector] public string svFile = "";
        readonly List<(string nazwa, Texture2D tekstura)> reelTexy = new List<(string, Texture2D)>();

        System.Collections.IEnumerator ShotRoutine()
        {
            yield return new WaitForSeconds(3.0f);
            // Including inactive objects lets a browser whose GameObject is switched off still be
            // found; it is then activated before the first screenshot.
            RouteBrowser br = FindFirstObjectByType<RouteBrowser>(FindObjectsInactive.Include);
            if (br == null) { Debug.LogError("[smoke] brak RouteBrowser w scenie"); Application.Quit(1); yield break; }
            br.gameObject.SetActive(true);
            Debug.Log("[smoke] panel wyboru trasy otwarty");
            yield return new WaitForSeconds(1.5f);
            // Runs before the first screenshot, so the log shows what sits over the first cycle
            // tile in the layout being captured.
            DiagKlik();
            string p1 = System.IO.Path.Combine(Application.persistentDataPath, "shot-cykle.png");
            ScreenCapture.CaptureScreenshot(p1);
            Debug.Log("[smoke] zrzut 1: " + p1);
            yield return new WaitForSeconds(2.0f);
            // ico is the first cycle with at least one playable entry, meaning routeIndex >= 0 and
            // not disabled by RouteGate. It stays 0 when there is no catalog or no cycle
            // qualifies. Example: if cycle 0 holds only entries with routeIndex -1 and cycle 1 has
            // an enabled route, ico becomes 1.
            int ico = 0;
            if (br.catalog != null)
            {
                List<string> cykle = br.catalog.Cycles();
                for (int c = 0; c < cykle.Count; c++)
                {
                    bool grywalne = false;
                    foreach (RouteEntry wp in br.catalog.InCycle(cykle[c]))
                    {
                        if (wp.routeIndex >= 0 && !RouteGate.IsDisabled(wp.routeId)) { grywalne = true; break; }
                    }
                    if (grywalne) { ico = c; break; }
                }
            }
            br.OpenCycle(ico);
            yield return new WaitForSeconds(1.5f);
            string p2 = System.IO.Path.Combine(Application.persistentDataPath, "shot-szczegoly.png");
            ScreenCapture.CaptureScreenshot(p2);
            Debug.Log("[smoke] zrzut 2: " + p2);
            yield return new WaitForSeconds(2.5f);
            Application.Quit(0);
        }

        /// <summary>
        /// Finds the active cycle tile with index 0 and projects its centre to screen space. It
        /// then runs an EventSystem raycast from that point and logs the top six hits. An error is
        /// logged when the topmost hit is a different GameObject. A hit on a child of the tile also
        /// counts as different, because the comparison is by exact GameObject.
        /// </summary>
        static void DiagKlik()
        {
            if (EventSystem.current == null) { Debug.LogError("[trasy-diag] BRAK EventSystem — zaden klik w UI nie zadziala"); return; }
            RouteClick cel = null;
            foreach (RouteClick click in UnityEngine.Object.FindObjectsByType<RouteClick>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (click.isCycle && click.index == 0 && click.gameObject.activeInHierarchy) { cel = click; break; }
            }
            if (cel == null) { Debug.LogError("[trasy-diag] nie znalazlem aktywnego kafla cyklu"); return; }
            RectTransform rt = cel.GetComponent<RectTransform>();
            Vector3 swiat = rt.TransformPoint(rt.rect.center);
            Canvas canvas = cel.GetComponentInParent<Canvas>();
            // WorldToScreenPoint takes a null camera for ScreenSpaceOverlay canvases and the
            // canvas's worldCamera otherwise.
            Vector2 ekran = RectTransformUtility.WorldToScreenPoint(canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null, swiat);
            var dane = new PointerEventData(EventSystem.current) { position = ekran };
            var trafienia = new List<RaycastResult>();
            EventSystem.current.RaycastAll(dane, trafienia);
            Debug.Log($"[trasy-diag] kafel '{cel.name}' srodek na ekranie {ekran}, trafien: {trafienia.Count}");
            for (int i = 0; i < trafienia.Count && i < 6; i++)
                Debug.Log($"[trasy-diag]   {i}: {Sciezka(trafienia[i].gameObject)}");
            if (trafienia.Count > 0 && trafienia[0].gameObject != cel.gameObject)
                Debug.LogError($"[trasy-diag] KLIK PRZECHWYTUJE '{trafienia[0].gameObject.name}', nie kafel!");
        }

        /// <summary>
        /// Builds the root-first hierarchy path by prepending each parent's name, e.g.
        /// "Canvas/Panel/Tile".
        /// </summary>
        static string Sciezka(GameObject go)
        {
            string s = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) s = t.name + "/" + s;
            return s;
        }

        static void Fail(string msg)
        {
            Debug.LogError("[smoke] " + msg);
            Application.Quit(1);
        }

        class ReelRival { public int id; public string name, suit; public float dd, dv, wkg; public bool run, kobieta = false; }

        /// <summary>
        /// The distance is wrapped to the path before asking lanePass for a lane. Without a
        /// lanePass, the rider's laneBase is returned unchanged.
        /// </summary>
        static float LaneAt(float dd, RouteManager rm, RoadPath path, RiderController rider)
        {
            var lp = rm.lanePass;
            return lp != null ? lp.Lane(path.Wrap(dd), rider.laneBase) : rider.laneBase;
        }

        /// <summary>
        /// pace is read as seconds per kilometre: a pace of 300 gives v "3.333". Both d and rd are
        /// t*2.6, so t=100 gives "260". The caller's CultureInfo decides the decimal separator in
        /// the JSON numbers.
        /// </summary>
        static string RunTelemetryJson(float t, float pace, CultureInfo ci)
        {
            return "{\"type\":\"telemetry\",\"sport\":\"run\",\"power\":0,\"power3s\":0,\"cadence\":0,\"spm\":168,\"hr\":151,"
               + "\"v\":" + (1000f / pace).ToString("0.###", ci) + ",\"d\":" + (t * 2.6f).ToString("0.#", ci) + ",\"rd\":" + (t * 2.6f).ToString("0.#", ci)
               + ",\"t\":" + t.ToString("0.0#", ci) + ",\"paused\":false,\"pauseReason\":\"\",\"finished\":false,\"progress\":0.2,\"kg\":78,\"grade\":0,\"powerAge\":40}";
        }

        static bool IsRunIntervals(WorkoutDef d) { return d.id == "bieg_interwaly_1min"; }

        /// <summary>
        /// Item3 holds distance offsets, one per fake rider. When Item4 is true, riders sit past
        /// path.TotalLength at 6.1 m/s; otherwise they sit around dMe at speed v. Example: offsets
        /// [-5, 10], Item4 false, dMe 100 gives d 95.0 and 110.0 with "total":3, since the total
        /// also counts the local rider.
        /// </summary>
        static string WorldJson(float dMe, RoadPath path, (string, float, float[], bool) scena, float v, CultureInfo ic)
        {
            string fakeRiders = "{\"type\":\"world\",\"riders\":[";
            for (int i = 0; i < scena.Item3.Length; i++)
            {
                float dr = (scena.Item4 ? path.TotalLength : dMe) + scena.Item3[i];
                float vr = scena.Item4 ? 6.1f : v;
                if (i > 0) fakeRiders += ",";
                fakeRiders += "{\"id\":" + (700 + i) + ",\"userId\":" + (9101 + i * 37) + ",\"name\":\"RYWAL " + (i + 1) + "\","
                    + "\"d\":" + dr.ToString("F1", ic) + ",\"v\":" + vr.ToString("F2", ic)
                    + ",\"power\":190,\"wkg\":2.5,\"cadence\":88}";
            }
            fakeRiders += "],\"total\":" + (scena.Item3.Length + 1) + "}";
            return fakeRiders;
        }

        /// <summary>
        /// Any v &gt; 0 reports power 190, cadence 88 and not paused. A v of zero or less reports
        /// power 0, cadence -1 and paused true.
        /// </summary>
        static string TelemetryJson(float dMe, float v, CultureInfo ic)
        {
            return "{\"type\":\"telemetry\",\"power\":" + (v > 0f ? "190" : "0") + ",\"power3s\":" + (v > 0f ? "190" : "0")
                + ",\"cadence\":" + (v > 0f ? "88" : "-1") + ",\"hr\":120,\"v\":" + v.ToString("F2", ic) + ",\"d\":" + dMe.ToString("F2", ic)
                + ",\"t\":10,\"paused\":" + (v > 0f ? "false" : "true")
                + ",\"pauseReason\":\"\",\"finished\":false,\"progress\":0,\"kg\":75,\"gear\":16,\"grade\":0,\"powerAge\":40}";
        }

        /// <summary>
        /// Grade is rise over run across a 12 m window centred on dd, with both ends clamped to [0,
        /// len]. Example: dd=3, len=1000 gives a=0, b=9, so the grade is (y(9)-y(0))/9. When the
        /// clamped span is 0.5 m or less, the result is 0.
        /// </summary>
        static float GradeAt(float dd, RoadPath path, float len)
        {
            float a = Mathf.Clamp(dd - 6f, 0f, len);
            float b = Mathf.Clamp(dd + 6f, 0f, len);
            if (!(b > a + 0.5f)) return 0f;
            return (path.SamplePos(b).y - path.SamplePos(a).y) / (b - a);
        }

        /// <summary>
        /// Does nothing unless cam is non-null and is the same object as cam0. The camera sits
        /// przed metres ahead of d, capped at len-1. It is raised by wys and shifted bokM along the
        /// path's local right, and it looks at a point 1.1 m above the rider.
        /// </summary>
        static void ChaseCamera(Camera cam, Camera cam0, RoadPath path, RiderController rider, float len, float d, float przed, float wys, float bokM)
        {
            if (cam == null || cam != cam0) return;
            path.Sample(Mathf.Min(d + przed, len - 1f), out Vector3 poz, out Quaternion rot);
            Vector3 kam = poz + Vector3.up * wys + rot * Vector3.right * bokM;
            Vector3 cel = rider.transform.position + Vector3.up * 1.1f;
            cam.transform.SetPositionAndRotation(kam, Quaternion.LookRotation(cel - kam, Vector3.up));
        }

        /// <summary>
        /// Camera and target points are given in km and converted to metres for Sample. sled blends
        /// the aim point: 0 aims at the fixed point at kmC, 1 aims at the rider.
        /// </summary>
        static void SweepCamera(Camera cam, Camera cam0, RoadPath path, RiderController rider,
            float kmK, float kmC, float hK, float bokK, float hC, float bokC, float sled)
        {
            if (cam == null || cam != cam0) return;
            path.Sample(kmK * 1000f, out Vector3 pozK, out Quaternion rotK);
            path.Sample(kmC * 1000f, out Vector3 pozC, out Quaternion rotC);
            Vector3 kam = pozK + Vector3.up * hK + rotK * Vector3.right * bokK;
            Vector3 cel = Vector3.Lerp(pozC + Vector3.up * hC + rotC * Vector3.right * bokC, rider.transform.position + Vector3.up * 1.1f, sled);
            cam.transform.SetPositionAndRotation(kam, Quaternion.LookRotation(cel - kam, Vector3.up));
        }

        System.Collections.IEnumerator ClipRoutine()
        {
            // Fixes the output frame size at 1920x1080 windowed for every captured frame.
            Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
            yield return new WaitForSeconds(3.0f);
            RouteManager rm = FindFirstObjectByType<RouteManager>();
            if (rm == null) { Debug.LogError("[klip] brak RouteManagera"); Application.Quit(1); yield break; }
            MainMenuController menu = FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            if (menu != null) menu.UiFreeRide();
            GameObject hud = GameObject.Find("HudCanvas");
            if (hud != null) hud.SetActive(false);
            yield return new WaitForSeconds(1.5f);
            // A null routeIds list clamps to index 0. Example: clipRoute 4 with three routes
            // becomes 2.
            int idx = Mathf.Clamp(clipRoute, 0, (rm.routeIds?.Length ?? 1) - 1);
            yield return SelectWait(rm, idx, 60f);
            RiderController rider = rm.rider;
            RoadPath path = rm.CurrentPath;
            if (rider == null || path == null) { Debug.LogError("[klip] brak ridera/trasy"); Application.Quit(1); yield break; }
            // Build runs before any SamplePos or Sample call in this routine.
            path.Build();
            rider.enabled = false;
            BikeSync bike = rider.GetComponent<BikeSync>();
            float len = path.TotalLength;
            // Heights are sampled every 20 m, with at least two samples; a 5000 m route gives 250.
            int n = Mathf.Max(2, Mathf.FloorToInt(len / 20f));
            float[] h = new float[n];
            for (int k = 0; k < n; k++) h[k] = path.SamplePos(k * 20f).y;
            const int okno = 50;
            float denNajgore = float.NegativeInfinity;
            int kNajgore = 0;
            // okno samples span 1000 m. The loop keeps the window start with the largest height
            // gain. With 50 or fewer samples it never runs, leaving kNajgore 0 and the logged gain
            // at negative infinity.
            for (int k = 0; k + okno < n; k++)
            {
                float dz = h[k + okno] - h[k];
                if (dz > denNajgore) { denNajgore = dz; kNajgore = k; }
            }
            // Adds 120 m of lead-in and lead-out, clamped to the route. Example: kNajgore 30 gives
            // d0 480 and d1 1720.
            float d0 = Mathf.Max(0, kNajgore * 20f - 120f);
            float d1 = Mathf.Min(len, (kNajgore + okno) * 20f + 120f);
            // v is metres per frame: 9/24 = 0.375. With d0 480 and d1 1720, ileKlatek =
            // ceil(1240/0.375) = 3307.
            const float FPS = 24f, v = 9f / FPS;  // 9 m/s przy 24 fps
            int ileKlatek = Mathf.CeilToInt((d1 - d0) / v);
            string katalog = System.IO.Path.Combine(Application.persistentDataPath, "clip");
            System.IO.Directory.CreateDirectory(katalog);
            Debug.Log($"[klip] trasa #{idx} {len / 1000f:F2} km · podjazd km {d0 / 1000f:F2}–{d1 / 1000f:F2} (+{denNajgore:F0} m) · {ileKlatek} klatek @ {FPS:F0} fps = {ileKlatek / FPS:F0} s · {katalog}");
            if (bike != null) bike.overrideSpeed = 9f;
            Ustaw(d0);
            yield return new WaitForSeconds(2.5f);
            // With captureFramerate set, game time advances exactly 1/24 s per rendered frame,
            // however long each PNG write takes.
            Time.captureFramerate = Mathf.RoundToInt(FPS);
            for (int i = 0; i < ileKlatek; i++)
            {
                Ustaw(d0 + i * v);
                // Waiting for end of frame makes CaptureScreenshotAsTexture read the fully
                // rendered frame. Each texture is destroyed after encoding, so textures do not
                // pile up over thousands of frames.
                yield return new WaitForEndOfFrame();
                var t = ScreenCapture.CaptureScreenshotAsTexture();
                System.IO.File.WriteAllBytes(System.IO.Path.Combine(katalog, $"f_{i:D5}.png"), t.EncodeToPNG());
                UnityEngine.Object.Destroy(t);
                // Logs every 240 frames, which is 10 s of clip.
                if (i % 240 == 0) Debug.Log($"[klip] klatka {i}/{ileKlatek}");
            }
            // Setting it back to 0 returns time to normal real-time stepping.
            Time.captureFramerate = 0;
            Debug.Log("[klip] gotowe: " + ileKlatek + " klatek w " + katalog);
            yield return new WaitForSeconds(1.0f);
            Application.Quit(0);

            // Places the rider at distance d, raised by rideHeight, with the path's rotation. The
            // rig sits 6.4 m behind a head point along the direction to a spot 40 m ahead, lifted
            // by 6.4 times the sine of a fixed angle. It looks 2.5 m past the head. Near the route
            // end the spot ahead nearly coincides with the rider, so the path's forward direction
            // is used instead.
            void Ustaw(float d)
            {
                path.Sample(d, out Vector3 poz, out Quaternion rot);
                rider.transform.position = poz + Vector3.up * rider.rideHeight;
                rider.transform.rotation = rot;
                CameraRig rig = rm.cameraRig;
                if (rig == null) return;
                Vector3 przod = path.SamplePos(Mathf.Min(d + 40f, len));
                Vector3 kier = (przod - poz).sqrMagnitude > 0.01f ? (przod - poz).normalized : rot * Vector3.forward;
                Vector3 glowa = poz + Vector3.up * 1.15f;
                Vector3 pk = glowa - kier * 6.4f + Vector3.up * (6.4f * Mathf.Sin(0.19198622f));
                rig.transform.position = pk;
                rig.transform.rotation = Quaternion.LookRotation((glowa + kier * 2.5f - pk).normalized, Vector3.up);
            }
        }

        System.Collections.IEnumerator LookShotRoutine()
        {
            yield return new WaitForSeconds(3f);
            RouteManager rm = FindFirstObjectByType<RouteManager>();
            var bridge = FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
            if (rm == null || bridge == null) { Debug.LogError("[lookshot] brak RouteManagera/mostka"); Application.Quit(1); yield break; }
            MainMenuController menu = FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            if (menu != null) menu.UiFreeRide();
            yield return new WaitForSeconds(1.5f);
            // Uses the "malbork" route when present, otherwise route 0.
            int idx = rm.routeIds != null ? Array.IndexOf(rm.routeIds, "malbork") : -1;
            if (idx < 0) idx = 0;
            yield return SelectWait(rm, idx, 60f);
            yield return new WaitForSeconds(2f);
            // Fake riders are placed relative to this starting distance, captured by RiderJson.
            float d0 = (rm.rider != null ? rm.rider.VisualDistance : 0f);
            // The inner looks JSON travels as a string value inside a worldmsg envelope.
            // Backslashes must be escaped before quotes, or the backslashes added for quotes would
            // be doubled.
            bridge.InjectLocal("{\"type\":\"worldmsg\",\"json\":\"" +
                ("{\"type\":\"looks\",\"looks\":[" +
                  "{\"id\":901,\"look\":{\"suit\":\"remote:1788681625-3202\",\"suitUrl\":\"https://stroje.example/wp-content/uploads/2026/09/lotto.png\",\"skin\":\"tint:3\",\"helmet\":\"road\",\"plec\":\"K\"}}," +
                  "{\"id\":903,\"look\":{\"suit\":\"remote:lookshot-903\",\"suitUrl\":\"https://stroje.example/wp-content/uploads/2026/09/goral.png\",\"skin\":\"tint:1\",\"helmet\":\"tt\"}}," +
                  "{\"id\":904,\"look\":{\"suit\":\"remote:666\",\"suitUrl\":\"https://evil.example/x.png\"}}" +
                "]}").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}");
            // Four riders sit 4 to 11.5 m ahead of d0, and "total" 5 counts the local rider. Rider
            // 902 has no entry in the looks message.
            string payload = "{\"type\":\"world\",\"riders\":[" +
                RiderJson(901, "LOTTO SZOSOWY", 4f) + "," + RiderJson(902, "BEZ STROJU", 6.5f) + "," +
                RiderJson(903, "GORAL TT", 9f) + "," + RiderJson(904, "ADRES SPOZA LIGI", 11.5f) + "],\"total\":5}";
            float t0 = Time.realtimeSinceStartup;
            bool raport1 = false;
            // The world message is re-sent every 0.1 s for 9 real seconds. A report is taken once
            // after 1 s and again at the end.
            while (Time.realtimeSinceStartup - t0 < 9f)
            {
                bridge.InjectLocal(payload);
                if (!raport1 && Time.realtimeSinceStartup - t0 > 1f) { raport1 = true; LookShotReport("po 1 s"); }
                yield return new WaitForSeconds(0.1f);
            }
            LookShotReport("po 9 s");
            // Disabling every active canvas leaves only the 3D scene. The yield lets one frame
            // render without them before the capture.
            foreach (Canvas cv in UnityEngine.Object.FindObjectsByType<Canvas>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)) cv.enabled = false;
            yield return null;
            string fp = System.IO.Path.Combine(Application.persistentDataPath, "lookshot.png");
            ScreenCapture.CaptureScreenshot(fp);
            Debug.Log("[lookshot] zrzut -> " + fp);
            // Keeps sending the world message for about one more second after requesting the
            // screenshot, then exits.
            for (int k = 0; k < 10; k++) { bridge.InjectLocal(payload); yield return new WaitForSeconds(0.1f); }
            Application.Quit(0);

            // Names are inserted without escaping, so they must not contain quotes or backslashes.
            // Speed and power are 0 and cadence is -1.
            string RiderJson(int id, string name, float dd)
            {
                return "{\"id\":" + id + ",\"userId\":0,\"name\":\"" + name + "\",\"d\":" + (d0 + dd).ToString("0.0", CultureInfo.InvariantCulture) + ",\"v\":0,\"power\":0,\"wkg\":0,\"cadence\":-1}";
            }
        }
    }
}
