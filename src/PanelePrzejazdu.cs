/*
 * Builds the ride HUD's panels entirely in code on the HUD canvas. Zbuduj adds the HudV3Controller
 * with its top bars, the free-ride panel and the FTP result overlay; Radio is a separate entry
 * point. Every builder creates objects through the private helpers Prostokat, Wiersz, Pole, Obraz
 * and Tekst, then stores the resulting Image, TMP_Text, Button and GameObject references in the
 * component's public fields. Nakladki, WolnaJazda and Radio keep the target object inactive while
 * the component is added and wired and switch it on afterwards. Wiersz and Pole return unparented
 * rects that Tekst or an explicit SetParent attaches.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Panele jazdy na HudCanvas budowane w kodzie: panel wolnej jazdy (FreeRidePanelHud) i wynik
    /// testu FTP (FtpResultPanel), każdy z widokami, które wiąże albo szuka po nazwie.
    /// </summary>
    public static class PanelePrzejazdu
    {
        /// <summary>Odstęp wierszy panelu wolnej jazdy; wiersze są zakotwiczone u góry i idą w dół.</summary>
        const float Krok = 52f;
        /// <summary>
        /// Number of split rows; it sizes the four parallel split arrays filled in WolnaJazda.
        /// </summary>
        const int WierszeMiedzyczasow = 5;
        /// <summary>
        /// Dark panel background at 85% opacity.
        /// </summary>
        static readonly Color Tlo = new Color(0.05f, 0.07f, 0.10f, 0.85f);
        /// <summary>
        /// White at 6% alpha, a faint lightening used behind rows and as the close button colour.
        /// </summary>
        static readonly Color TloWiersza = new Color(1f, 1f, 1f, 0.06f);
        static readonly Color Etykieta = new Color(0.73f, 0.75f, 0.78f, 1f);
        static readonly Color Akcent = HudSkin.Lime;

        public static HudV3Controller Zbuduj(GameObject hudCanvas, BridgeClient mostek, CameraRig kamera)
        {
            // Nakladki runs first because it switches the whole canvas off and on; panels built
            // before it would go through an extra OnDisable/OnEnable cycle.
            HudV3Controller hud = Nakladki(hudCanvas, mostek, kamera);
            WolnaJazda(hudCanvas.transform, mostek);
            WynikFtp(hudCanvas, mostek);
            return hud;
        }

        /// <summary>
        /// HUD jazdy na płótnie z paskami oczekiwania i pauzy u góry ekranu oraz nazwy trybu kamery
        /// pod nimi. Płótno jest na chwilę wyłączone, żeby HUD przy OnEnable miał już mostek i kamerę.
        /// </summary>
        public static HudV3Controller Nakladki(GameObject hudCanvas, BridgeClient mostek, CameraRig kamera)
        {
            // While the canvas is inactive, AddComponent defers both Awake and OnEnable of the new
            // component until reactivation.
            hudCanvas.SetActive(false);
            HudV3Controller hud = hudCanvas.AddComponent<HudV3Controller>();
            hud.bridge = mostek;
            hud.waitingOverlay = Pasek("WaitingOverlay", hudCanvas.transform, "CZEKAM NA TRENAŻER");
            hud.pauseOverlay = Pasek("PauseOverlay", hudCanvas.transform, "PAUZA");
            // After building, the waiting bar stays visible and the pause bar is hidden; both sit
            // on the same spot.
            hud.pauseOverlay.SetActive(false);
            hud.cameraRig = kamera;
            hud.cameraModeLabel = Pasek("CameraModeLabel", hudCanvas.transform, "");
            ((RectTransform)hud.cameraModeLabel.transform).anchoredPosition = new Vector2(0f, -96f);
            hud.cameraModeLabel.SetActive(false);
            hudCanvas.SetActive(true);
            return hud;
        }

        static GameObject Pasek(string nazwa, Transform hud, string napis)
        {
            // A 520×64 bar hanging from the top centre, 24 px below the edge.
            RectTransform r = Prostokat(nazwa, hud, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -24f), new Vector2(520f, 64f));
            // raycastTarget is off on the bar and its label so they do not block clicks on UI
            // underneath.
            Obraz(r, Tlo).raycastTarget = false;
            Tekst("Label", r, Pole(0f, 1f), napis, 28f, Akcent, TextAlignmentOptions.Center).raycastTarget = false;
            return r.gameObject;
        }

        /// <summary>
        /// Panel wolnej jazdy w lewym dolnym rogu. Komponent dochodzi do nieaktywnego obiektu, żeby
        /// przy OnEnable miał już mostek i wiersze (z nich klonuje wiersz przewyższenia).
        /// </summary>
        public static FreeRidePanelHud WolnaJazda(Transform hud, BridgeClient mostek)
        {
            // The 460×600 panel sits in the bottom-left corner, 24 px from both edges.
            RectTransform panel = Prostokat("FreeRidePanel", hud, new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(24f, 24f), new Vector2(460f, 600f));
            panel.gameObject.SetActive(false);
            Obraz(panel, Tlo);
            Tekst("Title", panel, Wiersz(-12f, 30f), "WOLNA JAZDA", 26f, Color.white, TextAlignmentOptions.Left);
            TMP_Text podtytul = Tekst("Subtitle", panel, Wiersz(-44f, 24f), "", 20f, Etykieta, TextAlignmentOptions.Left);

            RectTransform pasek = Wiersz(-76f, 10f);
            // Wiersz returns an unparented rect, so rows built without Tekst are parented here by
            // hand.
            pasek.SetParent(panel, false);
            pasek.name = "ProgressBg";
            Obraz(pasek, TloWiersza);
            // The fill stretches over the whole ProgressBg; as a horizontal Filled image its
            // visible width follows fillAmount from 0 to 1, starting empty.
            Image wypelnienie = Obraz(Prostokat("ProgressFill", pasek, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero), Akcent);
            wypelnienie.type = Image.Type.Filled;
            wypelnienie.fillMethod = Image.FillMethod.Horizontal;
            wypelnienie.fillAmount = 0f;
            // ProgressPct uses the same row as the title but right-aligned, so the percentage sits
            // on the title line.
            TMP_Text procent = Tekst("ProgressPct", panel, Wiersz(-12f, 30f), "0%", 22f, Akcent, TextAlignmentOptions.Right);

            FreeRidePanelHud h = panel.gameObject.AddComponent<FreeRidePanelHud>();
            h.bridge = mostek;
            h.subtitle = podtytul;
            h.progressFill = wypelnienie;
            h.progressPct = procent;
            // y moves down by Krok before each later call, so the stat rows sit at −100, −152,
            // −204 and −256 and the split header at −308.
            float y = -100f;
            h.totalTimeText = Statystyka(panel, "TotalBg", "TotalL", "Total", "CZAS CAŁKOWITY", y);
            h.avgPwrText = Statystyka(panel, "AvgPwrBg", "AvgPwrL", "AvgPwr", "ŚR. MOC", y -= Krok);
            h.distText = Statystyka(panel, "DistBg", "DistL", "Dist", "DYSTANS", y -= Krok);
            h.avgSpdText = Statystyka(panel, "AvgSpdBg", "AvgSpdL", "AvgSpd", "ŚR. PRĘDKOŚĆ", y -= Krok);
            Tekst("SplitsL", panel, Wiersz(y -= Krok, 28f), "MIĘDZYCZASY", 18f, Etykieta, TextAlignmentOptions.Left);

            // The four arrays share one index per split row.
            h.splitRows = new GameObject[WierszeMiedzyczasow];
            h.splitKm = new TMP_Text[WierszeMiedzyczasow];
            h.splitSpd = new TMP_Text[WierszeMiedzyczasow];
            h.splitPwr = new TMP_Text[WierszeMiedzyczasow];
            // The first split row starts at −340, and each 32 px row steps 36 px down, so the
            // fifth ends at −516, inside the 600 px panel.
            y -= 32f;
            for (int i = 0; i < WierszeMiedzyczasow; i++, y -= 36f)
            {
                RectTransform w = Wiersz(y, 32f);
                w.SetParent(panel, false);
                w.name = "Split" + (i + 1);
                h.splitRows[i] = w.gameObject;
                h.splitKm[i] = Tekst("Km", w, Pole(0f, 0.3f), "", 20f, Etykieta, TextAlignmentOptions.Left);
                h.splitSpd[i] = Tekst("Spd", w, Pole(0.3f, 0.65f), "", 20f, Color.white, TextAlignmentOptions.Right);
                h.splitPwr[i] = Tekst("Pwr", w, Pole(0.65f, 1f), "", 20f, Color.white, TextAlignmentOptions.Right);
                // Split rows start hidden.
                w.gameObject.SetActive(false);
            }
            panel.gameObject.SetActive(true);
            return h;
        }

        /// <summary>
        /// Wynik testu FTP: komponent na samym HudCanvas, nakładka `panel` (ukryta na starcie) z kartą
        /// UiCutRect, tekstami i przyciskami USTAW JAKO NOWE FTP i ZAMKNIJ.
        /// </summary>
        public static FtpResultPanel WynikFtp(GameObject hudCanvas, BridgeClient mostek)
        {
            // This component goes on the canvas itself, while the overlay that opens and closes is
            // the separate `panel` object.
            FtpResultPanel f = hudCanvas.AddComponent<FtpResultPanel>();
            f.bridge = mostek;
            // A full-screen stretch with 60% black dims the HUD behind; as a default raycast
            // target, the Image also catches clicks meant for it.
            RectTransform nakladka = Prostokat("FtpResult", hudCanvas.transform, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            Obraz(nakladka, new Color(0f, 0f, 0f, 0.6f));
            f.panel = nakladka.gameObject;

            // The 760×520 card is centred. Its rows stack from the top: the big FTP value spans
            // −108 to −204 and the delta row ends at −314, above the buttons.
            RectTransform karta = Prostokat("Card", nakladka, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(760f, 520f));
            karta.gameObject.AddComponent<UiCutRect>().color = Tlo;
            Tekst("Title", karta, Wiersz(-24f, 36f), "WYNIK TESTU FTP", 30f, Color.white, TextAlignmentOptions.Center);
            Tekst("FtpLabel", karta, Wiersz(-76f, 28f), "TWOJE FTP", 20f, Etykieta, TextAlignmentOptions.Center);
            // "—" is the placeholder until a result is written in.
            f.ftpBig = Tekst("FtpBig", karta, Wiersz(-108f, 96f), "—", 84f, Akcent, TextAlignmentOptions.Center);
            f.subText = Tekst("Sub", karta, Wiersz(-214f, 28f), "", 18f, Color.white, TextAlignmentOptions.Center);
            f.altText = Tekst("Alt", karta, Wiersz(-250f, 28f), "", 18f, Etykieta, TextAlignmentOptions.Center);
            f.deltaText = Tekst("Delta", karta, Wiersz(-286f, 28f), "", 18f, Color.white, TextAlignmentOptions.Center);

            // At x ±150 with 280 px width the buttons span −290…−10 and 10…290, leaving a 20 px
            // gap. The apply label is kept in applyLabel; the close label is discarded.
            f.applyBtn = Przycisk("ApplyBtn", karta, -150f, Akcent, "USTAW JAKO NOWE FTP", Color.black, out f.applyLabel);
            f.applyBtn.onClick.AddListener(f.UiApply);
            Przycisk("CloseBtn", karta, 150f, TloWiersza, "ZAMKNIJ", Color.white, out _).onClick.AddListener(f.UiClose);
            // Hiding the overlay also hides the card and everything on it.
            nakladka.gameObject.SetActive(false);
            return f;
        }

        /// <summary>
        /// Radio w prawym dolnym rogu HUD: przycisk RADIO (jego tło dostaje znacznik 18+), suwak
        /// głośności z wartością i podpowiedź nad nimi. RideRadio ze źródłem dźwięku stoi na własnym
        /// obiekcie poza HUD, żeby wyciszać się także wtedy, gdy HUD jest schowany (menu).
        /// </summary>
        public static RideRadio Radio(GameObject hudCanvas, MainMenuController menu)
        {
            Transform hud = hudCanvas.transform;
            // The radio object is created at the scene root, inactive, so RideRadio's Awake and
            // OnEnable run only after all fields below are set.
            var go = new GameObject("RideRadio", typeof(AudioSource));
            go.SetActive(false);
            RideRadio radio = go.AddComponent<RideRadio>();
            radio.menu = menu;
            radio.source = go.GetComponent<AudioSource>();
            Vector2 rog = new Vector2(1f, 0f);
            // A 170×56 button in the bottom-right corner, 24 px from both edges.
            RectTransform p = Prostokat("RadioBtn", hud, rog, rog, rog, new Vector2(-24f, 24f), new Vector2(170f, 56f));
            radio.btnBg = Obraz(p, Tlo);
            Button b = p.gameObject.AddComponent<Button>();
            // Using btnBg as targetGraphic lets the Button tint the same image RideRadio keeps in
            // btnBg.
            b.targetGraphic = radio.btnBg;
            b.onClick.AddListener(radio.UiToggle);
            radio.btnText = Tekst("Label", p, Pole(0f, 1f), "RADIO", 24f, Color.white, TextAlignmentOptions.Center);
            radio.btnText.raycastTarget = false;
            // With the pivot in the corner, the volume bar spans x −430…−210 and y 42…62 from the
            // bottom-right.
            RectTransform s = Prostokat("RadioVol", hud, rog, rog, rog, new Vector2(-210f, 42f), new Vector2(220f, 20f));
            Obraz(s, TloWiersza);
            radio.slider = s.gameObject.AddComponent<Slider>();
            // Tekst takes a rect already made by Prostokat, then renames it and parents it again.
            // The value text spans x −530…−440, left of the slider.
            radio.valueText = Tekst("RadioVal", hud, Prostokat("", hud, rog, rog, rog, new Vector2(-440f, 36f), new Vector2(90f, 32f)), "", 20f, Etykieta, TextAlignmentOptions.Right);
            // The 640×32 info line spans y 92…124, above the 24…80 button.
            radio.infoText = Tekst("RadioInfo", hud, Prostokat("", hud, rog, rog, rog, new Vector2(-24f, 92f), new Vector2(640f, 32f)), "", 20f, Akcent, TextAlignmentOptions.Right);
            go.SetActive(true);
            return radio;
        }

        /// <summary>Wiersz statystyki: tło, podpis po lewej, wartość po prawej.</summary>
        static TMP_Text Statystyka(RectTransform panel, string tlo, string podpis, string wartosc, string etykieta, float y)
        {
            // Rows are Krok − 6 = 46 px tall, leaving 6 px between rows; the label takes the left
            // half and the value the right.
            RectTransform w = Wiersz(y, Krok - 6f);
            w.SetParent(panel, false);
            w.name = tlo;
            Obraz(w, TloWiersza);
            Tekst(podpis, w, Pole(0f, 0.5f), etykieta, 18f, Etykieta, TextAlignmentOptions.Left);
            // The value starts empty for the panel component to fill.
            return Tekst(wartosc, w, Pole(0.5f, 1f), "", 26f, Color.white, TextAlignmentOptions.Right);
        }

        /// <summary>Przycisk u dołu karty, przesunięty o x od środka, z podpisem Label.</summary>
        static Button Przycisk(string nazwa, RectTransform karta, float x, Color kolor, string napis, Color kolorNapisu, out TMP_Text podpis)
        {
            // Bottom-centre anchored, 32 px above the card's bottom edge, 280×64, shifted sideways
            // by x.
            RectTransform r = Prostokat(nazwa, karta, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(x, 32f), new Vector2(280f, 64f));
            Button b = r.gameObject.AddComponent<Button>();
            // The Button tints its own background Image.
            b.targetGraphic = Obraz(r, kolor);
            podpis = Tekst("Label", r, Pole(0f, 1f), napis, 22f, kolorNapisu, TextAlignmentOptions.Center);
            podpis.raycastTarget = false;
            return b;
        }

        /// <summary>Wiersz na całą szerokość rodzica (z marginesem 16), zakotwiczony u góry na wysokości y.</summary>
        static RectTransform Wiersz(float y, float wysokosc)
        {
            // The row is created without a parent; the caller must parent it with
            // worldPositionStays false so the anchors keep their meaning.
            RectTransform r = new GameObject("Row", typeof(RectTransform)).transform as RectTransform;
            r.anchorMin = new Vector2(0f, 1f);
            r.anchorMax = new Vector2(1f, 1f);
            r.pivot = new Vector2(0.5f, 1f);
            r.anchoredPosition = new Vector2(0f, y);
            // With anchors stretched across the width, −32 makes the row 32 px narrower than its
            // parent, so in the 460 px panel a row is 428 px wide. The top pivot makes y the
            // distance from the parent's top edge.
            r.sizeDelta = new Vector2(-32f, wysokosc);
            return r;
        }

        /// <summary>Pole od x0 do x1 szerokości rodzica, na całą jego wysokość, z marginesem 12.</summary>
        static RectTransform Pole(float x0, float x1)
        {
            RectTransform r = new GameObject("Field", typeof(RectTransform)).transform as RectTransform;
            r.anchorMin = new Vector2(x0, 0f);
            r.anchorMax = new Vector2(x1, 1f);
            // Insets of 12 px on each side: Pole(0.3f, 0.65f) in a 428 px row spans 140.4 to 266.2
            // px.
            r.offsetMin = new Vector2(12f, 0f);
            r.offsetMax = new Vector2(-12f, 0f);
            return r;
        }

        static RectTransform Prostokat(string nazwa, Transform rodzic, Vector2 kotwicaMin, Vector2 kotwicaMax, Vector2 pivot, Vector2 pozycja, Vector2 rozmiar)
        {
            RectTransform r = new GameObject(nazwa, typeof(RectTransform)).transform as RectTransform;
            // Parented before the anchors are set, with worldPositionStays false, so the anchored
            // values apply directly in the parent's space.
            r.SetParent(rodzic, false);
            r.anchorMin = kotwicaMin;
            r.anchorMax = kotwicaMax;
            r.pivot = pivot;
            r.anchoredPosition = pozycja;
            r.sizeDelta = rozmiar;
            return r;
        }

        static Image Obraz(RectTransform r, Color kolor)
        {
            // The returned Image is reused by callers as a Button's targetGraphic or as a fill
            // bar.
            Image i = r.gameObject.AddComponent<Image>();
            i.color = kolor;
            return i;
        }

        /// <summary>Tekst na prostokącie r (nazwanym i podpiętym pod rodzica).</summary>
        static TMP_Text Tekst(string nazwa, Transform rodzic, RectTransform r, string tekst, float rozmiar, Color kolor, TextAlignmentOptions wyrownanie)
        {
            // Renaming replaces the generic "Row" or "Field" names from Wiersz and Pole.
            r.name = nazwa;
            r.SetParent(rodzic, false);
            TextMeshProUGUI t = r.gameObject.AddComponent<TextMeshProUGUI>();
            t.text = tekst;
            t.fontSize = rozmiar;
            t.color = kolor;
            t.alignment = wyrownanie;
            // With wrapping off, long text stays on one line instead of breaking into the row
            // below.
            t.textWrappingMode = TextWrappingModes.NoWrap;
            return t;
        }
    }
}
