/*
 * Builds UI in code by creating GameObjects and attaching RectTransform, Image, UiSlantRect,
 * TextMeshPro, Button and ScrollRect components. Layout goes through Rect, Stretch, Place and
 * TopLeft, which all work in canvas units. Button, Restyle and Chip share their colouring through
 * Barwy and SetChip. Skala recomputes the scene canvas scale so CanvasSize and SafeInsets turn
 * screen pixels into canvas units. Beep lazily creates one shared AudioSource and two generated
 * tones, which later calls reuse.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Fabryka UI budowanego w kodzie: płótna, prostokąty, karty, teksty, przyciski, plakietki
    /// i przewijane kolumny. Rozmiary przychodzą już przeskalowane.
    /// </summary>
    public static class EventUi
    {
        public enum BtnStyle { Ghost, Link, Primary, Blue }

        /// <summary>
        /// Navy2's colour with alpha raised to 0.96.
        /// </summary>
        public static readonly Color CardBg = new Color(HudSkin.Navy2.r, HudSkin.Navy2.g, HudSkin.Navy2.b, 0.96f);

        /// <summary>
        /// Fully transparent, yet graphics in this colour still take raycasts when raycastTarget is
        /// on, so buttons and scroll views get clicks.
        /// </summary>
        static readonly Color Przezroczysty = new Color(0f, 0f, 0f, 0f);
        static AudioSource glosnik;
        static AudioClip beepStart, beepTik;

        /// <summary>Płótno nakładkowe jak płótna sceny (z GraphicRaycaster).</summary>
        public static Canvas MakeCanvas(string name, int sortOrder, Transform parent)
        {
            GameObject go = ScenaBazowa.Plotno(name, sortOrder);
            // worldPositionStays false keeps the canvas's local setup instead of adjusting it to
            // the new parent.
            go.transform.SetParent(parent, false);
            return go.GetComponent<Canvas>();
        }

        /// <summary>Pusty węzeł UI rozciągnięty na rodzica.</summary>
        public static RectTransform Rect(string name, Transform parent)
        {
            var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(parent, false);
            Stretch(rt, 0f, 0f, 0f, 0f);
            return rt;
        }

        public static void Stretch(RectTransform rt, float l, float t, float r, float b)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            // offsetMin takes left and bottom, offsetMax the negated right and top, so positive
            // values inset; Stretch(rt, 0, 100, 0, 0) leaves a 100-unit band free at the top.
            rt.offsetMin = new Vector2(l, b);
            rt.offsetMax = new Vector2(-r, -t);
        }

        public static void Place(RectTransform rt, Vector2 anchor, Vector2 pivot, Vector2 pos, Vector2 size)
        {
            // With both anchors on one point, sizeDelta is the absolute size and anchoredPosition
            // is measured from that point.
            rt.anchorMin = rt.anchorMax = anchor;
            rt.pivot = pivot;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
        }

        /// <summary>Lewy górny róg w (x, y) od lewego górnego rogu rodzica, y w dół.</summary>
        public static void TopLeft(RectTransform rt, float x, float y, float w, float h)
        {
            // y is negated because anchoredPosition grows upward; TopLeft(rt, 120, 300, 540, 260)
            // puts the top-left corner 120 right of and 300 below the parent's top-left.
            Place(rt, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(x, -y), new Vector2(w, h));
        }

        /// <summary>Skala płócien sceny, jak ją liczy CanvasScaler (dopasowanie 0.5).</summary>
        static float Skala()
        {
            float w = Mathf.Log(Screen.width / ScenaBazowa.Odniesienie.x, 2f);
            float h = Mathf.Log(Screen.height / ScenaBazowa.Odniesienie.y, 2f);
            // Averages the log2 width and height ratios; a screen twice the reference width at the
            // reference height gives w = 1, h = 0, Lerp 0.5, scale 2^0.5 ≈ 1.41.
            return Mathf.Pow(2f, Mathf.Lerp(w, h, 0.5f));
        }

        public static Vector2 CanvasSize()
        {
            return new Vector2(Screen.width, Screen.height) / Skala();
        }

        /// <summary>Marginesy bezpiecznego obszaru w j. canvasu: x lewy, y górny, z prawy, w dolny.</summary>
        public static Vector4 SafeInsets()
        {
            Rect s = UiCzytelnosc.SafeArea;
            float k = Skala();
            // The safe area's origin is the bottom-left, so the top inset is Screen.height minus
            // yMax and the bottom inset is yMin.
            return new Vector4(s.xMin / k, (Screen.height - s.yMax) / k, (Screen.width - s.xMax) / k, s.yMin / k);
        }

        /// <summary>
        /// A square screen counts as landscape.
        /// </summary>
        public static bool Portrait { get { return Screen.height > Screen.width; } }

        public static UiSlantRect Card(RectTransform parent, string name, Color c, float slant = 12f, bool raycast = true)
        {
            UiSlantRect g = Rect(name, parent).gameObject.AddComponent<UiSlantRect>();
            g.color = c;
            g.slant = slant;
            g.raycastTarget = raycast;
            return g;
        }

        public static Graphic Fill(Transform parent, string name, Color c, bool raycast = true)
        {
            Image g = Rect(name, parent).gameObject.AddComponent<Image>();
            g.color = c;
            g.raycastTarget = raycast;
            return g;
        }

        /// <summary>Etykieta TMP na całego rodzica; wrap = wiele linii; na telefonie większa.</summary>
        public static TMP_Text Text(RectTransform parent, string name, string text, float size, Color c, TMP_FontAsset font,
                                    TextAlignmentOptions align = TextAlignmentOptions.TopLeft, bool wrap = false)
        {
            TMP_Text t = Rect(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            // Callers pass base sizes; UiCzytelnosc.Boost enlarges them here.
            t.fontSize = size * UiCzytelnosc.Boost;
            t.color = c;
            t.font = font;
            t.alignment = align;
            t.textWrappingMode = wrap ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
            // Labels take no raycasts, so clicks fall through to the button graphic behind them.
            t.raycastTarget = false;
            return t;
        }

        /// <summary>Jedna linia ucinana wielokropkiem.</summary>
        public static TMP_Text Ellipsis(TMP_Text t)
        {
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.overflowMode = TextOverflowModes.Ellipsis;
            return t;
        }

        /// <summary>Przycisk na skośnym tle z UiButtonFx; napis na środku.</summary>
        public static Button Button(RectTransform parent, string name, string label, BtnStyle style, UnityAction onClick,
                                    out TMP_Text labelText, float fontSize, float slant)
        {
            // The background starts transparent; Barwy gives it the style colour below.
            UiSlantRect bg = Card(parent, name, Przezroczysty, slant, true);
            GameObject go = bg.gameObject;
            labelText = Text(bg.rectTransform, "Label", label, fontSize, HudSkin.TextHi, UiRuntimeFonts.DisplaySemi,
                             TextAlignmentOptions.Center);
            Button b = go.AddComponent<Button>();
            b.targetGraphic = bg;
            // No built-in transition: UiButtonFx gets the background as its tint.
            b.transition = Selectable.Transition.None;
            if (onClick != null) b.onClick.AddListener(onClick);
            Barwy(b, style, true);
            UiButtonFx fx = go.AddComponent<UiButtonFx>();
            fx.tint = bg;
            return b;
        }

        /// <summary>Nowy styl i dostępność przycisku (UiButtonFx bierze nowe tło za bazowe).</summary>
        public static void Restyle(Button b, BtnStyle style, bool interactable)
        {
            Barwy(b, style, interactable);
            UiButtonFx fx = b.GetComponent<UiButtonFx>();
            if (fx != null) fx.RebaseTint();
        }

        static void Barwy(Button b, BtnStyle style, bool interactable)
        {
            Color bg, fg;
            switch (style)
            {
                case BtnStyle.Primary: bg = HudSkin.Lime; fg = HudSkin.Ink; break;
                case BtnStyle.Blue: bg = HudSkin.Blue; fg = HudSkin.TextHi; break;
                case BtnStyle.Link: bg = Przezroczysty; fg = HudSkin.Lime; break;
                // Ghost and any unlisted style get white at 8 % alpha.
                default: bg = new Color(1f, 1f, 1f, 0.08f); fg = HudSkin.TextHi; break;
            }
            // Nieaktywny: 40 % krycia.
            float a = interactable ? 1f : 0.4f;
            b.interactable = interactable;
            // Alpha is multiplied, not replaced, so a disabled Primary keeps Lime's colour at 0.4
            // of its alpha.
            b.targetGraphic.color = new Color(bg.r, bg.g, bg.b, bg.a * a);
            // includeInactive true finds the label even when it is hidden.
            TMP_Text t = b.GetComponentInChildren<TMP_Text>(true);
            if (t != null) t.color = new Color(fg.r, fg.g, fg.b, fg.a * a);
        }

        /// <summary>Plakietka dopasowana szerokością do tekstu (sizeDelta.x), z tekstem jako dzieckiem.</summary>
        public static RectTransform Chip(RectTransform parent, string name, string text, Color bg, Color fg, float height, float fontSize)
        {
            RectTransform rt = Card(parent, name, bg, 0f, false).rectTransform;
            // Width starts at 0; SetChip sets it from the text.
            rt.sizeDelta = new Vector2(0f, height);
            Text(rt, "T", text, fontSize, fg, UiRuntimeFonts.Bold, TextAlignmentOptions.Center);
            SetChip(rt, text, bg, fg);
            return rt;
        }

        public static void SetChip(RectTransform chip, string text, Color bg, Color fg)
        {
            chip.GetComponent<Graphic>().color = bg;
            TMP_Text t = chip.GetComponentInChildren<TMP_Text>(true);
            t.text = text;
            t.color = fg;
            // Bez metryk glifów znak ma 0.6 rozmiaru czcionki; margines = wysokość plakietki.
            chip.sizeDelta = new Vector2(t.GetParsedText().Length * t.fontSize * 0.6f + chip.sizeDelta.y, chip.sizeDelta.y);
        }

        public static void Show(Component c, bool on)
        {
            // Skips null and calls SetActive only when the state really changes.
            if (c != null && c.gameObject.activeSelf != on) c.gameObject.SetActive(on);
        }

        /// <summary>Przewijana kolumna (od top w dół); zwraca treść, której wysokość ustawia wywołujący.</summary>
        public static RectTransform ScrollColumn(RectTransform parent, string name, float top, out ScrollRect scroll)
        {
            RectTransform view = Rect(name, parent);
            // The view fills the parent below the top inset.
            Stretch(view, 0f, top, 0f, 0f);
            // Przezroczyste tło łapie kółko myszy między wierszami.
            view.gameObject.AddComponent<Image>().color = Przezroczysty;
            // Rows outside the view are clipped.
            view.gameObject.AddComponent<RectMask2D>();
            RectTransform content = Rect("Content", view);
            Place(content, new Vector2(0f, 1f), new Vector2(0f, 1f), Vector2.zero, Vector2.zero);
            // Anchors (0,1)-(1,1) pin the content to the top and stretch it to the view's width;
            // its height stays 0 until the caller sets sizeDelta.y.
            content.anchorMax = Vector2.one;
            scroll = view.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = view;
            scroll.content = content;
            scroll.horizontal = false;
            // Step per mouse-wheel notch.
            scroll.scrollSensitivity = 30f;
            return content;
        }

        /// <summary>Krótki sygnał: start (wyższy i dłuższy) albo tyknięcie odliczania.</summary>
        public static void Beep(bool start)
        {
            // Unity's null check also recreates the speaker if its GameObject was destroyed.
            if (glosnik == null)
            {
                glosnik = new GameObject("EventUiBeep").AddComponent<AudioSource>();
                beepStart = Ton("BeepStart", 1320f, 0.35f);
                beepTik = Ton("BeepTik", 880f, 0.12f);
            }
            // Plays at 0.8 volume; overlapping beeps mix instead of cutting each other.
            glosnik.PlayOneShot(start ? beepStart : beepTik, 0.8f);
        }

        static AudioClip Ton(string name, float hz, float sec)
        {
            const int Rate = 44100;
            // 0.35 s gives 15435 samples, 0.12 s gives 5292.
            int n = (int)(Rate * sec);
            var d = new float[n];
            // Sinus z liniowym wygaszeniem (bez trzasku na końcu).
            for (int i = 0; i < n; i++) d[i] = Mathf.Sin(2f * Mathf.PI * hz * i / Rate) * (1f - (float)i / n);
            // One channel, not streamed; the samples are copied in with SetData.
            AudioClip c = AudioClip.Create(name, n, 1, Rate, false);
            c.SetData(d, 0);
            return c;
        }
    }
}
