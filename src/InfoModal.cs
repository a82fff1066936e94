/*
 * Builds modal windows at runtime, each on its own canvas, and tracks them in a static stack so
 * the newest is on top. Show lays out a card with a kicker, title, body and up to three buttons,
 * and sizes the card from an estimated body line count. A button click removes its window from the
 * stack, destroys it, then runs its action and opens its address. Closing without a button goes
 * through Okno.Anuluj, which also fires onClose. CloseAll destroys every window without any
 * callbacks.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace GarvoRia
{
    /// <summary>Okno modalne: nadtytuł, tytuł, treść i do trzech przycisków; okna układają się w stos.</summary>
    public static class InfoModal
    {
        /// <summary>
        /// The card is 760 wide with 48-pixel margins on each side, which leaves Wn = 664 for text
        /// and buttons.
        /// </summary>
        const float W = 760f, Wn = W - 96f;
        static readonly List<GameObject> stos = new List<GameObject>();

        public static bool AnyOpen
        {
            // Destroyed windows compare equal to null in Unity, so pruning them first keeps
            // windows destroyed elsewhere out of the count.
            get { stos.RemoveAll(o => o == null); return stos.Count > 0; }
        }

        /// <summary>
        /// Przycisk zamyka okno, woła swoją akcję i otwiera swój adres (null = brak). onClose: zamknięcie
        /// bez przycisku (tło, Escape, czas); autoCloseSec &gt; 0 zamyka po czasie; closable: krzyżyk;
        /// stackButtons: przyciski w kolumnie.
        /// </summary>
        public static void Show(string title, string body, string kicker, UnityAction onClose,
                                string btn1, UnityAction on1, string url1, string btn2, UnityAction on2, string url2,
                                float autoCloseSec, bool closeOnBackdrop, string btn3, UnityAction on3,
                                bool closable, bool stackButtons)
        {
            // Sorting order starts at 90 and rises with stack depth, so each new window draws
            // above the earlier ones.
            GameObject go = EventUi.MakeCanvas("InfoModal", 90 + stos.Count, null).gameObject;
            Okno okno = go.AddComponent<Okno>();
            okno.onClose = onClose;
            // -1 turns the timer off, because Okno.Update only acts on a positive deadline.
            okno.zamknijO = autoCloseSec > 0f ? Time.unscaledTime + autoCloseSec : -1f;
            stos.Add(go);
            RectTransform root = (RectTransform)go.transform;
            UnityEngine.UI.Graphic tlo = EventUi.Fill(root, "Tlo", new Color(0f, 0f, 0f, 0.62f));
            if (closeOnBackdrop) tlo.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(okno.Anuluj);

            var przyciski = new List<(string napis, UnityAction akcja, string url)>();
            if (!string.IsNullOrEmpty(btn1)) przyciski.Add((btn1, on1, url1));
            if (!string.IsNullOrEmpty(btn2)) przyciski.Add((btn2, on2, url2));
            if (!string.IsNullOrEmpty(btn3)) przyciski.Add((btn3, on3, null));
            // Bez metryk glifów linia treści mieści około Wn / 9.5 znaku.
            int linie = 0;
            // Each newline-separated paragraph takes at least one line. For example, a
            // 150-character paragraph gives ceil(150 × 9.5 / 664) = ceil(2.15) = 3 lines.
            foreach (string akapit in (body ?? "").Split('\n')) linie += Mathf.Max(1, Mathf.CeilToInt(akapit.Length * 9.5f / Wn));
            float y = string.IsNullOrEmpty(kicker) ? 48f : 78f, yp = y + 88f + linie * 27f;
            // Example with a kicker, 3 body lines and buttons side by side: y = 78, yp = 78 + 88 +
            // 81 = 247, and h = 247 + 62 + 36 = 345.
            float h = yp + (stackButtons ? przyciski.Count : 1) * 62f + 36f;

            RectTransform karta = EventUi.Card(root, "Karta", EventUi.CardBg, 14f, true).rectTransform;
            EventUi.Place(karta, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(W, h));
            EventUi.TopLeft(EventUi.Text(karta, "Nadtytul", kicker ?? "", 15f, HudSkin.Lime, UiRuntimeFonts.DisplaySemi).rectTransform, 48f, 44f, Wn, 24f);
            EventUi.TopLeft(EventUi.Text(karta, "Tytul", title, 32f, HudSkin.TextHi, UiRuntimeFonts.Display).rectTransform, 48f, y, Wn, 48f);
            EventUi.TopLeft(EventUi.Text(karta, "Tresc", body, 19f, HudSkin.Text2, UiRuntimeFonts.Body, TextAlignmentOptions.TopLeft, true).rectTransform,
                            48f, y + 64f, Wn, linie * 27f);
            if (closable)
                EventUi.TopLeft((RectTransform)EventUi.Button(karta, "Zamknij", "✕", EventUi.BtnStyle.Link, okno.Anuluj, out _, 22f, 0f).transform, W - 64f, 16f, 48f, 48f);
            // Buttons side by side share Wn with 16-pixel gaps, so two buttons get (664 + 16) / 2
            // − 16 = 324 each.
            float bw = stackButtons ? Wn : (Wn + 16f) / Mathf.Max(1, przyciski.Count) - 16f;
            for (int i = 0; i < przyciski.Count; i++)
            {
                // Copying the tuple into a local gives each closure its own button's label, action
                // and address.
                var p = przyciski[i];
                UnityAction klik = () =>
                {
                    // The window leaves the stack before the action runs, so an action that opens
                    // another modal gets a sorting order based on the reduced stack.
                    Zamknij(go);
                    p.akcja?.Invoke();
                    if (!string.IsNullOrEmpty(p.url)) Application.OpenURL(p.url);
                };
                var rt = (RectTransform)EventUi.Button(karta, "Btn" + (i + 1), p.napis, i == 0 ? EventUi.BtnStyle.Primary : EventUi.BtnStyle.Ghost,
                                                       klik, out _, 18f, 12f).transform;
                EventUi.TopLeft(rt, 48f + (stackButtons ? 0f : i * (bw + 16f)), yp + (stackButtons ? i * 62f : 0f), bw, 50f);
            }
        }

        /// <summary>Zamyka wszystkie okna (bez onClose).</summary>
        public static void CloseAll()
        {
            foreach (GameObject o in stos) Object.Destroy(o);
            stos.Clear();
        }

        /// <summary>Zamyka najwyższe okno jak Escape (z onClose); false, gdy żadne nie jest otwarte.</summary>
        internal static bool CloseTop()
        {
            if (!AnyOpen) return false;
            stos[stos.Count - 1].GetComponent<Okno>().Anuluj();
            return true;
        }

        static void Zamknij(GameObject go)
        {
            stos.Remove(go);
            Object.Destroy(go);
        }

        /// <summary>Jedno okno: akcja zamknięcia bez przycisku i czas samozamknięcia.</summary>
        class Okno : MonoBehaviour
        {
            internal UnityAction onClose;
            internal float zamknijO;

            internal void Anuluj()
            {
                Zamknij(gameObject);
                onClose?.Invoke();
            }

            void Update()
            {
                if (zamknijO > 0f && Time.unscaledTime >= zamknijO) Anuluj();
            }
        }
    }
}
