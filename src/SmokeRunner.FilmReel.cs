/*
 * Runs an unattended capture session that turns route segments into numbered JPG frames. It sets
 * up the window and quality, selects reelRouteId through RouteManager, and starts free ride. It
 * then feeds BridgeClient fake device and telemetry JSON through InjectLocal, so the HUD and rider
 * react as if real hardware were connected. Each entry of reelSegs teleports the rider and
 * simulates speed from power. It records frames at a fixed 30 fps through Time.captureFramerate,
 * optionally moving the rig camera from a per-segment beginCameraRendering callback. Setup errors
 * quit with exit code 1; a finished run quits with 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using GarvoRia.Core;

namespace GarvoRia
{
    // SmokeRunner — wbudowany rejestrator klatek DO REELU WIDEO.
    // Segment: "km:czas[:kamera[:parametry]]", kamera = follow|dron|flyover|szeroka|pov|bliska|bok|przod|statyw.
    // Klatki: persistentDataPath/reel/{Trasa}_{km}_{kamera}/f_#####.jpg przy 30 kl./s.
    public partial class SmokeRunner : MonoBehaviour
    {
        /// <summary>
        /// Coroutine driving the whole session; every early exit logs an error, calls
        /// Application.Quit(1) and then yield break, so no later step runs on missing objects.
        /// </summary>
        IEnumerator FilmReel()
        {
            const float FPS = 30f;
            // Disabling vSync keeps frame pacing from being tied to the display refresh; capture
            // timing comes from captureFramerate, which is set later for each segment.
            Screen.SetResolution(reelW, reelH, FullScreenMode.Windowed);
            QualitySettings.vSyncCount = 0;
            yield return new WaitForSeconds(3f);

            var rm = UnityEngine.Object.FindFirstObjectByType<RouteManager>();
            if (rm == null) { Debug.LogError("[reel] brak RouteManagera"); Application.Quit(1); yield break; }
            var mm = UnityEngine.Object.FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            // Only "run" and "ride" change the discipline; any other reelSport value leaves it as
            // it was.
            if (reelSport == "run") DyscyplinaGry.UstawTymczasowo(Dyscyplina.Run);
            else if (reelSport == "ride") DyscyplinaGry.UstawTymczasowo(Dyscyplina.Ride);
            GarderobaNaZrzut();
            if (mm != null) mm.UiFreeRide();
            yield return new WaitForSeconds(1.5f);
            // Array.IndexOf gives -1 for an unknown id, and the error then lists every id in
            // routeIds so the right one can be picked.
            int idx = Array.IndexOf(rm.routeIds, reelRouteId);
            if (idx < 0) { Debug.LogError($"[reel] nie ma trasy '{reelRouteId}' (routeIds: {string.Join(",", rm.routeIds)})"); Application.Quit(1); yield break; }
            yield return SelectWait(rm, idx, 60f);

            // Polls for up to 40 s of summed deltaTime until the HUD exists and is active, calling
            // UiFreeRide again at t ≥ 4, 8, 12 s and so on; on timeout the loop simply ends and
            // setup continues.
            for (float t = 0f, nextTry = 4f; t < 40f && (rm.hud == null || !rm.hud.gameObject.activeInHierarchy);)
            {
                if (mm != null && t >= nextTry) { mm.UiFreeRide(); nextTry += 4f; }
                t += Time.deltaTime;
                yield return null;
            }

            var auth = UnityEngine.Object.FindFirstObjectByType<LoginGate>(FindObjectsInactive.Include);
            if (auth != null && auth.loginRoot != null && auth.loginRoot.activeSelf) auth.loginRoot.SetActive(false);
            var path = rm.CurrentPath;
            var rider = rm.rider;
            var client = UnityEngine.Object.FindFirstObjectByType<BridgeClient>();
            // The three booleans show which object was not found, for example True/False/True
            // means the rider is missing.
            if (path == null || rider == null || client == null) { Debug.LogError($"[reel] brak trasy/ridera/mostka ({path != null}/{rider != null}/{client != null})"); Application.Quit(1); yield break; }
            path.Build();
            rider.enabled = true;
            client.MarkLocalConnected();
            // Run mode announces a treadmill plus heart-rate device, and every other mode a
            // trainer, heart-rate and cadence set, before any telemetry is injected.
            client.InjectLocal(reelSport == "run" ? "{\"type\":\"devices\",\"panelVersion\":\"1.1.0\",\"run\":1,\"runStatus\":\"connected\",\"runName\":\"SYMULATOR BIEZNI\",\"runKind\":\"SIM\",\"hrStatus\":\"connected\",\"hrName\":\"PULSOMETR\"}"
                : "{\"type\":\"devices\",\"panelVersion\":\"1.0.18\",\"trainerStatus\":\"connected\",\"trainerName\":\"TRENAZER\",\"trainerKind\":\"FTMS\",\"hrStatus\":\"connected\",\"hrName\":\"PULSOMETR\",\"cadenceStatus\":\"connected\"}");
            yield return new WaitForSeconds(1f);

            // Kadr bez elementów deweloperskich.
            if (mm != null && mm.fpsCounter != null) mm.fpsCounter.gameObject.SetActive(false);
            var devToggle = FindAny("DevDriveToggle");
            if (devToggle != null) devToggle.SetActive(false);
            // Destroy on a component removes only the DevDriveHud component and leaves its
            // GameObject in place.
            if (reelSport == "run")
                foreach (var devHud in UnityEngine.Object.FindObjectsByType<DevDriveHud>(FindObjectsInactive.Include, FindObjectsSortMode.None)) Destroy(devHud);
            if (reelNoHud && mm != null && mm.hudCanvas != null) mm.hudCanvas.SetActive(false);
            // With matchWidthOrHeight at 0, every ScaleWithScreenSize canvas scales by screen
            // width alone.
            if (reelHudW)
                foreach (var scaler in UnityEngine.Object.FindObjectsByType<CanvasScaler>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                    if (scaler.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize) scaler.matchWidthOrHeight = 0f;
            // Writes "TY" into the private myName field of every RidersList; if the field is not
            // found, this step is skipped.
            var myNameField = typeof(RidersList).GetField("myName", BindingFlags.Instance | BindingFlags.NonPublic);
            if (myNameField != null)
                foreach (var list in UnityEngine.Object.FindObjectsByType<RidersList>(FindObjectsInactive.Include, FindObjectsSortMode.None)) myNameField.SetValue(list, "TY");
            var remote = UnityEngine.Object.FindFirstObjectByType<RemoteRiders>(FindObjectsInactive.Include);
            // Raises the limit to at least 40 and never lowers a larger existing value.
            if (remote != null) remote.maxRiders = Mathf.Max(remote.maxRiders, 40);
            if (!string.IsNullOrEmpty(reelTex))
            {
                // reelTex holds "key=path" pairs separated by ';'. Split with a count of 2 keeps
                // any '=' inside the path, and a bad entry is logged and skipped rather than
                // aborting.
                foreach (string wpis in reelTex.Split(';'))
                {
                    string[] kv = wpis.Split(new[] { '=' }, 2);
                    if (kv.Length != 2 || !File.Exists(kv[1].Trim())) { Debug.LogError("[reel] reeltex: brak pliku " + wpis); continue; }
                    // The 2x2 size is only a starting size, since LoadImage resizes the texture; a
                    // failed load adds nothing and logs nothing.
                    var rtex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                    if (rtex.LoadImage(File.ReadAllBytes(kv[1].Trim())))
                    {
                        rtex.wrapMode = TextureWrapMode.Clamp;
                        rtex.anisoLevel = 8;
                        reelTexy.Add((kv[0].Trim(), rtex));
                        // Each loaded texture is kept in reelTexy so PonowReelTex can apply it
                        // again during capture; the log shows the material count returned by
                        // ZastosujReelTex.
                        Debug.Log($"[reel] reeltex {kv[0]} <- {kv[1]} ({ZastosujReelTex(kv[0].Trim(), rtex, false)} materiałów)");
                    }
                }
            }
            // reelHq also raises JPG quality from 94 to 97 further down; renderScale is clamped,
            // so 3 becomes 2 and 0.3 becomes 0.5.
            if (reelHq > 0f)
            {
                MainMenuController.ApplyQualityChip(2);
                var urp = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
                if (urp != null) urp.renderScale = Mathf.Clamp(reelHq, 0.5f, 2f);
                Debug.Log("[reel] HQ: " + MainMenuController.GraphicsSummary());
            }

            var inv = CultureInfo.InvariantCulture;
            float len = path.TotalLength;
            string dir = Path.Combine(Application.persistentDataPath, "reel");

            foreach (var seg in reelSegs)
            {
                var parts = seg.Split(':');
                // Fields are parsed with the invariant culture, so "2.4" works and "2,4" falls
                // back to the default. For example "2.4:8:dron" gives km 2.4, 8 s and Dron, and an
                // empty segment gives 0.05 km, 5 s and follow.
                float km = parts.Length > 0 && float.TryParse(parts[0], NumberStyles.Float, inv, out var v0) ? v0 : 0.05f;
                float to = parts.Length > 1 && float.TryParse(parts[1], NumberStyles.Float, inv, out var tv) ? tv : 5f;
                string cam = parts.Length > 2 ? parts[2].ToLowerInvariant() : "follow";
                var mode = CameraRig.Mode.Follow;
                // Unknown names, including "follow", keep Follow. "przod" and "statyw" both start
                // from Bliska and then have their position and aim overridden by the callback
                // below.
                switch (cam) { case "dron": mode = CameraRig.Mode.Dron; break; case "flyover": mode = CameraRig.Mode.Flyover; break;
                    case "szeroka": mode = CameraRig.Mode.Szeroka; break; case "pov": mode = CameraRig.Mode.POV; break;
                    case "bok": mode = CameraRig.Mode.Bok; break;
                    case "bliska": case "przod": mode = CameraRig.Mode.Bliska; break;
                    case "statyw": mode = CameraRig.Mode.Bliska; break; }
                if (rm.cameraRig != null) rm.cameraRig.SetMode(mode);
                // Converts km to metres and keeps it between 5 m and 50 m before the end: 0.05 km
                // gives 50 m, and km 4 on a 3000 m route gives 2950 m.
                float d = Mathf.Clamp(km * 1000f, 5f, len - 50f);
                // The lambdas below capture the local d, not its value, so as d advances in the
                // frame loop the camera follows the moving rider.
                System.Action<ScriptableRenderContext, Camera> camCb = null;
                if (cam == "przod" && rm.cameraRig != null)
                {
                    // Optional fields 3 to 5 give distance ahead (default 11 m), height (1.7 m)
                    // and sideways offset (0 m).
                    float przed = parts.Length > 3 && float.TryParse(parts[3], NumberStyles.Float, inv, out var hv) ? hv : 11f;
                    float wys = parts.Length > 4 && float.TryParse(parts[4], NumberStyles.Float, inv, out var vv) ? vv : 1.7f;
                    float bokM = parts.Length > 5 && float.TryParse(parts[5], NumberStyles.Float, inv, out var bv) ? bv : 0f;
                    var camP0 = rm.cameraRig.GetComponent<Camera>();
                    camCb = (ctx, cam0) =>
                    {
                        // beginCameraRendering fires for every camera, so only the rig camera is
                        // moved.
                        if (cam0 != camP0) return;
                        var (p0, tan0) = path.AtM(d + przed);   // kamera przed kolarzem
                        var (p1, _) = path.AtM(d);             // patrzy na kolarza
                        float hLen = Mathf.Sqrt(tan0.x * tan0.x + tan0.z * tan0.z);
                        // (tan.z, 0, -tan.x) is the horizontal perpendicular to the path; dividing
                        // by hLen normalises it, and the guard avoids dividing by a near-zero
                        // length.
                        Vector3 npx = hLen > 0.001f ? new Vector3(tan0.z, 0f, -tan0.x) / hLen : new Vector3(tan0.z, 0f, -tan0.x);
                        camP0.transform.position = p0 + npx * bokM + Vector3.up * wys;
                        // ProjectOnPlane drops the vertical part, so the camera looks back at the
                        // rider level rather than tilting.
                        camP0.transform.forward = Vector3.ProjectOnPlane(p1 - camP0.transform.position,
                            Vector3.up).normalized;
                    };
                    RenderPipelineManager.beginCameraRendering += camCb;
                    Debug.Log($"[reel] kamera PRZÓD: {przed:F1} m przed kolarzem, {wys:F1} m nad drogą, bok {bokM:F1} m");
                }
                else if (cam == "statyw" && rm.cameraRig != null)
                {
                    // The tripod is fixed at a path point (default 60 m past the start point, 4 m
                    // aside, 1.7 m up) and aims at a second fixed point (default 30 m past, 1.1 m
                    // up). Each value comes from ReelPole by field index with the default passed
                    // here.
                    float kmK = ReelPole(parts, 3, km + 0.06f), bokK = ReelPole(parts, 4, 4f), hK = ReelPole(parts, 5, 1.7f);
                    float kmC = ReelPole(parts, 6, km + 0.03f), bokC = ReelPole(parts, 7, 0f), hC = ReelPole(parts, 8, 1.1f);
                    float sled = ReelPole(parts, 9, 0.3f);   // śledzenie kolarza statywem
                    var camS0 = rm.cameraRig.GetComponent<Camera>();
                    camCb = (ctx, cam0) =>
                    {
                        if (cam0 != camS0) return;
                        var (kPos, kTan) = path.AtM(kmK * 1000f);   // punkt statywu
                        var (cPos, cTan) = path.AtM(kmC * 1000f);   // punkt celu
                        var (rPos, _) = path.AtM(d);                // kolarz
                        Vector3 nK = new Vector3(kTan.z, 0f, -kTan.x).normalized;
                        Vector3 nC = new Vector3(cTan.z, 0f, -cTan.x).normalized;
                        camS0.transform.position = kPos + nK * bokK + Vector3.up * hK;
                        Vector3 cel = cPos + nC * bokC + Vector3.up * hC;
                        // sled is clamped to 0..1 and blends the aim from the fixed target toward
                        // the rider at height hC; the default 0.3 moves it 30% of the way.
                        Vector3 aim = Vector3.Lerp(cel, rPos + Vector3.up * hC, Mathf.Clamp01(sled));
                        camS0.transform.rotation = Quaternion.LookRotation(aim - camS0.transform.position, Vector3.up);
                    };
                    RenderPipelineManager.beginCameraRendering += camCb;
                    Debug.Log($"[reel] kamera STATYW: km {kmK:F3} bok {bokK:F1} m wys {hK:F1} m → km {kmC:F3} bok {bokC:F1} m, śledzenie {sled:F2}");
                }
                rider.TeleportTo(d);
                // Rozbieg: prędkość ustalona dla reelWatts na bieżącym nachyleniu.
                float vEst = 9f;
                // Eighty relaxation steps move vEst toward the steady speed where reelWatts / v
                // balances grade, rolling and air resistance; the change shrinks to zero at that
                // balance, and speed stays within 1.5–20 m/s.
                for (int kI = 0; kI < 80; kI++)
                {
                    float gr = Mathf.Atan(path.GradeAt(d)), vm = RiderController.CiezarN * (Mathf.Sin(gr) + RiderController.OporToczenia * Mathf.Cos(gr)) + RiderController.OporPowietrza * vEst * vEst;
                    vEst = Mathf.Clamp(vEst + (reelWatts / Mathf.Max(vEst, 1f) - vm) / 83.5f * 0.5f, 1.5f, 20f);
                }
                if (reelSport == "run") vEst = reelV;
                float cadTgt = reelSport == "run" ? reelV : 9.2f;
                // Starting time is the distance already covered at a nominal speed: d = 2000 m at
                // 9.2 m/s gives about 217.4 s, which ReelPrefillSplits receives with d and the
                // speed.
                float sim = d / cadTgt;
                ReelPrefillSplits(d, sim, cadTgt);

                if (!string.IsNullOrEmpty(reelBots))
                {
                    // A reelBots value starting with "duszek" sets up a ghost; any other value is
                    // read as "name:count", with 6 bots when the count is missing or not a number.
                    if (reelBots.StartsWith("duszek"))
                    {
                        NpcRiders.SetRideMode(RideBots.Ghost, 1, 75.0, d);
                        var gt = new float[3600]; var gd = new float[3600];
                        // The ghost track has one sample per second for 3600 s at 0.5 m/s above
                        // the player's start speed; with vEst 9 it covers 9.5 m each second and
                        // 34200 m by the last sample.
                        for (int i = 0; i < gt.Length; i++) { gt[i] = i + 1; gd[i] = (i + 1) * (vEst + 0.5f); }
                        NpcRiders.SetGhost(GhostTrack.From(gt, gd, null, d), "DUSZEK", 75.0);
                    }
                    else
                    {
                        var bp = reelBots.Split(':');
                        int ile = bp.Length > 1 && int.TryParse(bp[1], out var ib) ? ib : 6;
                        NpcRiders.SetRideMode(RideBots.Ruch, ile, 75.0, d);
                    }
                    Debug.Log($"[reel] boty gry: {reelBots} od {d:0} m, gracz {vEst * 3.6f:0.0} km/h");
                }
                // One folder per segment, for example {route}_2.40_dron; reusing the same km and
                // camera writes into the same folder.
                string dir1 = Path.Combine(dir, $"{reelRouteId}_{km.ToString("F2", inv)}_{cam}");
                Directory.CreateDirectory(dir1);
                // An 8 s segment gives 240 saved frames; padM adds 90 unsaved warm-up frames
                // before them.
                int n = Mathf.RoundToInt(to * FPS);
                int padM = Mathf.RoundToInt(3f * FPS);   // klatki rozbiegu przed zapisem
                Debug.Log($"[reel] {reelRouteId} km {km:F2} · {to:F1} s · kamera {cam} · {reelWatts:F0} W · v0 {vEst * 3.6f:F1} km/h -> {dir1}");
                var regData = ReelRivals();

                // Fotoradar: pole "fired" i metoda Fire są prywatne — przez refleksję.
                var radary = UnityEngine.Object.FindObjectsByType<GarvoRiaFotoradar>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                const System.Reflection.BindingFlags BF = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                var firedField = typeof(GarvoRiaFotoradar).GetField("fired", BF);
                var fireMethod = typeof(GarvoRiaFotoradar).GetMethod("Fire", BF);
                foreach (var radar in radary)
                {
                    // Only active radars were found; each one gets the reel rider in its private
                    // rider field so its checks refer to this rider.
                    var rf = typeof(GarvoRiaFotoradar).GetField("rider", BF); if (rf == null) continue;
                    rf.SetValue(radar, rider);
                }
                float prevD = d;

                // With rivals present, their looks are sent once, then 50 world updates at 0.1 s
                // real time keep them at the start before capture begins.
                if (regData.Count > 0)
                {
                    client.InjectLocal(ReelLooksJson(regData));
                    for (float pre = 0f; pre < 5f; pre += 0.1f) { client.InjectLocal(ReelWorldJson(regData, d, vEst, 0f)); yield return new WaitForSecondsRealtime(0.1f); }
                }
                PonowReelTex(false);
                // captureFramerate makes every frame advance game time by exactly 1/30 s, however
                // long encoding and writing take.
                Time.captureFramerate = Mathf.RoundToInt(FPS);
                // The seed is the segment start in metres, so km 2.4 always uses seed 2400 and the
                // same power noise.
                var rng = new System.Random(Mathf.RoundToInt(km * 1000f));
                float regT = 0f, avgSec = reelWatts;
                for (int f = -padM; f < n; f++)   // f<0 = rozbieg bez zapisu klatek
                {
                    float dt = 1f / FPS; sim += dt;
                    float gr = path.GradeAt(d), alpha = Mathf.Atan(gr);
                    // Power is reelWatts, raised 15% above a 3% grade, plus ±9 W and ±5 W sine
                    // waves and ±4 W of uniform noise; 200 W on a 5% grade gives a 230 W base.
                    float target = reelWatts * (gr > 0.03f ? 1.15f : 1f) + 9f * Mathf.Sin(sim * 0.9f) + 5f * Mathf.Sin(sim * 2.7f) + (float)(rng.NextDouble() - 0.5) * 8f;
                    // Exponential smoothing: each frame closes 1/90 of the gap, about a 3 s time
                    // constant, reported as power3s.
                    avgSec += (target - avgSec) * (dt / 3f);
                    float pM = RiderController.CiezarN * (Mathf.Sin(alpha) + RiderController.OporToczenia * Mathf.Cos(alpha)) + RiderController.OporPowietrza * vEst * vEst;
                    // In run mode power is zeroed and speed wobbles ±0.08 around reelV. When
                    // reelStart > 0, speed instead ramps from 0 beginning 1 s after recording
                    // starts, so with reelStart 2 it is half of reelV at f = 60 and full at f =
                    // 90. During warm-up it stays 0.
                    if (reelSport == "run") { target = 0f; avgSec = 0f; vEst = reelV + 0.08f * Mathf.Sin(sim * 0.5f); if (reelStart > 0f) vEst = reelV * Mathf.Clamp01((f / FPS - 1f) / reelStart); }
                    else vEst = Mathf.Clamp(vEst + (target / Mathf.Max(vEst, 1f) - pM) / 83.5f * dt, 1.5f, 22f);
                    // Distance never passes 5 m before the route end, so a long segment leaves the
                    // rider standing there.
                    d = Mathf.Min(d + vEst * dt, len - 5f);
                    float cad = reelSport == "run" ? 170f + 4f * Mathf.Sin(sim * 0.6f) : 88f + 3f * Mathf.Sin(sim * 0.7f);
                    float hr = 146f + 4f * Mathf.Sin(sim * 0.21f);
                    // Every number is formatted with the invariant culture so the JSON keeps '.'
                    // decimals; kg and gear are fixed values.
                    var sb = new StringBuilder(280);
                    sb.Append("{\"type\":\"telemetry\",\"power\":").Append(target.ToString("F0", inv))
                      .Append(",\"power3s\":").Append(avgSec.ToString("F0", inv))
                      .Append(",\"cadence\":").Append(cad.ToString("F0", inv))
                      .Append(",\"hr\":").Append(hr.ToString("F0", inv))
                      .Append(",\"v\":").Append(vEst.ToString("F3", inv))
                      .Append(",\"d\":").Append(d.ToString("F2", inv))
                      .Append(",\"t\":").Append(sim.ToString("F2", inv))
                      .Append(",\"paused\":false,\"pauseReason\":\"\",\"finished\":false")
                      .Append(",\"progress\":").Append((d / len).ToString("F4", inv))
                      .Append(",\"kg\":").Append(75f.ToString("F0", inv))
                      .Append(",\"gear\":16");
                    if (reelSport == "run") sb.Append(",\"sport\":\"run\",\"spm\":").Append(cad.ToString("F0", inv)).Append(",\"inclineOk\":0");
                    sb.Append(",\"grade\":").Append((gr * 100f).ToString("F1", inv)).Append(",\"powerAge\":40}");
                    client.InjectLocal(sb.ToString());
                    regT += dt;
                    if (regData.Count > 0) client.InjectLocal(ReelWorldJson(regData, d, vEst, regT));
                    foreach (var radar in radary)
                    {
                        for (int si = 0; si < radar.stacje.Count; si++)
                        {
                            float triggerM = radar.stacje[si].km * 1000f - radar.wyzwolM;
                            // A camera fires only when this frame crosses its trigger point
                            // (station minus wyzwolM); checking prevD keeps it from firing again
                            // on later frames past the point.
                            if (prevD < triggerM && d >= triggerM)
                            {
                                // The private fired set also stops a station from firing twice; if
                                // the field is missing or not a HashSet<int>, no station fires.
                                if (firedField?.GetValue(radar) is HashSet<int> fired && !fired.Contains(si))
                                {
                                    fired.Add(si);
                                    fireMethod?.Invoke(radar, new object[] { radar.stacje[si], d });
                                    Debug.Log($"[reel] fotoradar km {radar.stacje[si].km:F3} przy d {d:F0} m, {vEst * 3.6f:F1} km/h");
                                }
                            }
                        }
                    }
                    // prevD must be updated after the radar check so the next frame's crossing
                    // test compares against this frame's distance.
                    prevD = d;
                    // Popup profilu rywala: tsSek|nick|...|meta|ranga|notka
                    if (!string.IsNullOrEmpty(reelProfil) && f >= 0)
                    {
                        // reelProfil needs at least 8 '|' fields; it appears on the one frame
                        // where round(ts × 30) equals f, so ts 2.5 shows it at frame 75, and never
                        // during warm-up.
                        string[] pp = reelProfil.Split('|');
                        if (pp.Length >= 8 && float.TryParse(pp[0], NumberStyles.Float, inv, out var pTs) && Mathf.RoundToInt(pTs * FPS) == f)
                        {
                            var rL = UnityEngine.Object.FindFirstObjectByType<RidersList>(FindObjectsInactive.Include);
                            var pop = rL != null ? rL.popup : null;
                            if (pop != null)
                            {
                                float pCad = float.TryParse(pp[2], NumberStyles.Float, inv, out var _pf) ? _pf : 0f;
                                float pSht = float.TryParse(pp[3], NumberStyles.Float, inv, out var _pt) ? _pt : 0f;
                                // Unparsable numeric fields become 0, and the fifth field is
                                // multiplied by 1000 before it goes to Show.
                                float pPow = float.TryParse(pp[4], NumberStyles.Float, inv, out var _pl) ? _pl : 0f;
                                pop.Show(pp[1], 0, pCad, pSht, pPow * 1000f, false, 0f);
                                if (pop.metaText   != null) pop.metaText.text   = pp[5];
                                if (pop.rankText   != null) pop.rankText.text   = pp[6];
                                if (pop.noteText   != null) pop.noteText.text   = pp[7];
                                Debug.Log($"[reel] profil rywala: {pp[1]}");
                            }
                            else Debug.LogError("[reel] brak RidersList.popup");
                        }
                    }
                    // Counting from the first warm-up frame, every 60th frame (every 2 s) passes
                    // false and all others pass true.
                    if (reelTexy.Count > 0) PonowReelTex((f + padM) % 60 != 0);
                    // Waiting for end of frame makes the capture include the fully rendered frame
                    // and UI; warm-up frames are rendered but never saved.
                    yield return new WaitForEndOfFrame();
                    if (f >= 0)
                    {
                        var tex = ScreenCapture.CaptureScreenshotAsTexture();
                        // Files are named f_00000.jpg upward; the captured texture is destroyed
                        // right after encoding, so one texture is not left behind per frame.
                        File.WriteAllBytes(Path.Combine(dir1, $"f_{f:D5}.jpg"), tex.EncodeToJPG(reelHq > 0f ? 97 : 94));
                        UnityEngine.Object.Destroy(tex);
                    }
                }
                // Resetting captureFramerate and removing the callback stops this segment's camera
                // override from stacking onto the next one.
                Time.captureFramerate = 0;
                if (camCb != null) RenderPipelineManager.beginCameraRendering -= camCb;
                Debug.Log($"[reel] gotowe: {n} klatek w {dir1}");
            }
            // Pairs with GarderobaNaZrzut at the start, after the last segment is written and
            // before the clean exit with code 0.
            GarderobaPoZrzucie();
            yield return new WaitForSeconds(1f);
            Application.Quit(0);
        }
    }
}
