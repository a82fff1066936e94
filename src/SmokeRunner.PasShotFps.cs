/*
 * Test routines driven by command-line flags. ArgFloat reads numeric flags and WodaZArgow moves
 * water objects to a given height. PasShotRoutine places the rider at three points of a route,
 * feeds rivals through the bridge and saves a screenshot of each scene. FpsRoutine measures the
 * frame rate at chosen kilometres. Both routines switch to free ride, select a route through
 * RouteManager and exit with code 1 on a missing route or rider, or 0 after the last step.
 * SyntheticRide and SyntheticRun build fixed, seeded per-second series.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GarvoRia
{
    public partial class SmokeRunner : MonoBehaviour
    {
        /// <summary>Ustawienia reela: każde odczytanie reelCzytaj daje numer kolejnego zrzutu cyklu (reel1, reel2…).</summary>
        sealed class ReelUstawienia { int n; public int reelCzytaj => ++n; }
        /// <summary>
        /// Every read of reelCzytaj advances one shared counter, so reading it twice in one step
        /// skips a number.
        /// </summary>
        readonly ReelUstawienia settings = new ReelUstawienia();

        /// <summary>Liczba po fladze (kropka dziesiętna) albo dflt, gdy flagi nie ma lub liczba się nie czyta.</summary>
        static float ArgFloat(string[] args, string flag, float dflt)
        {
            int i = Array.IndexOf(args, flag);
            // The number must come right after the flag and is parsed with the invariant culture,
            // so "1.5" works in any locale while "1,5" falls back to dflt. If the flag repeats,
            // only its first occurrence counts.
            return i >= 0 && i + 1 < args.Length && float.TryParse(args[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : dflt;
        }

        /// <summary>-garvoria-woda &lt;m&gt;: stawia lustro wody (obiekty "Woda…") na tej wysokości; tag poprzedza wpis w logu.</summary>
        void WodaZArgow(string[] args, string tag)
        {
            // NaN means the flag is absent, because 0 and negative heights are valid water levels.
            float y = ArgFloat(args, "-garvoria-woda", float.NaN);
            if (float.IsNaN(y)) return;
            int n = 0;
            // Inactive objects are included, and only y changes; x and z stay the same.
            foreach (var t in FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (t.name.StartsWith("Woda")) { t.position = new Vector3(t.position.x, y, t.position.z); n++; }
            Debug.Log($"[{tag}] woda: poziom {y.ToString("F2", CultureInfo.InvariantCulture)} m, obiektow {n}");
        }

        /// <summary>
        /// -garvoria-passhot [trasa]: pas jazdy wśród rywali. Trzy sceny (start, grupa w połowie, meta) z
        /// rywalami ze świata mostka; zawodnik stoi na swoim pasie, kamera z tyłu; zrzut passhot-{trasa}-{scena}.png.
        /// </summary>
        IEnumerator PasShotRoutine()
        {
            yield return new WaitForSeconds(3f);
            var rm = FindFirstObjectByType<RouteManager>();
            var bridge = FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
            // idx is -1 when there is no RouteManager or when routeIds does not contain the route
            // id.
            int idx = rm != null ? Array.IndexOf(rm.routeIds, pasShotRoute) : -1;
            if (idx < 0 || bridge == null) { Debug.LogError("[passhot] brak trasy '" + pasShotRoute + "' albo mostka"); Application.Quit(1); yield break; }
            var menu = FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            if (menu != null) menu.UiFreeRide();
            yield return SelectWait(rm, idx);
            RiderController rider = rm.rider;
            RoadPath path = rm.CurrentPath;
            if (rider == null || path == null) { Debug.LogError("[passhot] brak ridera/trasy"); Application.Quit(1); yield break; }
            path.Build();
            // Disabling the rig stops its updates, so the camera keeps the pose that ChaseCamera
            // gives it.
            if (rm.cameraRig != null) rm.cameraRig.enabled = false;
            var ic = CultureInfo.InvariantCulture;
            float len = path.TotalLength;
            // Each scene holds a name, a fraction of the route length, one value per rival (their
            // count is logged) and a flag. WorldJson reads the last two. On a 10 km route, "grupa"
            // stands at 5000 m.
            foreach (var scena in new[] { ("start", 0.02f, new[] { 3f, 6f }, false), ("grupa", 0.5f, new[] { -4f, 2f, 5f, 9f }, false), ("meta", 0.98f, new[] { -20f, -8f }, true) })
            {
                float d = scena.Item2 * len;
                rider.TeleportTo(d);
                // Fifteen injections 0.1 s apart, about 1.5 s in total, repeat the same telemetry
                // and world state.
                for (int k = 0; k < 15; k++)
                {
                    bridge.InjectLocal(TelemetryJson(d, 0f, ic));
                    bridge.InjectLocal(WorldJson(d, path, scena, 0f, ic));
                    yield return new WaitForSeconds(0.1f);
                }
                ChaseCamera(Camera.main, Camera.main, path, rider, len, d, -6.8f, 2.2f, LaneAt(d, rm, path, rider));
                Debug.Log($"[passhot] {scena.Item1}: km {(d / 1000f).ToString("F2", ic)}, pas {LaneAt(d, rm, path, rider).ToString("F2", ic)} m, rywale {scena.Item3.Length}");
                yield return ZrzutEkranu("passhot-" + pasShotRoute + "-" + scena.Item1);
            }
            Application.Quit(0);
        }

        /// <summary>
        /// -garvoria-fps [trasa] km…: darmowa jazda, na każdym km (domyślnie 0) 3 s pomiaru klatek na sekundę;
        /// -garvoria-nohud chowa HUD, -garvoria-fpsshot dokłada zrzut fps-{trasa}-km{km}.png.
        /// </summary>
        IEnumerator FpsRoutine()
        {
            yield return new WaitForSeconds(3f);
            var rm = FindFirstObjectByType<RouteManager>();
            // An empty fpsRouteId keeps the current selection, clamped to 0 when nothing is
            // selected. A named route missing from routeIds gives -1.
            int idx = rm == null ? -1 : fpsRouteId == "" ? Mathf.Max(0, rm.Selected) : Array.IndexOf(rm.routeIds, fpsRouteId);
            if (idx < 0) { Debug.LogError("[fps] brak trasy '" + fpsRouteId + "'"); Application.Quit(1); yield break; }
            var menu = FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            if (menu != null) menu.UiFreeRide();
            yield return SelectWait(rm, idx);
            if (rm.rider == null || rm.CurrentPath == null) { Debug.LogError("[fps] brak ridera/trasy"); Application.Quit(1); yield break; }
            // GameObject.Find sees only active objects, so a HUD that is already hidden is left
            // alone.
            if (noHud && GameObject.Find("HudCanvas") != null) GameObject.Find("HudCanvas").SetActive(false);
            var ic = CultureInfo.InvariantCulture;
            // When no kilometres are given, one measurement runs at km 0.
            foreach (float km in fpsKm.Count > 0 ? fpsKm : new List<float> { 0f })
            {
                rm.rider.TeleportTo(km * 1000f);
                yield return new WaitForSeconds(1f);
                // Frames are counted over unscaled real time, so 180 frames in 3.0 s are logged as
                // 60.0.
                int f0 = Time.frameCount;
                float t0 = Time.realtimeSinceStartup;
                yield return new WaitForSecondsRealtime(3f);
                float fps = (Time.frameCount - f0) / (Time.realtimeSinceStartup - t0);
                Debug.Log($"[fps] {rm.routeIds[idx]} km {km.ToString("F2", ic)}: {fps.ToString("F1", ic)} kl/s");
                // The file name uses one decimal, so km 2.5 gives fps-<route>-km2.5.
                if (fpsShot) yield return ZrzutEkranu("fps-" + rm.routeIds[idx] + "-km" + km.ToString("F1", ic));
            }
            Application.Quit(0);
        }
        /// <summary>Jazda do raportu bez przejazdu, co sekundę przez 45 min: rozgrzewka, 5 × 4 min mocno / 2 min lekko, schłodzenie.</summary>
        void SyntheticRide(out float[] power, out float[] cadence, out float[] startEpoch)
        {
            // The fixed seed gives the same series on every run. The 2700 samples cover 45 minutes
            // at one sample per second.
            var rnd = new System.Random(10);
            power = new float[2700]; cadence = new float[2700]; startEpoch = new float[2700];
            for (int i = 0; i < power.Length; i++)
            {
                // Hard seconds run from 600 to 2399 and are the first 240 s of each 360 s cycle.
                // For example, i = 700 gives 100 (hard) and i = 850 gives 250 (easy).
                bool mocno = i >= 600 && i < 2400 && (i - 600) % 360 < 240;
                // The warm-up climbs from 120 W to 179.9 W by i = 599 and the cool-down holds 140
                // W. Every sample gets noise within ±15 W.
                power[i] = (i < 600 ? 120f + i * 0.1f : i >= 2400 ? 140f : mocno ? 290f : 160f) + (float)rnd.NextDouble() * 30f - 15f;
                cadence[i] = (mocno ? 95f : 85f) + (float)rnd.NextDouble() * 6f - 3f;
                startEpoch[i] = i;
            }
        }

        /// <summary>
        /// Bieg do raportu, co sekundę przez 30 min: tempo 5:30/km z trzema odcinkami 4:30/km; rekordy FIT
        /// {s, dystans m, prędkość m/s, tętno, kadencja, moc}.
        /// </summary>
        void SyntheticRun(out float[] power, out float[] cadence, out float[] startEpoch, out IReadOnlyList<float[]> fit)
        {
            // The fast stretches fall at 600–799, 1000–1199 and 1400–1599 s.
            var rnd = new System.Random(54);
            power = new float[1800]; cadence = new float[1800]; startEpoch = new float[1800];
            var rekordy = new List<float[]>();
            float d = 0f;
            for (int i = 0; i < power.Length; i++)
            {
                bool szybko = i >= 600 && (i - 600) % 400 < 200;
                // 1000/330 ≈ 3.03 m/s is 5:30/km and 1000/270 ≈ 3.70 m/s is 4:30/km, each with
                // ±0.1 m/s of noise.
                float v = 1000f / (szybko ? 270f : 330f) + (float)rnd.NextDouble() * 0.2f - 0.1f;
                d += v;
                // Power is proportional to speed, so 3.03 m/s gives about 236.
                power[i] = 1.04f * 75f * v;
                cadence[i] = (szybko ? 176f : 166f) + (float)rnd.NextDouble() * 4f - 2f;
                startEpoch[i] = i;
                // Heart rate starts at 135, rises 0.01 per second and jumps by 15 in fast
                // stretches.
                rekordy.Add(new[] { i, d, v, 135f + i * 0.01f + (szybko ? 15f : 0f), cadence[i], power[i] });
            }
            fit = rekordy;
        }
    }
}
