/*
 * Shows a start banner for the next timed segment and lets the player arm timing from its button,
 * Enter, Space or the gamepad's south button. Update reads live.Next every frame and builds the
 * canvas the first time the banner is wanted. It fades the banner with a CanvasGroup and places it
 * below the top bar, and lower still while the previous segment's toast is showing. The banner has
 * three states: a 1.4 s "START!" flash after the RaceStarted event, the rider already inside the
 * segment, and an approach showing distance and then a countdown. Pressing arms timing through
 * live.ArmNext and beeps only when that call returns true.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace GarvoRia
{
    /// Baner startu: typ odcinka + nazwa + rekord, wielki licznik "ZA 120 M", przycisk "START"
    /// i po starcie "TERAZ!".
    public class SegPrompt : MonoBehaviour
    {
        /// <summary>
        /// Update returns at once while this is unassigned.
        /// </summary>
        public SegmentLive live;

        /// <summary>
        /// W is the widest the card gets and H is its height, also used for the accent bar.
        /// </summary>
        public const float W = 660f;
        public const float H = 132f;

        Canvas canvas;
        RectTransform card;
        CanvasGroup group;
        UiSlantRect bar;
        TMP_Text eyebrow, title, facts, big, keyHint;
        Button btn;

        HudV3Controller hud;
        MainMenuController mainMenu;
        /// <summary>
        /// Last countdown digit shown, or -1 for none, so each beep fires once per digit change.
        /// </summary>
        int lastDigit = -1;
        /// <summary>
        /// Unscaled time when the "START!" flash ends; -1 means no flash is running.
        /// </summary>
        float flashUntil = -1f;
        /// <summary>
        /// Segment name and record line captured at race start, so the flash does not depend on
        /// live.Next.
        /// </summary>
        string flashName = "", flashFacts = "";

        /// Czy baner jest widoczny (SegRaceHud przesuwa się wtedy niżej).
        public bool Visible => group != null && group.alpha > 0.05f;

        /// <summary>
        /// The handler is added on enable and removed on disable, so a disabled banner gets no
        /// race-start events.
        /// </summary>
        void OnEnable() => SegmentLive.RaceStarted += OnRaceStarted;
        void OnDisable() => SegmentLive.RaceStarted -= OnRaceStarted;

        void OnRaceStarted(SegDto s)
        {
            flashUntil = Time.unscaledTime + 1.4f;
            flashName = s != null ? s.name : "";
            flashFacts = SegmentLive.RecordLine(s);
            EventUi.Beep(true);
        }

        /// Widoczny przycisk to to samo co ENTER/spacja/przycisk pada.
        public void Press()
        {
            if (live != null && live.ArmNext()) EventUi.Beep(false);
        }

        void Build()
        {
            // Sort order 33 + SortBoost puts this canvas above the race panel's 30 + SortBoost.
            canvas = EventUi.MakeCanvas("OdcinkiStartCanvas", 33 + SegToast.SortBoost, transform);

            card = EventUi.Rect("Karta", canvas.transform);
            group = card.gameObject.AddComponent<CanvasGroup>();
            // The card starts transparent; Update fades it in.
            group.alpha = 0f;

            EventUi.Stretch(EventUi.Card(card, "Bg", new Color(HudSkin.Navy2.r, HudSkin.Navy2.g, HudSkin.Navy2.b, 0.94f), 10f, true).rectTransform,
                0f, 0f, 0f, 0f);
            bar = EventUi.Card(card, "Bar", HudSkin.Lime, 10f, false);
            // An 8 px accent strip anchored to the card's bottom-left corner, offset 10 px and
            // full card height.
            EventUi.Place(bar.rectTransform, new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(10f, 0f), new Vector2(8f, H));

            eyebrow = EventUi.Ellipsis(EventUi.Text(card, "Eyebrow", "", 14f, HudSkin.Lime, UiRuntimeFonts.DisplaySemi));
            EventUi.TopLeft(eyebrow.rectTransform, 34f, 12f, 410f, 22f);
            eyebrow.characterSpacing = 1.5f;

            title = EventUi.Ellipsis(EventUi.Text(card, "Tytul", "", 34f, HudSkin.TextHi, UiRuntimeFonts.Display));
            EventUi.TopLeft(title.rectTransform, 34f, 34f, 410f, 48f);

            facts = EventUi.Ellipsis(EventUi.Text(card, "Fakty", "", 14f, HudSkin.Text2, UiRuntimeFonts.DisplaySemi));
            EventUi.TopLeft(facts.rectTransform, 34f, 90f, 420f, 22f);

            big = EventUi.Text(card, "Duzy", "", 46f, HudSkin.TextHi, UiRuntimeFonts.Display, TextAlignmentOptions.TopRight);
            EventUi.TopLeft(big.rectTransform, 428f, 2f, 210f, 56f);

            keyHint = EventUi.Text(card, "Klawisz", "", 11f, HudSkin.Muted, UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopRight);
            EventUi.TopLeft(keyHint.rectTransform, 428f, 57f, 210f, 14f);
            keyHint.characterSpacing = 1.2f;

            // The button calls the same Press method as the keyboard and gamepad path.
            btn = EventUi.Button(card, "Start", "START", EventUi.BtnStyle.Primary, Press, out _, 20f, 12f);
            EventUi.Place(btn.transform as RectTransform, new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(-22f, 12f), new Vector2(190f, 44f));
        }

        void Update()
        {
            if (live == null) return;
            SegmentLive.Approach a = live.Next;
            bool flash = Time.unscaledTime < flashUntil;
            // The banner is wanted while riding, with segments enabled, and either while an
            // approach has a segment or while the start flash runs.
            bool want = SegPace.RideOn(live, 1.2f) && SegmentLive.Enabled && ((a.on && a.seg != null) || flash);

            if (canvas == null)
            {
                // Nothing is built until the banner is wanted for the first time.
                if (!want) return;
                Build();
            }

            float dt = Time.unscaledDeltaTime;
            // Fade-in takes about 0.17 s and fade-out about 0.33 s. Raycasts are blocked only
            // while the banner is wanted, so a fading card takes no clicks.
            group.alpha = Mathf.MoveTowards(group.alpha, want ? 1f : 0f, dt * (want ? 6f : 3f));
            group.blocksRaycasts = want;
            // lastDigit is reset once the banner is fully hidden, so the next countdown beeps
            // again from its first digit.
            if (group.alpha <= 0.001f) { lastDigit = -1; return; }

            // Pod górnym paskiem; gdy widać toast poprzedniego odcinka — jeszcze niżej.
            float y = 230f + SegUi.Shift() + 14f + EventUi.SafeInsets().y;
            if (live.Toast.IsShowing) y += SegPanele.ToastH + 12f;
            var cs = EventUi.CanvasSize();
            // The width leaves a 16 px margin on each side, e.g. a 500 px canvas gives a 468 px
            // card.
            float availW = Mathf.Min(W, cs.x - 32f);
            EventUi.Place(card, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -y), new Vector2(availW, H));
            // Wspólna skala paneli odcinków.
            float _s = SegPanele.Skala;
            // The scale is assigned only when it differs by more than 0.001.
            if (Mathf.Abs(card.localScale.x - _s) > 0.001f)
                card.localScale = new Vector3(_s, _s, 1f);

            // During a fade-out, placement still updates but the text stays as last set.
            if (!want) return;

            if (flash)
            {
                // Tuż po starcie: krótki błysk "START!".
                eyebrow.text = "ODCINEK NA CZAS"; title.text = flashName; facts.text = flashFacts;
                big.text = "START!"; big.color = HudSkin.Lime; keyHint.text = "";
                bar.color = HudSkin.Lime;
                // The button is hidden during the flash, because timing has already started.
                if (btn.gameObject.activeSelf) btn.gameObject.SetActive(false);
                return;
            }

            // ENTER/spacja uzbrajają czas; zaznaczenie UI zdejmujemy, żeby klawisz
            // nie klikał innego przycisku.
            if (!a.armed && !OverlayOpen())
            {
                // Keyboard arming is skipped while timing is armed or while OverlayOpen reports a
                // menu or window.
                EventSystem es = EventSystem.current;
                if (es != null && es.currentSelectedGameObject != null) es.SetSelectedGameObject(null);
                if (KeyPressed()) Press();
            }

            SegDto s = a.seg;
            eyebrow.text = Odcinki.TypeLabel(s.type) + " · " + Odcinki.Facts(s);
            // On a lap segment, pass 0 adds nothing and pass 1 appends "2. OKR.".
            title.text = s.name + (s.type == "lap" && a.pass > 0 ? " · " + (a.pass + 1) + ". OKR." : "");

            Color big2 = a.armed ? HudSkin.Lime : HudSkin.TextHi;
            int digit = -1;
            if (a.started)
            {
                // Już na odcinku: na linii albo jeszcze chwila na start.
                bool onLine = Mathf.Abs(a.distM) < 2f;
                facts.text = onLine
                    ? "NA CZAS? KLIKNIJ START, ZANIM RUSZYSZ · " + SegmentLive.RecordLine(s)
                    : "JEDZIESZ JUŻ ODCINEK · START JESZCZE " + Mathf.Max(0, Mathf.RoundToInt(25f + a.distM)) + " M";
                big.text = onLine ? "NA LINII" : "TERAZ!";
                big2 = HudSkin.Lime;
            }
            else
            {
                facts.text = SegmentLive.RecordLine(s);
                // Ostatnie sekundy: odliczanie; wcześniej dystans do startu co 10 m.
                if (a.etaS <= 5.5f)
                {
                    // The countdown digit is clamped to 1..5: etaS 5.5 rounds up to 6 and becomes
                    // 5, while 0.3 or any negative value gives 1.
                    digit = Mathf.Clamp(Mathf.CeilToInt(a.etaS), 1, 5);
                    big.text = digit.ToString(CultureInfo.InvariantCulture);
                }
                else big.text = "ZA " + Mathf.Max(10, Mathf.RoundToInt(a.distM / 10f) * 10) + " M";
            }

            // Pik na 3, 2, 1, gdy czas jest uzbrojony.
            if (a.armed && digit != lastDigit && digit >= 1 && digit <= 3) EventUi.Beep(false);
            lastDigit = digit;

            big.color = big2;
            bar.color = a.armed ? HudSkin.Lime : HudSkin.Text2;
            // Start widać zawsze, gdy czas nie jest uzbrojony.
            bool showBtn = !a.armed;
            if (btn.gameObject.activeSelf != showBtn) btn.gameObject.SetActive(showBtn);
            keyHint.text = a.armed ? "CZAS OD LINII STARTU" : "ENTER · SPACJA";
            keyHint.color = a.armed ? HudSkin.Lime : HudSkin.Muted;
            // Uzbrojony: podpis schodzi niżej, pod licznik.
            EventUi.TopLeft(keyHint.rectTransform, 428f, a.armed ? 96f : 57f, 210f, 14f);
        }

        /// Otwarte menu albo okno — wtedy ENTER/spacja nie uzbrajają czasu.
        bool OverlayOpen()
        {
            // Static open flags are checked first; the HUD and main-menu lookups run only if none
            // of them is set.
            if (InfoModal.AnyOpen || EventBoardPanel.AnyOpen || SegmentsScreen.AnyOpen) return true;
            // Both scene lookups include inactive objects and run again only while the cached
            // reference is null.
            if (hud == null) hud = FindFirstObjectByType<HudV3Controller>(FindObjectsInactive.Include);
            if (hud != null && hud.menuPanel != null && hud.menuPanel.activeInHierarchy) return true;
            if (mainMenu == null) mainMenu = FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            return mainMenu != null && mainMenu.menuRoot != null && mainMenu.menuRoot.activeInHierarchy;
        }

        // ENTER, numeryczny ENTER, spacja albo dolny przycisk pada.
        static bool KeyPressed()
        {
            // Uses the Input System's per-frame press flags, so a held key arms only on the frame
            // it goes down.
            Keyboard k = Keyboard.current;
            if (k != null &&
                (k.enterKey.wasPressedThisFrame || k.numpadEnterKey.wasPressedThisFrame || k.spaceKey.wasPressedThisFrame))
                return true;
            Gamepad pad = Gamepad.current;
            return pad != null && pad.buttonSouth.wasPressedThisFrame;
        }
    }
}
