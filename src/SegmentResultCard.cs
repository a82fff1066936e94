/*
 * Shows a card of per-segment times and records beside the ride summary. It combines times
 * measured during the ride in SegmentLive with places and records from the server's reply to the
 * ride save. The RideReset and Changed events and the bridge result clear or replace the server
 * data and reset renderedSig. Update checks Visible, rebuilds the card when the anchored width
 * changes, and re-renders only when a signature built from data counts changes; otherwise it just
 * repositions the card. Render picks one source in order: route segment definitions, then server
 * items alone, then live efforts alone.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Odcinki po jeździe: karta z czasami i rekordami odcinków przy podsumowaniu jazdy.
    /// Czasy bierze z jazdy, a miejsca i rekordy z odpowiedzi serwera po zapisie jazdy.
    /// </summary>
    public class SegmentResultCard : MonoBehaviour
    {
        public BridgeClient bridge;
        public SegmentLive live;
        public SegmentsClient client;
        /// <summary>Pokazuje kartę także poza podsumowaniem jazdy.</summary>
        public static bool ForceShow;
        public const float RowH = 44f;
        public const float Top = 66f;
        private Canvas canvas;
        private RectTransform card, rowsRoot;
        private TMP_Text head, hint;
        private Button btn;
        /// <summary>
        /// Items from the last successful save reply for this ride; null after RideReset, and while
        /// null the rows use live data only.
        /// </summary>
        private SegRideItem[] server;
        /// <summary>
        /// Signature of the data last rendered; -1 forces a render on the next Update.
        /// </summary>
        private int renderedSig = -1;
        /// <summary>
        /// Width the card was built for; Update rebuilds when Anchor yields a width that differs by
        /// more than 1.
        /// </summary>
        private float builtW = -1f;

        private void OnEnable()
        {
            // The bridge handler is attached only if bridge is assigned at enable time; OnDisable
            // detaches all three handlers.
            if (bridge != null) bridge.OnWpResult += OnWpResult;
            SegmentLive.RideReset += OnReset;
            SegmentLive.Changed += OnChanged;
        }

        private void OnDisable()
        {
            if (bridge != null) bridge.OnWpResult -= OnWpResult;
            SegmentLive.RideReset -= OnReset;
            SegmentLive.Changed -= OnChanged;
        }

        private void OnReset() { server = null; renderedSig = -1; }
        private void OnChanged() { renderedSig = -1; }

        private void OnWpResult(BridgeMsg m)
        {
            // Failed or empty replies are ignored. A reply whose items array is empty also leaves
            // any earlier server data in place, since server is replaced only when items is
            // non-empty.
            if (m == null || !m.ok || string.IsNullOrEmpty(m.segJson)) return;
            try
            {
                var r = JsonUtility.FromJson<SegRideResp>(m.segJson);
                if (r != null && r.items != null && r.items.Length > 0)
                {
                    server = r.items;
                    renderedSig = -1;
                }
            }
            catch (Exception e) { Debug.Log("[odcinki] segJson: " + e.Message); }
        }

        private bool Visible()
        {
            // Visible only when forced, or when the ride report is shown and is not a segment
            // race. Without segment definitions, it also needs server items or at least one live
            // result.
            if (ForceShow) return true;
            RideReport report = RideReport.Current;
            if (report == null || !report.IsShown) return false;
            if (report.Bieg) return false; // bieg odcinkowy ma własne wyniki
            SegRouteResp def = live != null ? live.Defs : null;
            if (def == null || def.segments == null || def.segments.Length == 0)
            {
                if (server == null || server.Length == 0)
                    return live != null && live.Results.Count > 0;
            }
            return true;
        }

        /// <summary>Kotwica: pod wierszami raportu (gdy jest), inaczej pod panelem jazdy swobodnej.</summary>
        private bool Anchor(out float x, out float top, out float w)
        {
            // Returns true only when anchored under the report's upload text, using that text's
            // width clamped to 420–500 (380 becomes 420). Otherwise the card goes under the
            // free-ride panel, or at a fixed spot offset by the safe insets; callers here ignore
            // the return value.
            Vector4 s = EventUi.SafeInsets();
            RideReport report = RideReport.Current;
            if (report != null && report.IsShown && report.uploadText != null
                && SegUi.RectOnScreen(report.uploadText.rectTransform, out Rect rr))
            {
                x = rr.xMin;
                top = rr.yMax + 16f;
                w = Mathf.Clamp(rr.width, 420f, 500f);
                return true;
            }
            FreeRidePanelHud slab = UnityEngine.Object.FindFirstObjectByType<FreeRidePanelHud>();
            if (slab != null && SegUi.RectOnScreen(slab.transform as RectTransform, out Rect rs))
            {
                x = rs.xMin;
                top = rs.yMax + 12f;
                w = 460f;
                return false;
            }
            x = 24f + s.x;
            top = 500f + s.y;
            w = 460f;
            return false;
        }

        private void Update()
        {
            if (!Visible())
            {
                if (canvas != null && canvas.gameObject.activeSelf) canvas.gameObject.SetActive(false);
                return;
            }
            Anchor(out _, out _, out float w);
            // Building happens on first use and whenever the anchor width changes. Each build
            // replaces all child objects, so a render is forced right after it.
            if (canvas == null || Mathf.Abs(w - builtW) > 1f)
            {
                Build(w);
                renderedSig = -1;
            }
            if (!canvas.gameObject.activeSelf)
            {
                canvas.gameObject.SetActive(true);
                renderedSig = -1;
            }
            SegRouteResp def = live != null ? live.Defs : null;
            // Example: 3 server items, 2 live results and 4 segments give 1003 + 2 + 400000 =
            // 401005. Only counts enter the signature, so content changes with equal counts rely
            // on the Changed and RideReset handlers resetting renderedSig.
            int sig = (server != null ? 1000 + server.Length : 0)
                    + (live != null ? live.Results.Count : 0)
                    + (def != null && def.segments != null ? 100000 * def.segments.Length : 0);
            if (sig != renderedSig) { Render(); renderedSig = sig; }
            else Place(card.sizeDelta.y);
        }

        private void Build(float w)
        {
            // The canvas is created once, but the card is destroyed and rebuilt, which replaces
            // head, btn, rowsRoot and hint.
            if (canvas == null) canvas = EventUi.MakeCanvas("OdcinkiRaportCanvas", 38 + SegToast.SortBoost, transform);
            if (card != null) Destroy(card.gameObject);
            builtW = w;
            card = EventUi.Rect("Karta", canvas.transform);
            EventUi.Stretch(EventUi.Card(card, "Bg",
                new Color(HudSkin.Navy2.r, HudSkin.Navy2.g, HudSkin.Navy2.b, 0.94f), 8f, true).rectTransform,
                0f, 0f, 0f, 0f);
            EventUi.TopLeft(EventUi.Card(card, "Znacznik", HudSkin.Lime, 12f, false).rectTransform,
                20f, 19f, 24f, 10f);
            head = EventUi.Text(card, "Naglowek", "ODCINKI TRASY · REKORDY", 13f, HudSkin.Lime,
                UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopLeft);
            EventUi.TopLeft(head.rectTransform, 54f, 13f, w - 180f, 22f);
            head.characterSpacing = 1.4f;
            btn = EventUi.Button(card, "Rankingi", "RANKINGI", EventUi.BtnStyle.Ghost, () =>
            {
                // The rankings screen opens only if it exists and there is a current route id;
                // with no client the id is "" and the click does nothing.
                string rid = client != null ? client.CurrentRouteId() : "";
                if (SegmentsBootstrap.Screen != null && rid.Length > 0)
                    SegmentsBootstrap.Screen.Open(rid, RouteTitle(rid));
            }, out _, 12f, 12f);
            EventUi.Place((RectTransform)btn.transform, new Vector2(1f, 1f), new Vector2(1f, 1f),
                new Vector2(-14f, -10f), new Vector2(112f, 28f));
            rowsRoot = EventUi.Rect("Wiersze", card);
            hint = EventUi.Text(card, "Hint", "", 11.5f, HudSkin.Muted, UiRuntimeFonts.Body,
                TextAlignmentOptions.TopLeft, true);
        }

        private static string RouteTitle(string rid)
        {
            // Looks up the display name by index in the route manager's parallel id and name
            // arrays, including inactive objects, and falls back to the upper-cased id.
            RouteManager rm = UnityEngine.Object.FindFirstObjectByType<RouteManager>(FindObjectsInactive.Include);
            if (rm != null && rm.routeNames != null && rm.routeIds != null)
            {
                int i = Array.IndexOf(rm.routeIds, rid);
                if (i >= 0 && i < rm.routeNames.Length) return rm.routeNames[i];
            }
            return rid.ToUpperInvariant();
        }

        /// <summary>
        /// One rendered row. has marks a recorded time, hi highlights a personal or route record,
        /// and recMine marks a route record held by the player.
        /// </summary>
        private struct Line
        {
            public string name, facts, rec, who, time, badge;
            public bool recMine, hi, has;
        }

        private void Render()
        {
            // Old rows are removed before rebuilding; Destroy takes effect at the end of the
            // frame.
            for (int i = rowsRoot.childCount - 1; i >= 0; i--) Destroy(rowsRoot.GetChild(i).gameObject);
            var rows = new List<Line>();
            SegRouteResp def = live != null ? live.Defs : null;
            int matched = 0;
            if (def != null && def.segments != null && def.segments.Length > 0)
            {
                foreach (SegDto s in def.segments)
                {
                    // Rows are capped at six, so segments past the sixth are skipped.
                    if (s == null || rows.Count >= 6) continue;
                    int best = 0;
                    bool pb = false, kom = false;
                    // Picks the fastest live effort on this segment. A best of 0 means no time
                    // yet.
                    if (live != null)
                        foreach (SegmentLive.Effort e in live.Results)
                            if (e.seg != null && e.seg.id == s.id && (best == 0 || e.ms < best))
                            {
                                best = e.ms;
                                pb = e.pb;
                                kom = e.kom;
                            }
                    SegRideItem si = null;
                    // Picks the fastest server item for the same segment id.
                    if (server != null)
                        foreach (SegRideItem v in server)
                            if (v != null && v.seg_id == s.id && (si == null || v.time_ms < si.time_ms)) si = v;
                    // The server time is used only when there is no live time, and a rank of 1
                    // then counts as the route record.
                    if (best == 0 && si != null)
                    {
                        best = si.time_ms;
                        pb = si.pb;
                        kom = si.rank == 1;
                    }
                    if (best > 0) matched++;
                    string note = "";
                    // Explains a missing time: the segment was paused, or the ride started more
                    // than 0.5 past the segment's start_m.
                    if (best == 0 && live != null)
                        note = live.PausedSegs.Contains(s.id) ? "Z PAUZĄ"
                             : live.RideStartD > s.start_m + 0.5f ? "START ZA LINIĄ" : "";
                    bool mineKom = s.kom != null && s.kom.me;
                    // Badge priority is route record, then personal record, then the place as
                    // "rank. / riders", then the note.
                    rows.Add(new Line
                    {
                        name = s.name,
                        facts = Odcinki.Facts(s),
                        rec = s.kom != null && s.kom.time_ms > 0 ? Odcinki.Fmt(s.kom.time_ms) : "-",
                        who = s.kom != null && s.kom.time_ms > 0
                            ? (mineKom ? "TY" : Odcinki.ShortName(s.kom.name)) : "brak czasu",
                        time = best > 0 ? Odcinki.Fmt(best) : "-",
                        badge = kom ? "REKORD TRASY" : pb ? "REKORD OSOBISTY"
                              : si != null && si.rank > 0 ? (si.rank + ". / " + si.riders) : note,
                        recMine = mineKom, hi = kom || pb, has = best > 0
                    });
                }
                // With matched times, the hint says whether places are already known. Without
                // them, it explains why: segments turned off, counting active but unfinished,
                // non-standard CdA, or otherwise not ranked.
                hint.text = matched > 0
                    ? (server != null
                        ? "Miejsca i rekordy z konta Ligi. Pełne tablice: RANKINGI."
                        : "Miejsce w tablicy po zapisaniu jazdy na koncie Ligi.")
                    : (RideOptions.Active.SegsOff
                        ? "Ta jazda bez odcinków na czas (wybór w OPCJACH JAZDY przed jazdą)."
                        : SegmentLive.Enabled
                            ? "Odcinki liczą się same: czas pojawi się, gdy przejedziesz cały odcinek."
                            : !RideOptions.Active.StandardCda
                                ? "Ta jazda poza rankingami odcinków: CdA inne niż wyliczone z Twojego wzrostu i wagi."
                                : "Ta jazda nie liczy się do rankingów odcinków.");
            }
            else if (server != null && server.Length > 0)
            {
                // Server-only rows: route record needs rank 1 and a time at or under kom_ms, and a
                // personal record is not shown for a first attempt. A repeat pass gets an ordinal,
                // so pass 1 shows "(2.)".
                foreach (SegRideItem v in server)
                {
                    if (v == null || rows.Count >= 6) continue;
                    string badge = v.rank > 0 ? v.rank + ". / " + v.riders : "";
                    if (v.kom_ms > 0 && v.time_ms <= v.kom_ms && v.rank == 1) badge = "REKORD TRASY";
                    else if (v.pb && !v.first) badge = "REKORD OSOBISTY";
                    rows.Add(new Line
                    {
                        name = v.name + (v.pass > 0 ? " (" + (v.pass + 1) + ".)" : ""), facts = "", rec = "", who = "",
                        time = Odcinki.Fmt(v.time_ms), badge = badge, hi = v.pb || v.rank == 1, has = true
                    });
                }
                hint.text = "Miejsca i rekordy z konta Ligi. Pełne tablice: RANKINGI.";
            }
            else if (live != null)
            {
                // Live-only rows come straight from the ride's efforts in recorded order, with no
                // places.
                foreach (SegmentLive.Effort e in live.Results)
                {
                    if (rows.Count >= 6) break;
                    rows.Add(new Line
                    {
                        name = e.seg.name + (e.pass > 0 ? " (" + (e.pass + 1) + ".)" : ""),
                        facts = Odcinki.Facts(e.seg), rec = "", who = "",
                        time = Odcinki.Fmt(e.ms), badge = e.kom ? "REKORD TRASY" : (e.pb ? "REKORD OSOBISTY" : ""),
                        hi = e.pb || e.kom, has = true
                    });
                }
                hint.text = "Czasy z gry. Miejsce w tablicy po zapisaniu jazdy na koncie Ligi.";
            }
            float W = builtW, px = 22f;
            // Columns are fractions of the width. For W 460, the segment column is 170.2 wide at x
            // 22, the record cell sits at x 188.6 and is 133.4 wide, and this ride's column is at
            // x 322 and 120 wide.
            float cSeg = W * 0.37f, cRec = W * 0.41f, cYou = W * 0.29f;
            float cX = W * 0.7f, cW = W * 0.3f - 18f;
            string[] names = { "ODCINEK", "REKORD TRASY", "TA JAZDA" };
            float[] xs = { px, cRec, cX }, cols = { cSeg, cYou, cW };
            for (int c = 0; c < 3; c++)
            {
                TMP_Text th = EventUi.Text(rowsRoot, "H" + c, names[c], 10f, HudSkin.Muted,
                    UiRuntimeFonts.DisplaySemi, c == 2 ? TextAlignmentOptions.Right : TextAlignmentOptions.Left);
                // Headers sit at y 44 (RowH), above the first row at Top 66.
                EventUi.TopLeft(th.rectTransform, xs[c], RowH, cols[c], 18f);
                th.characterSpacing = 1.2f;
            }
            for (int i = 0; i < rows.Count; i++)
            {
                Line row = rows[i];
                // Row i starts at 66 + 44·i; each row after the first gets a one-unit separator
                // just above it.
                float y = Top + i * RowH;
                if (i > 0) EventUi.TopLeft(EventUi.Fill(rowsRoot, "Sep" + i, HudSkin.Line, false).rectTransform,
                    18f, y - 1f, W - 36f, 1f);
                Two(row.name, 15f, HudSkin.TextHi, UiRuntimeFonts.DisplaySemi, row.facts, HudSkin.Muted,
                    px, y, cSeg, false);
                // The record cell is skipped when both texts are empty, as in server-only and
                // live-only rows.
                if (row.rec.Length > 0 || row.who.Length > 0)
                    Two(row.rec, 15f, row.recMine ? HudSkin.Lime : HudSkin.TextHi, UiRuntimeFonts.Display,
                        row.who, row.recMine ? HudSkin.Lime : HudSkin.Text2, cRec, y, cYou, false);
                Two(row.time, 16f, row.hi ? HudSkin.Lime : (row.has ? HudSkin.TextHi : HudSkin.Muted),
                    UiRuntimeFonts.Display, row.badge, row.hi ? HudSkin.Lime : HudSkin.Muted, cX, y, cW, true);
            }
            // Example: 3 rows give height 66 + 132 + 38 = 236, with the hint at 204.
            float h = Top + rows.Count * RowH + 38f;
            EventUi.TopLeft(hint.rectTransform, px, Top + rows.Count * RowH + 6f, W - RowH, 28f);
            Place(h);
        }

        /// <summary>Dwa wiersze w komórce: duży tekst i mały podpis pod nim; do prawej, gdy right.</summary>
        private void Two(string big, float size, Color bc, TMP_FontAsset font, string small, Color sc,
                         float x, float y, float w, bool right)
        {
            // The big text is ellipsized in a 24-high box at y + 3. The caption goes at y + 24
            // only when it is non-empty.
            TextAlignmentOptions a = right ? TextAlignmentOptions.TopRight : TextAlignmentOptions.TopLeft;
            EventUi.TopLeft(EventUi.Ellipsis(EventUi.Text(rowsRoot, "D", big, size, bc, font, a)).rectTransform,
                x, y + 3f, w, 24f);
            if (string.IsNullOrEmpty(small)) return;
            EventUi.TopLeft(EventUi.Ellipsis(EventUi.Text(rowsRoot, "M", small, 11f, sc,
                UiRuntimeFonts.DisplaySemi, a)).rectTransform, x, y + 24f, w, 17f);
        }

        private void Place(float h)
        {
            Vector4 s = EventUi.SafeInsets();
            // In portrait the card is centred at the bottom, 24 above the bottom inset.
            if (EventUi.Portrait) EventUi.Place(card, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                new Vector2(0f, 24f + s.w), new Vector2(builtW, h));
            else
            {
                Anchor(out float x, out float top, out _);
                float limit = EventUi.CanvasSize().y - 20f - s.w;
                // Pushes the card up if it would pass the bottom limit, but not above 20 plus the
                // top inset. Example: canvas height 1080, no insets, top 900, h 236 gives a limit
                // of 1060, so top becomes 824.
                if (top + h > limit) top = Mathf.Max(20f + s.y, limit - h);
                EventUi.Place(card, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(x, -top),
                    new Vector2(builtW, h));
            }
        }
    }
}
