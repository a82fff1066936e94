/*
 * Coroutines and helpers on a partial MonoBehaviour that run automated end-to-end checks of
 * workout, multi-route and FTP rides, plus a scripted reel recording. Each test routine sets a
 * windowed 1920×1200 resolution, finds scene objects, hides the login root, waits for the bridge
 * connection, and subscribes lambdas to bridge events that write into the routine's own local
 * variables. The routine then starts a ride and polls those locals against real-time deadlines. It
 * logs a verdict, saves a screenshot under persistentDataPath and quits with exit code 0 or 1. The
 * reel routine parses rivals from reelRiders, sends their looks once, then feeds fake telemetry
 * every step and a world message every 3 s.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using GarvoRia.Core;

namespace GarvoRia
{
    public partial class SmokeRunner : MonoBehaviour
    {
        /// <summary>
        /// Static demo running workout. If the repeated block runs its two segments three times,
        /// the segment durations add up to 720 + 3 × (630 + 180) + 420 = 3570 s.
        /// </summary>
        static WorkoutDef SampleBieg2()
        {
            return new WorkoutDef { id = "wb-demo-tempo", name = "Niedzielne tempo 3 × 2 km",
                sport = "run", blocks = new[] {
                new WorkoutBlock { type = 0, segs = new[] {
                    new WorkoutSeg { dur = 720, w = 380 } } },
                new WorkoutBlock { type = 2, reps = 3, segs = new[] {
                    new WorkoutSeg { dur = 630, w = 315 },
                    new WorkoutSeg { dur = 180, w = 420 } } },
                new WorkoutBlock { type = 1, segs = new[] {
                    new WorkoutSeg { dur = 420, w = 360, w2 = 420 } } }, } };
        }

        /// <summary>
        /// Static demo cycling workout with no sport set. Counting the three repeats, it lasts 600
        /// + 3 × (600 + 300) + 300 = 3600 s.
        /// </summary>
        static WorkoutDef SampleWorkout2()
        {
            return new WorkoutDef { id = "demo-ss", name = "Sweet Spot 3×10", blocks = new[] {
                new WorkoutBlock { type = 1, segs = new[] {
                    new WorkoutSeg { dur = 600, w = 100, w2 = 180 } } },
                new WorkoutBlock { type = 2, reps = 3, segs = new[] {
                    new WorkoutSeg { dur = 600, w = 230 },
                    new WorkoutSeg { dur = 300, w = 140 } } },
                new WorkoutBlock { type = 1, segs = new[] {
                    new WorkoutSeg { dur = 300, w = 160, w2 = 100 } } }, } };
        }

        IEnumerator ZrzutEkranu(string nazwa)
        {
            // Czeka do końca klatki, żeby zrzut zawierał cały wyrysowany obraz.
            yield return new WaitForEndOfFrame();
            // The capture returns a new texture, which is encoded to PNG, written as
            // persistentDataPath/nazwa.png and destroyed at once so that repeated shots do not
            // keep textures in memory.
            var tx = ScreenCapture.CaptureScreenshotAsTexture();
            var sc = System.IO.Path.Combine(Application.persistentDataPath, nazwa + ".png");
            System.IO.File.WriteAllBytes(sc, tx.EncodeToPNG());
            Object.Destroy(tx);
            Debug.Log($"[ui] {nazwa} {Screen.width}x{Screen.height} -> {sc}");
        }

        /// <summary>
        /// Workout ERG check: arms a 90 s workout, rides it in sim mode and passes only if a
        /// completed result arrives, enough ERG state messages and distinct targets were seen, and
        /// the last telemetry time is near 90 s.
        /// </summary>
        IEnumerator WorkoutTestRoutine()
        {
            Screen.SetResolution(1920, 1200, FullScreenMode.Windowed);
            // The 3 s pause lets the resolution change and scene startup settle before objects are
            // looked up.
            yield return new WaitForSeconds(3f);
            var rm = Object.FindFirstObjectByType<RouteManager>();
            var ctrl = Object.FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            var bridge = Object.FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
            var gate = Object.FindFirstObjectByType<LoginGate>(FindObjectsInactive.Include);
            // The login root is hidden so that the login screen does not cover the menu the test
            // drives.
            if (gate != null && gate.loginRoot != null) gate.loginRoot.SetActive(false);
            if (rm == null || ctrl == null || bridge == null)
            {
                Debug.LogError("[workouttest] BLAD — brak RouteManager/MainMenuController/BridgeClient");
                Application.Quit(1); yield break;
            }
            // Polls every 0.5 s for up to 40 s, which is at most 80 checks, before giving up on
            // the connection.
            for (float tw = 0; !bridge.Connected && tw < 40f; tw += 0.5f)
                yield return new WaitForSeconds(0.5f);
            if (!bridge.Connected)
            {
                Debug.LogError("[workouttest] BLAD — mostek nie wstal w 40 s (odpal panel)");
                Application.Quit(1); yield break;
            }
            // Sim mode is requested before the route is chosen, and a further 3 s pass before
            // route index 0 is selected with a 60 s limit.
            bridge.SendSimMode(true);
            yield return new WaitForSeconds(3f);
            yield return SelectWait(rm, 0, 60f);
            // Three 30 s blocks give a total of 90 s, which is why the check on lastT below
            // accepts values from 89 to 91.5 s.
            var def = new WorkoutDef { id = "wt-erg", name = "Test ERG", blocks = new[] {
                new WorkoutBlock { type = 0,
                    segs = new[] { new WorkoutSeg { dur = 30, w = 150 } } },
                new WorkoutBlock { type = 1,
                    segs = new[] { new WorkoutSeg { dur = 30, w = 150, w2 = 250 } } },
                new WorkoutBlock { type = 0,
                    segs = new[] { new WorkoutSeg { dur = 30, w = 120 } } },
            } };
            WorkoutRun.Arm(def);
            int ergStates = 0;
            var targets = new System.Collections.Generic.HashSet<int>();
            bool gotResult = false, completed = false;
            float lastT = 0f;
            // These handlers count every ERG state message, store each watt target rounded to a
            // whole number while ERG is on (so near-equal floats collapse into one entry), and
            // keep the latest result flags and telemetry time.
            bridge.OnErgState += m => { ergStates++; if (m.on) targets.Add(Mathf.RoundToInt(m.watts)); };
            bridge.OnResult += m => { gotResult = true; completed = m.completed; };
            bridge.OnTelemetry += m => lastT = m.t;
            ctrl.UiStartWorkoutRide();
            yield return new WaitForSeconds(8f);
            // After 8 s with no telemetry, only a warning listing the HUD, connection and armed
            // states is logged; the test still goes on.
            if (lastT <= 0f)
                Debug.LogWarning($"[workouttest] po 8 s bez telemetrii: hud={(ctrl.hudCanvas != null && ctrl.hudCanvas.activeInHierarchy)} bridge={bridge.Connected} armed={WorkoutRun.Active}");
            float t0 = Time.realtimeSinceStartup;
            // Waits up to 240 s of real time for a result, checking every 0.5 s.
            while (!gotResult && Time.realtimeSinceStartup - t0 < 240f)
                yield return new WaitForSeconds(0.5f);
            bool ok0 = ergStates >= 3;
            // At least five distinct rounded targets are needed: 150 W, 120 W, and the values met
            // while the middle block moves from 150 toward 250 W.
            bool ok1 = targets.Count >= 5;
            bool ok2 = lastT >= 89f && lastT <= 91.5f;
            bool ok = gotResult && completed && ok0 && ok1 && ok2;
            Debug.Log($"[workouttest] result={gotResult} completed={completed} ergstates={ergStates} " +
                      $"celow={targets.Count} lastT={lastT:F1}s → {(ok ? "OK" : "BLAD")}");
            if (!ok) Debug.LogError("[workouttest] BLAD — szczegoly wyzej");
            yield return new WaitForSeconds(2f);
            string shot = System.IO.Path.Combine(Application.persistentDataPath, "workouttest-raport.png");
            // CaptureScreenshot writes the file later in the frame, so there is a 2 s wait before
            // Quit.
            ScreenCapture.CaptureScreenshot(shot);
            Debug.Log("[workouttest] zrzut raportu -> " + shot);
            yield return new WaitForSeconds(2f);
            Application.Quit(ok ? 0 : 1);
        }

        /// <summary>
        /// Multi-route check: starts a ride across two routes available on disk, 150 m before the
        /// end of the first one, and then verifies the move to the second route, telemetry on it,
        /// two results and the report chip.
        /// </summary>
        IEnumerator KilkaTestRoutine()
        {
            Screen.SetResolution(1920, 1200, FullScreenMode.Windowed);
            yield return new WaitForSeconds(3f);
            var rm = Object.FindFirstObjectByType<RouteManager>();
            var ctrl = Object.FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            var bridge = Object.FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
            var gate = Object.FindFirstObjectByType<LoginGate>(FindObjectsInactive.Include);
            if (gate != null && gate.loginRoot != null) gate.loginRoot.SetActive(false);
            if (rm == null || ctrl == null || bridge == null || rm.routeIds == null)
            {
                Debug.LogError("[kilkatest] BLAD — brak RouteManager/MainMenuController/BridgeClient");
                Application.Quit(1); yield break;
            }
            // Besides the connection, this also waits for PanelKilka, polling every 0.5 s for up
            // to 60 s.
            for (float tw = 0; (!bridge.Connected || !bridge.PanelKilka) && tw < 60f; tw += 0.5f)
                yield return new WaitForSeconds(0.5f);
            if (!bridge.Connected || !bridge.PanelKilka)
            {
                Debug.LogError($"[kilkatest] BLAD — mostek 1.0.25 nie wstał w 60 s (connected={bridge.Connected}, kilka={bridge.PanelKilka})");
                Application.Quit(1); yield break;
            }
            bridge.SendSimMode(true);
            yield return new WaitForSeconds(3f);

            // dwie trasy z dysku
            string idA = rm.SelectedId;
            string idB = "";
            // The selected route is kept as the first route only when its data is available.
            // Otherwise the loop below takes the first available id as route A and the next
            // available id that differs from it as route B. For example, with routeIds [a, b, c]
            // and only b and c available, route A is b and route B is c.
            if (!WorldBundleManager.Available(idA)) idA = "";
            foreach (var id in rm.routeIds)
                if (WorldBundleManager.Available(id))
                {
                    if (idA.Length == 0) idA = id;
                    else if (id != idA) { idB = id; break; }
                }
            if (idA.Length == 0 || idB.Length == 0)
            {
                Debug.LogError("[kilkatest] BLAD — mniej niż dwie trasy na dysku");
                Application.Quit(1); yield break;
            }
            // Route A is loaded first so that its CurrentPath length can be used to place the
            // start.
            yield return SelectWait(rm, rm.IndexOf(idA), 60f);
            if (rm.CurrentPath == null)
            {
                Debug.LogError($"[kilkatest] BLAD — trasa {idA} się nie wczytała");
                Application.Quit(1); yield break;
            }
            rm.DismissPendingUpdate();

            int results = 0;
            float lastT = -1f;
            bool trasa2Tele = false;
            // Each result increments the counter, so the abort later can be detected as a new
            // result on top of the one from the route change.
            bridge.OnResult += m =>
            {
                results++;
                Debug.Log($"[kilkatest] result #{results}: {m.distanceM} m, {m.timeSec:0} s, rideId {m.rideId}");
            };
            bridge.OnTelemetry += m =>
            {
                lastT = m.t;
                // Telemetry counts as being on the second route only once the route index is 1 and
                // the change between routes has finished.
                if (KilkaTrasJazda.Idx == 1 && !KilkaTrasJazda.Przejscie) trasa2Tele = true;
            };

            // start tuż przed końcem pierwszej trasy
            var o = RideOptions.Defaults();
            o.Trasy = new[] { idA, idB };
            // The start point is 150 m before the end of the route and never below zero. A 4000 m
            // route starts at 3850 m, and a 100 m route starts at 0 m.
            o.StartM = Mathf.Max(0f, rm.CurrentPath.TotalLength - 150f);
            o.StartMode = RideStartMode.Distance;
            o.Bots = RideBots.Off;
            float t0 = Time.realtimeSinceStartup;
            Debug.Log($"[kilkatest] start: {idA} od {o.StartM:0} m (trasa {rm.CurrentPath.TotalLength:0} m) > {idB}");
            ctrl.RideOptionsGo(o);

            // czekamy na przejście na trasę 2 i telemetrię na niej
            float tPrzejscie = -1f;
            float deadline = 180f;
            // Polls every 0.25 s for up to 180 s. It records the first moment the second route is
            // active and leaves the loop once telemetry has also arrived there.
            while (Time.realtimeSinceStartup - t0 < deadline)
            {
                if (tPrzejscie < 0f && KilkaTrasJazda.Idx == 1 && !KilkaTrasJazda.Przejscie)
                    tPrzejscie = Time.realtimeSinceStartup - t0;
                if (tPrzejscie >= 0f && trasa2Tele) break;
                yield return new WaitForSeconds(0.25f);
            }
            // The change only counts if the route manager itself now has route B selected and
            // loaded.
            bool okPrzejscie = tPrzejscie >= 0f && rm.SelectedId == idB && rm.SelectedLoaded;
            Debug.Log($"[kilkatest] przejście: {(okPrzejscie ? $"OK po {tPrzejscie:0.0} s" : "BRAK")} · trasa teraz {rm.SelectedId} · telemetria na 2. trasie {trasa2Tele}");

            yield return new WaitForSeconds(6f);
            ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(Application.persistentDataPath, "kilkatest-trasa2.png"));

            yield return new WaitForSeconds(1);
            int przed = results;
            // After the abort, this waits up to 20 s for the result count to rise above its value
            // before the abort, then another 3 s so the report can build.
            bridge.SendAbort();
            float t1 = Time.realtimeSinceStartup;
            while (results == przed && Time.realtimeSinceStartup - t1 < 20f) yield return new WaitForSeconds(0.25f);
            yield return new WaitForSeconds(3f);
            var rep = GarvoRia.RideReport.Current;
            string kicker = rep != null && rep.title != null ? rep.title.text : "";
            string chip = rep != null && rep.statusChip != null ? rep.statusChip.text : "";
            ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(Application.persistentDataPath, "kilkatest-raport.png"));
            // A pass needs at least two results, and the report status chip text has to contain "2
            // TRASY".
            bool ok = okPrzejscie && trasa2Tele && results >= 2 && chip.Contains("2 TRASY");
            Debug.Log($"[kilkatest] wyniki {results} · raport: „{kicker}” / „{chip}” → {(ok ? "OK" : "BLAD")}");
            yield return new WaitForSeconds(2f);
            Application.Quit(ok ? 0 : 1);
        }

        /// Test FTP bez roweru: klatki telemetrii wstrzykiwane lokalnie do mostka,
        /// sprawdza ostrzeżenie, odrzucenie, wynik i panel wyniku.
        IEnumerator FtpTestRoutine()
        {
            // The HUD and the result panel are found as components on the controller's HUD canvas.
            // A missing HUD, panel or bridge fails the test at once.
            Screen.SetResolution(1920, 1200, FullScreenMode.Windowed);
            yield return new WaitForSeconds(3f);
            var ctrl = Object.FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            var bridge = Object.FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
            var gate = Object.FindFirstObjectByType<LoginGate>(FindObjectsInactive.Include);
            if (gate != null && gate.loginRoot != null) gate.loginRoot.SetActive(false);
            var hudRoot = ctrl != null ? ctrl.hudCanvas : null;
            var fhud = hudRoot != null ? hudRoot.GetComponent<FtpTestHud>() : null;
            var fpanel = hudRoot != null ? hudRoot.GetComponent<FtpResultPanel>() : null;
            if (bridge == null || fhud == null || fpanel == null)
            {
                Debug.LogError("[ftptest] BLAD — brak BridgeClient/FtpTestHud/FtpResultPanel");
                Application.Quit(1); yield break;
            }
            // The HUD is shown and the menu hidden so that the HUD components update and can be
            // read, since no ride is started through the menu.
            if (hudRoot != null) hudRoot.SetActive(true);
            if (ctrl != null && ctrl.menuRoot != null) ctrl.menuRoot.SetActive(false);

            string ftpmarkJson = null;
            // Every outgoing message that contains an "ftpmark" key is captured; the latest one is
            // kept for the checks after the finish.
            bridge.OnSend += j => { if (j.Contains("\"ftpmark\"")) ftpmarkJson = j; };
            FtpTestRun.Begin(GarvoRia.Ftp.FtpProtocol.Ftp20);
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            // Builds one telemetry frame by hand. Power fills both power and power3s, distance is
            // t × 4.2 m, and invariant culture keeps a dot as the decimal mark. For example, t =
            // 10 with 200 W gives "power":200, "d":42 and "t":10.0.
            System.Func<float, float, float, bool, string, string> frame = (l, p, cad, paused, reason) =>
                "{\"type\":\"telemetry\",\"power\":" + p.ToString("0.#", inv) + ",\"power3s\":" + p.ToString("0.#", inv) +
                ",\"cadence\":" + cad.ToString("0.#", inv) + ",\"hr\":150,\"v\":4.2,\"d\":" + (l * 4.2f).ToString("0.#", inv) +
                ",\"t\":" + l.ToString("0.0#", inv) + ",\"paused\":" + (paused ? "true" : "false") +
                ",\"pauseReason\":\"" + reason + "\",\"finished\":false,\"progress\":0.1}";
            // Feeds 840 s of telemetry at 0.5 s steps, which is 1680 frames, with power equal to
            // the workout target at 90 rpm. It gives up a frame only every 120 frames, 14 times in
            // all.
            float tEnd = 840f;
            int injected = 0;
            for (float t = 0.5f; t <= tEnd; t += 0.5f)
            {
                float w = WorkoutRun.TargetAt(t);
                bridge.InjectLocal(frame(t, w, 90f, false, ""));
                // co 120 próbek oddaj klatkę
                if (++injected % 120 == 0) yield return null;
            }
            yield return null; yield return null;   // widok odświeża się w Update
            // kolejne 20 s: moc z celu przy 88 rpm
            for (float t = tEnd + 0.5f; t <= tEnd + 20f; t += 0.5f)
                bridge.InjectLocal(frame(t, WorkoutRun.TargetAt(t), 88f, false, ""));
            yield return null;
            yield return null;

            // 100 W przy 40 rpm: najpierw ostrzeżenie, potem odrzucenie
            bool warned = false;
            for (float t = tEnd + 20.5f; t <= tEnd + 34f; t += 0.5f)   // 13.5 s pod progiem
            {
                // One frame is yielded after each injection so the HUD's Update runs before its
                // state is read. The warning is only recorded while no refusal has happened yet,
                // and the loop stops at the refusal.
                bridge.InjectLocal(frame(t, 100f, 40f, false, ""));
                yield return null;   // widok aktualizuje się w Update
                if (!warned && fhud.warnBox != null && fhud.warnBox.activeSelf && !fhud.DebugRefused)
                {
                    warned = true;
                    Debug.Log($"[ftptest] WARNING widoczny przy t={t:F1}");
                }
                if (fhud.DebugRefused) break;
            }
            yield return null;
            bool okWarn = warned, okRefused = fhud.DebugRefused;

            // The target at 880 s must match the cooldown watt value within 0.5 W.
            float w45 = WorkoutRun.TargetAt(tEnd + 40f);
            bool okCooldown = Mathf.Abs(w45 - FtpTestRun.SchladzanieW) < 0.5f;

            // Finishing now should send the ftpmark message, which is captured by the handler set
            // up earlier.
            fhud.UiFinishNow();
            yield return null;
            bool okMark = ftpmarkJson != null;
            var oc = FtpTestRun.LastOutcome;
            // The FTP outcome is consistent when it is valid, its FTP equals the value computed
            // from its best one-minute power, and that best power lies between 240 and 265 W.
            bool okFtp = oc != null && oc.valid && oc.ftpW == GarvoRia.Ftp.FtpTest.FtpFromBest(oc.best1MinW)
                         && oc.best1MinW >= 240 && oc.best1MinW <= 265;
            // The exact text "ftpW":<value>, with no space after the colon, must appear in the
            // captured mark message.
            bool okMarkFtp = okMark && oc != null && ftpmarkJson.Contains("\"ftpW\":" + oc.ftpW);
            // wynik jazdy otwiera panel wyniku
            bridge.InjectLocal("{\"type\":\"result\",\"timeSec\":" + (tEnd + 40f).ToString("0.#", inv) +
                ",\"distanceM\":3500,\"avgW\":180,\"maxW\":270,\"avgHr\":150,\"maxHr\":170,\"avgCadence\":85,\"wkg\":2.4,\"kg\":75,\"completed\":false}");
            yield return new WaitForSeconds(1.5f);
            bool okPanel = fpanel.panel != null && fpanel.panel.activeSelf;

            bool ok = okWarn && okRefused && okCooldown && okMark && okFtp && okMarkFtp && okPanel;
            Debug.Log($"[ftptest] warning={okWarn} refusal={okRefused} cooldown75={okCooldown} " +
                      $"ftpmark={okMark} ftpSpojne={okFtp} markFtp={okMarkFtp} panel={okPanel} " +
                      $"best={oc?.best1MinW} ftp={oc?.ftpW} → {(ok ? "OK" : "BLAD")}");
            if (!ok) Debug.LogError("[ftptest] BLAD — szczegoly wyzej");
            string shot = System.IO.Path.Combine(Application.persistentDataPath, "ftptest-wynik.png");
            ScreenCapture.CaptureScreenshot(shot);
            Debug.Log("[ftptest] zrzut panelu wyniku -> " + shot);
            yield return new WaitForSeconds(2f);
            Application.Quit(ok ? 0 : 1);
        }

        // Rywale wprost z reelRiders (7-polowe "nazwa|dystans|kmh|wkg|suit|sport|plec").
        IEnumerator ReelRoutine()
        {
            // A fixed 10 s wait gives the scene time to start before the show is opened.
            yield return new WaitForSeconds(10f);
            var rivals = ReelRivals();
            string clipSrc = BridgeClient.Instance != null ? BridgeClient.Instance.showReplayPath : "";
            TelemetryReplay.ShowUrl = "file://" + clipSrc;
            ControllerRouter.Instance.OpenShowDebug();
            BridgeClient.Instance.SendWorldMessage(ReelLooksJson(rivals));
            Debug.Log($"[reel] rywale: {string.Join(", ", rivals.ConvertAll(r => r.name))}");

            // t is a step counter that advances by a nominal 0.05 s per step, not by measured
            // time. The loop stops when t reaches 300 or the reel ride is no longer active. phase
            // is the position within the timeline cycle, and its first 2.5 s are only waited out.
            float t = 0f, dt = 0.05f, cycle = ReelTimeline.CycleSeconds;
            float schowanyDo = 0f;
            float nadawaj = 0f;
            while (t < 300f)
            {
                float phase = t % cycle;
                if (phase < 2.5f) { yield return new WaitForSeconds(dt); t += dt; continue; }
                float tw = Time.realtimeSinceStartup;
                yield return new WaitForSeconds(dt);
                if (!ReelShowState.ReelRideActive()) break;
                float tSeg = cycle - phase;
                // If one 0.05 s wait took more than 0.1 s of real time, pose updates are held back
                // for the next 9 s.
                if (Time.realtimeSinceStartup - tw > 2f * dt) schowanyDo = Time.realtimeSinceStartup + 9f;
                float tst = Time.time;
                // Distance and speed come from Time.time, not from t. The two flags are set once
                // the start line is passed and once the finish line is passed, with the second one
                // only when BiegFinish is false.
                float d = ReelTimeline.DystansErgRide(tst), v = ReelTimeline.PredkoscErgRide(tst);
                BridgeClient.Instance.FakeTelemetry(d, ReelTimeline.WattsAt(tst), ReelTimeline.RpmAt(tst),
                    d >= ReelTimeline.StartLineM, !ReelTimeline.BiegFinish && d >= ReelTimeline.FinishLineM, v);
                t += dt;
                // World messages with rival positions are limited to one every 3 s of real time.
                if (Time.realtimeSinceStartup >= nadawaj)
                {
                    BridgeClient.Instance.SendWorldMessage(ReelWorldJson(rivals, d, v, tSeg));
                    nadawaj = Time.realtimeSinceStartup + 3f;
                }
                if (Time.realtimeSinceStartup < schowanyDo) continue;
                // The replay pose is only set beyond 20 m and when the timeline gives a sample.
                // The cadence effect then receives the values that UstawReel returns.
                if (d > 20f && ReelTimeline.Sample(d, out float yaw, out float lean, out float biodroP, out float stepS, out float iStep, out float fCad))
                {
                    // The second condition repeats the held-back check above, so it is false here
                    // and pause depends only on speed under 3 m/s.
                    bool paused = v < 3f || Time.realtimeSinceStartup < schowanyDo;
                    var (kol, air) = TelemetryReplay.Instance.UstawReel(t, yaw, lean, biodroP, stepS, iStep, fCad, d, paused);
                    if (BridgeClient.Instance != null && PlayCadEffect.Instance != null)
                        PlayCadEffect.Instance.OnCadence(kol, air);
                }
                // When the timeline reports it has finished, the routine waits 3 s, resets t to
                // start a new cycle and saves a screenshot named "reel" plus settings.reelCzytaj.
                if (ReelTimeline.Finished(t)) { yield return new WaitForSeconds(3f); t = 0f; yield return ZrzutEkranu("reel" + settings.reelCzytaj); }
            }
            Debug.Log("[reel] reel skonczony");
            Application.Quit(0);
        }

        // Podmienia teksturę we wszystkich materiałach, których nazwa zaczyna się od klucza.
        static int ZastosujReelTex(string klucz, Texture2D texT, bool tylkoKolarze = false)
        {
            // The count n includes every distinct matching material, even one that already held
            // the texture.
            int n = 0;
            // Many renderers can share one material, so this set makes sure each material is
            // handled and counted once.
            var widziane = new System.Collections.Generic.HashSet<Material>();
            // With tylkoKolarze set, only active skinned mesh renderers are searched; otherwise
            // every renderer is searched, inactive ones included.
            Renderer[] rs = tylkoKolarze
                ? Object.FindObjectsByType<SkinnedMeshRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                : Object.FindObjectsByType<Renderer>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var r in rs)
                foreach (var m in r.sharedMaterials)
                {
                    // These are shared materials, so a change shows on every renderer that uses
                    // the same material.
                    if (m == null || !m.name.StartsWith(klucz) || !widziane.Add(m)) continue;
                    if (m.HasProperty("_BaseMap") && m.GetTexture("_BaseMap") != texT) m.SetTexture("_BaseMap", texT);
                    if (m.HasProperty("_MainTex") && m.GetTexture("_MainTex") != texT) m.SetTexture("_MainTex", texT);
                    // An emission map is replaced only when the material already has one, so
                    // materials without emission stay without it.
                    if (m.HasProperty("_EmissionMap") && m.GetTexture("_EmissionMap") != null && m.GetTexture("_EmissionMap") != texT)
                        m.SetTexture("_EmissionMap", texT);
                    n++;
                }
            return n;
        }

        /// <summary>
        /// Applies every key and texture pair in reelTexy again and ignores the returned counts.
        /// </summary>
        void PonowReelTex(bool tylkoKolarze = false)
        {
            foreach (var (klucz, tex) in reelTexy)
                ZastosujReelTex(klucz, tex, tylkoKolarze);
        }

        /// <summary>
        /// Reads field i as an invariant-culture float. A missing or unparsable field gives def;
        /// for example, ["x","12.5"] yields 12.5 for i = 1 and def for i = 3.
        /// </summary>
        static float ReelPole(string[] sp, int i, float def)
        {
            if (sp.Length <= i || !float.TryParse(sp[i], System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out float v))
                return def;
            return v;
        }

        System.Collections.Generic.List<ReelRival> ReelRivals()
        {
            var lista = new System.Collections.Generic.List<ReelRival>();
            // An empty or null reelRiders gives an empty list, so the reel runs with no rivals.
            if (string.IsNullOrEmpty(reelRiders)) return lista;
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            var fl = System.Globalization.NumberStyles.Float;
            // Ids start at 901 and go up only for accepted entries, so skipped entries leave no
            // gaps.
            int id = 901;
            foreach (var s in reelRiders.Split(';'))
            {
                var f = s.Split('|');
                // An entry needs a name and a distance field; entries with a blank name or with
                // only one field are skipped.
                if (f.Length < 2 || string.IsNullOrWhiteSpace(f[0])) continue;
                var r = new ReelRival { id = id++, name = f[0].Trim(), suit = f.Length > 4 ? f[4].Trim() : "" };
                // When parsing fails, TryParse leaves zero, so a bad distance or speed offset
                // becomes 0. A missing speed field also stays 0.
                float.TryParse(f[1], fl, inv, out r.dd);
                if (f.Length > 2) float.TryParse(f[2], fl, inv, out r.dv);
                // The default of 3.2 stays when the field is missing, empty or unparsable.
                r.wkg = 3.2f;
                if (f.Length > 3 && float.TryParse(f[3], fl, inv, out float wkg)) r.wkg = wkg;
                string sport = f.Length > 5 ? f[5].Trim().ToLowerInvariant() : "";
                // An empty sport field falls back to reelSport. Any other value counts as running
                // only if it is exactly "run" after trimming and lowercasing.
                r.run = sport == "run" || (sport == "" && reelSport == "run");
                // Example: "A|-5|1.8|3.8|red|run|k" gives id 901, dd -5, dv 1.8, wkg 3.8, suit
                // "red", and sets both run and kobieta to true.
                r.kobieta = f.Length > 6 && f[6].Trim().ToUpperInvariant() == "K";
                lista.Add(r);
            }
            return lista;
        }

        string ReelLooksJson(System.Collections.Generic.List<ReelRival> rivals)
        {
            var sb = new System.Text.StringBuilder("{\"type\":\"looks\",\"looks\":[");
            for (int i = 0; i < rivals.Count; i++)
            {
                var r = rivals[i];
                if (i > 0) sb.Append(',');
                sb.Append("{\"id\":").Append(r.id).Append(",\"look\":{");
                // A suit entry must hold two parts separated by '|': the first becomes the remote
                // suit id and the second the suit URL.
                if (ReelSuits.TryGetValue(r.suit, out var suit))
                {
                    var sp = suit.Split('|');
                    sb.Append("\"suit\":\"remote:").Append(sp[0]).Append("\",\"suitUrl\":\"").Append(sp[1]).Append("\",");
                }
                // Skin tint is id mod 4, and the helmet is "road" for even ids and "tt" for odd
                // ones. Id 901 gets tint 1 and "tt".
                sb.Append("\"skin\":\"tint:").Append(r.id % 4).Append("\",\"helmet\":\"").Append(r.id % 2 == 0 ? "road" : "tt").Append('"');
                if (r.kobieta) sb.Append(",\"plec\":\"K\"");
                if (r.run)
                {
                    // Running gear is chosen by the rival's index k, so it varies between rivals
                    // and wraps around each list. For k = 0 the indices are 1, 1 and 1, each taken
                    // modulo the list length.
                    int k = r.id - 901;
                    sb.Append(",\"sport\":\"run\",\"okulary\":\"").Append(BiegGarderoba.Okulary[(k + 1) % BiegGarderoba.Okulary.Length].id)
                      .Append("\",\"glowa\":\"").Append(BiegGarderoba.Glowa[(k * 3 + 1) % BiegGarderoba.Glowa.Length].id)
                      .Append("\",\"buty\":\"").Append(BiegGarderoba.Buty[(k * 2 + 1) % BiegGarderoba.Buty.Length].id).Append('"');
                }
                sb.Append("}}");
            }
            sb.Append("]}");
            string json = sb.ToString();
            // The looks JSON is wrapped as a string inside a worldmsg envelope. Backslashes are
            // escaped before quotes, so the backslashes added for quotes are not doubled.
            return "{\"type\":\"worldmsg\",\"json\":\"" + json.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}";
        }

        string ReelWorldJson(System.Collections.Generic.List<ReelRival> rivals, float d, float v, float tSeg)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            var sb = new System.Text.StringBuilder("{\"type\":\"world\",\"riders\":[");
            for (int i = 0; i < rivals.Count; i++)
            {
                var r = rivals[i];
                // Rival speed is the player's speed plus dv converted from km/h to m/s, and never
                // less than 1 m/s. The position adds the fixed offset and the extra distance
                // gained over the rest of the cycle. With d = 1000, v = 10, dd = -5, dv = 1.8 and
                // tSeg = 20, this gives rv = 10.5 and rd = 1005.
                float rv = Mathf.Max(1f, v + r.dv / 3.6f);
                float rd = d + r.dd + r.dv / 3.6f * tSeg;
                if (i > 0) sb.Append(',');
                // Quotes are removed from names so they cannot break the JSON string.
                sb.Append("{\"id\":").Append(r.id).Append(",\"userId\":0,\"name\":\"").Append(r.name.Replace("\"", ""))
                  .Append("\",\"d\":").Append(rd.ToString("F1", inv)).Append(",\"v\":").Append(rv.ToString("F2", inv))
                  .Append(",\"power\":").Append((r.wkg * 72f).ToString("F0", inv)).Append(",\"wkg\":").Append(r.wkg.ToString("F1", inv))
                  .Append(",\"cadence\":").Append((r.run ? 164 + r.id % 9 : 86 + r.id % 7).ToString(inv))
                  .Append(r.run ? ",\"sport\":\"run\"" : "").Append('}');
            }
            // The total sent is the number of rivals plus one.
            sb.Append("],\"total\":").Append(rivals.Count + 1).Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Packs the index, the speed and the seconds per kilometre, with speed held at 1 km/h or
        /// more. At 12 km/h this gives 300 s.
        /// </summary>
        static Vector3 BiegSplit(int k, float kmh) => new Vector3(k, kmh, 3600f / Mathf.Max(kmh, 1f));
    }
}
