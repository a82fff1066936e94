/*
 * Builds and lays out the views of the ride/run options screen: list headers, workout cards with
 * cached mini power charts, the route-order and workout-profile panels of the Komputer layout, and
 * where the caption, preview and variant list sit in each layout. Update polls while the screen is
 * open. It rebuilds the whole canvas when the screen size or safe area changes, hides the screen
 * when the menu root goes inactive, and otherwise calls Refresh every half second. Refresh
 * reconciles the shared settings state st (route plan, clamped options, ghost choice) and rebuilds
 * the variants or the preview only when their signature strings change. It then rewrites captions
 * and labels and calls LayoutBody, which hands Komputer to LayoutDokBody and Pion to LayoutArkusz.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GarvoRia.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GarvoRia
{
    // Zakładka „Opcje" obu trybów: wariant trasy, trening, boty i ghosty —
    // wspólna dla jazdy i biegu.
    public partial class RideOptionsScreen : MonoBehaviour
    {
        /// <summary>
        /// Looks the id up in KatIds and returns the entry at the same index of KatNames, so the
        /// two arrays must stay parallel; an unknown id gives an empty string.
        /// </summary>
        private static string KatNazwa(string id)
        {
            int k = Array.IndexOf(KatIds, id);
            return k < 0 ? "" : KatNames[k];
        }
        /// <summary>
        /// Same plural rule as Bloki, in lower case: 1 gives "odcinek", 22 gives "odcinki", while
        /// 12 and 21 both give "odcinków" (12 falls in the 12–14 exception, 21 ends in 1).
        /// </summary>
        private static string Odc(int n) =>
            n == 1 ? "odcinek" :
            n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 12 || n % 100 > 14) ? "odcinki" : "odcinków";

        /// <summary>
        /// True whenever the config flag is non-zero, not only when it is 1.
        /// </summary>
        private bool CdaWybor => Cfg.ro_cda_on != 0;

        /// <summary>
        /// Logs the action and asks the OS to open a mail client with a prefilled subject through a
        /// mailto URL; nothing is sent by the code itself.
        /// </summary>
        private void CdaNapisz()
        {
            Debug.Log("[opcje] CdA: mailto kontakt@trenazer.example");
            Application.OpenURL("mailto:kontakt@trenazer.example?subject=CdA%20-%20potwierdzenie%20pomiaru");
        }
        /// <summary>
        /// Picks a size per layout: Komputer always gets the fixed kom value, other layouts get a
        /// fraction of h, e.g. h = 800 and frac = 0.25 give 200.
        /// </summary>
        private float Pk(float h, float frac, float kom) =>
            uk == Uklad.Komputer ? kom : h * frac;
        // odmiana „blok/bloki/bloków" (1 blok, 2-4 bloki, 5+ bloków)
        private static string Bloki(int nb) =>
            nb == 1 ? "BLOK" :
            nb % 10 >= 2 && nb % 10 <= 4 && (nb % 100 < 12 || nb % 100 > 14) ? "BLOKI"
            : "BLOKÓW";

        // nagłówek sekcji w liście: Komputer 11.5 px z odstępem 8,
        // pozostałe układy 15 px z odstępem 2. Zwraca wysokość bloku listy.
        private float ListaH(float y, float W, string name, string text)
        {
            // The returned 22 or 30 is the unscaled vertical advance for the caller, a little more
            // than the 16 or 24 high header box.
            bool k = uk == Uklad.Komputer;
            var hdr = EventUi.Text(warContent, name, text, S(k ? 11.5f : 15f),
                HudSkin.Text2, UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopLeft);
            hdr.characterSpacing = k ? 8 : 2;
            EventUi.TopLeft(hdr.rectTransform, 0, S(y), S(W), S(k ? 16 : 24));
            return k ? 22f : 30f;
        }

        // wiersz treningu: tytuł 15 px, czas i liczba bloków + miniaturka wykresu
        private float TreningRow(RectTransform parent, float y, float w, WorkoutDef d, bool on)
        {
            // The outer card supplies the border colour (lime when selected); the inner Fill,
            // inset by 2 on every side, paints over it so only a 2-unit frame shows.
            var card = EventUi.Card(parent, "Trening", on ? HudSkin.Lime : VarEdge, 0, true);
            var rt = card.rectTransform;
            EventUi.TopLeft(rt, 0, S(y), S(w), S(58));
            var fill = EventUi.Card(rt, "Fill", on ? VarFillOn : VarFill, 0, false).rectTransform;
            EventUi.Stretch(fill, S(2), S(2), S(2), S(2));

            // The whole card is the click target; with no transition the selection look comes only
            // from the border and fill colours chosen above.
            var btn = rt.gameObject.AddComponent<Button>();
            btn.targetGraphic = card;
            btn.transition = Selectable.Transition.None;
            btn.onClick.AddListener(() => { TreningWybierz(d); });

            // Title width is the card width minus the border (4), left padding (12), the 124-wide
            // chart and a 26 gap; for w = 400 that is 234.
            float tw = w - 4 - 12 - 124 - 26;
            var title = EventUi.Text(fill, "T", string.IsNullOrEmpty(d.name) ? "Trening" : d.name,
                S(15), HudSkin.TextHi, UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopLeft);
            EventUi.TopLeft(EventUi.Ellipsis(title).rectTransform, S(12), S(7), S(tw), S(21));
            // A null blocks array counts as zero blocks, which yields "0 bloków" in the subtitle.
            int nb = d.blocks != null ? d.blocks.Length : 0;
            var sub = EventUi.Text(fill, "M", string.Format(CultureInfo.InvariantCulture,
                    "{0} · {1} {2}", TreningMin(d), nb, Bloki(nb).ToLowerInvariant()),
                S(12.5f), HudSkin.Text2, UiRuntimeFonts.Bold, TextAlignmentOptions.TopLeft);
            EventUi.TopLeft(sub.rectTransform, S(12), S(31), S(tw), S(18));

            // No chart is placed when MiniWykres returns null, so the text still keeps the width
            // reserved for it.
            var tex = MiniWykres(d);
            if (tex != null)
            {
                var mw = EventUi.Rect("Wykres", fill).gameObject.AddComponent<RawImage>();
                mw.raycastTarget = false;
                mw.texture = tex;
                // Puts the chart at the same x the title width was derived from, so the two never
                // overlap.
                EventUi.TopLeft(mw.transform as RectTransform, S(w - 4 - 12 - 124), S(9), S(124), S(36));
            }
            // Fixed row height in unscaled units, matching the 58 used for the card.
            return 58f;
        }

        // miniaturka treningu na kartę: kolumna = moc docelowa w kolorze swojej
        // strefy; cache per trening + FTP, czyszczony po 40 wpisach
        private static Texture2D MiniWykres(WorkoutDef d)
        {
            // The cache key joins the workout's JSON with the rounded FTP, so editing the workout
            // or changing FTP produces a new texture instead of a stale one.
            int dur = WorkoutMath.TotalSec(d);
            if (d == null || dur <= 0) return null;
            float ftp = PlayerPrefs.GetFloat("liga.ftp", 200f);
            string key = JsonUtility.ToJson(d) + "|" + Mathf.RoundToInt(ftp);
            if (miniWykresy.TryGetValue(key, out var cached) && cached != null) return cached;
            var flat = WorkoutMath.Flatten(d);
            // The vertical scale is at least 400 W, or twice FTP if that is higher.
            float ymax = Mathf.Max(400f, ftp * 2f);
            const int W = 248, H = 72;
            var pix = new Color32[W * H];
            // Each of the 248 columns samples the target power at its centre time. Height is 12%
            // plus 84% of p/ymax, clamped to 12–96%: with FTP 200 (ymax 400) and p = 200, 0.54 ×
            // 72 = 38.88, rounded to 39 rows.
            for (int x = 0; x < W; x++)
            {
                float p = WorkoutMath.TargetAt(flat, (x + .5f) / W * dur);
                int hpx = Mathf.RoundToInt(Mathf.Clamp(0.12f + 0.84f * (p / ymax),
                    0.12f, 0.96f) * H);
                // ZoneOf is used as a 1-based zone number, hence the −1 to index ZoneColors.
                Color32 col = WorkoutEditor.ZoneColors[WorkoutMath.ZoneOf(p, ftp) - 1];
                col.a = 235;
                // Rows are filled from index 0 upward, and a texture's row 0 is its bottom, so the
                // bars rise from the base.
                for (int y = 0; y < hpx; y++) pix[y * W + x] = col;
            }
            var t = new Texture2D(W, H, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "OpcjeMiniWykres" };
            t.SetPixels32(pix);
            // Apply with makeNoLongerReadable = true uploads the pixels and drops the CPU copy, so
            // the texture cannot be read or edited afterwards.
            t.Apply(false, true);
            // Once 40 entries are reached, every cached texture is destroyed and the dictionary
            // emptied before the new one is stored, so the cache never holds more than 40.
            if (miniWykresy.Count >= 40)
            {
                foreach (var old in miniWykresy.Values) if (old != null) Destroy(old);
                miniWykresy.Clear();
            }
            miniWykresy[key] = t;
            return t;
        }

        private static Texture2D CienTex()
        {
            // One shared 1×128 texture is created on first use and then reused.
            if (cienTex != null) return cienTex;
            // cień pod pasem (pionowy gradient)
            cienTex = new Texture2D(1, 128, TextureFormat.RGBA32, false);
            cienTex.wrapMode = TextureWrapMode.Clamp;
            cienTex.filterMode = FilterMode.Bilinear;
            cienTex.name = "OpcjeCien";
            var px = new Color32[128];
            for (int i = 0; i < 128; i++)
            {
                // t runs against KomDockH rather than 128, so the gradient's scale follows that
                // constant.
                float t = 1f - (i + .5f) / KomDockH;        // 1 = dół (przy pasie)
                // dwie warstwy łączone jak nakładka: 80% przy dole, druga od 94% do zera
                float a = t < .14f ? .8f : t < .32f ? Mathf.Lerp(.8f, 0f, (t - .14f) / .18f) : 0f;
                // Layer a is 0.8 while t < 0.14 and fades linearly to 0 at t = 0.32. Layer b uses
                // u = 1 − t: it is 0.94 at u = 0, falls to 0.55 at u = 0.22 and reaches 0 at u =
                // 0.42.
                float u = 1f - t;
                float b = u <= .22f ? Mathf.Lerp(.94f, .55f, u / .22f) :
                    u <= .42f ? Mathf.Lerp(.55f, 0f, (u - .22f) / .20f) : 0f;
                // Screen-style blend of the two alphas: a = 0.8 with b = 0.55 gives 1 − 0.2 × 0.45
                // = 0.91.
                float al = 1f - (1f - a) * (1f - b);
                px[i] = new Color32(4, 11, 28, (byte)Mathf.RoundToInt(al * 255));
            }
            cienTex.SetPixels32(px);
            cienTex.Apply(false, true);
            return cienTex;
        }

        // UV „cover" pod stały kafelek: proporcje kadru zostają, w pionie
        // przycięcie wg fy, w poziomie po równo z obu stron.
        private static Rect CoverUvY(Texture t, float aspect, float fy)
        {
            // Max(1, height) keeps a zero-height texture from dividing by zero.
            float asp = (float)t.width / Mathf.Max(1, t.height);
            // A target wider than the texture keeps the full width and crops height. The band's
            // bottom in UV space is (1 − f)(1 − fy), so fy = 1 keeps the texture's bottom and fy =
            // 0 its top. Example: a square texture in a 16:9 tile gives f = 0.5625, and fy = 0.5
            // places the band at y ≈ 0.219.
            if (aspect >= asp)
            {
                float f = asp / aspect;
                return new Rect(0f, (1f - f) * (1f - fy), 1f, f);
            }
            // A narrower target keeps the full height and trims an equal amount from each side,
            // e.g. a 2:1 texture in a 1:1 tile shows u from 0.25 to 0.75.
            float w = aspect / asp;
            return new Rect((1f - w) * 0.5f, 0f, w, 1f);
        }

        // nagłówek panelu: 13 px, odstęp liter 8, opcjonalny tekst po prawej
        private void Naglowek(RectTransform box, float w, float padX, float y, string left, string right)
        {
            var hdr = EventUi.Ellipsis(EventUi.Text(box, "Hdr", left, S(13),
                HudSkin.Text2, UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopLeft));
            hdr.characterSpacing = 8;
            // The left text stops 270 short of the right padding, leaving room for the 260-wide
            // right column plus a 10 gap; it is cut with an ellipsis if longer.
            EventUi.TopLeft(hdr.rectTransform, S(padX), S(y), S(w - 2 * padX - 270), S(18));
            // With no right-hand text only the left header is created.
            if (string.IsNullOrEmpty(right)) return;
            var h2 = EventUi.Text(box, "HdrP", right, S(13), HudSkin.Text2,
                UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopRight);
            h2.characterSpacing = 8;
            EventUi.TopLeft(h2.rectTransform, S(w - padX - 260), S(y), S(260), S(18));
        }

        // podsumowanie: etykiety nad liczbami w kolorze lime
        private void Liczby(RectTransform box, float x, float y, (string k, string v)[] items)
        {
            foreach (var it in items)
            {
                var lbl = EventUi.Text(box, "L", it.k, S(12),
                    HudSkin.Text2, UiRuntimeFonts.Bold, TextAlignmentOptions.TopLeft);
                lbl.characterSpacing = 4;
                var val = EventUi.Text(box, "V", it.v, S(24), HudSkin.Lime,
                    UiRuntimeFonts.Display, TextAlignmentOptions.TopLeft);
                // Preferred sizes come back in scaled pixels; dividing by u returns them to layout
                // units, so each column is as wide as the wider of its label and value.
                float wdt = Mathf.Max(lbl.GetPreferredValues(it.k, 4000, 100).x,
                    val.GetPreferredValues(it.v, 4000, 100).x) / u;
                EventUi.TopLeft(lbl.rectTransform, S(x), S(y), S(wdt + 4), S(17));
                EventUi.TopLeft(val.rectTransform, S(x), S(y + 21), S(wdt + 4), S(32));
                // The next column starts 48 units after the current one's measured width.
                x += wdt + 48;
            }
        }

        // legenda wykresu: znak w kolorze + podpis
        private void Legenda(RectTransform parent, float x, float y, Color c, string text)
        {
            var sw = EventUi.Fill(parent, "Znak", c, false);
            // The 18×9 colour swatch sits 5 units down to centre it on the 19-high label placed 24
            // units to its right.
            EventUi.TopLeft(sw.rectTransform, S(x), S(y + 5), S(18), S(9));
            var t = EventUi.Text(parent, "Leg", text, S(12),
                HudSkin.Text2, UiRuntimeFonts.Bold, TextAlignmentOptions.Left);
            EventUi.TopLeft(t.rectTransform, S(x + 24), S(y), S(86), S(19));
        }

        // Kolejność tras: karty 16:9 z kadrem trasy i paskiem nazwa/km, pierwsza
        // oznaczona START, puste miejsca do 5 tras, podsumowanie na dole.
        private void KilkaViewKom(RectTransform box, float w, float h, List<string> ids)
        {
            Naglowek(box, w, 40, 22, "KOLEJNOŚĆ TRAS W TEJ JEŹDZIE", "DO " + 5 + " TRAS");
            float km = 0, el = 0;
            // Totals skip ids that KilkaWpis cannot resolve, while the TRASY count below still
            // counts every id.
            foreach (var id in ids) { var en = KilkaWpis(id); if (en != null) { km += en.km; el += en.elevM; } }
            int n = ids.Count;
            // Shows one extra empty tile while fewer than 5 routes are chosen, never fewer than 3
            // or more than 5 tiles: 1 route gives 3, 3 give 4, 5 give 5. With more than 5 ids only
            // the first 5 get cards.
            int kol = Mathf.Min(5, Mathf.Max(3, n + (n < 5 ? 1 : 0)));  // min. 3 kafelki
            const float gap = 20f;
            float cardW = (w - PionTop - gap * (kol - 1)) / kol;
            float mapH = cardW * 9f / 16f;                  // 16:9
            float cardH = mapH + 52f;
            // Centres the card row between the 60-unit header and the 96-unit summary, but never
            // starts it above 60.
            float top = 60f + Mathf.Max(0f, (h - 60f - 96f - cardH) * 0.5f);
            for (int c = 0; c < kol; c++)
            {
                float x = 40f + c * (cardW + gap);
                // Tiles past the last route only show their slot number; the first of them also
                // shows the "add from list" hint.
                if (c >= n)                                 // kafelek „Dodaj"
                {
                    var box2 = EventUi.Card(box, "Pusta" + c, new Color(1, 1, 1, 0.04f), 0, false).rectTransform;
                    EventUi.TopLeft(box2, S(x), S(top), S(cardW), S(cardH));
                    var nr = EventUi.Text(box2, "Nr", (c + 1).ToString(), S(26),
                        new Color(1f, 1f, 1f, 0.28f), UiRuntimeFonts.Display, TextAlignmentOptions.Center);
                    EventUi.TopLeft(nr.rectTransform, 0, S(cardH * 0.5f - 32), S(cardW), S(36));
                    if (c == n)                             // pierwszy pusty
                    {
                        var t = EventUi.Text(box2, "Dodaj", "DODAJ Z LISTY", S(11.5f),
                            HudSkin.Muted, UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.Center);
                        t.characterSpacing = 6;
                        EventUi.TopLeft(t.rectTransform, 0, S(cardH * 0.5f + 8), S(cardW), S(18));
                    }
                    continue;
                }
                var en = KilkaWpis(ids[c]);
                var card = EventUi.Card(box, "Karta" + c, new Color(0.11f, 0.149f, 0.271f, .92f), 0, false).rectTransform;
                EventUi.TopLeft(card, S(x), S(top), S(cardW), S(cardH));
                // Without a frame texture the card keeps only its background colour behind the
                // chip and text.
                var kadr = KadrTrasy(ids[c], en);
                if (kadr != null)
                {
                    var img = EventUi.Rect("Kadr", card).gameObject.AddComponent<RawImage>();
                    img.raycastTarget = false;
                    img.texture = kadr;
                    // CoverUv fits the frame to the card's 16:9 map area; Max(1, mapH) keeps the
                    // aspect finite.
                    img.uvRect = RouteEntry.CoverUv(kadr, cardW / Mathf.Max(1f, mapH));
                    EventUi.TopLeft(img.transform as RectTransform, 0, 0, S(cardW), S(mapH));
                }
                // numer na plakietce nad kadrem, pierwsza karta = START
                var nrPill = EventUi.Chip(card, "Nr", c == 0 ? "START" : (c + 1).ToString(),
                    c == 0 ? HudSkin.Lime : OverlayDark,
                    c == 0 ? HudSkin.Ink : Color.white, S(26), S(12.5f));
                // The chip keeps the width Chip computed from its text, so START and digits get
                // different widths.
                EventUi.TopLeft(nrPill, S(14), S(12), nrPill.sizeDelta.x, S(26));
                // Falls back to the raw id when the entry is missing or has no name.
                var nm = EventUi.Text(card, "Nazwa", (en != null && !string.IsNullOrEmpty(en.name)
                    ? en.name : ids[c]).ToUpperInvariant(), S(13), Color.white,
                    UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopLeft);
                EventUi.TopLeft(EventUi.Ellipsis(nm).rectTransform, S(14), S(mapH + 9), S(cardW - 28), S(18));
                var kmt = EventUi.Text(card, "Km", en != null
                    ? Pl1(en.km) + " km · +" + Mathf.RoundToInt(en.elevM) + " m" : "",
                    S(12), HudSkin.Text2, UiRuntimeFonts.Bold, TextAlignmentOptions.TopLeft);
                EventUi.TopLeft(EventUi.Ellipsis(kmt).rectTransform, S(14), S(mapH + 30), S(cardW - 28), S(17));
            }
            // The summary sits 22 + 56 units above the panel's bottom edge; the .FIT file count is
            // always 1.
            Liczby(box, 40, h - 22 - 56, new[] {
                ("TRASY", n.ToString(CultureInfo.InvariantCulture)),
                ("RAZEM", Pl1(km) + " KM"),
                ("W GÓRĘ", "+" + Mathf.RoundToInt(el) + " M"),
                ("PLIK .FIT", "1")});
        }

        // Trening: słupki odcinków w kolorach stref (rampa dzielona na 6 słupków),
        // linia FTP, oś czasu co 15 min i podsumowanie.
        private void TreningViewKom(RectTransform box, float w, float h, WorkoutDef def)
        {
            Naglowek(box, w, 40, 22, "PRZEBIEG TRENINGU  ·  " + (def.name ?? "").ToUpperInvariant(),
                "KOLOR = STREFA MOCY");
            int dur = WorkoutMath.TotalSec(def);
            var flat = WorkoutMath.Flatten(def);
            float ftp = PlayerPrefs.GetFloat("liga.ftp", 200f);
            int peak = 0;
            double sumW = 0;
            // Area under each segment uses the mean of its start and end power times its length,
            // so a 100→200 W ramp over 600 s adds 90 000 W·s; avg divides this by the total
            // duration.
            foreach (var f in flat) { peak = Mathf.Max(peak, Mathf.Max(f.wA, f.wB)); sumW += (f.wA + f.wB) * .5 * (f.t1 - f.t0); }
            int avg = dur > 0 ? Mathf.RoundToInt((float)(sumW / dur)) : 0;

            // Scale headroom: peak 300 W with FTP 200 gives max(336, 260) = 336, so the tallest
            // bar reaches about 89% of the chart.
            float vmax = Mathf.Max(peak * 1.12f, ftp * 1.30f);
            float xL = 40f, top = 66f;
            float barW = w - PionTop, barH = h - top - 140f;
            // A zero-length workout draws no bars, FTP line or time axis; only the summary
            // remains.
            if (dur > 0 && vmax > 0)
            {
                float ppx = barW / dur;
                float cursor = 0;
                int segN = 0;
                foreach (var f in flat)
                {
                    // A ramp is split into 6 bars, each at the power of its sub-interval's
                    // midpoint: for 100→200 W the first is about 108 W.
                    int subs = f.wA != f.wB ? 6 : 1;        // rampa -> 6 słupków, blok -> 1
                    float segSec = (f.t1 - f.t0) / subs;
                    // segN caps the whole chart at 200 bars across all segments; once it is
                    // reached, later segments add no bars.
                    for (int j = 0; j < subs && segN < 200; j++, segN++)
                    {
                        float v = f.wA + (f.wB - f.wA) * ((j + 0.5f) / subs);
                        // Each bar loses 1.6 units of width to leave a gap, but keeps at least
                        // 0.8; heights keep at least 4% of the chart so low-power blocks stay
                        // visible.
                        float sw = Mathf.Max(0.8f, segSec * ppx - 1.6f);
                        float sh = Mathf.Max(0.04f, v / vmax) * barH;
                        Color zc = WorkoutEditor.ZoneColors[WorkoutMath.ZoneOf(v, ftp) - 1];
                        var s = EventUi.Fill(box, "Slupek", new Color(zc.r, zc.g, zc.b, .92f), false);
                        EventUi.TopLeft(s.rectTransform, S(xL + cursor),
                            S(top + barH - sh), S(sw), S(sh));
                        cursor += segSec * ppx;
                    }
                }
                // linia FTP + plakietka FTP na jej końcu
                float fy = top + barH - Mathf.Min(1, ftp / vmax) * barH;
                var ln = EventUi.Fill(box, "Ftp", new Color(1, 1, 1, .55f), false);
                EventUi.TopLeft(ln.rectTransform, S(xL), S(fy - 1), S(barW), S(2));
                var tl = EventUi.Chip(box, "FtpT",
                    "FTP " + Mathf.RoundToInt(ftp) + " W",
                    OverlayDark, Color.white, S(22), S(11.5f));
                // The FTP chip is right-aligned to the line's end and lifted 26 units above it.
                EventUi.TopLeft(tl, S(xL + barW) - tl.sizeDelta.x, S(fy - 26), tl.sizeDelta.x, S(22));

                // oś czasu co 15 min: 0 ... 15 ... 30 ... N MIN
                var pts = new List<(float sec, string label)> { (0f, "0") };
                // 15-minute ticks stop below 88% of the duration so none crowds the end label. For
                // 3600 s, 45 min (2700 s) still fits under 3168 s, giving 0, 15, 30, 45, "60 MIN".
                for (int m = 15; m * 60 < dur * 0.88f; m += 15) pts.Add((m * 60, m.ToString()));
                pts.Add((dur, Mathf.RoundToInt(dur / 60f) + " MIN"));
                for (int i = 0; i < pts.Count; i++)
                {
                    float px = xL + pts[i].sec / dur * barW;
                    const float capsW = 90f;
                    // The first label is left-aligned at its tick and the last right-aligned
                    // ending at it, keeping both inside the chart. The rest are centred in a
                    // 90-wide box.
                    bool left = i == 0, right = i == pts.Count - 1;
                    var cp = EventUi.Text(box, "Os", pts[i].label, S(12),
                        HudSkin.Muted, UiRuntimeFonts.Bold,
                        left ? TextAlignmentOptions.TopLeft :
                        right ? TextAlignmentOptions.TopRight : TextAlignmentOptions.Top);
                    EventUi.TopLeft(cp.rectTransform, S(left ? px : right ? px - capsW : px - capsW * .5f),
                        S(top + barH + 8), S(capsW), S(17));
                }
            }
            Liczby(box, 40, h - 22 - 56, new[] {
                ("CZAS", WorkoutMath.FmtClock(dur)),
                ("ŚREDNIO", avg + " W"),
                ("NAJWYŻEJ", peak + " W"),
                ("TRENAŻER", ErgOn ? "ERG" : "BEZ ERG")});
        }

        // układ Komputer: podpis (z plakietką w trybie pełnym) pod podglądem,
        // podgląd stały albo HUD, lista wariantów przy prawej krawędzi
        private void LayoutDokBody()
        {
            // Each caption's height is measured at the 1180 layout width and converted back to
            // layout units; an empty paragraph takes no height.
            float hH = Mathf.Ceil(capH.GetPreferredValues(capH.text, S(1180), 0).y) / u;
            float hP = capP.text.Length > 0
                ? Mathf.Ceil(capP.GetPreferredValues(capP.text, S(1180), 0).y) / u : 0f;
            float hP2 = capP2.text.Length > 0
                ? Mathf.Ceil(capP2.GetPreferredValues(capP2.text, S(1180), 0).y) / u : 0f;
            // The chip shows only in full mode with non-empty pill text, and pushes the captions
            // 42 units down.
            bool pill = pelny && pillTxt.Length > 0 && capPill != null;
            float y = 0f;
            if (capPill != null)
            {
                EventUi.Show(capPill, pill);
                if (pill)
                {
                    var pt = capPill.GetComponentInChildren<TMP_Text>(true);
                    // The chip is re-set only when its text differs, so the half-second refresh
                    // does not rebuild it needlessly.
                    if (pt == null || pt.text != pillTxt)
                        EventUi.SetChip(capPill, pillTxt, OverlayDark, Color.white);
                    EventUi.TopLeft(capPill, 0, 0, capPill.sizeDelta.x, S(30));
                    y = 42f;
                }
            }
            EventUi.TopLeft(capH.rectTransform, 0, S(y), S(1180), S(hH));
            y += hH + 6;
            EventUi.TopLeft(capP.rectTransform, 0, S(y), S(1180), S(hP));
            y += hP + (hP2 > 0 ? 5 : 0);
            EventUi.TopLeft(capP2.rectTransform, 0, S(y), S(1180), S(hP2));
            y += hP2;
            // In full mode the caption block grows upward so its bottom stays at 714; otherwise
            // its top is fixed at 560.
            float capY = pelny ? 714f - y : 560f;
            EventUi.TopLeft(capBox, 0, S(capY), S(KomPodW), S(y));
            if (pelny)
                EventUi.TopLeft(podRoot, S(KomHudX), S(KomHudY), S(KomHudW), S(KomHudH));
            else
                EventUi.TopLeft(podRoot, 0, S(KomTop), S(KomPodW), S(KomPodH));
            // The variant list's background grows with its content plus 38 but is capped at
            // KomWarMaxH, and the list itself is 38 shorter.
            float warH = Mathf.Min(KomWarMaxH, varH + 38f);
            if (warTlo != null)
                EventUi.TopLeft(warTlo, S(bw - KomWarW), S(KomTop), S(KomWarW), S(warH));
            EventUi.TopLeft(warRoot, S(bw - KomWarW + 20), S(112), S(416), S(warH - 38));
        }

        private void Update()
        {
            // Nothing runs while the screen is closed.
            if (!AnyOpen) return;
            // A new frame-image version zeroes nextTick, so the throttled Refresh further down
            // runs on this same frame.
            if (KadryOpcji.Wersja != wersjaKadrow)
            {
                wersjaKadrow = KadryOpcji.Wersja;
                nextTick = 0f;
            }
            // zmiana rozmiaru ekranu lub bezpiecznego obszaru: przebudowa od zera
            if (Screen.width != builtW || Screen.height != builtH || UiCzytelnosc.SafeArea != builtSafe)
            {
                Destroy(canvas.gameObject);
                canvas = null;
                Build();
                canvas.gameObject.SetActive(true);
                Refresh();
                return;
            }
            // Closing the parent menu also hides this screen.
            if (menu != null && menu.menuRoot != null && !menu.menuRoot.activeInHierarchy)
            {
                Hide();
                return;
            }
            // unscaledTime keeps the half-second refresh going even when game time is paused or
            // slowed.
            if (Time.unscaledTime >= nextTick)
            {
                nextTick = Time.unscaledTime + 0.5f;
                Refresh();
            }
        }

        private void Refresh()
        {
            // No-op before Build has created the canvas.
            if (canvas == null) return;
            KilkaPoPobraniu();
            // The route plan is written into st before Clamp, so the clamped options are checked
            // against the current plan.
            st.Trasy = KilkaPlan();
            st = RideOpts.Clamp(st, Cfg);
            // The ghost choice is checked only once the ghost list has loaded for this route; ids
            // are compared in lower case.
            if (RideGhosts.State == RideGhosts.ListState.Ready
                && RideGhosts.Route == RouteId().ToLowerInvariant())
            {
                // A ghost no longer in the list falls back to the first available ride, or to an
                // empty id when there is none.
                if (RideGhosts.Find(st.GhostRide) == null)
                    st.GhostRide = RideGhosts.Rides.Length != 0 ? RideGhosts.Rides[0].id : "";
                // A track is requested only when the ghost bot mode needs it, it is not cached yet
                // and an earlier attempt has not failed, so a failing download is not retried
                // every tick.
                if (st.Bots == RideBots.Ghost && st.GhostRide.Length > 0
                    && RideGhosts.Cached(st.GhostRide) is null && !RideGhosts.Failed(st.GhostRide))
                    RideGhosts.RequestTrack(Bridge, st.GhostRide, null);
            }
            // When the current category is hidden, the first visible one in KatIds order is taken,
            // or none at all.
            if (!KatVisible(kat))
            {
                kat = "";
                foreach (var id in KatIds)
                    if (KatVisible(id)) { kat = id; break; }
            }
            if (chipT != null && chip != null)
            {
                string tryb = ModeChip();
                // Only a changed mode text re-sets the chip.
                if (chipT.text != tryb)
                    EventUi.SetChip(chip, tryb, HudSkin.Blue, HudSkin.TextHi);
            }
            LayoutKats();
            // Tiles exist in every layout except Pion with its sheet closed.
            bool kafelki = uk != Uklad.Pion || arkusz;
            if (uk == Uklad.Pion)
                EventUi.Show(arkuszRoot, arkusz);
            if (kafelki)
            {
                string sv = VarSig();
                // Variants and preview are rebuilt only when their signature strings change;
                // otherwise the start view is just updated in place.
                if (sv != sigVar) { sigVar = sv; BuildVariants(); }
                string sp = PodSig();
                if (sp != sigPod) { sigPod = sp; BuildPreview(); }
                else UpdateStartView();
            }
            else sigVar = sigPod = "";

            Caption(out var naglowek, out var akapit, out var akapit2, out bool ostrzez);
            capH.text = naglowek;
            // Warning captions use amber instead of lime.
            capH.color = ostrzez ? Amber : HudSkin.Lime;
            capP.text = akapit;
            capP2.text = akapit2;
            bool bieg = DyscyplinaGry.Bieganie;
            if (btnGoLabel != null)
                btnGoLabel.text = Ftp ? "ZACZNIJ TEST" : Workout ? "ZACZNIJ TRENING" : bieg ? "BIEGNIJ" : "JEDŹ";
            if (titleT != null)
            {
                string tytul = bieg ? "OPCJE BIEGU" : "OPCJE JAZDY";
                if (titleT.text != tytul) titleT.text = tytul;
            }
            // Layout runs last because it measures the caption texts set above.
            LayoutBody();
        }

        // układ podpisu i okien; Komputer ma osobny układ dokowany,
        // Pion oddaje wynik do arkusza
        private void LayoutBody()
        {
            bool kom = uk == Uklad.Komputer;
            bool pion = uk == Uklad.Pion;
            // Komputer uses its own docked layout and skips everything below.
            if (kom) { LayoutDokBody(); return; }
            float podW = PodW();
            float podH = PodH(podW);
            float padX = pion ? 0f : 14f;
            float padY = pion ? 18f : KomDockGap;
            // Caption width follows the preview width minus side padding, which is zero in Pion.
            float tw = podW - 2f * padX;
            float hH = Mathf.Ceil(capH.GetPreferredValues(capH.text, S(tw), 0).y) / u;
            float hP = capP.text.Length > 0
                ? Mathf.Ceil(capP.GetPreferredValues(capP.text, S(tw), 0).y) / u : 0f;
            float hP2 = capP2.text.Length > 0
                ? Mathf.Ceil(capP2.GetPreferredValues(capP2.text, S(tw), 0).y) / u : 0f;
            float y = padY;
            EventUi.TopLeft(capH.rectTransform, S(padX), S(y), S(tw), S(hH));
            y += hH + 6;
            EventUi.TopLeft(capP.rectTransform, S(padX), S(y), S(tw), S(hP));
            y += hP + (hP2 > 0 ? 6 : 0);
            EventUi.TopLeft(capP2.rectTransform, S(padX), S(y), S(tw), S(hP2));
            y += hP2 + padY;
            // In Pion the accumulated caption height goes to LayoutArkusz, which places the sheet.
            if (pion)
            {
                LayoutArkusz(podW, podH, y);
                return;
            }
            EventUi.TopLeft(podRoot, S(376), S(78), S(podW), S(podH));
            // The caption box is at least tall enough to reach the bottom area below the preview,
            // even for short captions.
            EventUi.TopLeft(capBox, S(376), S(78 + podH), S(podW),
                S(Mathf.Max(y, bh - KomTop - 78 - podH)));
            EventUi.TopLeft(warRoot, S(756), S(78), S(bw - 756), S(bh - 78 - KomTop));
        }
    }
}
