/*
 * Shows the full-screen rankings overlay for one route's segments. Open stores the route and
 * rebuilds the canvas if the screen size changed since Build. It then shows a loading status,
 * clears old rows and asks the client for the route data. The callback renders only if the overlay
 * is still open for the same route. Current tracks the last opened instance, so other code can
 * test AnyOpen or call CloseCurrent; Close hides the canvas and clears Current only when it points
 * to this instance.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Rankingi odcinków trasy: tablice najszybszych przejazdów pobierane przez SegmentsClient.
    /// </summary>
    public class SegmentsScreen : MonoBehaviour
    {
        public SegmentsClient client;

        private Canvas canvas;
        private RectTransform card, rows;
        private TMP_Text eyebrow, title, status;
        private ScrollRect scroll;
        private string rid = "", rname = "";
        private int builtW, builtH;

        public static SegmentsScreen Current { get; private set; }
        /// <summary>
        /// True only when the current instance has a canvas and that canvas is active.
        /// </summary>
        public static bool AnyOpen => Current != null && Current.canvas != null && Current.canvas.gameObject.activeSelf;

        public static void CloseCurrent()
        {
            if (AnyOpen) Current.Close();
        }

        public void Open(string routeId, string routeName)
        {
            rid = routeId ?? "";
            // A null name falls back to the upper-cased route id.
            rname = routeName ?? rid.ToUpperInvariant();
            if (canvas != null)
            {
                // Rozmiar karty liczony w Build; po zmianie rozmiaru ekranu przebudowujemy.
                if (Screen.width != builtW || Screen.height != builtH)
                {
                    Destroy(canvas.gameObject);
                    canvas = null;
                }
            }
            if (canvas == null) Build();
            canvas.gameObject.SetActive(true);
            Current = this;
            title.text = rname;
            status.text = "Wczytuję odcinki…";
            // Rows from a previous route are cleared before the request returns, leaving only the
            // loading status visible.
            for (int i = rows.childCount - 1; i >= 0; i--) Destroy(rows.GetChild(i).gameObject);
            if (client != null)
                client.Route(rid, true, r =>
                {
                    // The callback is dropped if the screen was closed or rebuilt in the meantime.
                    // A result for a route other than the one now open is also dropped.
                    if (canvas == null || !canvas.gameObject.activeSelf || rid != routeId) return;
                    Render(r);
                });
        }

        public void Close()
        {
            if (canvas != null) canvas.gameObject.SetActive(false);
            // Clearing only our own reference keeps a different instance registered as Current.
            if (Current == this) Current = null;
        }

        private void Build()
        {
            builtW = Screen.width;
            builtH = Screen.height;
            // Uses a fixed sort order of 46, which is above the toast (31) and result card (38)
            // while SortBoost is 0.
            canvas = EventUi.MakeCanvas("OdcinkiCanvas", 46, transform);
            EventUi.Stretch(EventUi.Fill(canvas.transform, "Tlo", new Color(0f, 0f, 0f, 0.62f), true).rectTransform,
                0f, 0f, 0f, 0f);
            Vector2 cs = EventUi.CanvasSize();
            Vector4 s = EventUi.SafeInsets();
            // Example: a 1920×1080 canvas with no insets gives w = min(1280, 1856) = 1280 and h =
            // min(820, 1016) = 820.
            float w = Mathf.Min(1280f, cs.x - 64f - s.x - s.z);
            float h = Mathf.Min(820f, cs.y - 64f - s.y - s.w);
            card = EventUi.Rect("Karta", canvas.transform);
            EventUi.Place(card, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero,
                new Vector2(w, h));
            EventUi.Stretch(EventUi.Card(card, "Bg", EventUi.CardBg, 0f, true).rectTransform, 0f, 0f, 0f, 0f);
            EventUi.TopLeft(EventUi.Card(card, "Znacznik", HudSkin.Lime, 12f, false).rectTransform,
                40f, 38f, 30f, 12f);
            eyebrow = EventUi.Text(card, "Eyebrow", "RANKINGI ODCINKÓW", 15f, HudSkin.Lime,
                UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopLeft);
            EventUi.TopLeft(eyebrow.rectTransform, 82f, 30f, 600f, 24f);
            eyebrow.characterSpacing = 1.5f;
            title = EventUi.Ellipsis(EventUi.Text(card, "Tytul", "", 40f, HudSkin.TextHi, UiRuntimeFonts.Display,
                TextAlignmentOptions.TopLeft));
            EventUi.TopLeft(title.rectTransform, 40f, 62f, w - 260f, 56f);
            status = EventUi.Text(card, "Status", "", 15f, HudSkin.Text2, UiRuntimeFonts.Body,
                TextAlignmentOptions.TopLeft, true);
            EventUi.TopLeft(status.rectTransform, 40f, 124f, w - 80f, 44f);
            EventUi.Place((RectTransform)EventUi.Button(card, "Zamknij", "ZAMKNIJ", EventUi.BtnStyle.Ghost, Close,
                out _, 14f, 12f).transform, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-32f, -32f),
                new Vector2(170f, 46f));
            rows = EventUi.ScrollColumn(card, "Lista", 176f, out scroll);
            // Build leaves the canvas hidden; Open activates it.
            canvas.gameObject.SetActive(false);
        }

        private void Render(SegRouteResp r)
        {
            for (int i = rows.childCount - 1; i >= 0; i--) Destroy(rows.GetChild(i).gameObject);
            // A null response is treated as no connection; a response with no segments means the
            // route has none yet.
            if (r == null || r.segments == null || r.segments.Length == 0)
            {
                status.text = r == null
                    ? "Rankingi są niedostępne: brak połączenia z kontem Ligi. Zaloguj się w GarvoRia i sprawdź internet."
                    : "Ta trasa nie ma jeszcze odcinków.";
                return;
            }
            status.text = "Najszybszy przejazd każdego zawodnika z jazd na trenażerze. Odcinki liczą się same, gdy przed jazdą zostawisz WSZYSTKIE ODCINKI (OPCJE JAZDY). Średnią moc i W/kg widzisz tylko swoje."
                        + (r.logged ? "" : " Nazwiska i Twoje miejsce widać po zalogowaniu.");
            // Gdy rect karty nie zna jeszcze swojego rozmiaru, przyjmujemy 1200.
            float contentW = card.rect.width > 10f ? card.rect.width : 1200f;
            // Rows get the content width minus 48, in compact form below 900. The 24 horizontal
            // offset centres that 48 margin.
            SegRankRows.Render(rows, r, rname, contentW - 48f, contentW < 900f);
            rows.anchoredPosition = new Vector2(24f, rows.anchoredPosition.y);
        }
    }
}
