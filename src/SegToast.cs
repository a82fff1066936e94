/*
 * Queues short messages and shows them one at a time on a card near the top of the screen. Each
 * message fades in, stays for its given number of seconds, then fades out before the next one
 * appears. Show packs each message into a string array and starts playback only when nothing is
 * running. Next builds the canvas on first use, dequeues an item and sets its deadline in unscaled
 * time. Update animates the alpha, follows the vertical shift and scale read from other HUD
 * classes, and calls Next once the card has faded out.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GarvoRia
{
    /// <summary>
    /// Kolejka komunikatów odcinków, pokazywanych po kolei u góry ekranu.
    /// </summary>
    public class SegToast : MonoBehaviour
    {
        /// <summary>Dodatek do kolejności sortowania płócien odcinków.</summary>
        public static int SortBoost;
        /// <summary>
        /// Each entry holds six strings in order: eyebrow, big text, sub text, highlight flag "1"
        /// or "0", duration in invariant-culture text, and stats text.
        /// </summary>
        private readonly Queue<string[]> queue = new Queue<string[]>();
        private Canvas canvas;
        private CanvasGroup group;
        private RectTransform card;
        private UiSlantRect bg;
        private TMP_Text eyebrow, big, sub, stats;
        /// <summary>
        /// until is the unscaledTime at which the current message starts fading out. A negative
        /// value means nothing is active, so Show must start the next item itself.
        /// </summary>
        private float until = -1f, fade;
        /// <summary>
        /// Last vertical offset applied to the card, so Update re-places it only when the target
        /// moves by more than half a unit.
        /// </summary>
        private float placedY = Top;

        /// <summary>
        /// Alpha above 0.05 counts as showing, so the tail of a fade-out still reports true; before
        /// the first Build there is no group and this is false.
        /// </summary>
        public bool IsShowing => group != null ? group.alpha > 0.05f : false;

        public const float Top = 230f;
        public const float Height = 112f;

        private void Build()
        {
            // Raycasters are disabled and blocksRaycasts is turned off below, so the toast never
            // takes input from the UI beneath it.
            canvas = EventUi.MakeCanvas("OdcinkiToastCanvas", 31 + SortBoost, transform);
            foreach (GraphicRaycaster gr in canvas.GetComponentsInChildren<GraphicRaycaster>()) gr.enabled = false;
            card = EventUi.Rect("Toast", canvas.transform);
            EventUi.Place(card, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -Top), new Vector2(620f, Height));
            group = card.gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0f;
            group.blocksRaycasts = false;
            bg = EventUi.Card(card, "Bg",
                new Color(HudSkin.Navy2.r, HudSkin.Navy2.g, HudSkin.Navy2.b, 0.92f), 10f, false);
            EventUi.Stretch(bg.rectTransform, 0f, 0f, 0f, 0f);
            EventUi.Place(EventUi.Card(card, "Bar", HudSkin.Lime, 10f, false).rectTransform,
                new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(10f, 0f), new Vector2(8f, Height));
            eyebrow = EventUi.Text(card, "Eyebrow", "", 14f, HudSkin.Lime,
                UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopLeft);
            EventUi.TopLeft(eyebrow.rectTransform, 34f, 12f, 560f, 22f);
            eyebrow.characterSpacing = 1.5f;
            big = EventUi.Text(card, "Big", "", 40f, HudSkin.TextHi, UiRuntimeFonts.Display,
                TextAlignmentOptions.TopLeft);
            EventUi.TopLeft(big.rectTransform, 34f, 32f, 560f, 48f);
            sub = EventUi.Text(card, "Sub", "", 15f, HudSkin.Text2, UiRuntimeFonts.DisplaySemi,
                TextAlignmentOptions.TopLeft);
            EventUi.TopLeft(sub.rectTransform, 34f, 82f, 570f, 22f);
            EventUi.Ellipsis(sub);
            stats = EventUi.Text(card, "Staty", "", 17f, HudSkin.TextHi, UiRuntimeFonts.DisplaySemi,
                TextAlignmentOptions.TopRight);
            EventUi.TopLeft(stats.rectTransform, 300f, 30f, 296f, 50f);
            stats.lineSpacing = -8f;
        }

        /// <summary>stats: tekst po prawej stronie karty.</summary>
        public void Show(string eyebrowText, string bigText, string subText, bool hi, float seconds,
                         string statsText = "")
        {
            // The duration is stored as invariant-culture text and parsed back the same way in
            // Next, so 2.5 stays "2.5" even under a locale with decimal commas.
            queue.Enqueue(new string[]
            {
                eyebrowText ?? "", bigText ?? "", subText ?? "", hi ? "1" : "0",
                seconds.ToString(CultureInfo.InvariantCulture), statsText ?? ""
            });
            // Only an idle toast starts at once; otherwise the item waits in the queue until the
            // current card has faded out.
            if (until < 0f) Next();
        }

        private void Next()
        {
            // An empty queue marks the toast idle, so Update fades it to zero and the next Show
            // starts playback immediately.
            if (queue.Count == 0) { until = -1f; return; }
            if (canvas == null) Build();
            string[] item = queue.Dequeue();
            eyebrow.text = item[0];
            big.text = item[1];
            sub.text = item[2];
            stats.text = item.Length > 5 ? item[5] : "";
            bool highlight = item[3] == "1";
            sub.color = highlight ? HudSkin.Lime : HudSkin.Text2;
            big.color = highlight ? HudSkin.Lime : HudSkin.TextHi;
            // Example: seconds 3 at unscaledTime 10.0 gives until 13.0; the fade-in at 5 per
            // second reaches full alpha after about 0.2 s of that time.
            until = Time.unscaledTime +
                float.Parse(item[4], CultureInfo.InvariantCulture);
            fade = 0f;
        }

        private void Update()
        {
            if (group == null) return;
            // The target offset is the base Top plus a shift from SegUi, and the scale follows
            // SegPanele.Skala; both are re-applied only when they change noticeably.
            float y = Top + SegUi.Shift();
            float k = SegPanele.Skala;
            if (Mathf.Abs(card.localScale.x - k) > 0.001f) card.localScale = new Vector3(k, k, 1f);
            if (Mathf.Abs(y - placedY) > 0.5f)
            {
                placedY = y;
                EventUi.Place(card, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                    new Vector2(0f, -y), new Vector2(620f, Height));
            }
            // While idle, the card keeps fading towards zero at 4 per second, which takes about
            // 0.25 s from full alpha.
            if (until < 0f) { group.alpha = Mathf.MoveTowards(group.alpha, 0f, Time.unscaledDeltaTime * 4f); return; }
            if (Time.unscaledTime < until) group.alpha = Mathf.MoveTowards(group.alpha, 1f, Time.unscaledDeltaTime * 5f);
            else
            {
                group.alpha = Mathf.MoveTowards(group.alpha, 0f, Time.unscaledDeltaTime * 4f);
                // New text is swapped in only once alpha is at or below 0.01, so content never
                // changes while the card is visible.
                if (group.alpha <= 0.01f) Next();
            }
        }
    }
}
