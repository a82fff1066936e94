/*
 * Drives the free-ride summary panel from bridge telemetry. Each message updates distance, average
 * speed or pace, time-weighted average power, elapsed time, ascent and a progress bar, and closes
 * one-kilometre splits that are shown newest first. OnEnable subscribes to the bridge, finds the
 * RouteManager and, once only, clones an extra ascent row, which shifts the split rows down and
 * drops the last one. Power and split accumulators live in fields shared across messages and are
 * cleared when the telemetry clock jumps backwards. Running mode is chosen per message from the
 * sport and swaps speed and power text for pace, both in the average row and in the splits.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace GarvoRia
{
    public class FreeRidePanelHud : MonoBehaviour
    {
        public BridgeClient bridge;
        public TMP_Text subtitle;
        public TMP_Text distText;
        public TMP_Text avgSpdText;
        public TMP_Text avgPwrText;
        public TMP_Text totalTimeText;
        public Image progressFill;
        public TMP_Text progressPct;
        public GameObject[] splitRows;
        public TMP_Text[] splitKm;
        public TMP_Text[] splitSpd;
        public TMP_Text[] splitPwr;

        const string UnitCol = "#B9C0C6";
        /// <summary>
        /// Running totals of power times seconds and of seconds, used for the whole-ride average
        /// power; lastT starts at -1 so the first message adds no interval.
        /// </summary>
        float sumPwrDt, sumDt, lastT = -1f;
        int lastRoute = -1;
        RouteManager rm;
        /// <summary>
        /// Index of the last completed kilometre, the clock time at which the current kilometre
        /// began, and the power-seconds and seconds summed within that kilometre.
        /// </summary>
        int lastKmIdx;
        float kmStartT;
        float kmPwSum, kmDt;
        /// <summary>
        /// Completed splits, newest at index 0: x is the kilometre number, y the split speed in
        /// km/h, and z the average watts or, in running mode, the split duration in seconds.
        /// </summary>
        List<Vector3> splits = new List<Vector3>();
        TMP_Text ascText;
        bool ascTried;

        // Tryb biegu: podpis średniej i druga kolumna międzyczasów pokazują tempo
        // zamiast prędkości i mocy. Tryb ustala dyscyplina z telemetrii.
        bool bieg;
        TMP_Text avgSpdLbl;
        string avgSpdLblOrig;
        bool lblTried;
        TMP_Text totalLabel;
        bool totalLabelSzukany;
        bool totalLabelWyscig;

        /// <summary>
        /// The early return only applies after the first call, so the label lookup always happens
        /// once, and the splits are redrawn on every actual change of mode.
        /// </summary>
        void UstawTrybBiegu(bool on)
        {
            if (on == bieg && lblTried) return;
            bieg = on;
            if (!lblTried)
            {
                lblTried = true;
                Transform al = transform.Find("AvgSpdBg/AvgSpdL");
                avgSpdLbl = al != null ? al.GetComponent<TMP_Text>() : null;
                avgSpdLblOrig = avgSpdLbl != null ? avgSpdLbl.text : "ŚR. PRĘDKOŚĆ";
            }
            if (avgSpdLbl != null) avgSpdLbl.text = bieg ? "ŚR. TEMPO" : avgSpdLblOrig;
            RenderSplits();
        }

        void OnEnable()
        {
            if (bridge != null) bridge.OnTelemetry += OnTelemetry;
            rm = FindAnyObjectByType<RouteManager>();
            RefreshRouteName();
            EnsureAscentRow();
        }

        // Dokłada wiersz PRZEWYŻSZENIE, klonując wiersz AvgSpdBg o jeden krok niżej.
        // Międzyczasy przesuwają się o ten sam krok, a ostatni wiersz międzyczasów odpada.
        void EnsureAscentRow()
        {
            if (ascTried) return;
            ascTried = true;
            // The names are crossed: dist holds AvgSpdBg and speed holds DistBg, so step is the
            // gap from the distance row to the average-speed row; DistBg at -40 and AvgSpdBg at
            // -100 give -60.
            RectTransform dist = transform.Find("AvgSpdBg") as RectTransform;
            RectTransform speed = transform.Find("DistBg") as RectTransform;
            if (dist == null || speed == null) return;
            float step = dist.anchoredPosition.y - speed.anchoredPosition.y;
            // Gives up unless the rows step downward by at least 10 units, so any other layout is
            // left untouched.
            if (step > -10f) return;

            GameObject clone = Object.Instantiate(dist.gameObject, transform);
            clone.name = "AscBg";
            RectTransform rt = (RectTransform)clone.transform;
            // Kolejność liniowa z wysokością: niższy wiersz — kolejny sibling.
            rt.SetSiblingIndex(dist.GetSiblingIndex() + 1);
            // With the example gap, the clone lands at -160, one step below AvgSpdBg.
            rt.anchoredPosition = dist.anchoredPosition + new Vector2(0f, step);
            Transform cl = rt.Find("AvgSpdL");
            if (cl != null)
            {
                cl.name = "AscL";
                TMP_Text lt = cl.GetComponent<TMP_Text>();
                if (lt != null) lt.text = "PRZEWYŻSZENIE";
            }
            Transform cv = rt.Find("AvgSpd");
            if (cv != null)
            {
                cv.name = "Asc";
                ascText = cv.GetComponent<TMP_Text>();
            }
            if (ascText != null) ascText.text = "<b>+0</b><color=#B9C0C6> M</color>";

            RectTransform sp = transform.Find("SplitsL") as RectTransform;
            if (sp != null) sp.anchoredPosition += new Vector2(0f, step);
            // Needs at least two rows so that one can be dropped and one kept; the text arrays are
            // trimmed to the new row count so RenderSplits and the split trimming in OnTelemetry
            // use the shorter length.
            if (splitRows != null && splitRows.Length > 1)
            {
                foreach (GameObject g in splitRows)
                    if (g != null)
                        ((RectTransform)g.transform).anchoredPosition += new Vector2(0f, step);

                GameObject last = splitRows[splitRows.Length - 1];
                if (last != null) last.SetActive(false);
                System.Array.Resize(ref splitRows, splitRows.Length - 1);
                if (splitKm != null && splitKm.Length > splitRows.Length)
                    System.Array.Resize(ref splitKm, splitRows.Length);
                if (splitSpd != null && splitSpd.Length > splitRows.Length)
                    System.Array.Resize(ref splitSpd, splitRows.Length);
                if (splitPwr != null && splitPwr.Length > splitRows.Length)
                    System.Array.Resize(ref splitPwr, splitRows.Length);
            }
        }

        void OnDisable()
        {
            // Unsubscribing keeps a re-enabled panel from holding two handlers.
            if (bridge != null) bridge.OnTelemetry -= OnTelemetry;
        }

        /// <summary>
        /// Polled every frame because the selected route can change without any telemetry arriving;
        /// RefreshRouteName writes only when the index changes.
        /// </summary>
        void Update() { RefreshRouteName(); }

        void RefreshRouteName()
        {
            if (subtitle == null) return;
            if (rm == null || rm.routeNames == null) return;
            int idx = rm.Selected;
            if (idx == lastRoute) return;
            // An out-of-range index is skipped without being stored, so it is retried on later
            // calls.
            if (idx < 0 || idx >= rm.routeNames.Length) return;
            lastRoute = idx;
            subtitle.text = rm.routeNames[idx];
        }

        // Podpis wiersza czasu: w trakcie zawodów „CZAS OD STRZAŁU“, poza nimi
        // „CZAS CAŁKOWITY“. Etykietę szukamy po nazwie, najpierw w panelu, potem
        // obok pola czasu.
        void PodpisCzasu(bool wyscig)
        {
            if (!totalLabelSzukany)
            {
                totalLabelSzukany = true;
                foreach (TMP_Text c in GetComponentsInChildren<TMP_Text>(true))
                    if (c.name == "TotalL") { totalLabel = c; break; }
                if (totalLabel == null && totalTimeText != null && totalTimeText.transform.parent != null)
                    foreach (TMP_Text c in totalTimeText.transform.parent.GetComponentsInChildren<TMP_Text>(true))
                        if (c.name == "TotalL") { totalLabel = c; break; }
            }
            // totalLabelWyscig starts false, so the authored label stays until a race clock first
            // appears; after that, the text is rewritten only on a change.
            if (totalLabel == null || wyscig == totalLabelWyscig) return;
            totalLabelWyscig = wyscig;
            totalLabel.text = wyscig ? "CZAS OD STRZAŁU" : "CZAS CAŁKOWITY";
        }

        static string FormatTime(float s)
        {
            // Rounds to whole seconds and clamps negatives to zero; 3725.4 gives 3725, shown as
            // 01:02:05.
            int t = Mathf.Max(0, Mathf.RoundToInt(s));
            int h = t / 3600, m = (t % 3600) / 60, sc = t % 60;
            return string.Format("{0:00}:{1:00}:{2:00}", h, m, sc);
        }

        /// <summary>
        /// Swaps a dot decimal separator for a comma, so 12.34 prints as 12,34.
        /// </summary>
        static string Num(float v, string fmt) { return v.ToString(fmt).Replace('.', ','); }

        void OnTelemetry(BridgeMsg t)
        {
            RefreshRouteName();
            UstawTrybBiegu(DyscyplinaGry.TrybBiegu(t.sport));
            // A clock more than one second behind the last message is taken as a new ride: all
            // averages and splits are cleared, and the empty split list is redrawn.
            if (t.t < lastT - 1f)
            {
                sumPwrDt = 0f; sumDt = 0f;
                lastKmIdx = 0; kmStartT = 0f; kmPwSum = 0f; kmDt = 0f;
                splits.Clear(); RenderSplits();
            }
            // Intervals are capped at 2 s, so a pause in messages adds at most that much; negative
            // power3s samples are left out of both averages.
            if (lastT >= 0f && t.t > lastT)
            {
                float dt = Mathf.Min(2f, t.t - lastT);
                if (t.power3s >= 0f)
                {
                    sumPwrDt += t.power3s * dt; sumDt += dt;
                    kmPwSum += t.power3s * dt; kmDt += dt;
                }
            }
            lastT = t.t;

            // Międzyczasy co kilometr: prędkość śr. to 1000 m podzielone przez czas
            // odcinka, moc śr. ważona czasem w obrębie odcinka.
            int idx = Mathf.FloorToInt(t.RideD / 1000f);
            // A jump over several kilometres in one message closes each of them in turn with the
            // same duration and power, and the kilometre counters restart only at the last one.
            // For example, 200 s for a kilometre gives 1000/200*3.6 = 18 km/h.
            while (idx > lastKmIdx)
            {
                lastKmIdx++;
                float dur = Mathf.Max(1f, t.t - kmStartT);
                float sp = 1000f / dur * 3.6f;
                // Falls back to the current 3 s power when less than half a second of valid power
                // was summed in the kilometre.
                float pw = kmDt > 0.5f ? kmPwSum / kmDt : t.power3s;
                // W trybie biegu drugą wartością odcinka jest jego czas, nie moc.
                if (bieg) pw = dur;
                splits.Insert(0, new Vector3(lastKmIdx, sp, pw));
                // Keeps only as many splits as there are rows, dropping the oldest.
                if (splitRows != null && splits.Count > splitRows.Length)
                    splits.RemoveRange(splitRows.Length, splits.Count - splitRows.Length);
                if (lastKmIdx == idx) { kmStartT = t.t; kmPwSum = 0f; kmDt = 0f; }
                RenderSplits();
            }

            if (distText != null) distText.text = "<b>" + Num(t.RideD / 1000f, "0.00") + "</b><color=#B9C0C6> KM</color>";
            if (avgSpdText != null)
            {
                // RideD over elapsed seconds is m/s, so 5000 m in 600 s is 8.33 m/s, shown as 30,0
                // KM/H; during the first second, zero is shown instead.
                float spd = t.t > 1f ? (t.RideD / t.t) * 3.6f : 0f;
                // W trybie biegu średnią prędkość zastępuje średnie tempo.
                avgSpdText.text = bieg
                    ? "<b>" + HudV3Controller.Tempo(t.t > 1f ? t.RideD / t.t : 0f) + "</b><color=#B9C0C6> /KM</color>"
                    : "<b>" + Num(spd, "0.0") + "</b><color=#B9C0C6> KM/H</color>";
            }
            if (avgPwrText != null)
            {
                // Each power3s sample counts for the seconds since the previous message, and
                // nothing shows until more than one second has been summed.
                float avgP = sumDt > 1f ? sumPwrDt / sumDt : 0f;
                avgPwrText.text = $"<b>{Mathf.RoundToInt(avgP)}</b><color={UnitCol}> W</color>";
            }
            if (totalTimeText != null)
            {
                // W zawodach zegar chodzi od strzału startu; poza nimi od początku przejazdu.
                long rm = EventRaceHud.CzasOdStrzaluMs;
                totalTimeText.text = FormatTime(rm >= 0 ? rm / 1000f : t.t);
                PodpisCzasu(rm >= 0);
            }
            if (ascText != null)
                ascText.text = $"<b>+{Mathf.Max(0, Mathf.RoundToInt(t.ascent))}</b><color={UnitCol}> M</color>";

            float frac = Progress(t);
            if (progressFill != null) progressFill.fillAmount = frac;
            if (progressPct != null) progressPct.text = Mathf.RoundToInt(frac * 100f).ToString() + "%";
        }

        // W zawodach pasek idzie do mety zdarzenia; poza treningiem i testem FTP,
        // po przekroczeniu długości trasy, liczy się położenie na trasie; w innym
        // razie postęp z mostu.
        float Progress(BridgeMsg t)
        {
            if (EventRun.Armed && EventRun.FinishM > 0f)
                return Mathf.Clamp01(t.d / EventRun.FinishM);
            RoadPath path = rm != null ? rm.CurrentPath : null;
            if (!WorkoutRun.Active && !FtpTestRun.Active && path != null && path.TotalLength > 1f && t.d > path.TotalLength)
                return Mathf.Clamp01((path.loop ? path.Wrap(t.d) : path.TotalLength) / path.TotalLength);
            return Mathf.Clamp01(t.progress);
        }

        void RenderSplits()
        {
            if (splitRows == null) return;
            for (int i = 0; i < splitRows.Length; i++)
            {
                // Rows beyond the number of stored splits are hidden; each text array is checked
                // separately because it may be shorter than splitRows.
                bool has = i < splits.Count;
                if (splitRows[i] != null) splitRows[i].SetActive(has);
                if (!has) continue;
                Vector3 s = splits[i];
                if (splitKm != null && i < splitKm.Length && splitKm[i] != null)
                    splitKm[i].text = ((int)s.x).ToString() + " KM";
                if (splitSpd != null && i < splitSpd.Length && splitSpd[i] != null)
                    splitSpd[i].text = Num(s.y, "0.0") + $"<color={UnitCol}> KM/H</color>";
                if (splitPwr != null && i < splitPwr.Length && splitPwr[i] != null)
                    // W trybie biegu drugą kolumnę zastępuje tempo odcinka (s.z
                    // niesie w biegu czas odcinka).
                    splitPwr[i].text = bieg
                        ? HudV3Controller.Tempo(s.z > 1f ? 1000f / s.z : 0f) + $"<color={UnitCol}> /KM</color>"
                        : Mathf.RoundToInt(s.z).ToString() + $"<color={UnitCol}> W</color>";
            }
        }
    }
}
