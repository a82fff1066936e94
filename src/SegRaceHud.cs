/*
 * Shows a panel during a running timed segment with the projected total time, km covered and the
 * record with the difference from it. Like the start banner, the canvas is built on first need,
 * fades through a CanvasGroup and is scaled by SegPanele.Skala. Its raycasters are turned off so
 * it never takes input, and it is hidden while SegClimbHud.Showing is set. After 6 s on one
 * segment the panel shrinks from H to MiniH, fading the header and record labels and moving the
 * time labels up. It sits under the top bar and moves down while the toast or the start banner is
 * visible.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarvoRia
{
    /// Panel w trakcie odcinka: prognoza czasu, postęp w km, rekord i różnica do niego.
    /// Kolor paska idzie za tempem względem rekordu.
    public class SegRaceHud : MonoBehaviour
    {
        public SegmentLive live;
        /// <summary>
        /// Optional; it is used only to move the panel below a visible start banner.
        /// </summary>
        public SegPrompt prompt;

        public const float W = 580f;
        public const float H = 80f;
        /// Wysokość zwiniętego panelu.
        const float MiniH = 52f;

        Canvas canvas;
        RectTransform card;
        CanvasGroup group;
        UiSlantRect bar;
        TMP_Text head, proj, rec, delta;

        Color col = SegPace.Green;
        /// <summary>
        /// Id of the segment the collapse timer counts for; zwOd is the unscaled time it started
        /// and zw is collapse progress from 0 to 1.
        /// </summary>
        string zwSeg = "";
        float zwOd;
        float zw;

        void Build()
        {
            canvas = EventUi.MakeCanvas("OdcinkiWyscigCanvas", 30 + SegToast.SortBoost, transform);
            // All raycasters are disabled and blocksRaycasts is off, so clicks pass through the
            // panel.
            foreach (GraphicRaycaster g in canvas.GetComponentsInChildren<GraphicRaycaster>()) g.enabled = false;

            card = EventUi.Rect("Panel", canvas.transform);
            group = card.gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0f;
            group.blocksRaycasts = false;

            EventUi.Stretch(EventUi.Card(card, "Bg", new Color(HudSkin.Navy2.r, HudSkin.Navy2.g, HudSkin.Navy2.b, 0.62f), 10f, false).rectTransform,
                0f, 0f, 0f, 0f);
            bar = EventUi.Card(card, "Bar", SegPace.Green, 10f, false);
            EventUi.Place(bar.rectTransform, new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(10f, 0f), new Vector2(10f, H));

            head = EventUi.Ellipsis(EventUi.Text(card, "Naglowek", "", 13f, HudSkin.Text2, UiRuntimeFonts.DisplaySemi));
            EventUi.TopLeft(head.rectTransform, 36f, 10f, 330f, 20f);
            head.characterSpacing = 1.2f;

            // Prognozowany czas całego odcinka.
            proj = EventUi.Text(card, "Prognoza", "", 32f, HudSkin.TextHi, UiRuntimeFonts.Display);
            EventUi.TopLeft(proj.rectTransform, 36f, 30f, 300f, 44f);

            rec = EventUi.Ellipsis(EventUi.Text(card, "Rekord", "", 13f, HudSkin.Muted, UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopRight));
            EventUi.TopLeft(rec.rectTransform, 334f, 10f, 222f, 20f);
            rec.characterSpacing = 1.2f;

            delta = EventUi.Text(card, "Roznica", "", 30f, SegPace.Green, UiRuntimeFonts.Display, TextAlignmentOptions.TopRight);
            EventUi.TopLeft(delta.rectTransform, 334f, 30f, 222f, 44f);
        }

        void Update()
        {
            if (live == null) return;
            SegmentLive.Race r = live.Current;
            bool want = r.on && r.seg != null && SegPace.RideOn(live, 1.2f) && !SegClimbHud.Showing;

            if (canvas == null)
            {
                if (!want) return;
                Build();
            }

            float dt = Time.unscaledDeltaTime;
            group.alpha = Mathf.MoveTowards(group.alpha, want ? 1f : 0f, dt * (want ? 5f : 2f));
            // Collapse state is reset once the panel is fully hidden, so the next segment starts
            // expanded.
            if (group.alpha <= 0.001f) { zw = 0f; zwSeg = ""; return; }

            // Po kilku sekundach na jednym odcinku panel się zwija — zostaje czas i różnica.
            string sid = want ? r.seg.id : zwSeg;
            if (sid != zwSeg) { zwSeg = sid; zwOd = Time.unscaledTime; }
            // The collapse target becomes 1 after 6 s on the same segment; at rate 2.5 per second
            // the shrink takes 0.4 s.
            float zwT = want && Time.unscaledTime - zwOd >= 6f ? 1f : 0f;
            zw = Mathf.MoveTowards(zw, zwT, dt * 2.5f);

            // At zw 0.5, height is 66, the time labels sit at y 17 and the side text alpha is 0.1;
            // that text is fully gone from zw of about 0.56.
            float h = Mathf.Lerp(H, MiniH, zw);
            float pace = Mathf.Lerp(30f, 4f, zw);
            float textAlpha = 1f - Mathf.Clamp01(zw * 1.8f);
            head.alpha = textAlpha;
            rec.alpha = textAlpha;
            EventUi.TopLeft(proj.rectTransform, 36f, pace, 300f, 44f);
            EventUi.TopLeft(delta.rectTransform, 334f, pace, 222f, 44f);
            EventUi.Place(bar.rectTransform, new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(10f, 0f), new Vector2(10f, h));

            // Pod górnym paskiem; niżej, gdy widać toast poprzedniego odcinka albo baner startu.
            float y = 230f + SegUi.Shift() + 14f + EventUi.SafeInsets().y;
            if (live.Toast.IsShowing) y += SegPanele.ToastH + 12f;
            // The shift uses SegPanele.PromptH, not the banner's own H.
            if (prompt != null && prompt.Visible) y += SegPanele.PromptH + 12f;
            var cs = EventUi.CanvasSize();
            EventUi.Place(card, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -y),
                new Vector2(Mathf.Min(W, cs.x - 32f), h));
            // Wspólna skala paneli odcinków.
            float _s = SegPanele.Skala;
            if (Mathf.Abs(card.localScale.x - _s) > 0.001f)
                card.localScale = new Vector3(_s, _s, 1f);

            if (!want) return;

            // Colour smoothing at rate 3, about 4.9% of the gap per frame at 60 fps; the bar and
            // the delta text share it.
            col = Color.Lerp(col, SegPace.For(r.ratio), 1f - Mathf.Exp(-dt * 3f));
            bar.color = col;

            head.text = "PROGNOZA · " + r.seg.name.ToUpperInvariant() + " · "
                + SegPace.Km(r.coveredM) + " / " + SegPace.Km(r.lenM) + " KM";
            // Seconds are converted to rounded milliseconds for Odcinki.Fmt, e.g. 83.4567 s
            // becomes 83457.
            proj.text = Odcinki.Fmt(Mathf.RoundToInt(r.projectedS * 1000f));
            // A record of 0 or less is treated as no record.
            if (r.recordS > 0f)
            {
                rec.text = "REKORD " + Odcinki.Fmt(Mathf.RoundToInt(r.recordS * 1000f));
                // The difference is projected minus record, so it is negative when the projection
                // beats the record.
                delta.text = SegPace.Delta(r.projectedS - r.recordS);
            }
            else
            {
                rec.text = "BEZ REKORDU";
                delta.text = "PIERWSZY";
            }
            delta.color = col;
        }
    }
}
