/*
 * Lays out a segment leaderboard as absolutely placed text labels stacked along a running y
 * offset. It writes a route header first, then for each segment a title row with its type and
 * facts, followed by its board or an empty-board note. At the end it sets the content height to
 * the total, so the scroll view can scroll the whole list.
 */
using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Wiersze rankingów odcinków: nagłówek odcinka, potem jego tablica (miejsce, zawodnik, czas, moja moc).</summary>
    public static class SegRankRows
    {
        /// <summary>
        /// Vertical steps: 44 for a segment title, 30 per board row, 18 between segments. A segment
        /// with three entries therefore takes 44+90+18 = 152.
        /// </summary>
        const float GlowaH = 44f, WierszH = 30f, Odstep = 18f;

        /// <summary>Rysuje tablice wszystkich odcinków r w parent (zawartość przewijanej kolumny) i ustawia jej wysokość.</summary>
        public static void Render(RectTransform parent, SegRouteResp r, string routeName, float width, bool compact)
        {
            float y = 0f;
            // The count shown includes null entries, which the loop below skips.
            Tekst(parent, "Trasa", (routeName ?? "").ToUpperInvariant() + " · ODCINKI: " + r.segments.Length, 13f, HudSkin.Muted, 0f, y, width, TextAlignmentOptions.TopLeft);
            y += 28f;
            foreach (SegDto s in r.segments)
            {
                if (s == null) continue;
                Tekst(parent, "Odcinek", s.name, 24f, HudSkin.TextHi, 0f, y, width * 0.55f, TextAlignmentOptions.TopLeft, UiRuntimeFonts.Display);
                Tekst(parent, "Fakty", Odcinki.TypeLabel(s.type) + " · " + Odcinki.Facts(s), 13f, HudSkin.Lime, width * 0.55f, y + 8f, width * 0.45f, TextAlignmentOptions.TopRight);
                y += GlowaH;
                if (s.board == null || s.board.Length == 0)
                {
                    Tekst(parent, "Pusto", "Nikt jeszcze nie przejechał tego odcinka.", 15f, HudSkin.Muted, 12f, y, width, TextAlignmentOptions.TopLeft);
                    y += WierszH;
                }
                else foreach (SegDto.Wpis w in s.board)
                    {
                        Color c = w.me ? HudSkin.Lime : HudSkin.TextHi;
                        // An empty name shows as ZAWODNIK even on my own row; my named row gets
                        // the TY prefix.
                        string kto = string.IsNullOrEmpty(w.name) ? "ZAWODNIK" : w.me ? "TY · " + Odcinki.ShortName(w.name) : Odcinki.ShortName(w.name);
                        Tekst(parent, "Miejsce", w.rank + ".", 16f, HudSkin.Text2, 12f, y, 50f, TextAlignmentOptions.TopLeft);
                        // Compact mode widens the name column to half and moves the time to 60 %.
                        // The wider layout keeps the last quarter for my power.
                        Tekst(parent, "Zawodnik", kto, 16f, c, 64f, y, width * (compact ? 0.5f : 0.4f), TextAlignmentOptions.TopLeft);
                        Tekst(parent, "Czas", Odcinki.Fmt(w.time_ms), 16f, c, width * (compact ? 0.6f : 0.5f), y, width * 0.2f, TextAlignmentOptions.TopRight);
                        // Power is shown only on my row, only when positive, and never in compact
                        // mode.
                        if (!compact && w.me && w.w > 0)
                            Tekst(parent, "Moc", w.w + " W", 16f, c, width * 0.75f, y, width * 0.25f, TextAlignmentOptions.TopRight);
                        y += WierszH;
                    }
                y += Odstep;
            }
            // Keeps the width and sets the height to the final offset.
            parent.sizeDelta = new Vector2(parent.sizeDelta.x, y);
        }

        static void Tekst(RectTransform parent, string name, string text, float size, Color c, float x, float y, float w, TextAlignmentOptions align, TMP_FontAsset font = null)
        {
            // Every label is truncated with an ellipsis, uses DisplaySemi unless a font is given,
            // and is 10 px taller than its font size.
            TMP_Text t = EventUi.Ellipsis(EventUi.Text(parent, name, text, size, c, font ?? UiRuntimeFonts.DisplaySemi, align));
            EventUi.TopLeft(t.rectTransform, x, y, w, size + 10f);
        }
    }
}
