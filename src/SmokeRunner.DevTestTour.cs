/*
 * Runs automated smoke checks that start a route the way a player would and report the outcome
 * through the log and the process exit code. DevTestRoutine and TourRoutine share the same startup
 * sequence: wait, find RouteManager, click free ride, select the route through SelectWait, poll
 * until the ride HUD is active while re-clicking, then hide the login overlay. DevTestRoutine
 * drives the DevDrive throttle and checks motion, wheel spin and braking. TourRoutine moves the
 * disabled rider to eight points along the route, places the camera and saves a screenshot at
 * each. ReelPrefillSplits fakes split history on FreeRidePanelHud through reflection, and
 * SvCountVisible counts renderers inside a camera frustum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using GarvoRia.Events;

namespace GarvoRia
{
    public partial class SmokeRunner : MonoBehaviour
    {
        // splity kilometrów z panelu: floor(d/1000) pełnych kilometrów + bieżący kawałek.
        // Najnowszy split na początku listy.
        private void ReelPrefillSplits(float d, float tRide, float vRef = 9.2f)
        {
            // The panel is looked up including inactive objects; if there is none, nothing is
            // changed.
            var panel = UnityEngine.Object.FindFirstObjectByType<FreeRidePanelHud>(FindObjectsInactive.Include);
            if (panel == null) return;
            // Every field is reached by name through reflection, including private ones, and each
            // access uses ?. so a renamed or missing member is silently skipped instead of
            // throwing.
            const BindingFlags BF = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var t = typeof(FreeRidePanelHud);
            // Example: d = 2450 m gives floorKm = 2, so two full kilometre splits plus 450 m in
            // the current kilometre.
            int floorKm = Mathf.FloorToInt(d / 1000f);
            var splits = t.GetField("splits", BF)?.GetValue(panel) as List<Vector3>;
            if (splits != null)
            {
                splits.Clear();
                // The seed depends only on floorKm, so the same distance produces the same random
                // split values on every run.
                var rnd = new System.Random(floorKm * 7919 + 17);
                // Each split is inserted at index 0, so km 1 ends up last. Run uses a km/h speed
                // of vRef·3.6 ± 0.3 (9.2 m/s gives 32.82–33.42) passed to BiegSplit; otherwise the
                // vector is km, speed 33.5–36.7 and power reelWatts ± 6.
                for (int km = 1; km <= floorKm; km++)
                    splits.Insert(0, reelSport == "run"
                        ? BiegSplit(km, vRef * 3.6f - 0.3f + (float)rnd.NextDouble() * 0.6f)
                        : new Vector3(km, 33.5f + (float)rnd.NextDouble() * 3.2f, reelWatts - 6f + (float)rnd.NextDouble() * 12f));
                var rows = t.GetField("splitRows", BF)?.GetValue(panel) as Array;
                // Drops entries beyond the number of row objects, keeping the newest at the front;
                // if splitRows is not an Array, nothing is trimmed.
                if (rows != null && splits.Count > rows.Length)
                    splits.RemoveRange(rows.Length, splits.Count - rows.Length);
            }
            // bieżący split dostanie dokładnie ostatni kawałek dystansu
            t.GetField("lastKmIdx", BF)?.SetValue(panel, floorKm);
            // The current kilometre is backdated by the time the partial distance took at vRef: d
            // = 2450, vRef = 9.2 gives 450 / 9.2 ≈ 48.9 s before tRide.
            t.GetField("kmStartT", BF)?.SetValue(panel, tRide - (d - floorKm * 1000f) / vRef);
            // The per-kilometre power sum and its time both start at zero for the current
            // kilometre.
            t.GetField("kmPwSum", BF)?.SetValue(panel, 0f);
            t.GetField("kmDt", BF)?.SetValue(panel, 0f);
            t.GetField("lastT", BF)?.SetValue(panel, tRide);
            // With sumPwrDt = reelWatts·tRide and sumDt = tRide, the whole-ride average power
            // comes out exactly reelWatts.
            t.GetField("sumPwrDt", BF)?.SetValue(panel, reelWatts * tRide);
            t.GetField("sumDt", BF)?.SetValue(panel, tRide);
            // RenderSplits runs last so the rows show the state written above.
            t.GetMethod("RenderSplits", BF)?.Invoke(panel, null);
        }

        // Czy peleton mnie realnie wyprzedza (≥2 towarzyszy w odległości 1-14 m przed)?
        // Brak npcs / ridera — zawsze true (nikt mnie nie zostawi).
        private static bool GroupAhead(NpcRiders npcs, RiderController rider)
        {
            if (npcs == null || rider == null) return true;
            // Only the first n entries of snap are read.
            int n = npcs.FillShared(out var snap);
            int ahead = 0;
            for (int i = 0; i < n; i++)
            {
                // A positive value means the NPC is ahead of the rider along the route.
                float ahead_m = snap[i].d - rider.VisualDistance;
                // The bounds are strict, so a companion exactly 1 m or 14 m ahead is not counted.
                if (snap[i].companion && ahead_m > 1f && ahead_m < 14f) ahead++;
            }
            return ahead >= 2;
        }
        // Test auto-gazu DevDrive: start trasy, jazda ~8 s z gazem (DevDrive 60) i pomiar,
        // kontrola kręcenia kół, potem gaz 0 i sprawdzamy hamowanie: prędkość ~0 i
        // brak teleportu. Zrzut ekranu jazdy. Wynik (OK/BLAD) do logu + kod wyjścia.
        private System.Collections.IEnumerator DevTestRoutine()
        {
            yield return new WaitForSeconds(3f); // FtpBackend wczytuje pliki ~1-2 s
            var rm = UnityEngine.Object.FindFirstObjectByType<RouteManager>();
            // Every failure quits with code 1 so an external runner sees the failure.
            if (rm == null) { Debug.LogError("[devtest] brak RouteManagera"); Application.Quit(1); yield break; }
            // Dalej przez swój ekran (jak człowiek), NIE przez rm.UiStartCurrent.
            var menu = UnityEngine.Object.FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            if (menu != null) menu.UiFreeRide();
            yield return new WaitForSeconds(1.5f);
            // tourRoute is clamped into the routeIds range; with routeIds null the upper bound is
            // 0, so idx becomes 0.
            int idx = Mathf.Clamp(tourRoute, 0, (rm.routeIds?.Length ?? 1) - 1);
            // Yielding the enumerator runs SelectWait as a nested coroutine; this routine resumes
            // only after it finishes.
            yield return SelectWait(rm, idx, 60f);
            // Wjazd przez ekran-menu w gałąź FREE RIDE.
            float twait = 0f, nextClick = 4f;
            // Stops when the HUD is active or after about 40 s of frame time; a timeout logs
            // nothing here, and a missing HUD surfaces below as a missing DevDriveHud.
            while (twait < 40f && (rm.hud == null || !rm.hud.gameObject.activeInHierarchy))
            {
                // Pierwszy tap bywa za szybki — ponawiamy klik co 4 s.
                if (menu != null && twait >= nextClick) { menu.UiFreeRide(); nextClick += 4f; }
                twait += Time.deltaTime; yield return null;
            }
            // login bywa widoczny nad HUD-em — ukryj go (UI-only).
            var gate = UnityEngine.Object.FindFirstObjectByType<LoginGate>(FindObjectsInactive.Include);
            if (gate != null && gate.loginRoot != null && gate.loginRoot.activeSelf) gate.loginRoot.SetActive(false);
            yield return new WaitForSeconds(2.5f);
            var rider = rm.rider;
            var hud = rm.hud;
            // DevDriveHud must sit on the HUD's own GameObject, otherwise the test fails.
            var dev = hud != null ? hud.GetComponent<DevDriveHud>() : null;
            if (rider == null || dev == null)
            {
                Debug.LogError($"[devtest] BLAD — rider {rider != null} / DevDriveHud {dev != null} (tryb DEV? GarvoRiaDev.IsDev={GarvoRiaDev.IsDev})");
                Application.Quit(1);
                yield break;
            }
            // DOWÓD NA WŁAŚCIWY EKRAN: przełącznik GearPanel/DevDriveToggle musi istnieć.
            bool toggleOk = hud.transform.Find("GearPanel/DevDriveToggle") != null ||
                            FindAny("DevDriveToggle") != null;
            // --- jazda z gazem (DevDrive 60) i pomiar
            float d0 = rider.VisualDistance;
            dev.SetActive(true);
            dev.Step(60);
            yield return new WaitForSeconds(8f);
            float d1 = rider.VisualDistance;
            // SmoothSpeed is in m/s; ×3.6 converts it to km/h for logging and the tolerance below.
            float v1 = rider.SmoothSpeed * 3.6f;
            string shot = Path.Combine(Application.persistentDataPath,
                $"devtest-{idx}-km{d1 / 1000f:F1}.png".Replace(',', '.'));
            ScreenCapture.CaptureScreenshot(shot);
            // The capture is written at the end of a frame, so the short wait lets it land before
            // the wheel check.
            yield return new WaitForSeconds(0.5f);
            // --- koła MUSZĄ się kręcić: czytamy BikeSync.wheels[0].localRotation
            // przez 30 klatek i sumujemy kąt obrotu.
            BikeSync bikeSync = rider.GetComponentInChildren<BikeSync>();
            var wheelT = bikeSync != null && bikeSync.wheels != null && bikeSync.wheels.Length > 0 ? bikeSync.wheels[0] : null;
            float spin = 0f;
            if (wheelT != null)
            {
                var qPrev = wheelT.localRotation;
                // Quaternion.Angle returns the smallest angle between orientations, so any
                // per-frame turn above 180° is under-counted.
                for (int wf = 0; wf < 30; wf++) { yield return null; spin += Quaternion.Angle(qPrev, wheelT.localRotation); qPrev = wheelT.localRotation; }
            }
            // Missing wheels count as a pass; otherwise more than 90° in total over 30 frames is
            // required.
            bool wheelsOk = wheelT == null || spin > 90f;
            Debug.Log(wheelT == null ? "[devtest] kola: BRAK BikeSync/wheels — pomiar pominiety"
                : $"[devtest] kola: {spin:F0} st. obrotu w 30 klatek przy {rider.SmoothSpeed * 3.6f:F0} km/h " + (wheelsOk ? "OK" : "BLAD — KOLA STOJA"));
            // --- gaz 0 i pomiar wytracania
            dev.Step(-60);
            yield return new WaitForSeconds(3f);
            float d2 = rider.VisualDistance;
            float v2 = rider.SmoothSpeed * 3.6f;
            // DevDrive is switched off before the final check, which requires rider.DevDrive to be
            // false afterwards.
            dev.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            // Tolerancja dobiegu proporcjonalna do prędkości: min. 25 m albo 2.5 s jazdy z v1.
            float tol = Mathf.Max(25f, v1 / 3.6f * 2.5f);
            // More than 50 m in 8 s is an average above 6.25 m/s, about 22.5 km/h.
            bool jazda = d1 - d0 > 50f;                 // gaz dał ruch
            // Braking passes when speed is under 2 km/h after 3 s and the distance covered while
            // slowing stays within tol.
            bool hamuje = v2 < 2f && Mathf.Abs(d2 - d1) < tol;
            Debug.Log($"[devtest] checkbox={toggleOk} gaz60: {d1 - d0:F0} m w 8 s ({v1:F1} km/h) | gaz0: v={v2:F1} km/h, +{d2 - d1:F0} m (tol {tol:F0}) | DevDrive po OFF={rider.DevDrive} | zrzut {shot}  " +
                      (toggleOk && jazda && hamuje && !rider.DevDrive && wheelsOk ? "OK" : "BLAD"));
            // The exit code uses the same five conditions as the OK/BLAD log line.
            Application.Quit(toggleOk && jazda && hamuje && !rider.DevDrive && wheelsOk ? 0 : 1);
        }

        private System.Collections.IEnumerator TourRoutine()
        {
            yield return new WaitForSeconds(3f); // FtpBackend wczytuje pliki ~1-2 s
            var rm = UnityEngine.Object.FindFirstObjectByType<RouteManager>();
            if (rm == null) { Debug.LogError("[tour] brak RouteManagera"); Application.Quit(1); yield break; }
            // Wjazd przez ekran-menu, identycznie jak człowiek.
            var menu = UnityEngine.Object.FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            if (menu != null) menu.UiFreeRide();
            yield return new WaitForSeconds(1.5f);

            int idx = Mathf.Clamp(tourRoute, 0, (rm.routeIds?.Length ?? 1) - 1);
            if (!string.IsNullOrEmpty(tourRouteId) && rm.routeIds != null)
            {
                // A non-empty tourRouteId overrides the numeric index; an unknown id quits with
                // code 1.
                int byId = System.Array.IndexOf(rm.routeIds, tourRouteId);
                if (byId >= 0) idx = byId;
                else { Debug.LogError($"[tour] brak trasy '{tourRouteId}'"); Application.Quit(1); yield break; }
            }
            yield return SelectWait(rm, idx, 60f);
            // Ten sam poller jak w DevTestRoutine: czekamy na HUD jazdy, ponawiając klik.
            float twait = 0f, nextClick = 4f;
            while (twait < 40f && (rm.hud == null || !rm.hud.gameObject.activeInHierarchy))
            {
                if (menu != null && twait >= nextClick) { menu.UiFreeRide(); nextClick += 4f; }
                twait += Time.deltaTime; yield return null;
            }
            // login bywa widoczny nad HUD-em — ukryj go (UI-only).
            var gate = UnityEngine.Object.FindFirstObjectByType<LoginGate>(FindObjectsInactive.Include);
            if (gate != null && gate.loginRoot != null && gate.loginRoot.activeSelf)
                gate.loginRoot.SetActive(false);
            // Wyłącz CameraRig, żeby jego pętla nie nadpisywała
            // ustawianej ręcznie kamery.
            if (!string.IsNullOrEmpty(tourLookAt) && rm.cameraRig != null)
                rm.cameraRig.enabled = false;
            yield return new WaitForSeconds(2.5f); // poll HUD-panel + wczytanie planów

            var rider = rm.rider;
            var path = rm.CurrentPath;
            if (rider == null || path == null) { Debug.LogError("[tour] brak ridera/trasy"); Application.Quit(1); yield break; }
            // The path is built before TotalLength, Sample and SamplePos are used.
            path.Build();
            // With the controller disabled, the position and rotation set below stay as written.
            rider.enabled = false; // wolny przelot klatkami

            float len = path.TotalLength;
            // Falls back to "#" plus the index when no name exists for idx.
            string name = rm.routeNames != null && idx < rm.routeNames.Length ? rm.routeNames[idx] : "#" + idx;
            Debug.Log($"[tour] {name}: {len / 1000f:F2} km");

            // Ukryj nakładki oczekiwania/pauzy, żeby nie zasłaniały kadrów.
            var hud = rm.hud;
            if (hud != null)
            {
                if (hud.waitingOverlay != null) hud.waitingOverlay.SetActive(false);
                if (hud.pauseOverlay != null) hud.pauseOverlay.SetActive(false);
            }
            // Zoom minimapy zmieniany w trakcie przelotu; na końcu przywracany.
            var mini = UnityEngine.Object.FindFirstObjectByType<MinimapHud>(FindObjectsInactive.Include);
            // The saved zoom is restored into PlayerPrefs at the end; the live minimap is not
            // cycled back.
            int zoomWas = PlayerPrefs.GetInt(MinimapHud.Klucz, 1);
            float[] frac = { 0.002f, 0.06f, 0.16f, 0.3f, 0.5f, 0.7f, 0.86f, 0.995f };
            // A slice needs tourKm0 ≥ 0 and tourKm1 > tourKm0; then the eight shots are spread
            // evenly and inclusively, e.g. km 2 to 9 gives 2, 3, …, 9.
            bool slice = tourKm0 >= 0f && tourKm1 > tourKm0;
            for (int k = 0; k < frac.Length; k++)
            {
                if (mini != null)
                {
                    // Zmiana zoomu przed kadrem 3 i 6: grupy 0-2 | 3-5 | 6-7
                    if (k == 3 || k == 6) mini.UiCycleZoom(); // kolejny zoom
                }
                // k / 7 runs from 0 to 1, and the result is clamped into the route length.
                float d = slice ? Mathf.Clamp(tourKm0 * 1000f + (tourKm1 - tourKm0) * 1000f * k / (frac.Length - 1), 0f, len)
                                : len * frac[k];
                // pos is the path point itself; rideHeight lifts the rider above it.
                path.Sample(d, out Vector3 pos, out Quaternion rot);
                rider.transform.position = pos + Vector3.up * rider.rideHeight;
                rider.transform.rotation = rot;
                GarvoRiaMgla.ObserverD = d; // mgła liczona od bieżącego kadru
                // The fog observer distance is set before Settle so fog matches this shot.
                GarvoRiaMgla.Settle();
                var cam = rm.cameraRig;
                if (cam != null)
                {
                    // Kadry 0-3 z 300 m od celu (N/E/S/W, wys. 150 m),
                    // dalsze z pozycji ridera na wys. 2.2 m — kamera celuje w obiekt.
                    // Bez celu — klasyczna kamera za riderem.
                    var lookObj = !string.IsNullOrEmpty(tourLookAt) ? GameObject.Find(tourLookAt) : null;
                    if (lookObj != null)
                    {
                        var rs = lookObj.GetComponentsInChildren<Renderer>();
                        // Bounds start from the first renderer, or a 1 m box at the object's
                        // position if it has none, and grow to cover every renderer.
                        var b = rs.Length > 0 ? rs[0].bounds : new Bounds(lookObj.transform.position, Vector3.one);
                        foreach (var r in rs) b.Encapsulate(r.bounds);
                        // Diag na każdym kadrze.
                        Debug.Log($"[shotzamek] cel '{tourLookAt}': rendererow {rs.Length}, center {b.center}, size {b.size}, rider {pos}, dystans {new Vector2(b.center.x - pos.x, b.center.z - pos.z).magnitude:F0} m, enabled {(rs.Length > 0 ? rs[0].enabled.ToString() : "-")}, visible {(rs.Length > 0 ? rs[0].isVisible.ToString() : "-")}");
                        if (k < 4)
                        {
                            Vector3[] ofs = { new Vector3(0, 0, 1), new Vector3(1, 0, 0), new Vector3(0, 0, -1), new Vector3(-1, 0, 0) }; // N/E/S/W
                            // The camera stands 300 m from the bounds centre horizontally at 150 m
                            // height and aims at the centre at 8 m height.
                            Vector3 stand = new Vector3(b.center.x, 150, b.center.z) + ofs[k] * 300f;
                            cam.transform.position = stand;
                            cam.transform.rotation = Quaternion.LookRotation((new Vector3(b.center.x, 8f, b.center.z) - stand).normalized, Vector3.up);
                        }
                        else
                        {
                            // Shots 4–7 look from 2.2 m above the rider's path point toward the
                            // target centre at 10 m height.
                            Vector3 phys = pos + Vector3.up * 2.2f;
                            cam.transform.position = phys;
                            cam.transform.rotation = Quaternion.LookRotation((new Vector3(b.center.x, 10f, b.center.z) - phys).normalized, Vector3.up);
                        }
                    }
                    else
                    {
                        // Direction comes from the point 40 m ahead; near the end d + 40 is
                        // clamped to len, and when the two points are within 0.1 m the path
                        // rotation is used instead.
                        Vector3 pos40 = path.SamplePos(Mathf.Min(d + 40f, len));
                        Vector3 fwd = (pos40 - pos).sqrMagnitude > 0.01f ? (pos40 - pos).normalized : rot * Vector3.forward;
                        // kamera 6.8 m za riderem, podniesiona o 12°.
                        Vector3 phys = pos + Vector3.up * 1.15f;
                        // 0.20943952 rad is 12°, so the camera sits 6.8 m back and 6.8·sin 12° ≈
                        // 1.41 m higher, aiming 2.5 m ahead of the rider.
                        Vector3 camPos = phys - fwd * 6.8f + Vector3.up * (6.8f * Mathf.Sin(0.20943952f));
                        cam.transform.position = camPos;
                        cam.transform.rotation = Quaternion.LookRotation((phys + fwd * 2.5f - camPos).normalized, Vector3.up);
                    }
                }
                yield return new WaitForSeconds(1.2f); // kilka klatek stabilnego HUD-u + kamery
                // -garvoria-hoverdot: kursor na pierwszą widoczną kropkę minimapy,
                // żeby sprawdzić dymek podpowiedzi.
                if (System.Array.IndexOf(Environment.GetCommandLineArgs(), "-garvoria-hoverdot") >= 0
                    && Mouse.current != null)
                {
                    var mmh = UnityEngine.Object.FindFirstObjectByType<MinimapHud>(FindObjectsInactive.Include);
                    if (mmh != null && mmh.dotsRoot != null && mmh.mask != null)
                    {
                        for (int ci = 0; ci < mmh.dotsRoot.childCount; ci++)
                        {
                            var ch = mmh.dotsRoot.GetChild(ci);
                            // Hidden dots and the template child are skipped.
                            if (!ch.gameObject.activeSelf || ch.name == "DotTemplate") continue;
                            // With a null camera the dot's world position is taken as a screen
                            // point, which holds for a Screen Space Overlay canvas.
                            Vector2 sp = RectTransformUtility.WorldToScreenPoint(null, ch.position);
                            // Only a dot inside the minimap mask rectangle is used, so dots
                            // clipped by the mask are skipped.
                            if (RectTransformUtility.RectangleContainsScreenPoint(mmh.mask, sp))
                            {
                                Mouse.current.WarpCursorPosition(sp);
                                Debug.Log($"[tour] hoverdot: kursor na {ch.name} @ {sp}");
                                break; // pierwsza widoczna
                            }
                        }
                    }
                    yield return new WaitForSeconds(0.4f); // 1 tick hovera (250 ms) + margines
                    if (mmh != null && mmh.tooltip != null)
                        Debug.Log($"[tour] hoverdot: dymek aktywny={mmh.tooltip.gameObject.activeSelf} local={mmh.tooltip.localPosition} parent={mmh.tooltip.parent.name} mouse={Mouse.current.position.ReadValue()}");
                }
                // Shot files are named by route index, shot number and kilometre, with a dot
                // decimal as above.
                string path_ = Path.Combine(Application.persistentDataPath,
                    $"tour-{idx}-{k}-km{d / 1000f:F1}.png".Replace(',', '.'));
                ScreenCapture.CaptureScreenshot(path_);
                Debug.Log($"[tour] km {d / 1000f:F1} -> {path_}");
                // Waits for the capture to be written before the next shot moves the camera.
                yield return new WaitForSeconds(0.5f); // dopisz zrzut, zanim ruszy następny kadr
            }

            // Only the PlayerPrefs value is restored; the quit follows after a short wait.
            PlayerPrefs.SetInt(MinimapHud.Klucz, zoomWas); // przywróć zoom, z którym przyszedł user
            yield return new WaitForSeconds(1.5f);
            Application.Quit(0);
        }

        /// <summary>
        /// Parses lines of name,km,yaw,pitch,h,fov with invariant culture, so decimals must use a
        /// dot. Blank lines and lines starting with # are skipped, columns after the sixth are
        /// ignored, and bad or unnamed lines are logged with their line number and dropped.
        /// </summary>
        private static List<SvShot> ReadSvShots(string file)
        {
            var list = new List<SvShot>();
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            int lineNo = 0;
            foreach (var raw in File.ReadAllLines(file))
            {
                lineNo++;
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var p = line.Split(',');
                if (p.Length < 6) { Debug.LogError($"[sv] {file}:{lineNo} — oczekiwane 6 kolumn, jest {p.Length}: '{line}'"); continue; }
                var s = new SvShot { name = p[0].Trim() };
                // The && chain stops at the first failed parse, and the whole line is then
                // rejected; an empty name also rejects the line.
                if (!(float.TryParse(p[1].Trim(), System.Globalization.NumberStyles.Float, inv, out s.km) &&
                      float.TryParse(p[2].Trim(), System.Globalization.NumberStyles.Float, inv, out s.yaw) &&
                      float.TryParse(p[3].Trim(), System.Globalization.NumberStyles.Float, inv, out s.pitch) &&
                      float.TryParse(p[4].Trim(), System.Globalization.NumberStyles.Float, inv, out s.h) &&
                      float.TryParse(p[5].Trim(), System.Globalization.NumberStyles.Float, inv, out s.fov)) || s.name.Length == 0)
                { Debug.LogError($"[sv] {file}:{lineNo} — nie parsuje: '{line}'"); continue; }
                list.Add(s);
            }
            return list;
        }

        // Liczy włączone renderery pod obiektem rootName, które są w frustum kamery
        // i bliżej niż farClipPlane; zwraca też najbliższy/najdalszy dystans.
        // Brak obiektu → -1.
        private static int SvCountVisible(Camera cam, string rootName, out float nearest, out float farthest)
        {
            nearest = float.MaxValue; farthest = 0f;
            var root = GameObject.Find(rootName);
            // A missing root returns −1 for the count and both distances.
            if (root == null) { nearest = -1f; farthest = -1f; return -1; }
            var planes = GeometryUtility.CalculateFrustumPlanes(cam);
            var cp = cam.transform.position;
            int count = 0;
            foreach (var r in root.GetComponentsInChildren<Renderer>())
            {
                if (r == null || !r.enabled) continue;
                var b = r.bounds;
                // The test uses bounding boxes, so partly visible or hidden renderers still count.
                if (!GeometryUtility.TestPlanesAABB(planes, b)) continue;
                // SqrDistance measures to the nearest point of the box, giving 0 when the camera
                // is inside it.
                float dist = Mathf.Sqrt(b.SqrDistance(cp));
                if (dist >= cam.farClipPlane) continue;
                count++;
                if (dist < nearest) nearest = dist;
                if (dist > farthest) farthest = dist;
            }
            // With no renderer counted, both distances become 0 instead of their starting values.
            if (count == 0) { nearest = 0f; farthest = 0f; }
            return count;
        }
    }
}
