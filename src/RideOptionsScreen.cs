/*
 * Builds and lays out the ride options screen in three arrangements picked by uk: Komputer, Pion
 * and the remaining one (Poziom). The Build methods create the header, category buttons, body
 * containers and footer once, and keep them in shared fields such as titleT, chip, kats, notch,
 * podRoot, warRoot, capBox and btnGo. LayoutKats runs afterwards and on each refresh: it asks
 * KatVisible whether a row shows and KatValue for its text and tone, then recolours and positions
 * the row. Under Pion the categories are built and laid out by BuildKafle and LayoutKafle instead.
 * Under Komputer, LayoutDok also moves btnGo, and it skips that step while BuildFooter has not yet
 * created the button.
 */
using System.Collections.Generic;
using GarvoRia.Core;
using GarvoRia.Ftp;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GarvoRia
{
    public partial class RideOptionsScreen : MonoBehaviour
    {
        private void BuildHeader()
        {
            // e may be null. The route name then comes from RouteName(), and Fakty returns an
            // empty string.
            var e = Entry();
            bool kom = uk == Uklad.Komputer;
            bool pio = uk == Uklad.Pion;
            // d is the header row height: 64 for Komputer, 68 for Pion, 62 otherwise. The back
            // button and chip are centred in it through (d - height) * 0.5; for example, Pion's
            // 64-high back button sits 2 down.
            float d = kom ? 64f : pio ? 68f : 62f;
            float backW = kom ? 144f : 68f;
            float backH = kom ? 44f : pio ? 64f : 58f;
            // Only Komputer gives the back button a text label, so it is 144 wide; the other
            // layouts show just the arrow in 68.
            EventUi.TopLeft((RectTransform)EventUi.Button(frame, "BtnBack", kom ? "‹  WSTECZ" : "‹", EventUi.BtnStyle.Ghost, Cancel, out _,
                S(kom ? 15f : 30f), 12f).transform, 0f, S((d - backH) * 0.5f), S(backW), S(backH));
            float titleX = backW + (kom ? 24f : 16f);
            // Komputer and Pion both use KomGoW as the title width, so the title column lines up
            // with the go tile.
            float titleW = kom ? KomGoW : pio ? KomGoW : 290f;
            titleT = EventUi.Text(frame, "Title", DyscyplinaGry.Bieganie ? "OPCJE BIEGU" : "OPCJE JAZDY",
                S(kom ? 30f : 29f), HudSkin.TextHi, UiRuntimeFonts.Display,
                TextAlignmentOptions.MidlineLeft);
            EventUi.TopLeft(titleT.rectTransform, S(titleX), 0f, S(titleW), S(d));

            float chipW = kom ? 31f : 40f;
            chip = EventUi.Chip(frame, "Tryb", ModeChip(), HudSkin.Blue, HudSkin.TextHi, S(chipW), S(kom ? 12.5f : 16f));
            chipT = chip.GetComponentInChildren<TMP_Text>(true);
            // chipWl is the chip's sizeDelta width read back after creation and divided by u. It
            // right-aligns the chip at bw - chipWl and later keeps the route text clear of it.
            // Despite its name, chipW is passed as the chip's height.
            float chipWl = chip.sizeDelta.x / u;
            EventUi.TopLeft(chip, S(bw - chipWl), S((d - chipW) * 0.5f), S(chipWl), S(chipW));

            // The entry's own name wins only when it is non-empty; otherwise RouteName() is used.
            string nm = e != null && !string.IsNullOrEmpty(e.name) ? e.name : RouteName();
            string fact = Fakty(e);
            if (kom)
            {
                // In Komputer, name and facts are stacked right-aligned just left of the chip,
                // with a 44-wide minimap to their left. maxW starts as the room between title and
                // chip less the map and gaps, and never drops below 120.
                float mapW = 44f;
                float textX = titleX + titleW + 20f;
                float right = bw - chipWl - 14f;
                float maxW = Mathf.Max(120f, right - textX - mapW - 14f);
                var nameT = EventUi.Ellipsis(EventUi.Text(frame, "TrasaNazwa", nm.ToUpperInvariant(), S(17f), HudSkin.TextHi,
                    UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.BottomLeft));
                var factT = EventUi.Ellipsis(EventUi.Text(frame, "TrasaFakty", fact, S(14f), HudSkin.Text2,
                    UiRuntimeFonts.Bold, TextAlignmentOptions.TopLeft));
                // Both lines are measured unwrapped in a 4000-wide box, so the block shrinks to
                // the longer text plus 8. Example: right 900, maxW 400, longest text 250 gives
                // maxW 258, text at 642, map at 642 - 14 - 44 = 584.
                float wn = Mathf.Max(nameT.GetPreferredValues(nameT.text, 4000f, 100f).x,
                                     factT.GetPreferredValues(factT.text, 4000f, 100f).x) / u;
                maxW = Mathf.Min(maxW, wn + 8f);
                float maxXl = right - maxW;
                EventUi.TopLeft(nameT.rectTransform, S(maxXl), S(5f), S(maxW), S(28f));
                EventUi.TopLeft(factT.rectTransform, S(maxXl), S(36f), S(maxW), S(22f));
                MiniMap(frame, maxXl - 14f - mapW, 4.5f, mapW, 55f);
            }
            else if (uk != Uklad.Pion)
            {
                // The remaining non-Pion layout puts name and facts on one ellipsized line after
                // the title, at least 60 wide. Pion shows no route text in the header.
                float xl = titleX + titleW + 6f;
                float maxW = bw - chipWl - 16f - xl;
                EventUi.TopLeft(EventUi.Ellipsis(EventUi.Text(frame, "TrasaNazwa", nm.ToUpperInvariant() + (fact.Length > 0 ? "  ·  " + fact : ""), S(18f), HudSkin.Text2,
                    UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.MidlineLeft)).rectTransform, S(xl), 0f, S(Mathf.Max(60f, maxW)), S(d));
            }
        }

        /// <summary>
        /// Joins city, distance, climb and max grade with " · ", skipping empty or non-positive
        /// values. Example: no city, km 0, elevM 350.4, maxGradePct 7.6 gives "+350 m · max 8 %".
        /// Returns empty for a null entry.
        /// </summary>
        private static string Fakty(RouteEntry e)
        {
            if (e == null) return "";
            var parts = new List<string>(4);
            if (!string.IsNullOrEmpty(e.city)) parts.Add(e.city.Trim());
            if (e.km > 0f) parts.Add(RouteEntry.Km(e.km) + " km");
            if (e.elevM > 0f) parts.Add("+" + Mathf.RoundToInt(e.elevM) + " m");
            if (e.maxGradePct > 0f) parts.Add("max " + Mathf.RoundToInt(e.maxGradePct) + " %");
            return string.Join(" · ", parts);
        }

        // Mapka trasy: ortofoto z przebiegiem albo sam przebieg.
        private void MiniMap(RectTransform parent, float x, float y, float w, float h)
        {
            // The background card is created even without an entry; with a null entry it simply
            // stays empty.
            var e = Entry();
            var map = EventUi.Card(parent, "Mapka", HudSkin.Navy3).rectTransform;
            EventUi.TopLeft(map, S(x), S(y), S(w), S(h));
            if (e == null) return;
            // The photo and the route line are stacked children of the card. Both ignore raycasts,
            // so clicks are not caught by them.
            var photo = EventUi.Rect("Ortofoto", map).gameObject.AddComponent<RawImage>();
            photo.raycastTarget = false;
            var shape = EventUi.Rect("Przebieg", map).gameObject.AddComponent<RouteShapeGraphic>();
            shape.raycastTarget = false;
            shape.color = HudSkin.Lime;
            shape.thickness = S(2.5f);
            // CropMap gets the card's aspect ratio (44 / 55 = 0.8 in Komputer). When it succeeds,
            // the line is stretched with no padding so its points match the cropped texture.
            if (e.CropMap(w / h, 0.1f, out var tex, out var r, out var pts))
            {   // ortofoto zamiast tła (padding 0, jak mapka w ramce podglądu)
                photo.texture = tex;
                photo.uvRect = r;
                shape.stretch = true; shape.padding = 0f;
                shape.SetShape(pts);
            }
            else
            {
                // The fallback hides the photo and draws the line padded by 6. The line comes from
                // e.shape only when HasPreview is true; otherwise it is empty.
                photo.enabled = false;
                shape.stretch = false; shape.padding = S(6f);
                shape.SetShape(e.HasPreview ? e.shape : null);
            }
        }

        /// <summary>
        /// Creates one KatBtn per KatIds entry into kats. Positions, colours and values are all set
        /// later by LayoutKats.
        /// </summary>
        private void BuildKats()
        {
            if (uk == Uklad.Pion)
            {
                BuildKafle();
                return;
            }

            katArea = EventUi.Rect("Kategorie", frame);
            bool kom = uk == Uklad.Komputer;
            float tSz = kom ? 11f : 16f;
            float vSz = kom ? 16f : 21.5f;
            // notch is reset so LayoutDok skips it outside Komputer. In Komputer it is a square
            // rotated 45°, pivoted on its centre and anchored top-left, and LayoutDok moves it
            // under the selected tile.
            notch = null;
            if (kom)
            {
                notch = EventUi.Fill(katArea, "Znacznik", HudSkin.Blue).rectTransform;
                notch.anchorMin = notch.anchorMax = new Vector2(0f, 1f);
                notch.pivot = new Vector2(0.5f, 0.5f);
                notch.sizeDelta = new Vector2(S(19.8f), S(19.8f));
                notch.localRotation = Quaternion.Euler(0f, 0f, 45f);
            }
            for (int i = 0; i < KatIds.Length; i++)
            {
                // id is copied into a local inside the loop so that each click delegate captures
                // its own category.
                string id = KatIds[i];
                var btn = EventUi.Button(katArea, "Kat_" + id, "", EventUi.BtnStyle.Ghost,
                    delegate
                    {
                        kat = id;
                        lastKat = id;   // start skacze na ten sam wiersz
                        Refresh();
                    }, out var lbl, S(12f), kom ? 5.4f : 9f);
                // The button's built-in label is hidden; the title t and value v texts below
                // replace it.
                lbl.gameObject.SetActive(false);
                var kb = new KatBtn { id = id, btn = btn, bg = btn.GetComponent<UiSlantRect>(), rt = (RectTransform)btn.transform };
                // Outside Poziom, "diff" and "biegi" get short fixed titles. Every other title
                // comes from KatNames[i], so KatNames must follow KatIds' order.
                string t = uk != Uklad.Poziom && id == "diff" ? "PODJAZDY"
                           : uk != Uklad.Poziom && id == "biegi" ? "BIEGI"
                           : KatNames[i];
                kb.t = EventUi.Ellipsis(EventUi.Text(kb.rt, "T", t, S(tSz), HudSkin.Text2,
                    UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopLeft));
                kb.v = EventUi.Ellipsis(EventUi.Text(kb.rt, "V", "", S(vSz), HudSkin.Lime,
                    UiRuntimeFonts.Display, TextAlignmentOptions.TopLeft, kom));
                // Only Komputer widens the title's letter spacing and sets the slanted
                // background's skew.
                if (kom)
                {
                    kb.t.characterSpacing = 6f;
                    kb.bg.maxSkew = S(14f);
                }
                kats.Add(kb);
            }
        }

        // Wiersz pokazywany skoro opcja dotyczy tej trasy.
        private bool KatVisible(string id)
        {
            // Unknown ids are hidden and "cda" is always shown. "kilka" needs neither Workout nor
            // Ftp, while "erg" needs one of them, so at most one of the two rows appears. The
            // other rows depend on nonzero Cfg switches.
            switch (id)
            {
                case "trening": return !Ftp;
                case "start": return StartShown;
                case "kilka": return !Workout && !Ftp && Cfg.ro_kilka_on != 0;
                case "erg": return (Workout || Ftp) && Cfg.ro_erg_on != 0;
                case "segs": return Cfg.ro_seg_on != 0;
                case "bots": return Cfg.ro_bots_on != 0;
                case "solo": return Cfg.ro_solo_on != 0;
                case "diff": return Cfg.ro_diff_on != 0;
                case "biegi": return Cfg.ro_gearfast_on != 0 && !DyscyplinaGry.Bieganie;
                case "cda": return true;
                default: return false;
            }
        }

        // Wartość pokazywana w wierszu kategorii; tone: 1 = ostrzeżenie, 2 = nieaktywne.
        private string KatValue(string id, out int tone)
        {
            // tone starts at 0 (normal). Each case returns early, with tone 2 when the option
            // cannot apply and tone 1 for a warning state.
            tone = 0;
            switch (id)
            {
                case "trening": return !Workout ? "BEZ TRENINGU" : !string.IsNullOrEmpty(WorkoutRun.Name) ? WorkoutRun.Name.ToUpperInvariant() : "TRENING";
                case "start": if (!StartOk) { tone = 2; return "OD POCZĄTKU"; } return StartLabel();
                // kilka: an unavailable option is greyed, and a switched-off one reads as a single
                // route in normal tone. Fewer than two chosen routes gives the warning tone.
                case "kilka": if (!KilkaOk) { tone = 2; return "JEDNA TRASA"; } if (!kilkaOn) return "JEDNA TRASA"; int n = KilkaIle(); if (n < 2) { tone = 1; return "WYBIERZ TRASY"; } return KilkaTras.Wartosc(n, KilkaKm());
                // Ftp is checked before ErgNo, so the FTP test always reports ERG in normal tone.
                case "erg": if (Ftp) return "TEST FTP: ERG"; if (ErgNo) { tone = 2; return "BEZ ERG"; } return !st.Erg ? "BEZ ERG" : "WŁĄCZONY";
                case "segs": if (!SegCdaOk) { tone = 1; return "POZA RANKINGAMI"; } if (st.SegsOff) { tone = 1; return "BEZ ODCINKÓW"; } return "WSZYSTKIE";
                case "bots": return BotsLabel();
                case "solo": if (!PanelOk) { tone = 2; return "WYŁĄCZONE"; } return st.Solo ? "WŁĄCZONE" : "WYŁĄCZONE";
                case "biegi": if (Cps) { tone = 2; return "BEZ ZMIANY OPORU"; } return st.GearFast == 2 ? "BARDZO SZYBKA" : st.GearFast == 1 ? "SZYBKA" : "STANDARD";
                // An active ERG greys this row first. With no panel, or with Cps, it shows a fixed
                // 100 % rather than st.DiffPct.
                case "diff": if (ErgOn) { tone = 2; return "ERG TRZYMA MOC"; } if (!PanelOk || Cps) { tone = 2; return "100 %"; } return st.DiffPct + " %";
                case "cda":
                    // Without CdaWybor the value is read-only in normal tone: TwojeCda when
                    // ZSylwetki, else the 0.35 default through Pl2. With a choice available, a
                    // non-standard CdA is flagged with the warning tone.
                    if (!CdaWybor) return ZSylwetki ? TwojeCda + " · TWOJE" : Pl2(0.35) + " · DOMYŚLNE";
                    if (!PanelOk) { tone = 2; return Pl2(0.35); }
                    if (!st.StandardCda) tone = 1;
                    return PlCda(st.Cda) + (ZSylwetki && st.StandardCda ? " · TWOJE" : "");
            }
            return "";
        }
        private string BotsLabel()
        {
            // Uses st.EffectiveBots, not the raw setting. A ghost that RideGhosts.Find cannot
            // resolve still shows the plain "DUSZEK" label without a date.
            var b = st.EffectiveBots;
            if (b == RideBots.Grupa) return "GRUPA · " + st.GroupN + " " + BotWord(st.GroupN).ToUpperInvariant();
            if (b == RideBots.Duch)
            {
                var g = RideGhosts.Find(st.GhostRide);
                return g == null ? "DUSZEK" : "DUSZEK · " + RideGhosts.ShortDate(g.date);
            }
            return "BEZ BOTÓW";
        }

        private void LayoutKats()
        {
            if (uk == Uklad.Komputer) { LayoutDok(); return; }
            if (uk == Uklad.Pion) { LayoutKafle(); return; }
            // Rows form a column starting at y 78. Each visible row is 66 high on a 74 step, and
            // hidden rows take no space; three visible rows sit at 78, 152 and 226.
            float y = 78f;
            foreach (var kb in kats)
            {
                bool vis = KatVisible(kb.id);
                EventUi.Show(kb.rt, vis);
                if (!vis) continue;
                bool sel = kb.id == kat;
                string v = KatValue(kb.id, out int tone);
                kb.v.text = v;
                kb.bg.color = sel ? HudSkin.Blue : KatBg;
                var fx = kb.btn.GetComponent<UiButtonFx>();
                if (fx != null) fx.RebaseTint();
                kb.t.color = sel ? new Color(1f, 1f, 1f, 0.88f) : HudSkin.Text2;
                // The value colour depends on tone first. Tone 2 is muted, or 70 % white when
                // selected; tone 1 is Amber even when selected. A normal value is white when
                // selected and Lime otherwise.
                kb.v.color = tone == 2 ? (sel ? new Color(1f, 1f, 1f, 0.7f) : HudSkin.Muted) : tone == 1 ? Amber : sel ? Color.white : HudSkin.Lime;
                EventUi.TopLeft(kb.rt, 0f, S(y), S(358f), S(66f));
                y += 74f;
                EventUi.TopLeft(kb.t.rectTransform, S(20f), S(8f), S(312f), S(24f));
                EventUi.TopLeft(kb.v.rectTransform, S(20f), S(28f), S(312f), S(30f));
            }
        }
        // Komputer: kafle kategorii w jednym rzędzie u dołu, JEDŹ po prawej.
        private void LayoutDok()
        {
            // When 8 or more tiles are visible, a tighter set is used: go width 260 and slant cuts
            // of 22 and 12. cap is each tile's width; for example, bw 1800, goW 260, gap 10 and 8
            // tiles give (1800 - 260 - 80) / 8 = 182.5, and innerW = 182.5 - 34 = 148.5.
            int vis = 0;
            foreach (var k in kats) if (KatVisible(k.id)) vis++;
            bool steel = vis >= 8;
            float goW = steel ? 260f : KomGoW;
            float cut = steel ? 22f : KafelCut;
            float cutR = steel ? 12f : 16f;
            float cap = vis > 0 ? (bw - goW - vis * KomDockGap) / vis : 0f;
            float innerW = Mathf.Max(20f, cap - cut - cutR);
            if (btnGo != null)
                EventUi.TopLeft((RectTransform)btnGo.transform, S(bw - goW), S(KomDockY), S(goW), S(KomDockH));
            // One font size is shared by all tiles. Every word of every value is measured at 16,
            // and any word wider than innerW lowers fs by that ratio so the longest single word
            // fits on one line.
            float fs = S(16f);
            foreach (var kb in kats)
            {
                if (!KatVisible(kb.id)) continue;
                // The size is reset to 16 before measuring because the loop below leaves the
                // shrunken size on each text.
                kb.v.fontSize = S(16f);
                foreach (var tok in KatValue(kb.id, out _).Split(' '))
                    if (tok.Length > 0)
                    {
                        float tw = kb.v.GetPreferredValues(tok, 9999f, 0f).x;
                        if (tw > S(innerW)) fs = Mathf.Min(fs, S(16f) * S(innerW) / tw);
                    }
            }
            // A 2 % margin is taken, and the result never goes below 11.5.
            fs = Mathf.Max(S(11.5f), fs * 0.98f);
            int j = 0;
            float notchX = -1f;
            foreach (var kb in kats)
            {
                bool shown = KatVisible(kb.id);
                EventUi.Show(kb.rt, shown);
                if (!shown) continue;
                bool sel = kb.id == kat;
                string v = KatValue(kb.id, out int tone);
                if (kb.v.text != v) kb.v.text = v;
                kb.v.fontSize = fs;
                kb.bg.color = sel ? HudSkin.Blue : KatBg;
                var fx = kb.btn.GetComponent<UiButtonFx>();
                if (fx != null) fx.RebaseTint();
                kb.t.color = sel ? new Color(1f, 1f, 1f, 0.86f) : HudSkin.Text2;
                kb.v.color = tone == 2 ? (sel ? new Color(1f, 1f, 1f, 0.7f) : HudSkin.Muted) : tone == 1 ? Amber : sel ? Color.white : HudSkin.Lime;
                // Tiles are placed left to right by visible index j, so hidden categories leave no
                // gaps.
                float x = j * (cap + KomDockGap);
                EventUi.TopLeft(kb.rt, S(x), S(KomDockY), S(cap), S(KomDockH));
                // The value height is clamped between one and two line heights of "A" at innerW.
                // It then sets drawT, where the 15-high title starts, with the value 6 below it;
                // for example, KomDockH 90 and drawV 20 put the title at 35 and the value at 56.
                float oneLine = kb.v.GetPreferredValues("A", S(innerW), 0f).y / u;
                float twoLines = kb.v.GetPreferredValues("A\nA", S(innerW), 0f).y / u;
                float drawV = Mathf.Clamp(kb.v.GetPreferredValues(v, S(innerW), 0f).y / u, oneLine, twoLines);
                float drawT = (KomDockH - drawV) * 0.5f;
                EventUi.TopLeft(kb.t.rectTransform, S(cut), S(drawT), S(innerW), S(15f));
                EventUi.TopLeft(kb.v.rectTransform, S(cut), S(drawT + 15f + 6f), S(innerW), S(drawV + 2f));
                // notchX stays -1 when the selected category is not visible, and the notch is then
                // hidden.
                if (sel) notchX = x + cap * 0.5f;
                j++;
            }
            if (notch != null)
            {
                EventUi.Show(notch, notchX >= 0f);
                // The y offset is negated because the notch is anchored to the top edge.
                notch.anchoredPosition = new Vector2(S(notchX), -S(KomDockY));
            }
        }

        private void BuildBody()
        {
            // warTlo is reset because only Komputer creates it.
            warTlo = null;
            if (uk == Uklad.Pion)
            {
                // Pion puts everything in the scroll content from BuildArkusz, and warContent is
                // warRoot itself with no separate scroll column. The caption is transparent with a
                // 2-high line along its top edge.
                scrollContent = BuildArkusz();
                podRoot = EventUi.Rect("Podglad", scrollContent);
                warRoot = EventUi.Rect("Warianty", scrollContent);
                warContent = warRoot;
                capBox = EventUi.Card(scrollContent, "Podpis", new Color(0f, 0f, 0f, 0f)).rectTransform;
                var cap = EventUi.Fill(capBox, "Kreska", new Color(1f, 1f, 1f, 0.08f)).rectTransform;
                cap.anchorMin = new Vector2(0f, 1f);
                cap.anchorMax = Vector2.one;
                cap.pivot = new Vector2(0.5f, 1f);
                cap.offsetMin = new Vector2(0f, -S(2f));
                cap.offsetMax = Vector2.zero;
            }
            else
            {
                bool komm = uk == Uklad.Komputer;
                podRoot = EventUi.Rect("Podglad", frame);
                capBox = EventUi.Card(frame, "Podpis", komm ? new Color(0f, 0f, 0f, 0f) : CapBg).rectTransform;
                // warTlo is created before warRoot, so as an earlier sibling it draws behind both
                // variant cards.
                if (komm) warTlo = EventUi.Card(frame, "WariantyTlo", WarBg, 0f, true).rectTransform;  // wspólne tło obu kart
                warRoot = EventUi.Rect("Warianty", frame);
                warContent = EventUi.ScrollColumn(warRoot, "Scroll", 0f, out scroll);
            }
            bool kom2 = uk == Uklad.Komputer;
            bool pio = uk == Uklad.Pion;
            // capPill exists only in Komputer. It starts hidden with placeholder text, so code
            // that uses it must check for null.
            capPill = null;
            if (kom2)
            {
                capPill = EventUi.Chip(capBox, "Plakietka", " ", OverlayDark, Color.white, S(30f), S(12.5f));
                var pt = capPill.GetComponentInChildren<TMP_Text>(true);
                if (pt != null) pt.fontStyle = FontStyles.Normal;
                capPill.gameObject.SetActive(false);
            }
            // The caption texts start empty and are filled elsewhere; only their sizes differ by
            // layout.
            capH = EventUi.Text(capBox, "H", "", S(kom2 ? 23f : pio ? 23f : 20f), HudSkin.Lime, UiRuntimeFonts.Display, TextAlignmentOptions.TopLeft, true);
            capP = EventUi.Text(capBox, "P", "", S(kom2 ? 17f : pio ? 21.5f : 19f), HudSkin.TextHi, UiRuntimeFonts.Bold, TextAlignmentOptions.TopLeft, true);
            capP2 = EventUi.Text(capBox, "P2", "", S(kom2 ? 15.5f : pio ? 20.5f : 18f), HudSkin.Text2, UiRuntimeFonts.Body, TextAlignmentOptions.TopLeft, true);
        }

        private void BuildFooter()
        {
            bool kom = uk == Uklad.Komputer;
            bool pio = uk == Uklad.Pion;
            // In Pion, a nearly opaque backing runs 24 past each side edge behind the footer, so
            // scrolled content does not show through.
            if (pio)
                EventUi.TopLeft(EventUi.Fill(frame, "StopkaTlo", new Color(HudSkin.Navy.r, HudSkin.Navy.g, HudSkin.Navy.b, 0.96f)).rectTransform, S(-24f), S(bh - PionStopka + 4f), S(bw + 48f), S(204f));
            btnDefaults = EventUi.Button(frame, "BtnDefaults", "PRZYWRÓĆ DOMYŚLNE", pio ? EventUi.BtnStyle.Link : EventUi.BtnStyle.Ghost, Defaults, out var defLabel,
                S(kom ? 13f : pio ? 17.5f : 17f), 12f);
            // The defaults label may wrap onto two lines instead of overflowing its button.
            defLabel.textWrappingMode = TextWrappingModes.Normal;

            btnGo = EventUi.Button(frame, "BtnGo", "JEDŹ", EventUi.BtnStyle.Primary, Go, out btnGoLabel,
                S(kom ? 34f : pio ? 40f : 34f), 16f);
            if (kom)
            {
                // Komputer keeps a 42-high bottom strip for defaults and the remembered note. The
                // go button is docked beside the tiles, and LayoutDok may later narrow it to 260.
                float sy = bh - 42f;
                float goW = KomGoW, goH = KomDockH;
                EventUi.TopLeft((RectTransform)btnDefaults.transform, 0f, S(sy), S(246f), S(42f));
                var rem = EventUi.Text(frame, "Zapamietamy", Remembered, S(14.5f), HudSkin.Muted,
                    UiRuntimeFonts.Bold, TextAlignmentOptions.MidlineLeft);
                EventUi.TopLeft(rem.rectTransform, S(268f), S(sy), S(700f), S(42f));
                // JEDŹ jako dokowany kafel po prawej, obok kategorii.
                EventUi.TopLeft((RectTransform)btnGo.transform, S(bw - goW), S(KomDockY), S(goW), S(goH));
                var goBg = btnGo.GetComponent<UiSlantRect>();
                if (goBg != null) { goBg.maxSkew = S(14f); }
            }
            else if (!pio)
            {
                // The row is right-aligned: go 330, gap 18, note 250, gap 16, defaults 220. With
                // bw 1600 they start at 1270, 1002 and 766.
                float baseY = bh - PionTop;
                float goW = 330f, goH = PionTop;
                EventUi.TopLeft((RectTransform)btnGo.transform, S(bw - goW), S(baseY), S(goW), S(goH));
                var rem = EventUi.Text(frame, "Zapamietamy", Remembered, S(17f), HudSkin.Muted,
                    UiRuntimeFonts.Bold, TextAlignmentOptions.MidlineLeft, true);
                EventUi.TopLeft(rem.rectTransform, S(bw - goW - 18f - 250f), S(baseY), S(250f), S(goH));
                EventUi.TopLeft((RectTransform)btnDefaults.transform, S(bw - goW - 18f - 250f - 16f - 220f), S(baseY + 8f), S(220f), S(64f));
                return;
            }

            // Pion: JEDŹ przy dolnej krawędzi, pod nim PRZYWRÓĆ DOMYŚLNE i Zapamietamy.
            if (pio)
            {
                // Pion: a full-width, 100-high go button sits 6 above a 46-high bottom row. That
                // row holds the defaults link on the left, 262 wide, and the note from 270 to bw.
                float sy = bh - 46f - 6f - 100f;
                EventUi.TopLeft((RectTransform)btnGo.transform, 0f, S(sy), S(bw), S(100f));
                EventUi.TopLeft((RectTransform)btnDefaults.transform, 0f, S(bh - 46f), S(262f), S(46f));
                // The defaults label is restyled as an underlined uppercase link stretched over
                // its whole button.
                defLabel.font = UiRuntimeFonts.Bold;
                defLabel.fontStyle = FontStyles.UpperCase | FontStyles.Underline;
                defLabel.color = HudSkin.Text2;
                defLabel.alignment = TextAlignmentOptions.MidlineLeft;
                defLabel.enableAutoSizing = false;
                defLabel.characterSpacing = 1f;
                EventUi.Stretch(defLabel.rectTransform, 0f, 0f, 0f, 0f);
                var remL = EventUi.Text(frame, "Zapamietamy", RememberedPion, S(17f), HudSkin.Muted,
                    UiRuntimeFonts.Bold, TextAlignmentOptions.MidlineRight, false);
                // Auto-sizing keeps the note between 16 and 17 so longer text shrinks slightly
                // instead of overflowing.
                remL.enableAutoSizing = true; remL.fontSizeMin = S(16f); remL.fontSizeMax = S(17f);
                EventUi.TopLeft(remL.rectTransform, S(270f), S(bh - 46f), S(bw - 262f - 8f), S(46f));
                return;
            }
        }
    }
}
