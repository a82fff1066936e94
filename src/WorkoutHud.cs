/*
 * Shows the armed workout on the ride HUD and drives the trainer's ERG target from telemetry.
 * Zbuduj builds the panel and the no-ERG note, both hidden, and wires the buttons. The handlers
 * subscribed in Awake react to telemetry, ERG state and ride result. While WorkoutRun is active,
 * each telemetry message sends a new ERG target when its rounded value changes, redraws the panel,
 * and sends one finish once plan time reaches TotalSec. A result disarms the run and clears the
 * per-workout state, so the next workout starts fresh.
 */
using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Trening na HUD jazdy: krok, cel (W albo tempo) i następny krok, stan względem celu,
    /// intensywność, POMIŃ i napis TRENING BEZ ERG. Wysyła do mostka cel ERG, gdy się zmienia, a gdy
    /// trening dobiegnie końca, kończy jazdę.
    /// </summary>
    public class WorkoutHud : MonoBehaviour
    {
        public BridgeClient bridge;
        public GameObject panel;
        public GameObject noErgNote;
        public TMP_Text nameText, stepText, targetText, nextText, stateText, intensityText;

        /// <summary>
        /// Ride second of the latest telemetry message; the skip and intensity buttons redraw at
        /// this second because a click carries no time of its own.
        /// </summary>
        float ostatnieT;
        /// <summary>
        /// Last ERG target sent, rounded to whole units; -1 means nothing sent yet, so the first
        /// positive target always goes out. Schowaj resets it.
        /// </summary>
        int wyslanyCel = -1;
        /// <summary>
        /// Keeps SendFinish to one call per workout until Schowaj clears it.
        /// </summary>
        bool koniecWyslany;

        /// <summary>Panel u góry HUD (ukryty do pierwszej telemetrii treningu).</summary>
        public static WorkoutHud Zbuduj(GameObject hud, BridgeClient mostek)
        {
            WorkoutHud h = hud.AddComponent<WorkoutHud>();
            h.bridge = mostek;
            RectTransform p = EventUi.Card((RectTransform)hud.transform, "WorkoutPanel", EventUi.CardBg).rectTransform;
            // Anchored at top centre, 100 units below the top edge, 700×210.
            EventUi.Place(p, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -100f), new Vector2(700f, 210f));
            h.panel = p.gameObject;
            h.nameText = Napis(p, "Name", 24f, 20f, 18f, HudSkin.Text2);
            h.stepText = Napis(p, "Step", 24f, 20f, 18f, HudSkin.Muted, TextAlignmentOptions.TopRight);
            h.targetText = Napis(p, "Target", 24f, 48f, 44f, HudSkin.Lime);
            h.stateText = Napis(p, "State", 24f, 56f, 26f, HudSkin.TextHi, TextAlignmentOptions.TopRight);
            h.nextText = Napis(p, "Next", 24f, 106f, 20f, HudSkin.Text2);
            h.intensityText = Napis(p, "Intensity", 300f, 152f, 20f, HudSkin.TextHi);
            // Each click moves intensity by five percentage points; SetIntensity clamps the factor
            // to 0.5–1.5.
            Przycisk(p, "IntensityDown", "−", 24f, 52f, () => h.UiIntensity(-0.05f));
            Przycisk(p, "IntensityUp", "+", 86f, 52f, () => h.UiIntensity(0.05f));
            Przycisk(p, "SkipBtn", "POMIŃ", 540f, 136f, h.UiSkipStep);
            RectTransform nota = EventUi.Card((RectTransform)hud.transform, "NoErgNote", HudSkin.Blue).rectTransform;
            EventUi.Place(nota, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -320f), new Vector2(700f, 44f));
            EventUi.Text(nota, "Label", "TRENING BEZ ERG — TRZYMAJ CEL SAM", 22f, HudSkin.TextHi, UiRuntimeFonts.Bold, TextAlignmentOptions.Center);
            h.noErgNote = nota.gameObject;
            h.noErgNote.SetActive(false);
            h.panel.SetActive(false);
            return h;
        }

        static TMP_Text Napis(RectTransform p, string nazwa, float x, float y, float rozmiar, Color c, TextAlignmentOptions a = TextAlignmentOptions.TopLeft)
        {
            TMP_Text t = EventUi.Text(p, nazwa, "", rozmiar, c, UiRuntimeFonts.DisplaySemi, a);
            // Width 700 − 2x leaves the same margin on both sides of the 700-wide panel, e.g. x =
            // 24 gives 652; height is font size plus 8.
            EventUi.TopLeft(t.rectTransform, x, y, 700f - 2f * x, rozmiar + 8f);
            return t;
        }

        static void Przycisk(RectTransform p, string nazwa, string napis, float x, float szer, UnityEngine.Events.UnityAction akcja)
        {
            EventUi.TopLeft((RectTransform)EventUi.Button(p, nazwa, napis, EventUi.BtnStyle.Ghost, akcja, out _, 22f, 8f).transform, x, 146f, szer, 44f);
        }

        void Awake()
        {
            // The same three handlers are removed in OnDestroy.
            bridge.OnTelemetry += Telemetria;
            bridge.OnErgState += StanErg;
            bridge.OnResult += Wynik;
        }

        void OnDestroy()
        {
            bridge.OnTelemetry -= Telemetria;
            bridge.OnErgState -= StanErg;
            bridge.OnResult -= Wynik;
        }

        void Telemetria(BridgeMsg m)
        {
            // Telemetry is ignored unless a workout or FTP test is armed.
            if (!WorkoutRun.Active) return;
            ostatnieT = m.t;
            float cel = WorkoutRun.TargetAt(m.t);
            // A target of 0 means outside the plan, and then nothing is sent. Rounded values are
            // compared so a ramp only resends on a whole-unit change, e.g. 200.4 then 200.6 rounds
            // to 200 then 201 and sends.
            if (cel > 0f && Mathf.RoundToInt(cel) != wyslanyCel)
            {
                wyslanyCel = Mathf.RoundToInt(cel);
                bridge.SendErg(cel, WorkoutRun.Bieg);
            }
            // In a run, current pace is 1000/v, e.g. v = 4 gives 250 s/km (4:10); a speed of 0.1
            // or less gives 0, which Pokaz counts as on target.
            Pokaz(m.t, WorkoutRun.Bieg ? (m.v > 0.1f ? 1000f / m.v : 0f) : m.power3s);
            // During an FTP test no finish is sent here. Plan time includes skipped seconds, so
            // skipping past the last step also finishes the ride.
            if (!FtpTestRun.Active && !koniecWyslany && WorkoutRun.CzasTreningu(m.t) >= WorkoutRun.TotalSec)
            {
                koniecWyslany = true;
                bridge.SendFinish();
            }
        }

        void StanErg(BridgeMsg m)
        {
            if (WorkoutRun.Active) noErgNote.SetActive(!m.on);
        }

        void Wynik(BridgeMsg m)
        {
            if (!WorkoutRun.Active) return;
            // Schowaj follows so the sent target and the finish flag reset for the next workout.
            WorkoutRun.Rozbroj();
            Schowaj();
        }

        /// <summary>Stan w sekundzie jazdy t przy mocy (albo tempie biegu) teraz.</summary>
        void Pokaz(float t, float teraz)
        {
            panel.SetActive(true);
            bool bieg = WorkoutRun.Bieg;
            float cel = WorkoutRun.TargetAt(t);
            int krok = WorkoutRun.KrokW(t);
            nameText.text = (WorkoutRun.Name ?? "").ToUpperInvariant();
            // A step index of -1 means plan time is past the last step.
            stepText.text = krok >= 0 ? $"KROK {krok + 1}/{WorkoutRun.StepCount}" : "KONIEC";
            targetText.text = "CEL " + Cel(cel, bieg);
            // Tempo: mniej sekund na km = szybciej; odchyłka do 3 % (moc do 5 %) liczy się jako w celu.
            float r = cel > 0f && teraz > 0f ? teraz / cel : 1f;
            stateText.text = bieg ? (r < 0.97f ? "ZA SZYBKO" : r > 1.03f ? "ZA WOLNO" : "W TEMPIE")
                                  : (r < 0.95f ? "ZA SŁABO" : r > 1.05f ? "ZA MOCNO" : "W CELU");
            // Seconds left in the current step, rounded up, e.g. t1 = 300 at plan second 241.5
            // gives 59.
            int doKonca = krok >= 0 ? Mathf.CeilToInt(WorkoutRun.Kroki[krok].t1 - WorkoutRun.CzasTreningu(t)) : 0;
            // Target just after the step ends, in ride time. A value of 0 means the plan ends
            // there, so the countdown reads DO KOŃCA instead of showing the next target.
            float nastepny = WorkoutRun.TargetAt(t + doKonca + 0.01f);
            nextText.text = krok < 0 ? "" : nastepny > 0f
                ? $"ZA {WorkoutMath.FmtClock(doKonca)} → {Cel(nastepny, bieg)}"
                : $"DO KOŃCA {WorkoutMath.FmtClock(doKonca)}";
            intensityText.text = $"INTENSYWNOŚĆ {WorkoutRun.IntensityPct} %";
        }

        static string Cel(float cel, bool bieg) => bieg ? WorkoutMath.FmtPace(Mathf.RoundToInt(cel)) + " /km" : Mathf.RoundToInt(cel) + " W";

        void Schowaj()
        {
            panel.SetActive(false);
            noErgNote.SetActive(false);
            wyslanyCel = -1;
            koniecWyslany = false;
        }

        /// <summary>POMIŃ: przeskok do następnego kroku i nowy cel od razu.</summary>
        public void UiSkipStep()
        {
            WorkoutRun.Pomin(ostatnieT);
            // Current value 0 shows the state as on target until the next telemetry redraws it.
            if (panel.activeSelf) Pokaz(ostatnieT, 0f);
        }

        void UiIntensity(float zmiana)
        {
            // IntensityPct is a rounded percent, so 100 plus the +5 step gives a factor of 1.05.
            WorkoutRun.SetIntensity(WorkoutRun.IntensityPct / 100f + zmiana);
            if (panel.activeSelf) Pokaz(ostatnieT, 0f);
        }

        /// <summary>Podgląd stanu w sekundzie treningu tSec przy mocy watts i stanie ERG (do zrzutów).</summary>
        public void DebugPreview(float tSec, float watts, bool erg)
        {
            // tSec is plan time; subtracting Skipped gives the ride second that Pokaz converts
            // back.
            ostatnieT = tSec - WorkoutRun.Skipped;
            Pokaz(ostatnieT, watts);
            noErgNote.SetActive(!erg);
        }

        public void DebugNoErgNote()
        {
            noErgNote.SetActive(true);
        }
    }
}
