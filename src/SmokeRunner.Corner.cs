/*
 * Runs a scripted riding test over one stretch of a route and records how the rider and camera
 * behave through it. The coroutine starts free ride, selects the route named by cornerRouteId, and
 * teleports the rider to cornerKm0 in dev-drive mode at a fixed throttle. Every frame until the
 * rider passes cornerKm1, it records rider yaw and lean, camera angles and the camera's offset
 * from the rider, and head, chest and hip bone offsets. The per-frame rows go to a CSV file under
 * persistentDataPath. Summary statistics are built with AbsMax, PP and Stat, and the application
 * then quits with exit code 0, or 1 on any setup failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace GarvoRia
{
    public partial class SmokeRunner : MonoBehaviour
    {
        IEnumerator CornerRoutine()
        {
            // vSyncCount must be 0 for targetFrameRate to take effect, so frames are paced by the
            // 120 fps target rather than the display refresh.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 120;
            yield return new WaitForSeconds(3f);
            RouteManager rm = FindFirstObjectByType<RouteManager>();
            if (rm == null)
            {
                Debug.LogError("[corner] brak RouteManagera");
                Application.Quit(1);
                yield break;
            }
            // FindObjectsInactive.Include also finds an inactive menu object; if there is no menu,
            // the run goes on without calling UiFreeRide.
            MainMenuController menu = FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            if (menu != null)
            {
                menu.UiFreeRide();
            }
            yield return new WaitForSeconds(1.5f);
            // Array.IndexOf returns -1 for an unknown id, and the error message then lists every
            // available id.
            int idx = Array.IndexOf(rm.routeIds, cornerRouteId);
            if (idx < 0)
            {
                Debug.LogError("[corner] nie ma trasy '" + cornerRouteId + "' (routeIds: " + string.Join(",", rm.routeIds) + ")");
                Application.Quit(1);
                yield break;
            }
            yield return SelectWait(rm, idx, 60f);
            // Path and rider are read after SelectWait returns, so a selection that never
            // completes shows up here as a null and quits with code 1.
            RoadPath path = rm.CurrentPath;
            RiderController rider = rm.rider;
            if (path == null || rider == null)
            {
                Debug.LogError("[corner] brak trasy/ridera");
                Application.Quit(1);
                yield break;
            }
            path.Build();
            Camera cam = KameraSwiata.Glowna();
            CameraRig rig = cam != null ? cam.GetComponent<CameraRig>() : null;
            Animator animB = rider.GetComponentInChildren<Animator>();
            Transform bHead = animB != null ? animB.GetBoneTransform(HumanBodyBones.Head) : null;
            // If Chest returns null, the Spine bone is used instead, so chest sway can still be
            // sampled.
            Transform bChest = animB != null ? (animB.GetBoneTransform(HumanBodyBones.Chest) ?? animB.GetBoneTransform(HumanBodyBones.Spine)) : null;
            Transform bHips = animB != null ? animB.GetBoneTransform(HumanBodyBones.Hips) : null;
            // Kolebanie głowy/klatki/bioder z bone'ów animatora w układzie
            // LOKALNYM roota: ma być niezależne od roll kamery i ruchu roweru,
            // żeby policzyć sam chód.
            List<float> hx = new List<float>(), hy = new List<float>(), cx = new List<float>(), px = new List<float>();
            rider.enabled = true;
            // Dev-start od razu w cornerKm0.
            rider.SetDevDrive(true);
            rider.SetDevThrottle(cornerThrottle);
            // Kilometres are converted to metres, e.g. cornerKm0 = 2.35 teleports the rider to
            // 2350 m.
            rider.TeleportTo(cornerKm0 * 1000f);
            yield return new WaitForSeconds(2.5f); // start sceny + spadnięcie na siodło
            StringBuilder csv = new StringBuilder("t;d;v;riderYaw;lean;yawRate;camYaw;camPitch;camRoll;camLatX;camLatZ;turnYaw\n");
            List<float> d_ry = new List<float>(), d_cy = new List<float>(), d_cyAcc = new List<float>(), d_cr = new List<float>();
            List<float> d_lean = new List<float>(), d_latS = new List<float>(), leans = new List<float>(), tys = new List<float>();
            float prevRy = float.NaN, prevCy = 0f, prevCr = 0f, prevLean = 0f, prevLat = 0f, prevCyRate = float.NaN;
            float t = 0;
            float endD = cornerKm1 * 1000f;
            int frames = 0;
            // endD is in metres, like VisualDistance. The loop also stops after 120 s of
            // accumulated frame time, so a rider that stalls cannot hang the run.
            while (rider.VisualDistance < endD && t < 120f)
            {
                yield return null;
                // Frames with zero deltaTime are skipped before any division, and they add nothing
                // to t or frames.
                if (Time.deltaTime <= 0) continue;
                t += Time.deltaTime;
                frames++;
                float riderYaw = rider.transform.eulerAngles.y;
                float lean = rider.Lean;
                Vector3 ce = cam != null ? cam.transform.eulerAngles : Vector3.zero;
                // DeltaAngle(0, x) maps Euler angles from 0..360 into -180..180, e.g. 350 becomes
                // -10, so a slight negative pitch or roll is not logged as about 350.
                float camYaw = ce.y, camPitch = Mathf.DeltaAngle(0, ce.x), camRoll = Mathf.DeltaAngle(0, ce.z);
                Vector3 camLocal = cam != null ? rider.transform.InverseTransformPoint(cam.transform.position) : Vector3.zero;
                float ty = rig != null ? rig.TurnYaw : 0;
                // prevRy is NaN only on the first sampled frame, so each rate list holds one entry
                // fewer than leans. Yaw steps use DeltaAngle to handle wrap-around: 359 to 1
                // counts as +2, not -358.
                if (!float.IsNaN(prevRy))
                {
                    float cyRate = Mathf.DeltaAngle(prevCy, camYaw) / Time.deltaTime;
                    d_ry.Add(Mathf.DeltaAngle(prevRy, riderYaw) / Time.deltaTime);
                    d_cy.Add(cyRate);
                    d_cr.Add((camRoll - prevCr) / Time.deltaTime);
                    d_lean.Add((lean - prevLean) / Time.deltaTime);
                    d_latS.Add((camLocal.x - prevLat) / Time.deltaTime);
                    // Yaw acceleration needs two consecutive rates, so d_cyAcc starts one frame
                    // later than d_cy.
                    if (!float.IsNaN(prevCyRate)) d_cyAcc.Add((cyRate - prevCyRate) / Time.deltaTime);
                    prevCyRate = cyRate;
                }
                leans.Add(lean);
                tys.Add(ty);
                if (bHead != null)
                {
                    // Bone positions are taken in the rider root's local space, so lateral x and
                    // vertical y reflect only the animation, not the bike's travel or heading.
                    Vector3 hl = rider.transform.InverseTransformPoint(bHead.position);
                    hx.Add(hl.x);
                    hy.Add(hl.y);
                }
                if (bChest != null)
                {
                    cx.Add(rider.transform.InverseTransformPoint(bChest.position).x);
                }
                if (bHips != null)
                {
                    px.Add(rider.transform.InverseTransformPoint(bHips.position).x);
                }
                prevRy = riderYaw;
                prevCy = camYaw;
                prevCr = camRoll;
                prevLean = lean;
                prevLat = camLocal.x;
                // InvariantCulture keeps '.' as the decimal mark, so values never clash with the
                // ';' separator. The speed column is SmoothSpeed times 3.6, the m/s to km/h
                // factor. Column order matches the header line.
                csv.Append(t.ToString("F3", CultureInfo.InvariantCulture)).Append(';')
                    .Append(rider.VisualDistance.ToString("F2", CultureInfo.InvariantCulture)).Append(';')
                    .Append((rider.SmoothSpeed * 3.6f).ToString("F1", CultureInfo.InvariantCulture)).Append(';')
                    .Append(riderYaw.ToString("F2", CultureInfo.InvariantCulture)).Append(';')
                    .Append(lean.ToString("F2", CultureInfo.InvariantCulture)).Append(';')
                    .Append(rider.YawRate.ToString("F2", CultureInfo.InvariantCulture)).Append(';')
                    .Append(camYaw.ToString("F2", CultureInfo.InvariantCulture)).Append(';')
                    .Append(camPitch.ToString("F2", CultureInfo.InvariantCulture)).Append(';')
                    .Append(camRoll.ToString("F2", CultureInfo.InvariantCulture)).Append(';')
                    .Append(camLocal.x.ToString("F3", CultureInfo.InvariantCulture)).Append(';')
                    .Append(camLocal.z.ToString("F3", CultureInfo.InvariantCulture)).Append(';')
                    .Append(ty.ToString("F2", CultureInfo.InvariantCulture)).Append('\n');
            }
            // cornerKm0 and cornerKm1 are formatted with the current culture here, so the decimal
            // mark in the file name can differ between machines.
            string csvPath = Path.Combine(Application.persistentDataPath,
                "corner-" + cornerRouteId + "-" + cornerKm0.ToString("F2") + "-" + cornerKm1.ToString("F2") + ".csv");
            File.WriteAllText(csvPath, csv.ToString());
            // The speed in this summary is the final SmoothSpeed, not an average over the stretch.
            Debug.Log("[corner] " + cornerRouteId + " km " + cornerKm0.ToString("F2") + "–" + cornerKm1.ToString("F2") + " @ gaz " + cornerThrottle + " (" + (rider.SmoothSpeed * 3.6f).ToString("F0") + " km/h): klatek " + frames + ", " + t.ToString("F1") + " s | "
                + "KOLARZ yaw " + Stat(d_ry) + " °/s · przechył max " + AbsMax(leans).ToString("F1") + "° tempo " + Stat(d_lean) + " °/s | "
                + "KAMERA yaw " + Stat(d_cy) + " °/s · yaw-przysp " + Stat(d_cyAcc) + " °/s² · roll tempo " + Stat(d_cr) + " °/s · ślizg boczny " + Stat(d_latS) + " m/s · turnYaw max " + AbsMax(tys).ToString("F1") + "°");
            // Peak-to-peak spans in metres are multiplied by 100 to give centimetres. The clip
            // name is that of the first clip on layer 0, or "?" when there is no animator or no
            // clip.
            Debug.Log("[corner] KOŁYSANIE ANIMACJI (p-p w układzie roota, cm): głowa bok " + (PP(hx) * 100f).ToString("F1") + " / góra-dół " + (PP(hy) * 100f).ToString("F1")
                + " · klatka bok " + (PP(cx) * 100f).ToString("F1") + " · biodra bok " + (PP(px) * 100f).ToString("F1")
                + " (klip " + (animB != null && animB.GetCurrentAnimatorClipInfoCount(0) > 0 ? animB.GetCurrentAnimatorClipInfo(0)[0].clip.name : "?") + ", kadencja " + rider.SmoothCadence.ToString("F0")
                + " rpm, tempo anim " + (animB != null ? animB.speed : 0f).ToString("F2") + ")");
            Debug.Log("[corner] CSV: " + csvPath);
            Debug.Log("[corner] KONIEC");
            Application.Quit(0);
        }

        /// <summary>
        /// Starting from 0 makes an empty list return 0, and the result is never negative.
        /// </summary>
        static float AbsMax(List<float> values)
        {
            float max = 0f;
            foreach (float v in values)
            {
                max = Mathf.Max(max, Mathf.Abs(v));
            }
            return max;
        }

        // Rozpiętość peak-to-peak próbek.
        static float PP(List<float> values)
        {
            // An empty list gives 0, and a single sample also gives 0 because its min and max are
            // equal.
            if (values.Count == 0)
            {
                return 0f;
            }
            float min = float.MaxValue;
            float max = float.MinValue;
            foreach (float v in values)
            {
                min = Mathf.Min(min, v);
                max = Mathf.Max(max, v);
            }
            return max - min;
        }

        // Maksimum i 95. percentyl wartości bezwzględnych.
        static string Stat(List<float> values)
        {
            // Rate lists can be empty if the loop ran for one frame or none, and they then report
            // "n/a".
            if (values.Count == 0)
            {
                return "n/a";
            }
            List<float> abs = new List<float>(values.Count);
            foreach (float v in values)
            {
                abs.Add(Mathf.Abs(v));
            }
            abs.Sort();
            // The index is round((n-1)*0.95), clamped to the last element. For example, with 21
            // samples (n-1)*0.95 = 19, so p95 is the 20th smallest value, and with 1 sample the
            // index is 0.
            float p95 = abs[Mathf.Min(abs.Count - 1, Mathf.RoundToInt((abs.Count - 1) * 0.95f))];
            // After the ascending sort, the last element is the largest absolute value.
            return string.Format("max {0:F1} p95 {1:F1}", abs[abs.Count - 1], p95);
        }
    }
}
