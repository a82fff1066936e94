/*
 * Drives the running game into fixed states for screenshots, saves PNGs to
 * Application.persistentDataPath, logs what was captured, and quits with exit code 1 on a missing
 * file, route, manager, rider or camera, or 0 once the captures are done. SvShotsRoutine reads
 * camera pins from svFile, loads route svRouteId through SelectWait, and hides the HUD, the rider
 * and other riders. It then poses the camera at each pin relative to the route heading and
 * restores the hidden objects at the end. RideShotRoutine takes four frames on 'malbork' under an
 * optional shadow variant from shotVariant. ZgodaShotRoutine and StrojShotRoutine open dialogs and
 * capture them, and LookShotReport logs which clothes, helmet and skin the rider and remote riders
 * carry.
 */
using GarvoRia;
using GarvoRia.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace GarvoRia
{
    public partial class SmokeRunner : MonoBehaviour
    {
        /// <summary>
        /// Camera-pin capture run; each stage below waits for the one before, so moving a step
        /// earlier can find the route, HUD or rider not yet present.
        /// </summary>
        private IEnumerator SvShotsRoutine()
        {
            Vector2Int r0 = MainMenuController.ResOptions()[0]; // pelny ekran
            Screen.SetResolution(r0.x, r0.y, FullScreenMode.FullScreenWindow);
            yield return null; // Screen.width/height = realna rozdzielczosc dopiero po jednej klatce
            MainMenuController.ApplyBenchmarkGraphics();
            QualitySettings.vSyncCount = 0;
            string[] argsSv = Environment.GetCommandLineArgs();
            // With the -1 default, a missing flag leaves lodBias as the benchmark graphics set it;
            // only a value above zero is applied.
            float svBias = ArgFloat(argsSv, "-garvoria-lodbias", -1f);
            if (svBias > 0f) QualitySettings.lodBias = svBias;
            yield return new WaitForSeconds(3f);
            // A missing or empty pin file aborts before any scene work, and exit code 1 lets a
            // calling script tell this apart from a finished run.
            if (string.IsNullOrEmpty(svFile) || !File.Exists(svFile))
            {
                Debug.LogError("[sv] brak pliku z pinami: '" + svFile + "' (uzycie: -garvoria-svshots bydgoszcz <plik>)");
                Application.Quit(1); yield break;
            }
            List<SvShot> shots = ReadSvShots(svFile);
            if (shots.Count == 0) { Debug.LogError("[sv] " + svFile + ": zero poprawnych pinow"); Application.Quit(1); yield break; }
            RouteManager rm = FindFirstObjectByType<RouteManager>();
            if (rm == null) { Debug.LogError("[sv] brak RouteManagera"); Application.Quit(1); yield break; }
            MainMenuController menu = FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            if (menu != null) menu.UiFreeRide(); // bez logowania: darmowa jazda od razu
            yield return new WaitForSeconds(1.5f);
            // A null routeIds array is treated like an unknown id, so both paths reach the error
            // below with idx -1.
            int idx = rm.routeIds != null ? Array.IndexOf(rm.routeIds, svRouteId) : -1;
            if (idx < 0) { Debug.LogError("[sv] brak trasy '" + svRouteId + "' (routeIds: " + (rm.routeIds != null ? string.Join(",", rm.routeIds) : "-") + ")"); Application.Quit(1); yield break; }
            // SelectWait ends on success or on timeout without reporting which, so the null checks
            // on rider and path further down catch a route that never loaded.
            yield return SelectWait(rm, idx);
            // Polls for up to 40 s of game time for the HUD to become active, repeating the
            // free-ride click at 4 s, 8 s, 12 s and so on in case the first click did not take.
            float twait = 0f, nextClick = 4f;
            while (twait < 40f && (rm.hud == null || !rm.hud.gameObject.activeInHierarchy))
            {
                if (menu != null && twait >= nextClick) { menu.UiFreeRide(); nextClick += 4f; }
                twait += Time.deltaTime; yield return null;
            }
            // A login panel still open at this point would cover every frame, so it is switched
            // off.
            LoginGate loginGate = FindFirstObjectByType<LoginGate>(FindObjectsInactive.Include);
            if (loginGate != null && loginGate.loginRoot != null && loginGate.loginRoot.activeSelf)
                loginGate.loginRoot.SetActive(false);
            CameraRig rig = rm.cameraRig;
            // The rig is switched off before the camera is posed by hand below, and it is not
            // re-enabled at the end because the app quits.
            if (rig != null) rig.enabled = false;
            yield return new WaitForSeconds(2.5f);
            RiderController rider = rm.rider;
            RoadPath path = rm.CurrentPath;
            if (rider == null || path == null) { Debug.LogError("[sv] brak ridera/trasy"); Application.Quit(1); yield break; }
            // The path is built before any Sample call, and the rider component is disabled so its
            // transform can be set directly for each pin.
            path.Build();
            rider.enabled = false;
            WodaZArgow(argsSv, "sv");
            // Fog overrides use -1 as "absent"; unlike lodBias, a value of exactly 0 is accepted
            // here.
            float argFogStart = ArgFloat(argsSv, "-garvoria-fogstart", -1f), argFogEnd = ArgFloat(argsSv, "-garvoria-fogend", -1f);
            if (argFogStart >= 0f) RenderSettings.fogStartDistance = argFogStart;
            if (argFogEnd >= 0f) RenderSettings.fogEndDistance = argFogEnd;
            float len = path.TotalLength;
            HudV3Controller hudC = rm.hud;
            if (hudC != null)
            {
                if (hudC.waitingOverlay != null) hudC.waitingOverlay.SetActive(false);
                if (hudC.pauseOverlay != null) hudC.pauseOverlay.SetActive(false);
                hudC.gameObject.SetActive(false);
            }
            // Hide the rider so the camera frames only the route (the ego sits ~1 m ahead of the
            // camera and would dominate every low / close-up pin). All Renderers covers Rider's
            // SkinnedMeshRenderers and MeshRenderers alike; RideShotRoutine keeps
            // the rider visible because it never positions the camera anywhere near it.
            Renderer[] riderRends = rider.GetComponentsInChildren<Renderer>(true);
            // The previous enabled state of each renderer is kept so the loop after the shots
            // restores exactly what was on before, not simply everything.
            bool[] riderRendsWas = new bool[riderRends.Length];
            for (int i = 0; i < riderRends.Length; i++) { riderRendsWas[i] = riderRends[i].enabled; riderRends[i].enabled = false; }
            Camera cam = rig != null ? rig.GetComponent<Camera>() : null;
            if (cam == null) cam = Camera.main; // kamera CameraRig-a jest MainCamera
            if (cam == null) { Debug.LogError("[sv] brak kamery jazdy"); Application.Quit(1); yield break; }
            float fovWas = cam.fieldOfView;
            // Hide NPC riders + remote players: a pin frame that is 80% one rider's clothes is noise.
            GameObject npcsGo = rm.npcs != null ? rm.npcs.gameObject : null;
            GameObject remotesGo = rm.remotes != null ? rm.remotes.gameObject : null;
            // activeSelf is recorded before deactivation so the restore puts each group back as it
            // was, including one that was already inactive.
            bool npcsWas = npcsGo != null && npcsGo.activeSelf, remotesWas = remotesGo != null && remotesGo.activeSelf;
            if (npcsGo != null) npcsGo.SetActive(false);
            if (remotesGo != null) remotesGo.SetActive(false);
            // Falls back to "#" plus the index when routeNames is missing or shorter than
            // routeIds, e.g. "#2".
            string routeName = rm.routeNames != null && idx < rm.routeNames.Length ? rm.routeNames[idx] : "#" + idx;
            Debug.Log(string.Format("[sv] {0}: {1:F2} km, pinow {2}, plik {3}, ",
                routeName, len / 1000f, shots.Count, svFile)
                + string.Format("far {0:F0}, mgla {1:F0}-{2:F0}, ", cam.farClipPlane, RenderSettings.fogStartDistance, RenderSettings.fogEndDistance)
                + string.Format("ekran {0}x{1}, ", Screen.width, Screen.height) + MainMenuController.GraphicsSummary());
            // Starting at -1 runs shots[0] twice: once as a discarded warm-up and once for real,
            // so 3 pins give 4 passes and 4 captures.
            for (int k = -1; k < shots.Count; k++)
            {
                SvShot sh = shots[Mathf.Max(k, 0)];
                bool warm = k < 0; // rozgrzewka — kadr kasowany po zapisie
                // Pin km becomes metres clamped to the route, e.g. km 2.5 on a 1800 m route gives
                // d = 1800, and a negative km gives 0.
                float d = Mathf.Clamp(sh.km * 1000f, 0f, len);
                path.Sample(d, out Vector3 p, out Quaternion q);
                rider.transform.position = p + Vector3.up * rider.rideHeight;
                rider.transform.rotation = q;
                // The route tangent is flattened to the horizontal; if it is almost vertical, the
                // squared length falls below 1e-6 and world forward is used instead.
                Vector3 fwd = q * Vector3.forward; fwd.y = 0f;
                fwd = fwd.sqrMagnitude > 1e-6f ? fwd.normalized : Vector3.forward; // yaw/pitch wzgledem biegu trasy, nie absolutnego N
                // Atan2(x, z) gives 0 for +Z and 90 for +X, so a route heading along +X with pin
                // yaw -30 gives a camera yaw of 60.
                float routeYaw = Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg;
                cam.transform.position = p + Vector3.up * sh.h;
                // In Unity's Euler convention a positive pitch about X tilts the camera downward.
                cam.transform.rotation = Quaternion.Euler(sh.pitch, routeYaw + sh.yaw, 0f);
                cam.fieldOfView = sh.fov;
                // The scene gets 1.2 s at the new pose before counting visible objects and
                // capturing.
                yield return new WaitForSeconds(1.2f);
                if (!warm)
                {
                    float blokiNear, blokiFar, wiaduktyNear, wiaduktyFar;
                    // A negative count means the named object was not found, which the log below
                    // reports instead of a number.
                    int bloki = SvCountVisible(cam, "BydgoszczBudynki", out blokiNear, out blokiFar);
                    int wiadukty = SvCountVisible(cam, "WiaduktyBydgoszcz", out wiaduktyNear, out wiaduktyFar);
                    Debug.Log(string.Format("[sv] {0}: km {1:F2}, yaw {2:F0} (trasa {3:F0}{4}{5:F0}), ",
                        sh.name, d / 1000f, routeYaw + sh.yaw, routeYaw, sh.yaw >= 0f ? "+" : "", sh.yaw)
                        + string.Format("pitch {0:F0}, h {1:F1}, fov {2:F0} — bloki w kadrze ", sh.pitch, sh.h, sh.fov)
                        + (bloki < 0 ? "brak obiektu BydgoszczBudynki" : string.Format("{0} (najblizszy {1:F0} m, najdalszy {2:F0} m)", bloki, blokiNear, blokiFar))
                        + ", wiadukty " + (wiadukty < 0 ? "brak obiektu WiaduktyBydgoszcz" : wiadukty.ToString())
                        + string.Format(", far {0:F0}", cam.farClipPlane));
                }
                // The file name comes from the pin name, so two pins with the same name write to
                // the same file and the later one wins.
                string outPath = Path.Combine(Application.persistentDataPath, warm ? "sv-warmup.png" : "sv-" + sh.name + ".png");
                ScreenCapture.CaptureScreenshot(outPath);
                if (!warm) Debug.Log("[sv] " + sh.name + " -> " + outPath);
                // CaptureScreenshot writes the file at the end of the frame, so the wait lets the
                // warm-up file exist before it is deleted; a failed delete only logs a warning.
                yield return new WaitForSeconds(0.6f);
                if (warm) { try { if (File.Exists(outPath)) File.Delete(outPath); } catch (Exception e) { Debug.LogWarning("[sv] nie skasowalem kadru rozgrzewkowego: " + e.Message); } }
            }
            // The renderer null check skips any renderer destroyed during the run.
            cam.fieldOfView = fovWas;
            for (int i = 0; i < riderRends.Length; i++) if (riderRends[i] != null) riderRends[i].enabled = riderRendsWas[i];
            if (hudC != null) hudC.gameObject.SetActive(true);
            if (npcsGo != null) npcsGo.SetActive(npcsWas);
            if (remotesGo != null) remotesGo.SetActive(remotesWas);
            // The count excludes the warm-up frame.
            Debug.Log(string.Format("[sv] KONIEC: {0} kadrow w {1}", shots.Count, Application.persistentDataPath));
            yield return new WaitForSeconds(1f);
            Application.Quit(0);
        }

        // -garvoria-shotride [wariant]: free ride on 'malbork', four screenshots 0.25 m apart along the route.
        private IEnumerator RideShotRoutine()
        {
            // Unlike SvShotsRoutine, the camera is left alone here; only the rider is moved along
            // the route.
            yield return new WaitForSeconds(3f);
            RouteManager rm = FindFirstObjectByType<RouteManager>();
            if (rm == null) { Debug.LogError("[shot] brak RouteManagera"); Application.Quit(1); yield break; }
            MainMenuController menu = FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            if (menu != null) menu.UiFreeRide();
            yield return new WaitForSeconds(1.5f);
            // The route id is fixed, and the same -1 handling as above covers a null routeIds.
            int idx = rm.routeIds != null ? Array.IndexOf(rm.routeIds, "malbork") : -1;
            if (idx < 0) { Debug.LogError("[shot] brak trasy 'malbork'"); Application.Quit(1); yield break; }
            yield return SelectWait(rm, idx);
            RiderController rider = rm.rider;
            RoadPath path = rm.CurrentPath;
            if (rider == null || path == null) { Debug.LogError("[shot] brak ridera/trasy"); Application.Quit(1); yield break; }
            path.Build();
            rider.enabled = false;
            // Variant changes are applied once and never undone; the run quits after the four
            // frames.
            if (shotVariant == "noshadow")
            { // A/B test: no directional-light shadow maps.
                foreach (Light l in FindObjectsByType<Light>(FindObjectsSortMode.None)) if (l.type == LightType.Directional) l.shadows = LightShadows.None;
                Debug.Log("[shot] wariant: slonce BEZ cieni");
            }
            else if (shotVariant == "norider")
            { // A/B test: turn off shadow casting for the own rider and the NPC riders.
                int off = 0;
                // GameObject.Find returns only active objects, so an inactive group is skipped and
                // adds nothing to the count.
                foreach (string rn in new[] { "Rider", "NpcRiders" })
                {
                    GameObject rgo = GameObject.Find(rn);
                    if (rgo == null) continue;
                    foreach (Renderer rq in rgo.GetComponentsInChildren<Renderer>(true)) { rq.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; off++; }
                }
                Debug.Log("[shot] wariant: zawodnicy bez cienia (" + off + " rendererow)");
            }
            for (int k = 0; k < 4; k++)
            {
                // Distances are 3.00, 3.25, 3.50 and 3.75 m from the route start.
                float d = 3f + k * 0.25f;
                path.Sample(d, out Vector3 p, out Quaternion q);
                rider.transform.position = p + Vector3.up * rider.rideHeight;
                rider.transform.rotation = q;
                yield return new WaitForSeconds(0.35f);
                // An empty variant gives zf-0.png to zf-3.png; "noshadow" gives zf-noshadow-0.png
                // and so on.
                string outPath = Path.Combine(Application.persistentDataPath, "zf" + (shotVariant == "" ? "" : "-" + shotVariant) + "-" + k + ".png");
                ScreenCapture.CaptureScreenshot(outPath);
                Debug.Log(string.Format("[shot] klatka {0}: dystans {1:F2} m -> {2}", k, d, outPath));
                // The second wait lets the end-of-frame write finish before the next pose.
                yield return new WaitForSeconds(0.35f);
            }
            Application.Quit(0);
        }

        // Zrzuty okienka zgody marketingowej i ekranu rejestracji przewinietego do zgody na newsletter.
        private IEnumerator ZgodaShotRoutine()
        {
            // Consent dialog capture first, then the registration form scrolled to its newsletter
            // consent, each with its own wait before capturing.
            yield return new WaitForSeconds(4f);
            string tresc = "Zapowiedzi nowych etapów i wydarzeń Ligi, zniżki i kody rabatowe od partnerów, nagrody do zdobycia. Newsletter e-mail i powiadomienia w aplikacji. Zrezygnujesz jednym kliknięciem.\n\nInformację o wygranej nagrodzie i wyniki dostaniesz zawsze, także bez tej zgody.\n\nZmienisz to w każdej chwili na stronie rideclub.example/moje-zgody.";
            // Arguments are positional; the three button labels are the accept, decline and
            // ask-later texts shown on the dialog.
            InfoModal.Show("Chcesz być na bieżąco?", tresc, null, null, "TAK, CHCĘ", null, null, "NIE, DZIĘKUJĘ", null, null, 0f, false, "ZAPYTAJ PÓŹNIEJ", null, false, true);
            yield return new WaitForSeconds(1.5f);
            string p = Path.Combine(Application.persistentDataPath, "zgoda-okienko.png");
            ScreenCapture.CaptureScreenshot(p);
            Debug.Log("[zgodashot] okienko -> " + p);
            yield return new WaitForSeconds(1f);
            // All modals are closed so the dialog does not cover the registration screenshot.
            InfoModal.CloseAll();
            LoginGate gate = FindFirstObjectByType<LoginGate>(FindObjectsInactive.Include);
            if (gate != null)
            {
                // Sets the private field named "unlocked" by reflection; if no such field exists,
                // the null-conditional skips SetValue silently and the run continues.
                typeof(LoginGate).GetField("unlocked", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(gate, false);
                if (gate.loginRoot != null) gate.loginRoot.SetActive(true);
                // UiSignup is called before UiRegNewsletter, with a one-second wait between, so
                // the registration group is showing when the newsletter step runs.
                gate.UiSignup();
                yield return new WaitForSeconds(1f);
                gate.UiRegNewsletter();
                UnityEngine.UI.ScrollRect scroll = gate.registerGroup != null ? gate.registerGroup.GetComponentInChildren<UnityEngine.UI.ScrollRect>(true) : null;
                // verticalNormalizedPosition 0 is the bottom of the ScrollRect.
                if (scroll != null) scroll.verticalNormalizedPosition = 0f;
                yield return new WaitForSeconds(1f);
                string pReg = Path.Combine(Application.persistentDataPath, "zgoda-rejestracja.png");
                ScreenCapture.CaptureScreenshot(pReg);
                Debug.Log("[zgodashot] rejestracja -> " + pReg);
            }
            else
            {
                Debug.LogWarning("[zgodashot] brak LoginGate");
            }
            yield return new WaitForSeconds(1.5f);
            Application.Quit(0);
        }

        // -garvoria-strojshot: zrzut okienka z nowym strojem (z -garvoria-bieg w dyscyplinie bieg).
        private IEnumerator StrojShotRoutine()
        {
            // Only an exact "-garvoria-bieg" argument counts, and the discipline is set before the
            // wait so the demo dialog is built for it.
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-garvoria-bieg") >= 0) DyscyplinaGry.UstawTymczasowo(Dyscyplina.Bieg);
            yield return new WaitForSeconds(4f);
            WardrobeNews.ShowDemo();
            yield return new WaitForSeconds(1.5f);
            string p = Path.Combine(Application.persistentDataPath, "stroj-okienko.png");
            ScreenCapture.CaptureScreenshot(p);
            Debug.Log("[strojshot] okienko -> " + p);
            yield return new WaitForSeconds(1.5f);
            Application.Quit(0);
        }

        private static void LookShotReport(string when)
        { // probe for the look bug: dump what the own rider (and each remote) is actually wearing — clothes texture + hashCode identity, helmet mesh, skin colour, so a pass or fail needs no visual judgement
            System.Text.StringBuilder sb = new System.Text.StringBuilder("[lookshot] " + when + ":");
            List<GameObject> targets = new List<GameObject>();
            GameObject rider = GameObject.Find("Rider");
            if (rider != null) targets.Add(rider);
            // FindObjectsByType skips inactive objects by default, so only active remote riders
            // are reported.
            foreach (Transform t in FindObjectsByType<Transform>(FindObjectsSortMode.None))
                if (t.name.StartsWith("RemoteRider_")) targets.Add(t.gameObject);
            foreach (GameObject go in targets)
            {
                string tops = "?", helmet = "?", skin = "?";
                foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
                    foreach (Material m in r.sharedMaterials)
                    {
                        if (m == null) continue;
                        // Only the first clothes material counts, and Helmet renderers are
                        // excluded so the helmet material cannot be taken for clothes.
                        if (r.name != "Helmet" && m.name.Contains("M_Clothes") && tops == "?")
                        {
                            // A texture with an empty name is reported by size plus hash; the hash
                            // separates two texture objects that would otherwise print alike.
                            Texture tex = m.mainTexture; tops = tex == null ? "null" : string.IsNullOrEmpty(tex.name) ? "pobrany " + tex.width + "x" + tex.height + " #" + tex.GetHashCode() : tex.name + " #" + tex.GetHashCode();
                        }
                        if (m.name.Contains("M_Skin") && skin == "?") skin = "(" + m.color.r.ToString("0.00") + "," + m.color.g.ToString("0.00") + "," + m.color.b.ToString("0.00") + ")";
                    }
                // Each SkinnedMeshRenderer named Helmet overwrites the earlier value, so the last
                // one found is reported.
                foreach (SkinnedMeshRenderer smr in go.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                    if (smr.name == "Helmet" && smr.sharedMesh != null) helmet = smr.sharedMesh.name + "/" + (smr.sharedMaterials.Length > 0 && smr.sharedMaterials[0] != null ? smr.sharedMaterials[0].name : "-");
                sb.Append("\n   ").Append(go.name).Append(": stroj=").Append(tops).Append(" kask=").Append(helmet).Append(" skora=").Append(skin);
            }
            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Calls Select, then polls once per frame until the route is ready, selected and has a
        /// path. Real time is used so timeScale cannot stall it, and it simply returns after the
        /// timeout with no error.
        /// </summary>
        private IEnumerator SelectWait(RouteManager rm, int idx, float timeout = 60f)
        {
            rm.Select(idx);
            float t0 = Time.realtimeSinceStartup;
            while ((!rm.Ready || rm.Selected != idx || rm.CurrentPath == null) && Time.realtimeSinceStartup - t0 < timeout)
                yield return null;
        }

    }
}
