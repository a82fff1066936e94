/*
 * Runs a scripted UI screenshot session. After the window settles, it reads uiShot and
 * command-line flags, puts one screen of the game into a chosen state, saves a PNG under
 * Application.persistentDataPath, and quits. Each branch shows or hides the login root, menu and
 * HUD canvases. It feeds BridgeClient hand-written JSON through MarkLocalConnected and
 * InjectLocal, or sets debug statics on screens, and then names the shot in uiPending. Some
 * branches take extra captures or log pass/fail checks along the way. The shared tail captures the
 * named shot, can grab two more frames, restores the bike model preference, and calls
 * Application.Quit(0).
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GarvoRia.Core;
using GarvoRia.Ftp;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace GarvoRia
{
    public partial class SmokeRunner : MonoBehaviour
    {
        /// <summary>
        /// Unity runs this as a coroutine, so each yield hands control back to the frame loop, and
        /// WaitForSeconds counts scaled game time. No branch returns early. Whatever branch runs,
        /// control falls through to the common capture and Application.Quit(0) at the bottom. A
        /// shot that cannot find its objects still writes a PNG, with an error line in the log
        /// explaining what was missing.
        /// </summary>
        IEnumerator UiShotRoutine()
        {
            // The first 3.5 s lets the scene finish starting up before the window is resized. The
            // 1.5 s after SetResolution gives the 1920x1200 windowed size time to apply, because
            // the resize is not in effect on the same frame it is requested.
            yield return new WaitForSeconds(3.5f);
            Screen.SetResolution(1920, 1200, FullScreenMode.Windowed);
            yield return new WaitForSeconds(1.5f);
            // -garvoria-bieg is checked first, so when both flags are given the run is chosen and
            // started. -garvoria-rower only sets the discipline and does not start a ride.
            if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(),
                    "-garvoria-bieg") >= 0)
            {
                DyscyplinaGry.UstawTymczasowo(Dyscyplina.Bieg);
                DyscyplinaGry.StartJazdy();
            }
            else if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(),
                    "-garvoria-rower") >= 0)
                DyscyplinaGry.UstawTymczasowo(Dyscyplina.Rower);
            // FilmMode: stan „sparowane" jak mostek lokalny, bez telemetrii.
            if (BridgeClient.FilmMode)
            {
                // FindObjectsInactive.Include lets the lookup also return a BridgeClient on a
                // disabled object. When none exists, the film setup is skipped, but the 1 s wait
                // after it still runs.
                var filmBridge = FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
                if (filmBridge != null)
                {
                    filmBridge.MarkLocalConnected();
                    // The devices message marks the trainer, heart-rate and cadence statuses as
                    // connected. Panels that read the device list then show a paired state without
                    // any hardware.
                    filmBridge.InjectLocal(
                        "{\"type\":\"devices\",\"panelVersion\":\"1.0.19\",\"trainerStatus\":\"connected\",\"trainerName\":\"TRENAZER\",\"trainerKind\":\"FTMS\",\"hrStatus\":\"connected\",\"hrName\":\"PULSOMETR\",\"cadenceStatus\":\"connected\"}");
                }
                yield return new WaitForSeconds(1.0f);
            }

            // Every later branch uses these four lookups. Any of them may be null, and most uses
            // below check for null first, so a scene missing one part usually still reaches the
            // capture.
            var loginGate = FindFirstObjectByType<LoginGate>(FindObjectsInactive.Include);
            var menuCanvas = FindAny("MenuCanvas");
            var menuController = FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            var hudCanvas = FindAny("HudCanvas");
            // Logs on one line whether the menu canvas is active (BRAK when it is missing) and
            // which of the controller, its sensors and menu roots, the login gate and its root
            // were found. This is the first place to look when a shot comes out wrong.
            Debug.Log("[ui] diag: menuCanvas=" + (menuCanvas != null ? menuCanvas.activeSelf.ToString() : "BRAK")
                + $" ctrl={menuController != null} sensors={menuController != null && menuController.sensorsPanel != null}"
                + $" menuRoot={menuController != null && menuController.menuRoot != null}"
                + $" gate={loginGate != null} loginRoot={loginGate != null && loginGate.loginRoot != null}");
            // The HUD starts hidden for every shot. Branches that need the ride, workout or report
            // HUD turn it back on themselves.
            if (hudCanvas != null) hudCanvas.SetActive(false);
            // Declared without a value. Every branch of the chain below must assign it, because
            // the file name of the final capture is built from it after the chain ends.
            string uiPending;

            // Shots 10 and 54 share one path. They differ only in which synthetic series feeds the
            // report and in the shot name.
            if (uiShot == 10 || uiShot == 54)
            {
                // uiShot=10: raport jazdy; uiShot=54: ten sam widok raportu dla biegu.
                if (hudCanvas != null) hudCanvas.SetActive(true);
                if (loginGate != null && loginGate.loginRoot != null) loginGate.loginRoot.SetActive(false);
                if (menuCanvas != null) menuCanvas.SetActive(false);
                // The HUD canvas was just activated, so one second passes before its RideReport is
                // read and filled. This lets its own enable and first-frame work run first.
                yield return new WaitForSeconds(1.0f);
                var report = hudCanvas != null ? hudCanvas.GetComponent<RideReport>() : null;
                if (report != null)
                {
                    // For 54, SyntheticRun also fills rFit. For 10, SyntheticRide leaves rFit
                    // null, and that null is what SetSeriesForTest and the FIT export receive.
                    float[] rPower, rCadence, rStartEpoch;
                    IReadOnlyList<float[]> rFit = null;
                    if (uiShot == 54)
                        SyntheticRun(out rPower, out rCadence, out rStartEpoch, out rFit);
                    else
                        SyntheticRide(out rPower, out rCadence, out rStartEpoch);
                    // SetSeriesForTest gets all four series first. Show then draws the report from
                    // the same power, cadence and start arrays.
                    report.SetSeriesForTest(rPower, rCadence, rStartEpoch, rFit);
                    report.Show(rPower, rCadence, rStartEpoch);
                    ReportChartHover rHover = report.timelineImg != null
                        ? report.timelineImg.GetComponent<ReportChartHover>() : null;
                    // The hover marker is placed one frame after Show, at 0.63 along the chart, so
                    // the chart has a frame to lay out. Without a ReportChartHover on timelineImg,
                    // the run continues and only an error is logged.
                    if (rHover != null) { yield return null; rHover.ShowAt(0.63f); }
                    else Debug.LogError("[ui] BLAD — brak ReportChartHover na wykresie (odpal RAPORT 2)");
                    // Eksport FIT bez ekranu: -garvoria-fitout <ścieżka>
                    var argsAll = System.Environment.GetCommandLineArgs();
                    int fitIx = System.Array.IndexOf(argsAll, "-garvoria-fitout");
                    // The flag counts only when a path follows it. A trailing -garvoria-fitout with
                    // no value is ignored.
                    if (fitIx >= 0 && fitIx + 1 < argsAll.Length)
                    {
                        // An export failure is caught and logged so the run still reaches the
                        // on-screen capture. The series are handed to the report again right
                        // before ExportFitTo, so the export works from exactly the arrays built
                        // above.
                        try
                        {
                            report.SetSeriesForTest(rPower, rCadence, rStartEpoch, rFit);
                            report.ExportFitTo(argsAll[fitIx + 1]);
                            Debug.Log("[ui] FIT zapisany: " + argsAll[fitIx + 1]);
                        }
                        catch (System.Exception ex) { Debug.LogError("[ui] BLAD FIT: " + ex); }
                    }
                    // After UiExportFit returns, the log shows the text of exportBtnText, or ?
                    // when that field is null. The series are set again before the call, as with
                    // the headless export.
                    if (System.Array.IndexOf(argsAll, "-garvoria-fitdialog") >= 0)
                    {
                        // Dialog systemowy pliku na ekranie.
                        report.SetSeriesForTest(rPower, rCadence, rStartEpoch, rFit);
                        report.UiExportFit();
                        Debug.Log("[ui] FIT dialog zamkniety, etykieta: "
                            + (report.exportBtnText != null ? report.exportBtnText.text : "?"));
                    }
                }
                else Debug.LogError("[ui] BLAD — brak RideReport na HudCanvas (odpal RAPORT 2)");
                // The shot name is set after the report work whether or not a RideReport was
                // found. A missing report still produces a capture under this name.
                uiPending = uiShot == 54 ? "ui-54-raport-bieg" : "ui-10-raport";
            }
            else if (uiShot == 12)
            {
                // Unlike shots 10 and 11, this branch hides only menuRoot and leaves the menu
                // canvas as it is. The options, sensors and account panels used below belong to
                // menuController.
                if (hudCanvas != null) hudCanvas.SetActive(true);
                if (loginGate != null && loginGate.loginRoot != null) loginGate.loginRoot.SetActive(false);
                if (menuController != null && menuController.menuRoot != null) menuController.menuRoot.SetActive(false);
                yield return new WaitForSeconds(1.0f);
                // -garvoria-audiotest adds 20 s on top of the 1 s above, before the HUD is
                // touched.
                if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-garvoria-audiotest") >= 0)
                    yield return new WaitForSeconds(20f);
                var hudV3 = hudCanvas != null ? hudCanvas.GetComponent<HudV3Controller>() : null;
                // The waiting overlay is turned off so it does not cover the HUD during the ESC
                // steps and the pause shot.
                if (hudV3 != null && hudV3.waitingOverlay != null) hudV3.waitingOverlay.SetActive(false);
                var router = FindFirstObjectByType<UiEscapeRouter>(FindObjectsInactive.Include);
                // The ESC check runs only when the HUD controller, the escape router and the
                // options panel all exist. Otherwise one error line is logged, and the pause part
                // below still runs.
                if (hudV3 != null && router != null && menuController != null
                    && menuController.optionsPanel != null)
                {
                    // The sensors and account panels are closed first, so the escape steps deal
                    // only with the options opened by UiGraphicsOptions.
                    if (menuController.sensorsPanel != null)
                        menuController.sensorsPanel.SetActive(false);
                    if (menuController.accountPanel != null)
                        menuController.accountPanel.SetActive(false);
                    hudV3.UiGraphicsOptions();
                    // Expected sequence: options open; the first Escape closes them with no pause
                    // menu showing; the second opens hudV3.menuPanel; the third closes it. faza2
                    // also passes when menuPanel is null, but faza3 and faza4 need the panel, so
                    // OK appears only when all four phases hold.
                    bool faza1 = menuController.optionsPanel.activeInHierarchy;
                    bool esc1 = router.Escape(); // → zamyka opcje
                    bool faza2 = !menuController.optionsPanel.activeInHierarchy
                                 && (hudV3.menuPanel == null || !hudV3.menuPanel.activeSelf);
                    bool esc2 = router.Escape(); // → otwiera MENU
                    bool faza3 = hudV3.menuPanel != null && hudV3.menuPanel.activeSelf;
                    bool esc3 = router.Escape(); // → zamyka MENU
                    bool faza4 = hudV3.menuPanel != null && !hudV3.menuPanel.activeSelf;
                    Debug.Log($"[ui] ESC test: opcje otwarte={faza1} -> ESC({esc1}) zamknal opcje={faza2} -> ESC({esc2}) otworzyl pauze={faza3} -> ESC({esc3}) zamknal pauze={faza4}"
                              + (faza1 && faza2 && faza3 && faza4 ? "  OK" : "  BLAD"));
                }
                else
                    Debug.LogError("[ui] BLAD — brak HudV3Controller/UiEscapeRouter/optionsPanel");
                // -garvoria-pauzashot: mostek lokalny z danymi pauzy.
                bool pauseShot = System.Array.IndexOf(System.Environment.GetCommandLineArgs(),
                    "-garvoria-pauzashot") >= 0;
                // The pause bridge is looked up only with -garvoria-pauzashot. Without that flag it
                // stays null and no messages are injected.
                var pauseBridge = pauseShot ? FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include) : null;
                // Only with -garvoria-pauzashot and a bridge found. A devices message advertising
                // ride options, a pause button and an ERG trainer goes in first, then one
                // telemetry frame with paused true and pauseReason manual, so the pause menu has
                // data to show.
                if (pauseBridge != null)
                {
                    pauseBridge.MarkLocalConnected();
                    pauseBridge.InjectLocal(
                        "{\"type\":\"devices\",\"panelVersion\":\"1.0.25\",\"rideOpts\":1,\"kilka\":1,\"woSkip\":1,\"pauseBtn\":1,\"trainerStatus\":\"connected\",\"trainerName\":\"TRENAZER\",\"trainerKind\":\"FTMS\",\"trainerErg\":\"yes\"}");
                    pauseBridge.InjectLocal(
                        "{\"type\":\"telemetry\",\"power\":0,\"power3s\":0,\"cadence\":0,\"hr\":132,\"v\":0,\"d\":5230,\"rd\":5230,\"t\":612,\"paused\":true,\"pauseReason\":\"manual\",\"finished\":false,\"progress\":0.25,\"kg\":78,\"gear\":12,\"grade\":1.2,\"powerAge\":40}");
                }
                // When the ESC test passed, it left the pause menu closed, so this toggle opens it
                // for the shot. It runs whenever menuPanel exists, whether or not the test ran.
                if (hudV3 != null && hudV3.menuPanel != null)
                    hudV3.UiToggleMenu();
                yield return new WaitForSeconds(0.6f);
                // A second paused telemetry frame is sent 0.6 s after the toggle. It is identical
                // to the first except that hr is 131 instead of 132. Another 0.3 s then passes
                // before the shot is named.
                if (pauseBridge != null)
                    pauseBridge.InjectLocal(
                        "{\"type\":\"telemetry\",\"power\":0,\"power3s\":0,\"cadence\":0,\"hr\":131,\"v\":0,\"d\":5230,\"rd\":5230,\"t\":612,\"paused\":true,\"pauseReason\":\"manual\",\"finished\":false,\"progress\":0.25,\"kg\":78,\"gear\":12,\"grade\":1.2,\"powerAge\":40}");
                yield return new WaitForSeconds(0.3f);
                uiPending = "ui-12-pauza";
            }
            else if (uiShot == 11)
            {
                // Podgląd popupu profilu zawodnika.
                if (hudCanvas != null) hudCanvas.SetActive(true);
                if (loginGate != null && loginGate.loginRoot != null) loginGate.loginRoot.SetActive(false);
                if (menuCanvas != null) menuCanvas.SetActive(false);
                yield return new WaitForSeconds(1.0f);
                // Show receives the stored player name and user id, falling back to a default name
                // and 0 when the PlayerPrefs keys are absent. It also receives fixed numbers and
                // the current DyscyplinaGry.BiegTejJazdy value.
                var popup = hudCanvas != null ? hudCanvas.GetComponent<RiderProfilePopup>() : null;
                if (popup != null)
                    popup.Show(UnityEngine.PlayerPrefs.GetString("liga.playerName", "Zawodnik Ligi"),
                        UnityEngine.PlayerPrefs.GetInt("liga.userId", 0),
                        212f, 2.8f, 5400f, DyscyplinaGry.BiegTejJazdy, 2.9f);
                else Debug.LogError("[ui] BLAD — brak RiderProfilePopup na HudCanvas (odpal RIDER POPUP)");
                // Diagnostyka sortowania: co stoi na HudCanvas.
                yield return new WaitForSeconds(4.0f);
                // Four seconds later, each child of HudCanvas is logged with its index and name.
                // Inactive children get (off), and children with their own Canvas get their
                // sorting order and override flag. For example, an entry reads 2:Name(off)[canvas
                // sort 5 ovr True].
                if (hudCanvas != null)
                {
                    var sb = new System.Text.StringBuilder("[ui] HudCanvas dzieci: ");
                    for (int i = 0; i < hudCanvas.transform.childCount; i++)
                    {
                        var c = hudCanvas.transform.GetChild(i);
                        var cv = c.GetComponent<Canvas>();
                        sb.Append(i).Append(':').Append(c.name)
                          .Append(c.gameObject.activeSelf ? "" : "(off)")
                          .Append(cv != null ? $"[canvas sort {cv.sortingOrder} ovr {cv.overrideSorting}]" : "")
                          .Append("  ");
                    }
                    Debug.Log(sb.ToString());
                }
                uiPending = "ui-11-rider-popup";
            }
            else if (uiShot == 17)
            {
                // HUD treningu.
                if (hudCanvas != null) hudCanvas.SetActive(true);
                if (loginGate != null && loginGate.loginRoot != null) loginGate.loginRoot.SetActive(false);
                if (menuCanvas != null) menuCanvas.SetActive(false);
                yield return new WaitForSeconds(1.0f);
                var hud = hudCanvas != null ? hudCanvas.GetComponent<WorkoutHud>() : null;
                if (hud != null)
                {
                    // SampleWorkout is armed before the preview so the HUD has workout steps to
                    // draw. The devices message sent next advertises an ERG-capable trainer.
                    WorkoutRun.Arm(SampleWorkout());
                    var woBridge = FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
                    if (woBridge != null)
                    {
                        woBridge.MarkLocalConnected();
                        woBridge.InjectLocal(
                            "{\"type\":\"devices\",\"panelVersion\":\"1.0.25\",\"rideOpts\":1,\"kilka\":1,\"woSkip\":1,\"trainerStatus\":\"connected\",\"trainerName\":\"TRENAZER\",\"trainerKind\":\"FTMS\",\"trainerErg\":\"yes\"}");
                    }
                    // ERG stays on unless -garvoria-noerg is given. With both -garvoria-noerg and
                    // -garvoria-noergnote, a second DebugPreview with 5 and 0 follows the first,
                    // then DebugNoErgNote runs. The log line calls this state five seconds into
                    // the workout.
                    bool erg = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-garvoria-noerg") < 0;
                    hud.DebugPreview(750f, 152f, erg);
                    if (!erg && System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-garvoria-noergnote") >= 0)
                    {
                        hud.DebugPreview(5f, 0f, false);
                        hud.DebugNoErgNote();
                        Debug.Log("[ui] trening-hud: napis TRENING BEZ ERG (5 s treningu)");
                    }
                    // -garvoria-skipshot triggers UiSkipStep after the preview and logs
                    // WorkoutRun.Skipped with one decimal place.
                    if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-garvoria-skipshot") >= 0)
                    {
                        hud.UiSkipStep();
                        Debug.Log($"[ui] trening-hud: POMIŃ → pominięte {WorkoutRun.Skipped:F1} s");
                    }
                    Debug.Log($"[ui] trening-hud: kroki={WorkoutRun.StepCount} total={WorkoutRun.TotalSec}s erg={erg}");
                }
                else Debug.LogError("[ui] BLAD — brak WorkoutHud na HudCanvas (odpal TRENING 2)");
                uiPending = "ui-17-hud-trening";
            }
            else if (uiShot == 55)
            {
                // HUD treningu biegowego (intensywność).
                if (hudCanvas != null) hudCanvas.SetActive(true);
                if (loginGate != null && loginGate.loginRoot != null) loginGate.loginRoot.SetActive(false);
                if (menuController != null && menuController.menuRoot != null) menuController.menuRoot.SetActive(false);
                if (menuController != null && menuController.sensorsPanel != null) menuController.sensorsPanel.SetActive(false);
                // The discipline is forced to Bieg here whether or not -garvoria-bieg was given,
                // so this shot is always a run.
                DyscyplinaGry.UstawTymczasowo(Dyscyplina.Bieg);
                yield return new WaitForSeconds(1.0f);
                var hudV3 = hudCanvas != null ? hudCanvas.GetComponent<HudV3Controller>() : null;
                if (hudV3 != null && hudV3.waitingOverlay != null) hudV3.waitingOverlay.SetActive(false);
                var runBridge = FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
                // The built-in run workout with id bieg_interwaly_1min and a bridge are both
                // needed. If either is missing, nothing is armed, no telemetry is sent and only an
                // error is logged.
                var runWorkout = WorkoutBieg.Wbudowane().Find(d => d.id == "bieg_interwaly_1min");
                if (runBridge != null && runWorkout != null)
                {
                    WorkoutRun.Arm(runWorkout);
                    runBridge.MarkLocalConnected();
                    runBridge.InjectLocal(
                        "{\"type\":\"devices\",\"panelVersion\":\"1.1.0\",\"rideOpts\":1,\"kilka\":1,\"woSkip\":1,\"pauseBtn\":1,\"run\":1,\"runStatus\":\"connected\",\"runName\":\"BIEZNIA\",\"runKind\":\"TREADMILL\",\"hrStatus\":\"connected\",\"hrName\":\"PULSOMETR\"}");
                    System.Globalization.CultureInfo ci55 = System.Globalization.CultureInfo.InvariantCulture;
                    // Builds one run telemetry JSON frame from a time t and a pace. The v field is
                    // 1000 / pace with up to three decimals. d and rd are both t * 2.6 with one
                    // decimal, and t gets one or two decimals. Invariant culture keeps a
                    // comma-decimal locale from breaking the JSON. Example: t = 100, pace = 410
                    // gives v 2.439, d and rd 260, t 100.0.
                    System.Func<float, float, string> telemetry = (t, pace) =>
                        "{\"type\":\"telemetry\",\"sport\":\"run\",\"power\":0,\"power3s\":0,\"cadence\":0,\"spm\":168,\"hr\":151,\"v\":"
                        + (1000f / pace).ToString("0.###", ci55)
                        + ",\"d\":" + (t * 2.6f).ToString("0.#", ci55)
                        + ",\"rd\":" + (t * 2.6f).ToString("0.#", ci55)
                        + ",\"t\":" + t.ToString("0.0#", ci55)
                        + ",\"paused\":false,\"pauseReason\":\"\",\"finished\":false,\"progress\":0.2,\"kg\":78,\"grade\":0,\"powerAge\":40}";
                    // Fast-forward: frames for t = 1 through 593 at pace 410 are injected back to
                    // back, 593 in all. A frame is yielded after every 120 sent (after 120, 240,
                    // 360 and 480), so the backlog is spread over five frames instead of one.
                    int sent = 0;
                    float tRun;
                    for (tRun = 1f; tRun < 594f; tRun++)
                    {
                        runBridge.InjectLocal(telemetry(tRun, 410f));
                        if (++sent % 120 == 0) yield return null;
                    }
                    // Real-time frames follow every 0.25 s from 594 to 597.5: 15 frames, about
                    // 3.75 s. The 597.51 bound keeps 597.5 inside the loop. The first capture
                    // comes 0.4 s after the last of them.
                    for (tRun = 594f; tRun <= 597.51f; tRun += 0.25f)
                    {
                        runBridge.InjectLocal(telemetry(tRun, 410f));
                        yield return new WaitForSeconds(0.25f);
                    }
                    yield return new WaitForSeconds(0.4f);
                    // Yielding the capture routine makes this coroutine wait for it to finish
                    // before any more telemetry is sent. The three mid-run PNGs are separate from
                    // the final shot.
                    yield return ZrzutEkranu("ui-55-trening-bieg-odliczanie");
                    // The pace drops in stages. It is 390 for 597.75 to 600.0 (10 frames), 300 for
                    // 600.25 and 600.5 (2 frames), then 245 for 600.75 to 604.0 (14 frames). A
                    // capture follows the 300 stage and another follows the 245 stage.
                    for (tRun = 597.75f; tRun <= 600.01f; tRun += 0.25f)
                    {
                        runBridge.InjectLocal(telemetry(tRun, 390f));
                        yield return new WaitForSeconds(0.25f);
                    }
                    for (tRun = 600.25f; tRun <= 600.51f; tRun += 0.25f)
                    {
                        runBridge.InjectLocal(telemetry(tRun, 300f));
                        yield return new WaitForSeconds(0.25f);
                    }
                    yield return ZrzutEkranu("ui-55-trening-bieg-teraz");
                    for (tRun = 600.75f; tRun <= 604.01f; tRun += 0.25f)
                    {
                        runBridge.InjectLocal(telemetry(tRun, 245f));
                        yield return new WaitForSeconds(0.25f);
                    }
                    yield return ZrzutEkranu("ui-55-trening-bieg-za-szybko");
                    // SetIntensity(1.05f) is applied after the third capture. Eight more frames at
                    // pace 258 then cover 604.25 to 606.0. The log prints the intensity percentage
                    // and the target from TargetAt(606f), rounded to a whole number and formatted
                    // by FmtPace.
                    WorkoutRun.SetIntensity(1.05f);
                    for (tRun = 604.25f; tRun <= 606.01f; tRun += 0.25f)
                    {
                        runBridge.InjectLocal(telemetry(tRun, 258f));
                        yield return new WaitForSeconds(0.25f);
                    }
                    Debug.Log(string.Format("[ui] trening-bieg: {0}, kroki={1}, total={2}s, intensywność {3} %, cel {4} /km",
                        runWorkout.name, WorkoutRun.StepCount, WorkoutRun.TotalSec, WorkoutRun.IntensityPct,
                        WorkoutMath.FmtPace(Mathf.RoundToInt(WorkoutRun.TargetAt(606f)))));
                }
                else Debug.LogError("[ui] BLAD — brak BridgeClient albo treningu bieg_interwaly_1min");
                // The final shot gets this name whether or not the bridge and workout were found.
                uiPending = "ui-55-trening-bieg-intensywnosc";
            }
            else if (uiShot == 20 || uiShot == 21)
            {
                if (hudCanvas != null) hudCanvas.SetActive(true);
                if (loginGate != null && loginGate.loginRoot != null) loginGate.loginRoot.SetActive(false);
                if (menuCanvas != null) menuCanvas.SetActive(false);
                yield return new WaitForSeconds(1.0f);
                // Shots 20 and 21 share the canvas setup. Shot 20 starts an FTP test with a
                // default protocol and previews both HUDs. Shot 21 only shows the result panel
                // with a fixed outcome.
                if (uiShot == 20)
                {
                    var woHud = hudCanvas != null ? hudCanvas.GetComponent<WorkoutHud>() : null;
                    var ftpHud = hudCanvas != null ? hudCanvas.GetComponent<FtpTestHud>() : null;
                    if (woHud != null && ftpHud != null)
                    {
                        // The log reads WorkoutRun.StepCount after Begin and both previews have
                        // run, so it reports the step count at the moment of the shot.
                        FtpTestRun.Begin(default(FtpProtocol));
                        woHud.DebugPreview(1110f, 250f, true);
                        ftpHud.DebugPreview(0);
                        Debug.Log("[ui] ftp-hud: warning + status, kroki=" + WorkoutRun.StepCount);
                    }
                    else Debug.LogError("[ui] BLAD — brak WorkoutHud/FtpTestHud na HudCanvas (odpal TEST FTP - UI)");
                    uiPending = "ui-20-ftp-warn";
                }
                else
                {
                    var ftpResult = hudCanvas != null ? hudCanvas.GetComponent<FtpResultPanel>() : null;
                    if (ftpResult != null)
                        ftpResult.ShowOutcome(new FtpOutcome
                        {
                            protocol = default(FtpProtocol), ftpW = 233, best1MinW = 310,
                            minutes = 9, lastStepW = 280, valid = true
                        });
                    else Debug.LogError("[ui] BLAD — brak FtpResultPanel na HudCanvas (odpal TEST FTP - UI)");
                    uiPending = "ui-21-ftp-wynik";
                }
            }
            else if (uiShot == 1 || uiShot == 13 || uiShot == 14)
            {
                // Bramka logowania z tłem LoginBackdrop.
                if (menuCanvas != null) menuCanvas.SetActive(false);
                // All three login shots show the login root and hide the menu canvas.
                // LoginBackdrop is added only when the root does not already carry one, so
                // backdrops never stack.
                if (loginGate != null && loginGate.loginRoot != null)
                    loginGate.loginRoot.SetActive(true);
                if (loginGate != null && loginGate.loginRoot != null
                    && loginGate.loginRoot.GetComponent<LoginBackdrop>() == null)
                    loginGate.loginRoot.AddComponent<LoginBackdrop>();
                // ui-1-bramka is the default name. Shots 13 and 14 overwrite it after a 0.5 s
                // pause, but keep it when loginGate is missing.
                uiPending = "ui-1-bramka";
                if (uiShot == 13 && loginGate != null)
                {
                    // Tryb kodu: kod + „Czekam na przeglądarkę”.
                    yield return new WaitForSeconds(0.5f);
                    // DebugShowWebWait is given a fixed code string to display.
                    loginGate.DebugShowWebWait("K7PM-4QZT");
                    uiPending = "ui-13-bramka-web";
                }
                if (uiShot == 14 && loginGate != null)
                {
                    yield return new WaitForSeconds(0.5f);
                    loginGate.DebugShowForm();
                    uiPending = "ui-14-bramka-form";
                }
            }
            else
            {
                // Every remaining shot starts from the menu: login hidden, menu canvas on, then
                // 1.5 s before the per-shot work.
                if (loginGate != null && loginGate.loginRoot != null)
                    loginGate.loginRoot.SetActive(false);
                if (menuCanvas != null)
                    menuCanvas.SetActive(true);
                yield return new WaitForSeconds(1.5f);
                var sensorsPanel = menuController != null ? menuController.sensorsPanel : null;
                if (uiShot == 2)
                {
                    // Modal czujników.
                    if (sensorsPanel != null)
                    {
                        // Turning the sensors panel off and then on again makes Unity run its
                        // disable and enable handlers even when it was already active.
                        sensorsPanel.SetActive(false);
                        sensorsPanel.SetActive(true);
                    }
                    // -garvoria-podpowiedz passes the current discipline back into
                    // UstawTymczasowo, so the discipline value itself stays the same.
                    if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(),
                            "-garvoria-podpowiedz") >= 0)
                        DyscyplinaGry.UstawTymczasowo(DyscyplinaGry.Aktualna);
                    if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(),
                            "-garvoria-sim") >= 0)
                    {
                        // Demo mostka: czekamy na połączenie najwyżej 40 s.
                        var simDemoBridge = FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
                        float waitedSim = 0f;
                        // Polls in 0.5 s steps and stops as soon as Connected is true or 40 s have
                        // passed, so waitedSim ends as a multiple of 0.5 no larger than 40.
                        while (simDemoBridge != null && !simDemoBridge.Connected && waitedSim < 40f)
                        {
                            yield return new WaitForSeconds(0.5f);
                            waitedSim += 0.5f;
                        }
                        // SendSimMode(true) is sent even when the bridge never connected, and the
                        // log then records connected=False. Another 6 s passes before the shot is
                        // named.
                        if (simDemoBridge != null)
                        {
                            simDemoBridge.SendSimMode(true);
                            Debug.Log($"[ui] SIM on (most po {waitedSim:F1} s, connected={simDemoBridge.Connected})");
                        }
                        yield return new WaitForSeconds(6f);
                    }
                    uiPending = "ui-2-czujniki";
                }
                else if ((uiShot >= 23 && uiShot <= 28) || (uiShot >= 32 && uiShot <= 46))
                {
                    // Ekran opcji jazdy w kolejnych wariantach.
                    if (uiShot == 26 || uiShot == 33 || uiShot == 36 || uiShot == 39 || uiShot == 44 || uiShot == 45 || uiShot == 46)
                    {
                        // Shots 26, 33, 36, 39, 44, 45 and 46 switch to a 554x1200 portrait
                        // window, and 37 switches to 1200x554. The rest stay at 1920x1200. Each
                        // resize gets 1.5 s to apply.
                        Screen.SetResolution(554, 1200, FullScreenMode.Windowed);
                        yield return new WaitForSeconds(1.5f);
                    }
                    if (uiShot == 37)
                    {
                        Screen.SetResolution(1200, 554, FullScreenMode.Windowed);
                        yield return new WaitForSeconds(1.5f);
                    }
                    // Before the options screen opens, the bridge is marked connected and given a
                    // devices message. The message lists an ERG trainer and a heart-rate sensor
                    // and sets rideOpts and kilka to 1.
                    var optsBridge = FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
                    if (optsBridge != null)
                    {
                        optsBridge.MarkLocalConnected();
                        optsBridge.InjectLocal("{\"type\":\"devices\",\"panelVersion\":\"1.0.21\",\"rideOpts\":1,\"kilka\":1,\"trainerStatus\":\"connected\",\"trainerName\":\"TRENAZER\",\"trainerKind\":\"FTMS\",\"trainerErg\":\"yes\",\"hrStatus\":\"connected\",\"hrName\":\"PULSOMETR\"}");
                    }
                    // DebugPanel is 0 only for shot 24 and 1 for every other options shot.
                    RideOptionsScreen.DebugPanel = uiShot == 24 ? 0 : 1;
                    yield return new WaitForSeconds(0.5f);
                    // Shots 24 and 34 arm a single workout with one block of three repeats of a
                    // 600 s segment at 230 and a 300 s segment at 140. That is 2700 s if every
                    // repeat plays both segments.
                    if (uiShot == 24 || uiShot == 34)
                        WorkoutRun.Arm(new WorkoutDef
                        {
                            id = "shot",
                            name = "Sweet spot 3×10",
                            blocks = new[]
                            {
                                new WorkoutBlock
                                {
                                    type = 2, reps = 3,
                                    segs = new[] { new WorkoutSeg { dur = 600, w = 230 }, new WorkoutSeg { dur = 300, w = 140 } }
                                }
                            }
                        });
                    if (uiShot == 38 || uiShot == 39)
                    {
                        // Shots 38 and 39 hand four workouts to RideOptionsScreen.DebugTreningi
                        // and arm the first. The assignment inside the call stores the list and
                        // passes element 0 in one expression.
                        var treningi = new List<WorkoutDef>
                        {
                            new WorkoutDef
                            {
                                id = "shot1",
                                name = "Sweet spot 3×10",
                                blocks = new[]
                                {
                                    new WorkoutBlock { type = 0, segs = new[] { new WorkoutSeg { dur = 600, w = 120 } } },
                                    new WorkoutBlock
                                    {
                                        type = 2, reps = 3,
                                        segs = new[] { new WorkoutSeg { dur = 600, w = 230 }, new WorkoutSeg { dur = 300, w = 140 } }
                                    },
                                    new WorkoutBlock { type = 0, segs = new[] { new WorkoutSeg { dur = 300, w = 110 } } }
                                }
                            },
                            new WorkoutDef
                            {
                                id = "shot2",
                                name = "Tlen 2 h",
                                blocks = new[]
                                {
                                    new WorkoutBlock { type = 0, segs = new[] { new WorkoutSeg { dur = 7200, w = 165 } } }
                                }
                            },
                            new WorkoutDef
                            {
                                id = "shot3",
                                name = "VO2max 5×4",
                                blocks = new[]
                                {
                                    new WorkoutBlock { type = 0, segs = new[] { new WorkoutSeg { dur = 900, w = 130 } } },
                                    new WorkoutBlock
                                    {
                                        type = 2, reps = 5,
                                        segs = new[] { new WorkoutSeg { dur = 240, w = 300 }, new WorkoutSeg { dur = 240, w = 120 } }
                                    }
                                }
                            },
                            new WorkoutDef
                            {
                                id = "shot4",
                                name = "Rozjazd",
                                blocks = new[]
                                {
                                    new WorkoutBlock { type = 0, segs = new[] { new WorkoutSeg { dur = 1800, w = 130 } } }
                                }
                            }
                        };
                        WorkoutRun.Arm((RideOptionsScreen.DebugTreningi = treningi)[0]);
                    }
                    if (uiShot == 27)
                    {
                        // Shot 27 takes the config returned by RideOptions.Cfg.Sanitized(), sets
                        // ro_cda_on to 1 and hands it to the screen through DebugCfg.
                        var cfg = RideOptions.Cfg.Sanitized();
                        cfg.ro_cda_on = 1;
                        RideOptionsScreen.DebugCfg = cfg;
                    }
                    // Ghost shots 26, 28 and 41 seed RideGhosts with four past rides. routeId is
                    // the selected entry of routeIds when Selected is a valid index, otherwise
                    // wulkan. Each item id ends with that route id, and the second item becomes
                    // the preselected GhostRide.
                    bool ghostShot = uiShot == 26 || uiShot == 28 || uiShot == 41;
                    string ghostRide = "";
                    if (ghostShot)
                    {
                        var ghostRm = FindFirstObjectByType<RouteManager>();
                        string routeId = ghostRm != null && ghostRm.routeIds != null && ghostRm.Selected >= 0
                            && ghostRm.Selected < ghostRm.routeIds.Length ? ghostRm.routeIds[ghostRm.Selected] : "wulkan";
                        var ghosts = new[]
                        {
                            new RideGhosts.Item { id = "2026-09-30T19:12:24.123Z_" + routeId, date = "2026-09-30 21:12:24", km = 21.5f, time_s = 2534, kmh = 30.5f, w = 205 },
                            new RideGhosts.Item { id = "2026-09-27T16:40:02.517Z_" + routeId, date = "2026-09-27 18:40:02", km = 43f, time_s = 5310, kmh = 29.2f, w = 196 },
                            new RideGhosts.Item { id = "2026-09-21T05:55:41.008Z_" + routeId, date = "2026-09-21 07:55:41", km = 10.4f, time_s = 1150, kmh = 32.6f, w = 231 },
                            new RideGhosts.Item { id = "2026-09-14T18:03:10.240Z_" + routeId, date = "2026-09-14 20:03:10", km = 21.5f, time_s = 2711, kmh = 28.5f, w = 188 }
                        };
                        RideGhosts.DebugSetList(routeId, ghosts);
                        ghostRide = ghosts[1].id;
                    }
                    // Open builds the screen, and Current is read right after. When Current is
                    // null, none of the state, tab or category setup runs, but the shot is still
                    // captured and named.
                    RideOptionsScreen.Open(menuController);
                    var optsScreen = RideOptionsScreen.Current;
                    if (optsScreen != null)
                    {
                        // tabBots is true for 25, for the ghost shots and for every shot from 32
                        // up, and selects tab 1. Shot 27 alone gets tab 2, and 23 and 24 get tab
                        // 0. Example: 27 is below 32 and not a ghost shot, so tabBots is false and
                        // the tab is 2.
                        bool tabBots = uiShot == 25 || ghostShot || uiShot >= 32;
                        // DiffPct is 100 only for shot 23, and Solo is set for 28 and 40. Cda is
                        // 0.3 only for 27. Bots is Ghost for the ghost shots, Group for 25, 40, 45
                        // and 46, and None otherwise, so 28 ends up both Solo and Ghost.
                        optsScreen.DebugSet(new RideOptsState
                        {
                            DiffPct = uiShot == 23 ? 100 : 50,
                            Erg = true,
                            Solo = uiShot == 28 || uiShot == 40,
                            Cda = uiShot == 27 ? 0.3 : 0.35,
                            Bots = ghostShot ? RideBots.Ghost
                                : uiShot == 25 || uiShot == 40 || uiShot == 45 || uiShot == 46 ? RideBots.Group
                                : RideBots.None,
                            GroupN = 3,
                            GhostRide = ghostRide,
                            SegsOff = uiShot == 33
                        });
                        optsScreen.DebugTab(tabBots ? 1 : uiShot == 27 ? 2 : 0);
                        // Shots 35 to 37 pick at most two other routes for the multi-route view,
                        // taken in routeIds order. Each must differ from SelectedId, must not be
                        // disabled by RouteGate and must be available per WorldBundleManager. With
                        // no RouteManager, the array passed is empty.
                        if (uiShot >= 35 && uiShot <= 37)
                        {
                            var kilkaRm = FindFirstObjectByType<RouteManager>();
                            var routeIds = new List<string>();
                            if (kilkaRm != null && kilkaRm.routeIds != null)
                            {
                                foreach (string noweId in kilkaRm.routeIds)
                                {
                                    if (routeIds.Count < 2 && noweId != kilkaRm.SelectedId
                                        && !RouteGate.IsDisabled(noweId) && WorldBundleManager.Available(noweId))
                                        routeIds.Add(noweId);
                                }
                            }
                            optsScreen.DebugKilka(routeIds.ToArray());
                        }
                        // Shots 38 to 44 each set one category or start mode: trening, solo, bots,
                        // a countdown start, or cda. Shots 45 and 46 set both a countdown start
                        // and the bots category, then call DebugArkusz with true only for 46.
                        if (uiShot == 38 || uiShot == 39)
                            optsScreen.DebugKat("trening");
                        if (uiShot == 40)
                            optsScreen.DebugKat("solo");
                        if (uiShot == 41)
                            optsScreen.DebugKat("bots");
                        if (uiShot == 42)
                            optsScreen.DebugStart(RideStartMode.Countdown, 0f, 8f);
                        if (uiShot == 43 || uiShot == 44)
                            optsScreen.DebugKat("cda");
                        if (uiShot == 45 || uiShot == 46)
                        {
                            optsScreen.DebugStart(RideStartMode.Countdown, 0f, 8f);
                            optsScreen.DebugKat("bots");
                            optsScreen.DebugArkusz(uiShot == 46);
                        }
                    }
                    yield return new WaitForSeconds(1.5f);
                    // Every options shot from 23 to 27 and 32 to 46 has its own name here, so the
                    // final fallback is reached only by 28.
                    uiPending = uiShot == 23 ? "ui-23-opcje-jazdy"
                        : uiShot == 24 ? "ui-24-opcje-trening-stary-panel"
                        : uiShot == 25 ? "ui-25-opcje-grupa"
                        : uiShot == 26 ? "ui-26-opcje-pion-duszek"
                        : uiShot == 27 ? "ui-27-opcje-rower-cda"
                        : uiShot == 32 ? "ui-32-opcje-odcinki-wszystkie"
                        : uiShot == 33 ? "ui-33-opcje-pion-bez-odcinkow"
                        : uiShot == 34 ? "ui-34-opcje-trening-odcinki"
                        : uiShot == 35 ? "ui-35-opcje-kilka-tras"
                        : uiShot == 36 ? "ui-36-opcje-pion-kilka-tras"
                        : uiShot == 37 ? "ui-37-opcje-poziom-kilka-tras"
                        : uiShot == 38 ? "ui-38-opcje-trening"
                        : uiShot == 39 ? "ui-39-opcje-pion-trening"
                        : uiShot == 40 ? "ui-40-opcje-skupienie-grupa"
                        : uiShot == 41 ? "ui-41-opcje-duszek"
                        : uiShot == 42 ? "ui-42-opcje-start"
                        : uiShot == 43 ? "ui-43-opcje-cda"
                        : uiShot == 44 ? "ui-44-opcje-pion-cda"
                        : uiShot == 45 ? "ui-45-opcje-pion-kafle"
                        : uiShot == 46 ? "ui-46-opcje-pion-arkusz"
                        : "ui-28-opcje-duszek";
                }
                else if (uiShot == 29 || uiShot == 30 || uiShot == 31)
                {
                    // Boty na trasie: grupa (29/31) albo duszek (30).
                    var routeManager = FindFirstObjectByType<RouteManager>();
                    // The on-route shots hide the login, menu and sensors panels and show the HUD.
                    // They switch the camera rig to Bliska and put the rider back at the start
                    // before the bots are configured.
                    if (loginGate != null && loginGate.loginRoot != null) loginGate.loginRoot.SetActive(false);
                    if (menuController != null && menuController.menuRoot != null) menuController.menuRoot.SetActive(false);
                    if (menuController != null && menuController.sensorsPanel != null) menuController.sensorsPanel.SetActive(false);
                    if (hudCanvas != null) hudCanvas.SetActive(true);
                    if (menuController != null && menuController.cameraRig != null)
                        menuController.cameraRig.SetMode(CameraRig.Mode.Bliska);
                    var testRider = routeManager != null ? routeManager.rider : null;
                    if (testRider != null) testRider.ResetToStart();
                    // Shots 29 and 31 ride with a group of 5, and shot 30 rides with a single
                    // ghost. The last two arguments to SetRideMode are the same in both modes.
                    if (uiShot != 30) NpcRiders.SetRideMode(RideBots.Group, 5, 75d, 0f);
                    else
                    {
                        NpcRiders.SetRideMode(RideBots.Ghost, 1, 75d, 0f);
                        // Duszek: profil syntetyczny 10 m/s.
                        float[] gd = new float[900], gw = new float[900];
                        // The ghost track has 900 points. For index i the first array holds i + 1
                        // and the second holds (i + 1) * 10, so the first point is 1 and 10 and
                        // the last is 900 and 9000.
                        for (int i = 0; i < gd.Length; i++) { gd[i] = i + 1; gw[i] = (i + 1) * 10f; }
                        NpcRiders.SetGhost(GhostTrack.From(gd, gw, null, 0d), "DUSZEK", 75d);
                    }
                    yield return new WaitForSeconds(1.0f);
                    if (testRider != null)
                    {
                        // Dev drive at throttle 26 starts one second after the bots are set up, so
                        // the bots are in place before the rider moves.
                        testRider.SetDevDrive(true);
                        testRider.SetDevThrottle(26);
                    }
                    var npc = FindFirstObjectByType<NpcRiders>();
                    float elapsed = 0f;
                    bool beltAsked = false;
                    // Shot 30 waits 26 s and shot 31 waits 10 s. Shot 29 waits at least 12 s, then
                    // stops on the first frame where DevFrontCross is a number and GroupAhead is
                    // true, with a hard cap of 75 s. Example: at 15 s with DevFrontCross still
                    // NaN, the loop keeps going.
                    while (uiShot == 29
                        ? elapsed < 75f && (elapsed <= 12f || float.IsNaN(NpcRiders.DevFrontCross) || !GroupAhead(npc, testRider))
                        : uiShot == 31 ? elapsed < 10f : elapsed < 26f)
                    {
                        // For shot 31, a belt request of 0.35 is set once, on the first frame
                        // after 6 s. beltAsked keeps it from being set again.
                        if (uiShot == 31 && !beltAsked && elapsed > 6f)
                        {
                            beltAsked = true;
                            NpcRiders.DevBeltRequest = 0.35;
                        }
                        // The waiting and pause overlays are switched off on every frame of the
                        // wait, so any that turn on while riding are hidden again by the next
                        // frame.
                        if (routeManager != null && routeManager.hud != null)
                        {
                            if (routeManager.hud.waitingOverlay != null) routeManager.hud.waitingOverlay.SetActive(false);
                            if (routeManager.hud.pauseOverlay != null) routeManager.hud.pauseOverlay.SetActive(false);
                        }
                        // elapsed adds up Time.deltaTime, so all the limits above are in scaled
                        // game seconds.
                        elapsed += Time.deltaTime;
                        yield return null;
                    }
                    // The summary gives the rider's VisualDistance and the ride mode. Except for
                    // shot 30, it also gives the NpcRiders group counters, the front cross
                    // distance, the rider's PacelineOffset and the elapsed time.
                    Debug.Log("[ui] boty na trasie: gracz "
                        + (testRider != null ? testRider.VisualDistance.ToString("0") : "?")
                        + " m, tryb " + NpcRiders.RideMode
                        + (uiShot != 30
                            ? $", zmian na czele {NpcRiders.DevChanges}, zjeżdżający {NpcRiders.DevFrontCross:0.0} m przed graczem,"
                              + $" gracz w bok {RiderController.PacelineOffset:0.00} m, po {elapsed:0} s"
                            : ""));
                    uiPending = uiShot == 29 ? "ui-29-grupa-na-trasie"
                        : uiShot == 31 ? "ui-31-grupa-twoja-zmiana"
                        : "ui-30-duszek-na-trasie";
                }
                else if (uiShot == 22)
                {
                    // The sensors panel is opened for both variants. With -garvoria-btscan and a
                    // menu controller, a real scan runs on the live bridge. Otherwise hand-written
                    // device lists are injected.
                    if (sensorsPanel != null) sensorsPanel.SetActive(true);
                    yield return new WaitForSeconds(0.5f);
                    if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-garvoria-btscan") >= 0
                        && menuController != null)
                    {
                        // Skan BT na prawdziwym mostku: czekamy na połączenie najwyżej 60 s.
                        var scanBridge = FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
                        float waitedScan = 0f;
                        // Waits up to 60 s for a connection in 0.5 s steps, then 8 s more whether
                        // or not it connected. UiPairTrainer then starts the search, and the
                        // default view is captured 15 s later.
                        while (scanBridge != null && !scanBridge.Connected && waitedScan < 60f)
                        {
                            yield return new WaitForSeconds(0.5f);
                            waitedScan += 0.5f;
                        }
                        yield return new WaitForSeconds(8f);
                        Debug.Log($"[ui] bt-skan: mostek {(scanBridge != null && scanBridge.Connected ? "połączony" : "BRAK")} po {waitedScan:F1} s, szukam trenażera");
                        menuController.UiPairTrainer();
                        yield return new WaitForSeconds(15.0f);
                        ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(
                            Application.persistentDataPath, "ui-22-bt-skan-domyslny.png"));
                        yield return new WaitForSeconds(1.0f);
                        Button seeAll = null;
                        var domyslnaLista = new List<string>();
                        // Only active rows are read. A row's first TMP_Text, searched including
                        // inactive children, is its label. The row whose label contains Pokaż
                        // wszystkie becomes the button clicked next.
                        for (int i = 0; i < menuController.btListRoot.childCount; i++)
                        {
                            var child = menuController.btListRoot.GetChild(i);
                            if (!child.gameObject.activeSelf) continue;
                            var t = child.GetComponentInChildren<TMP_Text>(true);
                            string wiersz = t != null ? t.text : "?";
                            domyslnaLista.Add(wiersz);
                            if (wiersz.Contains("Pokaż wszystkie")) seeAll = child.GetComponent<Button>();
                        }
                        Debug.Log($"[ui] bt-skan: widok domyślny {domyslnaLista.Count} wierszy: {string.Join(" | ", domyslnaLista)}");
                        // If that row exists, its onClick is invoked directly and the active rows
                        // are read again 3 s later. At most the first 14 are logged, along with
                        // whether btListPanel is open, and a second capture follows.
                        if (seeAll != null)
                        {
                            seeAll.onClick.Invoke();
                            yield return new WaitForSeconds(3.0f);
                            domyslnaLista.Clear();
                            for (int i = 0; i < menuController.btListRoot.childCount; i++)
                            {
                                var child = menuController.btListRoot.GetChild(i);
                                if (!child.gameObject.activeSelf) continue;
                                var t = child.GetComponentInChildren<TMP_Text>(true);
                                domyslnaLista.Add(t != null ? t.text : "?");
                            }
                            Debug.Log($"[ui] bt-skan: po „pokaż wszystkie” {domyslnaLista.Count} wierszy, modal "
                                      + (menuController.btListPanel.activeSelf ? "otwarty" : "ZAMKNIĘTY") + ": "
                                      + string.Join(" | ", domyslnaLista.GetRange(0, Mathf.Min(domyslnaLista.Count, 14))));
                            ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(
                                Application.persistentDataPath, "ui-22-bt-skan-wszystkie.png"));
                            yield return new WaitForSeconds(1.0f);
                        }
                        // „Anuluj skanowanie”.
                        menuController.UiBtCancel();
                        uiPending = "ui-22-bt-skan-koniec";
                        yield return new WaitForSeconds(1.0f);
                    }
                    else
                    {
                        // Lista trenażerów z wierszem „Pokaż wszystkie”.
                        var listBridge = FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
                        // A three-entry list is injected without MarkLocalConnected. The last
                        // entry has deviceId list:all and a name containing the show-all text that
                        // the check below searches for.
                        if (listBridge != null)
                            listBridge.InjectLocal("{\"type\":\"btlist\",\"devices\":[{\"deviceId\":\"K1\",\"deviceName\":\"ASSIOMA12345X\"},{\"deviceId\":\"K2\",\"deviceName\":\"KICKR CORE 0C58\"},{\"deviceId\":\"list:all\",\"deviceName\":\"Nie widzisz trenażera? Pokaż wszystkie\"}]}");
                        yield return new WaitForSeconds(1.5f);
                        ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(
                            Application.persistentDataPath, "ui-22-bt-trenazery.png"));
                        yield return new WaitForSeconds(1.0f);
                        // Checks what a click on the show-all row does. Active rows are counted
                        // before the click, then counted again in the same frame after
                        // onClick.Invoke, and rows whose label starts with ŁĄCZĘ are flagged. TAK
                        // needs the row found, btListPanel active, no flagged row and an unchanged
                        // count.
                        if (menuController != null && menuController.btListRoot != null)
                        {
                            var root = menuController.btListRoot;
                            Button seeAll = null;
                            int before = 0;
                            for (int i = 0; i < root.childCount; i++)
                            {
                                var child = root.GetChild(i);
                                if (!child.gameObject.activeSelf) continue;
                                before++;
                                var label = child.GetComponentInChildren<TMP_Text>(true);
                                if (label != null && label.text.Contains("Pokaż wszystkie"))
                                    seeAll = child.GetComponent<Button>();
                            }
                            // actText is the text of the child named Act on the show-all row, or ?
                            // when the row or that child is missing.
                            Transform act = seeAll != null ? seeAll.transform.Find("Act") : null;
                            string actText = act != null ? act.GetComponent<TMP_Text>().text : "?";
                            if (seeAll != null) seeAll.onClick.Invoke();
                            int after = 0;
                            bool connecting = false;
                            for (int i = 0; i < root.childCount; i++)
                            {
                                var child = root.GetChild(i);
                                if (!child.gameObject.activeSelf) continue;
                                after++;
                                var label = child.GetComponentInChildren<TMP_Text>(true);
                                if (label != null && label.text.StartsWith("ŁĄCZĘ"))
                                    connecting = true;
                            }
                            bool listOk = seeAll != null && menuController.btListPanel.activeSelf && !connecting && after == before;
                            Debug.Log($"[ui] bt-lista: widok domyślny {before} wierszy, prawy napis „pokaż wszystkie” = {actText}, "
                                      + $"klik = modal otwarty i bez łączenia: {(listOk ? "TAK" : "NIE")} (po kliknięciu {after}, łączy={connecting})");
                        }
                        // A longer list of 18 names is injected next, with deviceIds T0 to T17.
                        // Names are appended exactly as written, so none of them may contain a
                        // quote or a backslash.
                        string[] devs = { "Assioma DUO 1234", "HRM-Pro 5678", "Mi Band 7", "Aaa kuchnia", "Echo Dot", "Galaxy A52", "Galaxy Buds2", "iPad Zosi", "JBL Flip 5", "LG webOS TV", "Oral-B 3765", "Philips Hue", "SMB_4AF2", "Soundbar 500", "[TV] Samsung 7 Series (55)", "WH-1000XM4", "(bez nazwy) 6D:0E:7C:CE:EA:B7", "(bez nazwy)" };
                        var btlist = new System.Text.StringBuilder("{\"type\":\"btlist\",\"devices\":[");
                        // For i = 0 the loop adds {"deviceId":"T0","deviceName":"..."} with no
                        // leading comma. Every later entry is preceded by one.
                        for (int i = 0; i < devs.Length; i++)
                            btlist.Append(i > 0 ? "," : "")
                                .Append("{\"deviceId\":\"T").Append(i).Append("\",\"deviceName\":\"")
                                .Append(devs[i]).Append("\"}");
                        btlist.Append("]}");
                        var fullBridge = FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
                        if (fullBridge != null)
                            fullBridge.InjectLocal(btlist.ToString());
                        yield return new WaitForSeconds(2.0f);
                        ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(
                            Application.persistentDataPath, "ui-22-bt-lista-gora.png"));
                        yield return new WaitForSeconds(1.0f);
                        // Przewijanie listy kółkiem myszy do samego dołu.
                        var btListRoot = menuController != null ? menuController.btListRoot : null;
                        // Scrolling goes through the ScrollRect above btListRoot. Without it or a
                        // current EventSystem, only an error is logged, no scroll happens, and the
                        // shot name is still set.
                        var listScroll = btListRoot != null ? btListRoot.GetComponentInParent<ScrollRect>() : null;
                        var es = EventSystem.current;
                        if (listScroll == null || es == null)
                            Debug.LogError("[ui] bt-lista: BLAD — brak okna z przewijaniem (ScrollRect) albo EventSystem");
                        else
                        {
                            var inputModule = es.GetComponent<InputSystemUIInputModule>();
                            // Each synthetic wheel event scrolls by the input module's
                            // scrollDeltaPerTick, or by 1 when there is no
                            // InputSystemUIInputModule, negated to move down. Twelve events are
                            // sent, one per frame. startY records the content's y after the first
                            // event, which the log reports as one notch.
                            float scrollStep = inputModule != null ? inputModule.scrollDeltaPerTick : 1f;
                            float startY = 0f;
                            for (int i = 0; i < 12; i++)
                            {
                                var pointer = new PointerEventData(es) { scrollDelta = new Vector2(0f, -scrollStep) };
                                ExecuteEvents.Execute<IScrollHandler>(listScroll.gameObject, pointer,
                                    ExecuteEvents.scrollHandler);
                                if (i == 0) startY = btListRoot.anchoredPosition.y;
                                yield return null;
                            }
                            yield return new WaitForSeconds(1.0f);
                            // The last child's centre is converted to a screen point, with no
                            // camera for an overlay canvas, and raycast through the EventSystem.
                            // clickable is TAK only when the topmost hit's parent Button is on
                            // that last row itself.
                            var last = btListRoot.GetChild(btListRoot.childCount - 1) as RectTransform;
                            var canv = last.GetComponentInParent<Canvas>();
                            var cam = canv != null && canv.renderMode != RenderMode.ScreenSpaceOverlay
                                ? canv.worldCamera : null;
                            var pt = RectTransformUtility.WorldToScreenPoint(cam,
                                last.TransformPoint(last.rect.center));
                            var ray = new List<RaycastResult>();
                            es.RaycastAll(new PointerEventData(es) { position = pt }, ray);
                            Button hit = ray.Count > 0 ? ray[0].gameObject.GetComponentInParent<Button>() : null;
                            bool clickable = hit != null && hit.transform == last;
                            var lastTxt = last.GetComponentInChildren<TMP_Text>(true);
                            var pasek = listScroll.verticalScrollbar;
                            Debug.Log($"[ui] bt-lista: wierszy {btListRoot.childCount - 1}, treść {btListRoot.rect.height:F0} px, okno {((RectTransform)listScroll.transform).rect.height:F0} px, "
                                      + $"1 ząbek = {startY:F0} px, po 12 ząbkach y={btListRoot.anchoredPosition.y:F0}, pasek {(pasek != null && pasek.gameObject.activeInHierarchy ? "widoczny" : "BRAK")}, "
                                      + $"ostatni „{(lastTxt != null ? lastTxt.text : "?")}” klikalny={(clickable ? "TAK" : "NIE")} (trafienie: {(ray.Count > 0 ? ray[0].gameObject.name : "nic")})");
                        }
                        uiPending = "ui-22-bt-lista-dol";
                    }
                }
                else if (uiShot == 4 || uiShot == 5)
                {
                    // Trasy: 4 = cykle, 5 = szczegóły.
                    if (sensorsPanel != null) sensorsPanel.SetActive(false);
                    if (menuController != null && menuController.menuRoot != null)
                        menuController.menuRoot.SetActive(true);
                    // The route browser is activated explicitly. Each -garvoria-szukaj value is
                    // passed to SetFilter in argument order, and the i < args.Length - 1 bound
                    // skips that flag when it is the last argument with no value.
                    var routeBrowser = FindFirstObjectByType<RouteBrowser>(FindObjectsInactive.Include);
                    if (routeBrowser != null)
                    {
                        routeBrowser.gameObject.SetActive(true);
                        string[] args = System.Environment.GetCommandLineArgs();
                        for (int i = 0; i < args.Length - 1; i++)
                            if (args[i] == "-garvoria-szukaj")
                                routeBrowser.SetFilter(args[i + 1]);
                        // Shot 5 opens the first cycle that has at least one playable route and
                        // matches the current filter. Then, for each -garvoria-trasa value, it
                        // selects the first catalog entry with that routeId.
                        if (uiShot == 5 && routeBrowser.catalog != null)
                        {
                            var cycles = routeBrowser.catalog.Cycles();
                            for (int i = 0; i < cycles.Count; i++)
                            {
                                if (routeBrowser.catalog.PlayableCount(cycles[i]) > 0
                                    && routeBrowser.catalog.Matches(cycles[i], routeBrowser.Filter))
                                {
                                    routeBrowser.OpenCycle(i);
                                    break;
                                }
                            }
                            for (int i = 0; i < args.Length - 1; i++)
                            {
                                if (args[i] != "-garvoria-trasa") continue;
                                for (int k = 0; k < routeBrowser.catalog.entries.Length; k++)
                                {
                                    if (routeBrowser.catalog.entries[k] != null
                                        && routeBrowser.catalog.entries[k].routeId == args[i + 1])
                                    {
                                        routeBrowser.SelectRoute(k);
                                        break;
                                    }
                                }
                            }
                        }
                        // Each -garvoria-obecnosc value is a comma-separated list of key:value
                        // pairs, turned into a rooms JSON after 3 s. Example: a:2,b:5 gives
                        // {"rooms":{"a":2,"b":5}}. A pair without exactly one colon is skipped,
                        // and values go in unquoted. Maluj then runs on the browser's
                        // RoutePresence when one exists.
                        for (int i = 0; i < args.Length - 1; i++)
                        {
                            if (args[i] != "-garvoria-obecnosc") continue;
                            yield return new WaitForSeconds(3f);
                            var rooms = new System.Text.StringBuilder("{\"rooms\":{");
                            foreach (string pair in args[i + 1].Split(','))
                            {
                                string[] kv = pair.Split(':');
                                if (kv.Length != 2) continue;
                                // A comma is written before every pair except the first, which is
                                // detected by the builder still ending with the opening brace.
                                if (rooms[rooms.Length - 1] != '{') rooms.Append(',');
                                rooms.Append('"').Append(kv[0].Trim()).Append("\":").Append(kv[1].Trim());
                            }
                            RoutePresence.Parsuj(rooms.Append("}}").ToString());
                            var presence = routeBrowser.GetComponent<RoutePresence>();
                            if (presence != null) presence.Maluj();
                        }
                    }
                    else Debug.LogError("[ui] BLAD — brak RouteBrowser w scenie (odpal TRASY 3)");
                    uiPending = uiShot == 4 ? "ui-4-trasy-cykle" : "ui-5-trasy-szczegoly";
                }
                else if (uiShot == 6 || uiShot == 9)
                {
                    // Garaż (rower) albo garderoba (bieg).
                    if (sensorsPanel != null) sensorsPanel.SetActive(false);
                    if (menuController != null && menuController.menuRoot != null)
                        menuController.menuRoot.SetActive(true);
                    // -garvoria-ssaometoda followed by an integer logs the result of
                    // RouteManager.SsaoMetoda for that value. A value that does not parse is
                    // ignored.
                    string[] args = System.Environment.GetCommandLineArgs();
                    int ssaoIx = System.Array.IndexOf(args, "-garvoria-ssaometoda");
                    if (ssaoIx >= 0 && ssaoIx + 1 < args.Length && int.TryParse(args[ssaoIx + 1], out int ssao))
                        Debug.Log("[ui] SSAO metoda " + ssao + " na " + RouteManager.SsaoMetoda(ssao) + " rendererach");
                    // The model comes from -garvoria-garazrower, else szosa for shot 9, else none.
                    // When a model is set, the current RiderFit.Klucz preference is first saved to
                    // modelRestore (an empty string when absent) and then replaced. The end of the
                    // routine puts it back.
                    int modelIx = System.Array.IndexOf(args, "-garvoria-garazrower");
                    string garageModel = modelIx >= 0 && modelIx + 1 < args.Length ? args[modelIx + 1]
                        : uiShot == 9 ? "szosa" : null;
                    if (!string.IsNullOrEmpty(garageModel))
                    {
                        modelRestore = UnityEngine.PlayerPrefs.GetString(RiderFit.Klucz, "");
                        RiderFit.SetModelGracza(RiderFit.ParseModel(garageModel));
                    }
                    // GarderobaNaZrzut and KaskNaZrzut are called for both garage shots before the
                    // garage is toggled. GarderobaPoZrzucie is called at the very end, after the
                    // capture.
                    GarderobaNaZrzut();
                    KaskNaZrzut();
                    var garage = FindFirstObjectByType<GarageController>(FindObjectsInactive.Include);
                    if (garage != null) garage.UiToggle();
                    else Debug.LogError("[ui] BLAD — brak GarageController w scenie");
                    // The name depends on DyscyplinaGry.Bieganie plus the model suffix. Example:
                    // shot 9 with no flags while Bieganie is false gives ui-6-garaz-szosa.
                    uiPending = (DyscyplinaGry.Bieganie ? "ui-6-garderoba" : "ui-6-garaz")
                        + (string.IsNullOrEmpty(garageModel) ? "" : "-" + garageModel);
                    // -garvoria-garazwidok opens a tab after 1 s. The pairs kask and glowa, rama
                    // and okulary, and kola and buty each open the same tab. An unknown view logs
                    // an error but still appears in the shot name.
                    int viewIx = System.Array.IndexOf(args, "-garvoria-garazwidok");
                    string garageView = viewIx >= 0 && viewIx + 1 < args.Length ? args[viewIx + 1] : null;
                    if (garage != null && !string.IsNullOrEmpty(garageView))
                    {
                        yield return new WaitForSeconds(1f);
                        switch (garageView)
                        {
                            case "stroj": garage.UiTabStroj(); break;
                            case "skora": garage.UiTabSkora(); break;
                            case "kask":
                            case "glowa": garage.UiTabKask(); break;
                            case "rama":
                            case "okulary": garage.UiTabRower(); break;
                            case "kola":
                            case "buty": garage.UiTabKola(); break;
                            default:
                                Debug.LogError("[ui] -garvoria-garazwidok: nieznany widok " + garageView);
                                break;
                        }
                        uiPending = (DyscyplinaGry.Bieganie ? "ui-6-garderoba-" : "ui-6-garaz-") + garageView
                            + (string.IsNullOrEmpty(garageModel) ? "" : "-" + garageModel);
                    }
                }
                else if (uiShot == 7)
                {
                    if (sensorsPanel != null) sensorsPanel.SetActive(false);
                    if (menuController != null && menuController.menuRoot != null)
                        menuController.menuRoot.SetActive(true);
                    // The options panel is toggled only when menuController has one. Otherwise the
                    // menu alone is captured under the settings name.
                    if (menuController != null && menuController.optionsPanel != null)
                        menuController.UiToggleOptions();
                    else Debug.LogError("[ui] BLAD — brak OptionsPanel w scenie");
                    uiPending = "ui-7-ustawienia";
                }
                else if (uiShot == 8)
                {
                    string[] args = System.Environment.GetCommandLineArgs();
                    // -garvoria-icushot followed by an integer sets IntervalsIcuTile.DebugShot
                    // before the profile panel opens. A missing or unparsable value leaves it
                    // unchanged.
                    int icuIx = System.Array.IndexOf(args, "-garvoria-icushot");
                    if (icuIx >= 0 && icuIx + 1 < args.Length && int.TryParse(args[icuIx + 1], out int icuShot))
                        IntervalsIcuTile.DebugShot = icuShot;
                    if (sensorsPanel != null) sensorsPanel.SetActive(false);
                    if (menuController != null && menuController.menuRoot != null)
                        menuController.menuRoot.SetActive(true);
                    if (menuController != null && menuController.profilePanel != null)
                        menuController.UiToggleProfile();
                    else Debug.LogError("[ui] BLAD — brak ProfilePanel w scenie");
                    uiPending = "ui-8-profil";
                }
                else if (uiShot == 19)
                {
                    if (sensorsPanel != null) sensorsPanel.SetActive(false);
                    if (menuController != null && menuController.menuRoot != null)
                        menuController.menuRoot.SetActive(true);
                    // The workouts panel is toggled open first, and the FTP intro is shown 0.4 s
                    // later. Both the screen and the panel must exist.
                    var workoutsScreen = FindFirstObjectByType<WorkoutsScreen>(FindObjectsInactive.Include);
                    if (workoutsScreen != null && menuController != null && menuController.workoutsPanel != null)
                    {
                        menuController.UiToggleWorkouts();
                        yield return new WaitForSeconds(0.4f);
                        workoutsScreen.UiFtpIntro();
                    }
                    else Debug.LogError("[ui] BLAD — brak WorkoutsScreen (odpal TRENING 1 + TEST FTP - UI)");
                    uiPending = "ui-19-ftp-intro";
                }
                else if (uiShot == 15 || uiShot == 16 || uiShot == 18)
                {
                    // Treningi: lista (15), kreator (16), mapy treningu (18).
                    if (sensorsPanel != null) sensorsPanel.SetActive(false);
                    if (menuController != null && menuController.menuRoot != null)
                        menuController.menuRoot.SetActive(true);
                    var workouts = FindFirstObjectByType<WorkoutsScreen>(FindObjectsInactive.Include);
                    if (workouts != null && menuController != null && menuController.workoutsPanel != null)
                    {
                        // Two sample workouts, run or ride depending on DyscyplinaGry.Bieganie,
                        // are given to PokazTymczasowo before the panel opens, so the list shows
                        // known content.
                        if (DyscyplinaGry.Bieganie)
                            WorkoutBieg.PokazTymczasowo(new List<WorkoutDef> { SampleBieg(), SampleBieg2() });
                        else
                            WorkoutLog.PokazTymczasowo(new List<WorkoutDef> { SampleWorkout(), SampleWorkout2() });
                        // -garvoria-importshot sets WorkoutsScreen.DebugShowImport before the
                        // panel is toggled.
                        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-garvoria-importshot") >= 0)
                            WorkoutsScreen.DebugShowImport = true;
                        menuController.UiToggleWorkouts();
                        if (uiShot == 16)
                        {
                            // For shot 16, the editor opens on a sample workout. One frame later a
                            // scripted drag and drop runs: a palette tile of kind 1 is dropped on
                            // the timeline, then bar 0 is dragged to the trash.
                            yield return new WaitForSeconds(0.4f);
                            workouts.UiNew();
                            var editor = workouts.editor;
                            if (editor != null)
                                editor.Open(DyscyplinaGry.Bieganie ? SampleBieg() : SampleWorkout());
                            if (editor != null && editor.timelineHit != null)
                            {
                                yield return null;
                                // Przeciągnięcie kafla z palety na oś i usunięcie paska.
                                WorkoutPaletteTile tile = null;
                                foreach (var candidate in workouts.GetComponentsInChildren<WorkoutPaletteTile>(true))
                                {
                                    if (candidate.kind == 1)
                                    {
                                        tile = candidate;
                                        break;
                                    }
                                }
                                // GetWorldCorners fills bottom-left, top-left, top-right,
                                // bottom-right in that order. Lerping corners[0] to corners[2] by
                                // 0.35 therefore puts the drop point 35 percent across and 35
                                // percent up the timeline hit area.
                                var corners = new Vector3[4];
                                editor.timelineHit.GetWorldCorners(corners);
                                var drop = new PointerEventData(EventSystem.current)
                                {
                                    position = Vector3.Lerp(corners[0], corners[2], 0.35f)
                                };
                                int startCount = editor.WorkingBlockCount;
                                // The palette drag is held for 0.35 s and captured to
                                // ui-16b-drag.png, then released 1 s later. Without a kind 1 tile,
                                // no insert happens and the check below fails.
                                if (tile != null)
                                {
                                    editor.BeginPaletteDrag(tile.kind, tile.graphRoot, drop);
                                    editor.DragMove(drop);
                                    yield return new WaitForSeconds(0.35f);
                                    string dragShot = System.IO.Path.Combine(Application.persistentDataPath, "ui-16b-drag.png");
                                    ScreenCapture.CaptureScreenshot(dragShot);
                                    Debug.Log("[ui] ui-16b-drag (duch + znacznik dropu) -> " + dragShot);
                                    yield return new WaitForSeconds(1f);
                                    editor.DragEnd(drop);
                                }
                                int afterInsert = editor.WorkingBlockCount;
                                // The trash target is the screen point 240 px from the left and 40
                                // px below the top. Bar 0 is dragged there and released in the
                                // same frame.
                                var trash = new PointerEventData(EventSystem.current)
                                {
                                    position = new Vector2(240f, Screen.height - 40f)
                                };
                                editor.BeginBarDrag(0, drop);
                                editor.DragMove(trash);
                                editor.DragEnd(trash);
                                int afterRemove = editor.WorkingBlockCount;
                                // The check passes only when a tile was found, the editor started
                                // with 4 blocks, had one more after the insert and was back to the
                                // start count after the removal, i.e. 4, 5, 4. Any other result
                                // prefixes the log with BLAD.
                                Debug.Log((tile != null && startCount == 4 && afterInsert == startCount + 1 && afterRemove == startCount
                                        ? "[ui] " : "[ui] BLAD — ")
                                    + $"kreator-dnd: start={startCount} po wstawieniu={afterInsert} po usunieciu={afterRemove} (oczekiwane 4/5/4)");
                            }
                        }
                    }
                    else Debug.LogError("[ui] BLAD — brak WorkoutsScreen/workoutsPanel (odpal TRENING 1)");
                    // Shot 18 opens the map picker for the first workout in the list for the
                    // current discipline, 0.4 s after the panel. It logs an error when that list
                    // is empty.
                    if (uiShot == 18 && workouts != null)
                    {
                        yield return new WaitForSeconds(0.4f);
                        var lista = DyscyplinaGry.Bieganie ? WorkoutBieg.Lista() : WorkoutLog.All();
                        if (lista.Count > 0) workouts.ShowPicker(lista[0]);
                        else Debug.LogError("[ui] BLAD — brak treningow do pokazania pickera map");
                    }
                    uiPending = uiShot == 15 ? "ui-15-treningi"
                        : uiShot == 16 ? "ui-16-kreator"
                        : "ui-18-mapy-treningu";
                }
                else if (uiShot >= 50 && uiShot <= 53)
                {
                    // Ekran wyboru dyscypliny i menu biegania.
                    if (sensorsPanel != null) sensorsPanel.SetActive(false);
                    if (menuController != null && menuController.menuRoot != null)
                        menuController.menuRoot.SetActive(true);
                    // Shot 51 switches to a 554x1200 portrait window. Shots 52 and 53 force the
                    // Bieg discipline before their screens are built.
                    if (uiShot == 51)
                    {
                        Screen.SetResolution(554, 1200, FullScreenMode.Windowed);
                        yield return new WaitForSeconds(1.5f);
                    }
                    if (uiShot >= 52)
                        DyscyplinaGry.UstawTymczasowo(Dyscyplina.Bieg);
                    // Shot 53 passes a fixed wpstats message, including run-week fields, through
                    // JsonUtility into RideLog.ApplyServer. Shots 50 to 52 instead show
                    // DyscyplinaStart after 0.3 s, passing true for 50 and 51 and false for 52.
                    if (uiShot == 53)
                        RideLog.ApplyServer(JsonUtility.FromJson<BridgeMsg>("{\"type\":\"wpstats\",\"stXp\":558,\"stLevel\":1,\"stDays\":4,\"stRides\":3,\"stRecent\":[{\"name\":\"ENEA BYDGOSZCZ\",\"km\":5.0,\"sec\":1620,\"avgW\":0,\"date\":\"2026-10-22\",\"sport\":\"run\",\"pace\":324},{\"name\":\"CASTLE MALBORK\",\"km\":12.0,\"sec\":1200,\"avgW\":200,\"date\":\"2026-10-21\"}],\"stWeekStart\":\"2026-10-19\",\"stWeekMin\":[0,60,0,0,0,0,0],\"stWeekTime\":3600,\"stWeekDist\":20000,\"stWeekKcal\":720,\"stRunWeekMin\":[0,0,27,0,35,0,0],\"stRunWeekTime\":3720,\"stRunWeekDist\":11200,\"stRunWeekKcal\":840,\"stRunXp\":112,\"stRunRides\":2}"));
                    else
                    {
                        yield return new WaitForSeconds(0.3f);
                        DyscyplinaStart.Pokaz(menuController, uiShot != 52);
                    }
                    uiPending = uiShot == 50 ? "ui-50-dyscyplina-start"
                        : uiShot == 51 ? "ui-51-dyscyplina-pion"
                        : uiShot == 52 ? "ui-52-dyscyplina-z-menu"
                        : "ui-53-menu-bieganie";
                }
                else
                {
                    if (sensorsPanel != null) sensorsPanel.SetActive(false);
                    if (menuController != null && menuController.menuRoot != null)
                        menuController.menuRoot.SetActive(true);
                    uiPending = "ui-3-menu";
                    // -garvoria-statstest feeds a fixed wpstats message into RideLog after 0.5 s.
                    // It then logs the count of recent entries, the week distance and the XP read
                    // back from RideLog to confirm they were applied.
                    if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-garvoria-statstest") >= 0)
                    {
                        yield return new WaitForSeconds(0.5f);
                        RideLog.ApplyServer(JsonUtility.FromJson<BridgeMsg>("{\"type\":\"wpstats\",\"stXp\":558,\"stLevel\":1,\"stDays\":3,\"stRides\":3,\"stRecent\":[{\"name\":\"CASTLE MALBORK\",\"km\":12.0,\"sec\":1200,\"avgW\":200,\"date\":\"2026-08-22\"},{\"name\":\"ENERGY GNIEWINO\",\"km\":22.64,\"sec\":3600,\"avgW\":210,\"date\":\"2026-08-21\"}],\"stWeekStart\":\"2026-08-17\",\"stWeekMin\":[0,0,0,0,60,20,0],\"stWeekTime\":4800,\"stWeekDist\":34640,\"stWeekKcal\":996}"));
                        Debug.Log($"[ui] statstest: recent={RideLog.Recent().Count} week={RideLog.WeekDistM} m, xp={RideLog.Xp}");
                        uiPending = "ui-3-menu-stats";
                    }
                }
            }

            // Every branch ends here. A further 2.5 s lets the last changes settle before the
            // named capture.
            yield return new WaitForSeconds(2.5f);
            // Counts canvases that are active and enabled, for the log line only.
            int activeCanvases = 0;
            foreach (var canvas in FindObjectsByType<Canvas>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                if (canvas.isActiveAndEnabled) activeCanvases++;
            string shotPath = System.IO.Path.Combine(Application.persistentDataPath, uiPending + ".png");
            // ScreenCapture.CaptureScreenshot saves the frame at the end of the current frame
            // rather than at this call.
            ScreenCapture.CaptureScreenshot(shotPath);
            Debug.Log($"[ui] {uiPending} {Screen.width}x{Screen.height} · aktywnych canvasow: {activeCanvases} -> {shotPath}");
            if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-garvoria-klatki") >= 0)
            {
                yield return new WaitForSeconds(0.5f);
                // With -garvoria-klatki, two extra frames are captured after 0.5 s. Each waits for
                // the end of the frame, because CaptureScreenshotAsTexture needs rendering to be
                // done. Each is written as -k1 or -k2, and the texture is destroyed after
                // encoding.
                for (int k = 1; k <= 2; k++)
                {
                    yield return new WaitForEndOfFrame();
                    Texture2D tU = ScreenCapture.CaptureScreenshotAsTexture();
                    File.WriteAllBytes(System.IO.Path.Combine(Application.persistentDataPath,
                        uiPending + "-k" + k + ".png"), tU.EncodeToPNG());
                    Destroy(tU);
                }
                Debug.Log("[ui] " + uiPending + ": dwie kolejne klatki (-k1, -k2)");
            }
            // Two more seconds pass so the screenshot requested above, which Unity writes after
            // the frame ends, is on disk before the application quits.
            yield return new WaitForSeconds(2.0f);
            // Przywrócenie modelu roweru po zrzucie garażu.
            if (modelRestore != null)
            {
                // modelRestore holds the value saved before the garage shot. An empty value
                // removes the key; any other value is stored back, and Save flushes PlayerPrefs
                // before quitting.
                if (modelRestore == "")
                    UnityEngine.PlayerPrefs.DeleteKey(RiderFit.Klucz);
                else
                    UnityEngine.PlayerPrefs.SetString(RiderFit.Klucz, modelRestore);
                UnityEngine.PlayerPrefs.Save();
            }
            // GarderobaPoZrzucie is called after every shot, not only after the garage shots.
            GarderobaPoZrzucie();
            // Exits with code 0 whatever errors were logged, so a failed check shows up only in
            // the log and in the captured images.
            Application.Quit(0);
        }
    }
}
