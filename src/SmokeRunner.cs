/*
 * Runs command-line automation for a Unity game: a plain check that loads every route, plus
 * screenshot, tour, reel, clip, test and FPS modes, each chosen by its own flag. Boot reads the
 * command line once after the first scene loads and creates at most one persistent runner, setting
 * that runner's mode fields and parameters. Start then sends the runner into the routine for the
 * mode that was set. With no mode set, it selects each route, waits for it to build, checks its
 * sample positions, the minimap backgrounds and the URP post-effect shaders, and quits with exit
 * code 0 or 1. The wardrobe and helmet helpers snapshot PlayerPrefs values before a screenshot and
 * put them back afterwards, so they must be called in pairs.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using TMPro;

namespace GarvoRia
{
    /// <summary>
    ///     Automat testow uruchamianych wylacznie z linii polecen:
    ///       GarvoRia.exe ... -garvoria-smoke [-batchmode -nographics]
    ///     Wynik idzie na stdout (player.log) i kod wyjscia procesu.
    ///     Bez flagi obiekt w ogole nie powstaje.
    ///
    ///     Automat nie wlacza wyscigu — sprawdza, ze kazda trasa sie buduje
    ///     i ze jej probki nie odjezdzaja dalej niz 20 km od srodka swiata.
    /// </summary>
    public partial class SmokeRunner : MonoBehaviour
    {
        /// <summary>
        /// Compared exactly and case-sensitively. Unlike the mode flags, Boot only notes it and
        /// keeps scanning, so any mode flag elsewhere on the command line takes priority.
        /// </summary>
        const string Flag = "-garvoria-smoke";
        /// <summary>
        /// A per-route limit in real seconds. The wait loop measures it with realtimeSinceStartup,
        /// so Time.timeScale does not stretch or shrink it.
        /// </summary>
        const float TimeoutSec = 30f;

        /// <summary> Ustawiane, gdy dziala ktorykolwiek tryb automatu. </summary>
        public static bool Automating { get; private set; }
        /// <summary>
        /// Every runner instance sets this in Awake, before its Start coroutine begins, so any mode
        /// counts as automation.
        /// </summary>
        void Awake() { Automating = true; }

        // Kazdy tryb tworzy SWOJ obiekt z SWOIMI flagami.
        [HideInInspector] public bool shotMode, rideShotMode, lookShotMode;
        [HideInInspector] public bool zgodaShotMode, strojShotMode, pasShotMode, fpsMode, fpsShot, noHud, cornerMode, tourMode;
        /// <summary>
        /// tourRoute also holds the route index for -garvoria-devtest and stays 0 when no integer
        /// follows the flag. Any uiShot above zero selects the UI screenshot branch in Start.
        /// </summary>
        [HideInInspector] public int tourRoute; [HideInInspector] public string tourRouteId; [HideInInspector] public int uiShot;
        string modelRestore;
        // Garderoba na zrzut: snapshot PlayerPrefs + restore po zrzucie.
        static readonly string[] GarderobaKlucze = { "liga.garage.okularyKsztalt", "liga.garage.czapka", "liga.garage.buty" };
        /// <summary>
        /// Null means no wardrobe snapshot is held. Otherwise it holds one saved value for each key
        /// in GarderobaKlucze, in the same order, and "" means the key was missing or empty.
        /// </summary>
        string[] garderobaRestore;
        [HideInInspector] public bool devTest, workoutTest, kilkaTest, ftpE2eTest, clipMode;
        [HideInInspector] public bool reelMode; [HideInInspector] public float reelStart; [HideInInspector] public bool reelNoHud; [HideInInspector] public string reelBots; [HideInInspector] public bool reelHudW; [HideInInspector] public string reelRiders, reelProfil, reelTex; [HideInInspector] public float reelHq; [HideInInspector] public bool svShotsMode;

        /// <summary>
        /// Null means there is nothing to restore. "" means the helmet key was missing or empty
        /// before the screenshot, so restoring it deletes the key.
        /// </summary>
        string kaskRestore;
        /// <summary>
        /// Maps lowercase suit names to a value made of two parts joined by '|'.
        /// </summary>
        static readonly Dictionary<string, string> ReelSuits = new Dictionary<string, string>
        {
            ["lotto"] = "1788681625-3202|https://stroje.example/wp-content/uploads/2026/09/lotto.png",
            ["goral"] = "lookshot-903|https://stroje.example/wp-content/uploads/2026/09/goral.png",
        };

        /// <summary>
        /// Runs once after the first scene loads. The arguments are scanned in order, and the first
        /// mode flag found builds its runner and returns, so later mode flags are ignored. The
        /// exception is that some branches read their own parameters or option flags from anywhere
        /// on the command line.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            var smoke = false;
            foreach (var a in System.Environment.GetCommandLineArgs())
            {
                // Only remembered here, so that "-garvoria-smoke -garvoria-clip 2" runs the clip
                // mode and not the route check.
                if (a == Flag) { smoke = true; continue; }
                if (a == "-garvoria-showroutes")
                {
                    // Each runner is marked DontDestroyOnLoad so that its coroutine survives any
                    // scene loads the mode triggers.
                    var so = new GameObject("GarvoRiaShot");
                    DontDestroyOnLoad(so);
                    so.AddComponent<SmokeRunner>().shotMode = true;
                    return;
                }
                if (a == "-garvoria-zgodashot")
                {
                    var go = new GameObject("GarvoRiaZgodaShot");
                    DontDestroyOnLoad(go);
                    go.AddComponent<SmokeRunner>().zgodaShotMode = true;
                    return;
                }
                if (a == "-garvoria-strojshot")
                {
                    var go = new GameObject("GarvoRiaStrojShot");
                    DontDestroyOnLoad(go);
                    go.AddComponent<SmokeRunner>().strojShotMode = true;
                    return;
                }
                if (a == "-garvoria-lookshot")
                {
                    var so = new GameObject("GarvoRiaLookShot");
                    DontDestroyOnLoad(so);
                    so.AddComponent<SmokeRunner>().lookShotMode = true;
                    return;
                }
                // -garvoria-passhot [routeId]
                if (a == "-garvoria-passhot")
                {
                    var so = new GameObject("GarvoRiaPasShot");
                    DontDestroyOnLoad(so);
                    var rr = so.AddComponent<SmokeRunner>();
                    rr.pasShotMode = true;
                    var args = System.Environment.GetCommandLineArgs();
                    // IndexOf finds the first occurrence only. The next token becomes the route id
                    // unless it begins with "-", so "-garvoria-passhot -garvoria-nohud" leaves the
                    // route unset.
                    int k = System.Array.IndexOf(args, "-garvoria-passhot");
                    if (k >= 0 && k + 1 < args.Length && !args[k + 1].StartsWith("-")) rr.pasShotRoute = args[k + 1];
                    return;
                }
                if (a == "-garvoria-shotride")
                {
                    var so = new GameObject("GarvoRiaRideShot");
                    DontDestroyOnLoad(so);
                    var rr = so.AddComponent<SmokeRunner>();
                    rr.rideShotMode = true;
                    var args = System.Environment.GetCommandLineArgs();
                    // Every occurrence is checked, so when the flag is repeated, the value after
                    // the last one wins.
                    for (int i = 0; i < args.Length - 1; i++)
                        if (args[i] == "-garvoria-shotride" && !args[i + 1].StartsWith("-")) rr.shotVariant = args[i + 1];
                    return;
                }
                // -garvoria-tour <idx> [km0 km1]
                if (a == "-garvoria-tour")
                {
                    var so = new GameObject("GarvoRiaTour");
                    DontDestroyOnLoad(so);
                    var rr = so.AddComponent<SmokeRunner>();
                    rr.tourMode = true;
                    var args = System.Environment.GetCommandLineArgs();
                    for (int i = 0; i < args.Length - 1; i++)
                    {
                        if (args[i] != "-garvoria-tour") continue;
                        // The parameters are positional. A route index that does not parse leaves
                        // tourRoute at 0. The kilometre values use the invariant culture, so "1.5"
                        // parses the same on any system locale, and a value that does not parse
                        // leaves that field unchanged.
                        if (int.TryParse(args[i + 1], out var ti)) rr.tourRoute = ti;
                        if (i + 2 < args.Length && float.TryParse(args[i + 2], System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out var f0)) rr.tourKm0 = f0;
                        if (i + 3 < args.Length && float.TryParse(args[i + 3], System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out var f1)) rr.tourKm1 = f1;
                    }
                    return;
                }
                // -garvoria-devtest [idx trasy]
                if (a == "-garvoria-devtest")
                {
                    var dt = new GameObject("GarvoRiaDevTest");
                    DontDestroyOnLoad(dt);
                    var rr = dt.AddComponent<SmokeRunner>();
                    rr.devTest = true;
                    var argsD = System.Environment.GetCommandLineArgs();
                    // The loop stops one short of the end, so args[i + 1] always exists. A
                    // non-integer leaves the route index at 0.
                    for (int i = 0; i < argsD.Length - 1; i++)
                        if (argsD[i] == "-garvoria-devtest" && int.TryParse(argsD[i + 1], out var rd))
                            rr.tourRoute = rd;
                    return;
                }
                if (a == "-garvoria-kilkatest")
                {
                    var kt = new GameObject("GarvoRiaKilkaTest");
                    DontDestroyOnLoad(kt);
                    kt.AddComponent<SmokeRunner>().kilkaTest = true;
                    return;
                }
                if (a == "-garvoria-workouttest")
                {
                    var wt = new GameObject("GarvoRiaWorkoutTest");
                    DontDestroyOnLoad(wt);
                    wt.AddComponent<SmokeRunner>().workoutTest = true;
                    return;
                }
                if (a == "-garvoria-ftptest")
                {
                    var ft = new GameObject("GarvoRiaFtpTest");
                    DontDestroyOnLoad(ft);
                    ft.AddComponent<SmokeRunner>().ftpE2eTest = true;
                    return;
                }
                // Tour wprost po trasie Malbork, kamera na zamek.
                // -garvoria-shotzamek [km0 km1]
                if (a == "-garvoria-shotzamek")
                {
                    var so = new GameObject("GarvoRiaShotZamek");
                    DontDestroyOnLoad(so);
                    var rr = so.AddComponent<SmokeRunner>();
                    rr.tourMode = true;
                    rr.tourRouteId = "malbork";
                    // The defaults cover kilometres 0 to 1.2 of the route aimed at the named
                    // target. The optional positional floats replace either bound, for example
                    // "-garvoria-shotzamek 0.5 2" gives 0.5 to 2.
                    rr.tourKm0 = 0f; rr.tourKm1 = 1.2f;
                    rr.tourLookAt = "MalborkZamek";
                    var argsZ = System.Environment.GetCommandLineArgs();
                    for (int i = 0; i < argsZ.Length - 1; i++)
                        if (argsZ[i] == "-garvoria-shotzamek")
                        {
                            if (i + 1 < argsZ.Length && float.TryParse(argsZ[i + 1], System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out var f0)) rr.tourKm0 = f0;
                            if (i + 2 < argsZ.Length && float.TryParse(argsZ[i + 2], System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out var f1)) rr.tourKm1 = f1;
                        }
                    return;
                }
                // -garvoria-svshots [routeId] [sv.json]
                if (a == "-garvoria-svshots")
                {
                    var so = new GameObject("GarvoRiaSvShots");
                    DontDestroyOnLoad(so);
                    var rr = so.AddComponent<SmokeRunner>();
                    rr.svShotsMode = true;
                    var argsS = System.Environment.GetCommandLineArgs();
                    for (int i = 0; i < argsS.Length; i++)
                    {
                        if (argsS[i] != "-garvoria-svshots") continue;
                        // The two positions are checked independently, so a flag at i + 1 skips
                        // the route id, yet a plain token at i + 2 is still taken as the file.
                        if (i + 1 < argsS.Length && !argsS[i + 1].StartsWith("-")) rr.svRouteId = argsS[i + 1];
                        if (i + 2 < argsS.Length && !argsS[i + 2].StartsWith("-")) rr.svFile = argsS[i + 2];
                    }
                    return;
                }
                // -garvoria-corner <routeId> <km0> <km1> <throttle%>
                if (a == "-garvoria-corner")
                {
                    var so = new GameObject("GarvoRiaCorner");
                    DontDestroyOnLoad(so);
                    var rr = so.AddComponent<SmokeRunner>();
                    rr.cornerMode = true;
                    var argsC = System.Environment.GetCommandLineArgs();
                    for (int i = 0; i < argsC.Length; i++)
                    {
                        if (argsC[i] != "-garvoria-corner") continue;
                        var nums = new List<float>();
                        // All tokens up to the next one starting with "-" are read. Numbers fill
                        // km0, km1 and throttle in order, and any non-numeric token becomes the
                        // route id, with the last one winning. Example: "-garvoria-corner hel 2
                        // 3.5 79.6" gives route hel, km 2 to 3.5 and throttle 80. A route id that
                        // looks like a number is read as a number, and negative values end the
                        // list.
                        for (int j = i + 1; j < argsC.Length && !argsC[j].StartsWith("-"); j++)
                            if (float.TryParse(argsC[j], System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out var f)) nums.Add(f);
                            else rr.cornerRouteId = argsC[j];
                        if (nums.Count > 0) rr.cornerKm0 = nums[0];
                        if (nums.Count > 1) rr.cornerKm1 = nums[1];
                        // RoundToInt rounds halves to the even integer, so 80.5 gives 80.
                        if (nums.Count > 2) rr.cornerThrottle = Mathf.RoundToInt(nums[2]);
                    }
                    return;
                }
                // -garvoria-fps [routeId] <km...> [-garvoria-fpsshot] [-garvoria-nohud]
                if (a == "-garvoria-fps")
                {
                    var fo = new GameObject("GarvoRiaFps");
                    DontDestroyOnLoad(fo);
                    var rr = fo.AddComponent<SmokeRunner>();
                    rr.fpsMode = true;
                    var argsF = System.Environment.GetCommandLineArgs();
                    for (int i = 0; i < argsF.Length; i++)
                    {
                        if (argsF[i] != "-garvoria-fps") continue;
                        // Every numeric token is appended to fpsKm in order, so any number of
                        // kilometre marks can be given. A non-numeric token sets the route id.
                        for (int j = i + 1; j < argsF.Length && !argsF[j].StartsWith("-"); j++)
                            if (float.TryParse(argsF[j], System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out var f)) rr.fpsKm.Add(f);
                            else rr.fpsRouteId = argsF[j];
                    }
                    // These two flags are read from anywhere on the command line, not only after
                    // -garvoria-fps.
                    foreach (var a2 in argsF) if (a2 == "-garvoria-fpsshot") rr.fpsShot = true;
                    foreach (var a2 in argsF) if (a2 == "-garvoria-nohud") rr.noHud = true;
                    return;
                }
                // Zrzut ekranu map/GUI bez ruszania wyscigu:
                //   -garvoria-shotui <n>     (domyslnie 3)
                if (a == "-garvoria-shotui")
                {
                    var so = new GameObject("GarvoRiaUiShot");
                    DontDestroyOnLoad(so);
                    var rr = so.AddComponent<SmokeRunner>();
                    // The default of 3 applies when the flag has no integer after it. An explicit
                    // 0 or a negative count keeps uiShot at or below zero (see Start).
                    rr.uiShot = 3;
                    var argsU = System.Environment.GetCommandLineArgs();
                    for (int i = 0; i < argsU.Length - 1; i++)
                        if (argsU[i] == "-garvoria-shotui" && int.TryParse(argsU[i + 1], out var u)) rr.uiShot = u;
                    return;
                }
                // -garvoria-reel <route> [NS:DUR…] [-garvoria-reelw W] [-garvoria-reelbots ...]
                if (a == "-garvoria-reel")
                {
                    var m = new GameObject("GarvoRiaReel");
                    DontDestroyOnLoad(m);
                    var rl = m.AddComponent<SmokeRunner>();
                    rl.reelMode = true;
                    var argsR = System.Environment.GetCommandLineArgs();
                    // Segment tokens contain ":" and are collected in order, while the other plain
                    // tokens after -garvoria-reel set the route id. The option flags below are
                    // matched at any position, so they may come before or after -garvoria-reel.
                    for (int i = 0; i < argsR.Length; i++)
                    {
                        if (argsR[i] == "-garvoria-reel")
                            for (int j = i + 1; j < argsR.Length && !argsR[j].StartsWith("-"); j++)
                                if (argsR[j].Contains(":")) rl.reelSegs.Add(argsR[j]);
                                else rl.reelRouteId = argsR[j];
                        if (argsR[i] == "-garvoria-reelw" && i + 1 < argsR.Length &&
                            float.TryParse(argsR[i + 1], System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out var rlw)) rl.reelWatts = rlw;
                        if (argsR[i] == "-garvoria-reelnohud") rl.reelNoHud = true;
                        if (argsR[i] == "-garvoria-reelsport" && i + 1 < argsR.Length) rl.reelSport = argsR[i + 1].ToLowerInvariant();
                        if (argsR[i] == "-garvoria-reelv" && i + 1 < argsR.Length &&
                            float.TryParse(argsR[i + 1], System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out var rv)) rl.reelV = rv;
                        if (argsR[i] == "-garvoria-reelstart" && i + 1 < argsR.Length &&
                            float.TryParse(argsR[i + 1], System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out var rs)) rl.reelStart = Mathf.Max(0.01f, rs);
                        if (argsR[i] == "-garvoria-reelhudw") rl.reelHudW = true;
                        if (argsR[i] == "-garvoria-reelriders" && i + 1 < argsR.Length) rl.reelRiders = argsR[i + 1];
                        if (argsR[i] == "-garvoria-reelprofil" && i + 1 < argsR.Length) rl.reelProfil = argsR[i + 1];
                        if (argsR[i] == "-garvoria-reeltex" && i + 1 < argsR.Length) rl.reelTex = argsR[i + 1];
                        if (argsR[i] == "-garvoria-reelbots" && i + 1 < argsR.Length) rl.reelBots = argsR[i + 1];
                        // When a number follows the flag, it is used. Otherwise, for example when
                        // another flag follows, the value is 2.
                        if (argsR[i] == "-garvoria-reelhq")
                            rl.reelHq = i + 1 < argsR.Length && float.TryParse(argsR[i + 1],
                                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var rqv) ? rqv : 2f;
                        if (argsR[i] == "-garvoria-reelres" && i + 1 < argsR.Length) // WxH
                        {
                            // Lowercasing lets "1920X1080" split like "1920x1080". Anything
                            // without exactly two integer parts leaves the resolution fields
                            // untouched.
                            var rp = argsR[i + 1].ToLowerInvariant().Split('x');
                            if (rp.Length == 2 && int.TryParse(rp[0], out var rw) && int.TryParse(rp[1], out var rh)) { rl.reelW = rw; rl.reelH = rh; }
                        }
                    }
                    return;
                }
                // -garvoria-clip <idx>
                if (a == "-garvoria-clip")
                {
                    var so = new GameObject("GarvoRiaClip");
                    DontDestroyOnLoad(so);
                    var rr = so.AddComponent<SmokeRunner>();
                    rr.clipMode = true;
                    var argsC = System.Environment.GetCommandLineArgs();
                    for (int i = 0; i < argsC.Length - 1; i++)
                        if (argsC[i] == "-garvoria-clip" && int.TryParse(argsC[i + 1], out var c)) rr.clipRoute = c;
                    return;
                }
            }
            // A plain runner has all mode fields at their defaults, so Start falls through to the
            // full route check.
            if (!smoke) return;
            var smokeGo = new GameObject("GarvoRiaSmoke");
            DontDestroyOnLoad(smokeGo);
            smokeGo.AddComponent<SmokeRunner>();
        }

        /// <summary>
        /// The mode checks run in a fixed order. Each mode routine is awaited and then the
        /// coroutine ends, so the route check below runs only when no mode field is set.
        /// </summary>
        IEnumerator Start()
        {
            if (svShotsMode) { yield return SvShotsRoutine(); yield break; }
            // uiShot is tested by value, so a count of zero or less given to -garvoria-shotui
            // falls through every mode and runs the full route check below.
            if (uiShot > 0) { yield return UiShotRoutine(); yield break; }
            if (clipMode) { yield return ClipRoutine(); yield break; }
            // Segment tokens choose the segmented reel, and without them the plain reel routine
            // runs.
            if (reelMode) { yield return reelSegs.Count > 0 ? FilmReel() : ReelRoutine(); yield break; }
            if (shotMode) { yield return ShotRoutine(); yield break; }
            if (rideShotMode) { yield return RideShotRoutine(); yield break; }
            if (lookShotMode) { yield return LookShotRoutine(); yield break; }
            if (zgodaShotMode) { yield return ZgodaShotRoutine(); yield break; }
            if (strojShotMode) { yield return StrojShotRoutine(); yield break; }
            if (pasShotMode) { yield return PasShotRoutine(); yield break; }
            if (tourMode) { yield return TourRoutine(); yield break; }
            if (devTest) { yield return DevTestRoutine(); yield break; }
            if (workoutTest) { yield return WorkoutTestRoutine(); yield break; }
            if (kilkaTest) { yield return KilkaTestRoutine(); yield break; }
            if (ftpE2eTest) { yield return FtpTestRoutine(); yield break; }
            if (fpsMode) { yield return FpsRoutine(); yield break; }
            if (cornerMode) { yield return CornerRoutine(); yield break; }
            yield return null; // niech cala scena sie wlaczy
            var rm = FindFirstObjectByType<RouteManager>();
            if (rm == null) { Fail("brak RouteManagera w scenie bazowej"); yield break; }
            // A null or empty routeIds array is treated the same as zero routes.
            int n = rm.routeIds != null ? rm.routeIds.Length : 0;
            if (n == 0) { Fail("RouteManager nie ma zadnych tras"); yield break; }
            int ok = 0, bad = 0;
            for (int i = 0; i < n; i++)
            {
                // When routeNames is missing or shorter than routeIds, the index is used instead,
                // for example "#4".
                var label = rm.routeNames != null && i < rm.routeNames.Length ? rm.routeNames[i] : "#" + i.ToString();
                float t0 = Time.realtimeSinceStartup;
                rm.Select(i); // bez StartRace — wyscig nie startuje
                bool done = false;
                // The route is polled once per frame until it is ready or 30 real seconds have
                // passed, so one slow route cannot stall the whole run.
                while (Time.realtimeSinceStartup - t0 < TimeoutSec)
                {
                    var rider = rm.rider != null ? rm.rider.path : null;
                    // The route counts as built only when the manager reports Ready for this index
                    // and the rider's path is the current path with real length. A stale path left
                    // from the previous selection is therefore not accepted.
                    if (rm.Ready && rm.Selected == i && rider != null && rider == rm.CurrentPath && rider.TotalLength > 1f)
                    {
                        done = true;
                        break;
                    }
                    yield return null;
                }
                float ms = (Time.realtimeSinceStartup - t0) * 1000f;
                if (done)
                {
                    // A route that loads counts in ok even if its origin check below then adds to
                    // bad, so ok + bad can exceed the route count.
                    ok++;
                    Debug.Log($"[smoke] OK   {label} — {ms:F0} ms, dlugosc {rm.CurrentPath.TotalLength / 1000f:F1} km");

                    // Probki trasy co 100 m: |x| i |z| musza zostac ponizej
                    // 20 km, inaczej float32 daje drzenie kolarza.
                    float maxXz = 0f; var probe = rm.CurrentPath;
                    // Sampling starts at 0 and steps by 100 m while x stays under the total
                    // length. A 5,050 m route is sampled at 0, 100, … 5,000, which is 51 points,
                    // and the exact end point is not sampled. Only the largest absolute x or z
                    // value is kept.
                    for (float x = 0f; x < probe.TotalLength; x += 100f)
                    {
                        var p = probe.SamplePos(x);
                        maxXz = Mathf.Max(maxXz, Mathf.Abs(p.x), Mathf.Abs(p.z));
                    }
                    if (maxXz > 20000f)
                    {
                        bad++;
                        Debug.LogError($"[smoke] BLAD origin — {label}: trasa siega |xz|={maxXz:F0} m > 20000 (float32 = drzenie kolarza; wycentruj: GarvoRia/ORIGIN)");
                    }
                    else Debug.Log($"[smoke] origin OK: {label} |xz| max {maxXz:F0} m");
                }
                else
                {
                    // The path is read again here because the one inside the loop is out of scope.
                    // The error reports what was present when time ran out.
                    bad++;
                    var rider = rm.rider != null ? rm.rider.path : null;
                    Debug.LogError($"[smoke] BLAD {label} — nie zaladowalo sie w {TimeoutSec} s " +
                        $"(Ready={rm.Ready}, rider na '{(rider != null ? rider.name : "brak")}')");
                }
            }
            // Kazda trasa z katalogu musi miec mape w tle minimapy.
            var cat = rm.GetComponent<RouteCatalog>();
            // Only catalogue entries with a non-negative routeIndex are counted. A missing
            // RouteCatalog is one error, while a catalogue whose entries are null passes with zero
            // maps.
            int withMap = 0;
            if (cat == null) { bad++; Debug.LogError("[smoke] BLAD — brak RouteCatalog (minimapa nie bedzie miala mapy)"); }
            else if (cat.entries != null)
                foreach (var rc in cat.entries)
                    if (rc != null && rc.routeIndex >= 0)
                    {
                        if (rc.HasMap) withMap++;
                        else { bad++; Debug.LogError("[smoke] BLAD minimapa — '" + rc.name + "' bez mapy w tle (odpal TRASY 2)"); }
                    }
            Debug.Log($"[smoke] minimapa: {withMap} tras ma mape w tle");

            // Shadery efektow post URP musza byc w buildzie i wspierane.
            foreach (var name in new[] {
                "Hidden/Universal Render Pipeline/UberPost",
                "Hidden/Universal Render Pipeline/BokehDepthOfField",
                "Hidden/Universal Render Pipeline/ScreenSpaceAmbientOcclusion" })
            {
                // Shader.Find returns null when the shader was not included in the build.
                // isSupported covers a shader that is present but unusable on the current graphics
                // target, and the two cases produce different messages.
                var sh = Shader.Find(name);
                if (sh == null || !sh.isSupported)
                {
                    bad++;
                    Debug.LogError($"[smoke] BLAD shader — '{name}' " + (sh == null
                        ? "NIE MA GO W BUILDZIE" : "not supported") + " (stripping URP / aktywny target buildu)");
                }
                else Debug.Log("[smoke] shader OK: " + name);
            }

            Debug.Log($"[smoke] KONIEC: ok={ok} blad={bad}");
            yield return null; // flush logu
            // The one frame of delay lets the final log line be written before the process exits.
            // Any error in routes, minimap or shaders gives exit code 1.
            Application.Quit(bad == 0 ? 0 : 1);
        }

        // Szuka obiektu po nazwie, takze wsrod nieaktywnych.
        static GameObject FindAny(string name)
        {
            // Includes inactive objects and does not sort the results, so when several objects
            // share the name, which one is returned is not defined.
            foreach (var t in FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (t.name == name) return t.gameObject;
            return null;
        }

        // -garvoria-garderoba <okulary> <na glowe> [buty]  ("-" = pusto)
        void GarderobaNaZrzut()
        {
            var args = System.Environment.GetCommandLineArgs();
            int k = System.Array.IndexOf(args, "-garvoria-garderoba");
            // The flag needs at least two following tokens. When a snapshot is already held, the
            // call does nothing, so a second call cannot overwrite the saved originals with
            // screenshot values.
            if (k < 0 || k + 2 >= args.Length || garderobaRestore != null) return;
            garderobaRestore = new string[GarderobaKlucze.Length];
            for (int i = 0; i < GarderobaKlucze.Length; i++)
            {
                // A missing key is saved as "", so GarderobaPoZrzucie deletes it afterwards and
                // does not leave an empty string stored.
                garderobaRestore[i] = PlayerPrefs.GetString(GarderobaKlucze[i], "");
                // Only a token starting with "-garvoria" ends the list, so the shoes value is
                // optional. "-" stores an empty string. Example: "-garvoria-garderoba A -
                // -garvoria-shotui" sets glasses to A, clears the head item and leaves shoes
                // unchanged.
                if (k + 1 + i < args.Length && !args[k + 1 + i].StartsWith("-garvoria"))
                    PlayerPrefs.SetString(GarderobaKlucze[i], args[k + 1 + i] == "-" ? "" : args[k + 1 + i]);
            }
            // The player's look is refreshed only if a garage controller exists. Otherwise only
            // the stored preferences change.
            if (GarageController.Current != null) GarageController.Current.OdswiezGracza();
            // The log prints the raw tokens, including "-" rather than the empty value that was
            // stored.
            Debug.Log("[ui] garderoba na zrzut: okulary " + args[k + 1] + ", na głowę " + args[k + 2] +
                (k + 3 < args.Length ? ", buty " + args[k + 3] : ""));
        }

        // -garvoria-kaskksztalt <ksztalt>
        void KaskNaZrzut()
        {
            var args = System.Environment.GetCommandLineArgs();
            int k = System.Array.IndexOf(args, "-garvoria-kaskksztalt");
            // As with the wardrobe, an existing snapshot blocks a second one, and exactly one
            // token after the flag is required.
            if (k < 0 || k + 1 >= args.Length || kaskRestore != null) return;
            kaskRestore = PlayerPrefs.GetString("liga.garage.kaskKsztalt", "");
            // The token is stored exactly as given. Unlike the wardrobe keys, "-" is not turned
            // into an empty value.
            PlayerPrefs.SetString("liga.garage.kaskKsztalt", args[k + 1]);
            if (GarageController.Current != null) GarageController.Current.OdswiezGracza();
            Debug.Log("[ui] kask na zrzut: " + args[k + 1]);
        }

        void KaskPoZrzucie()
        {
            if (kaskRestore == null) return;
            // An original of "" is restored by deleting the key, so a key that was missing before
            // ends up missing again.
            if (kaskRestore == "") PlayerPrefs.DeleteKey("liga.garage.kaskKsztalt");
            else PlayerPrefs.SetString("liga.garage.kaskKsztalt", kaskRestore);
            PlayerPrefs.Save();
            kaskRestore = null;
        }

        void GarderobaPoZrzucie()
        {
            // The helmet is restored first and on its own, so it is put back even when no wardrobe
            // snapshot was taken. Each restore clears its snapshot, so a repeated call does
            // nothing.
            KaskPoZrzucie();
            if (garderobaRestore == null) return;
            for (int i = 0; i < GarderobaKlucze.Length; i++)
            {
                // Each key is restored from the value saved at the same index, which relies on
                // GarderobaKlucze keeping its order between snapshot and restore.
                if (garderobaRestore[i] == "") PlayerPrefs.DeleteKey(GarderobaKlucze[i]);
                else PlayerPrefs.SetString(GarderobaKlucze[i], garderobaRestore[i]);
            }
            PlayerPrefs.Save();
            garderobaRestore = null;
        }

        static WorkoutDef SampleWorkout()
        {
            // A fixed four-block cycling workout built in code, so tests need no saved workout. If
            // the third block repeats its two 30 s segments six times, that block lasts 360 s and
            // the whole workout 600 + 300 + 360 + 300 = 1,560 s.
            return new WorkoutDef
            {
                id = "demo-vo2",
                name = "Interwały VO2max",
                blocks = new WorkoutBlock[]
                {
                    new WorkoutBlock { type = 0, segs = new[] { new WorkoutSeg { dur = 600, w = 140 } } },
                    new WorkoutBlock { type = 1, segs = new[] { new WorkoutSeg { dur = 300, w = 120, w2 = 250 } } },
                    new WorkoutBlock { type = 2, reps = 6, segs = new[] { new WorkoutSeg { dur = 30, w = 320 }, new WorkoutSeg { dur = 30, w = 120 } } },
                    new WorkoutBlock { type = 0, segs = new[] { new WorkoutSeg { dur = 300, w = 110 } } },
                },
            };
        }

        static WorkoutDef SampleBieg()
        {
            // Has the same four-block shape as SampleWorkout but with sport set to "run" and six
            // pairs of 90 s segments in the repeated block. Its id and name are separate from the
            // cycling sample.
            return new WorkoutDef
            {
                id = "wb-demo-interwaly",
                name = "Moje interwały na stadionie",
                sport = "run",
                blocks = new WorkoutBlock[]
                {
                    new WorkoutBlock { type = 0, segs = new[] { new WorkoutSeg { dur = 600, w = 390 } } },
                    new WorkoutBlock { type = 1, segs = new[] { new WorkoutSeg { dur = 300, w = 390, w2 = 330 } } },
                    new WorkoutBlock { type = 2, reps = 6, segs = new[] { new WorkoutSeg { dur = 90, w = 285 }, new WorkoutSeg { dur = 90, w = 420 } } },
                    new WorkoutBlock { type = 0, segs = new[] { new WorkoutSeg { dur = 300, w = 405 } } },
                },
            };
        }
    }
}
