using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Menu główne na MenuCanvas i przełącznik menu/HUD: panele czujników, konta, opcji, profilu,
    /// treningów i lista urządzeń Bluetooth z mostka. Opcje zmieniają rozdzielczość i jakość grafiki.
    /// </summary>
    public class MainMenuController : MonoBehaviour
    {
        public GameObject menuRoot;
        public GameObject hudCanvas;
        public GameObject sensorsPanel;
        public GameObject accountPanel;
        public GameObject optionsPanel;
        public GameObject profilePanel;
        public GameObject workoutsPanel;
        public GameObject btListPanel;
        /// <summary>Treść przewijanej listy urządzeń: wiersz = Button, TMP_Text i dziecko "Act".</summary>
        public RectTransform btListRoot;
        public CameraRig cameraRig;
        /// <summary>Licznik klatek na HUD.</summary>
        public TMP_Text fpsCounter;
        public BridgeClient bridge;
        public GameObject routeBrowser;

        float fpsCzas;
        int fpsKlatki;
        TMP_Text btStatus, opcjeOpis, czujnikiOpis, statystyki;
        /// <summary>Ostatnia pokazana wiadomość devices i nazwa urządzenia, z którym mostek się łączy.</summary>
        BridgeMsg czujnikiZ;
        string laczone;

        void Start()
        {
            if (PlayerPrefs.HasKey(DyscyplinaStart.Klucz)) DyscyplinaGry.UstawTymczasowo((Dyscyplina)PlayerPrefs.GetInt(DyscyplinaStart.Klucz));
            bridge.OnBtList += ListaBt;
            (string, UnityAction)[] pozycje =
            {
                ("JAZDA SWOBODNA", UiFreeRide), ("TRASY", () => { ZamknijPanele(); routeBrowser.SetActive(true); }),
                ("TRENINGI", UiToggleWorkouts), ("PROFIL", UiToggleProfile), ("CZUJNIKI", () => Przelacz(sensorsPanel)),
                ("OPCJE", UiToggleOptions), ("DYSCYPLINA", () => DyscyplinaStart.Pokaz(this, false)),
                ("OPCJE JAZDY", () => RideOptionsScreen.Open(this)), ("WYJŚCIE", () => Application.Quit(0)),
            };
            for (int i = 0; i < pozycje.Length; i++)
                Przycisk((RectTransform)menuRoot.transform, "Btn" + i, pozycje[i].Item1, pozycje[i].Item2, 120f, 200f + i * 84f, 460f);
            Przycisk(Karta(sensorsPanel), "Paruj", "SZUKAJ TRENAŻERA", UiPairTrainer, 48f, 120f, 460f);
            czujnikiOpis = Opis(Karta(sensorsPanel));
            EventUi.TopLeft(czujnikiOpis.rectTransform, 48f, 220f, 1000f, 300f);
            Czujniki(new BridgeMsg());
            btStatus = Opis(Karta(btListPanel));
            Przycisk(Karta(btListPanel), "Anuluj", "ANULUJ SKANOWANIE", UiBtCancel, 692f, 660f, 360f);
            opcjeOpis = Opis(Karta(optionsPanel));
            List<Vector2Int> res = ResOptions();
            for (int i = 0; i < res.Count; i++)
            {
                int k = i;
                Przycisk(Karta(optionsPanel), "Res" + i, res[i].x + "×" + res[i].y, () => { Rozdzielczosc(k); Odswiez(); }, 48f + i * 260f, 200f, 240f);
            }
            for (int i = 0; i < QualitySettings.names.Length; i++)
            {
                int k = i;
                Przycisk(Karta(optionsPanel), "Jakosc" + i, QualitySettings.names[i].ToUpperInvariant(), () => { ApplyQualityChip(k); Odswiez(); }, 48f + i * 340f, 320f, 320f);
            }
            statystyki = EventUi.Text((RectTransform)menuRoot.transform, "Statystyki", "", 22f, HudSkin.Text2, UiRuntimeFonts.Body);
            EventUi.TopLeft(statystyki.rectTransform, 700f, 200f, 1000f, 700f);
            RideLog.Changed += Statystyki;
            DyscyplinaGry.Changed += Statystyki;
            Statystyki();
        }

        void OnDestroy()
        {
            bridge.OnBtList -= ListaBt;
            RideLog.Changed -= Statystyki;
            DyscyplinaGry.Changed -= Statystyki;
        }

        /// <summary>Statystyki konta z RideLog dla bieżącej dyscypliny: XP, dystans tygodnia i ostatnie przejazdy; bez logowania pusto.</summary>
        void Statystyki()
        {
            if (!RideLog.Loaded) return;
            string t = "XP " + RideLog.Xp + " · TEN TYDZIEŃ " + RouteEntry.Km(RideLog.WeekDistM / 1000f) + " KM";
            foreach (RideLog.Jazda j in RideLog.Recent())
                t += "\n" + j.name + " · " + RouteEntry.Km(j.km) + " KM · " + WorkoutMath.FmtClock(j.sec) + " · "
                     + (DyscyplinaGry.Bieganie ? WorkoutMath.FmtPace(j.pace) + " /KM" : Mathf.RoundToInt(j.avgW) + " W");
            statystyki.text = t;
        }

        void Update()
        {
            if (bridge.Devices != czujnikiZ) Czujniki(czujnikiZ = bridge.Devices);
            // The count is refreshed twice a second from the frames of that half-second.
            fpsKlatki++;
            fpsCzas += Time.unscaledDeltaTime;
            if (fpsCzas < 0.5f || fpsCounter == null) return;
            fpsCounter.text = Mathf.RoundToInt(fpsKlatki / fpsCzas) + " FPS";
            fpsKlatki = 0;
            fpsCzas = 0f;
        }

        /// <summary>JAZDA SWOBODNA: bez logowania, od razu HUD jazdy zamiast menu; kolejne wywołanie nic nie psuje.</summary>
        public void UiFreeRide()
        {
            FindFirstObjectByType<LoginGate>(FindObjectsInactive.Include).loginRoot.SetActive(false);
            ZamknijPanele();
            menuRoot.SetActive(false);
            hudCanvas.SetActive(true);
        }

        /// <summary>Jazda z uzbrojonym treningiem (albo testem FTP): HUD jak w jeździe swobodnej, a mostek zaczyna jazdę od zera.</summary>
        public void UiStartWorkoutRide()
        {
            if (!WorkoutRun.Active) return;
            UiFreeRide();
            bridge.SendRideStart();
        }

        /// <summary>Powrót z jazdy do menu; bez logowania wraca bramka.</summary>
        public void PokazMenu()
        {
            hudCanvas.GetComponent<HudV3Controller>().menuPanel.SetActive(false);
            hudCanvas.SetActive(false);
            menuRoot.SetActive(true);
            FindFirstObjectByType<LoginGate>(FindObjectsInactive.Include).PokazJesliZablokowana();
        }

        /// <summary>Skan trenażerów w mostku; wyniki przychodzą jako btlist.</summary>
        public void UiPairTrainer()
        {
            Wyczysc();
            btStatus.text = "Szukam trenażerów…";
            btListPanel.SetActive(true);
            bridge.SendBt("scan", "");
        }

        public void UiBtCancel()
        {
            bridge.SendBt("cancel", "");
            btListPanel.SetActive(false);
        }

        public void UiToggleOptions() { Przelacz(optionsPanel); Odswiez(); }
        public void UiToggleProfile() { Przelacz(profilePanel); }
        public void UiToggleWorkouts() { Przelacz(workoutsPanel); }

        /// <summary>Panele menu w kolejności od spodu; UiEscapeRouter zamyka najwyższy otwarty.</summary>
        internal GameObject[] Panele()
        {
            return new[] { routeBrowser, sensorsPanel, accountPanel, optionsPanel, profilePanel, workoutsPanel, btListPanel };
        }

        /// <summary>Lista z mostka otwiera panel listy: wiersz na urządzenie; „Pokaż wszystkie” prosi o pełną listę, reszta łączy.</summary>
        void ListaBt(BridgeMsg m)
        {
            Wyczysc();
            BridgeMsg.BtDevice[] lista = m.devices ?? new BridgeMsg.BtDevice[0];
            btStatus.text = lista.Length == 0 ? "Nie znaleziono urządzeń." : "Wybierz urządzenie:";
            btListPanel.SetActive(true);
            for (int i = 0; i < lista.Length; i++)
            {
                BridgeMsg.BtDevice d = lista[i];
                bool wszystkie = d.deviceId == "list:all";
                TMP_Text napis = null;
                Button w = Przycisk(btListRoot, "Wiersz" + i, d.deviceName, () =>
                {
                    if (wszystkie) { btStatus.text = "Szukam wszystkich urządzeń…"; bridge.SendBt("all", ""); return; }
                    napis.text = "ŁĄCZĘ · " + d.deviceName;
                    laczone = d.deviceName;
                    bridge.SendBt("connect", d.deviceId);
                }, 0f, i * 76f, 0f);
                RectTransform r = (RectTransform)w.transform;
                r.anchorMax = Vector2.one;
                napis = w.GetComponentInChildren<TMP_Text>(true);
                napis.alignment = TextAlignmentOptions.MidlineLeft;
                EventUi.Stretch(napis.rectTransform, 24f, 0f, 220f, 0f);
                TMP_Text akcja = EventUi.Text(r, "Act", wszystkie ? "POKAŻ" : "POŁĄCZ", 18f, HudSkin.Lime, UiRuntimeFonts.Bold, TextAlignmentOptions.MidlineRight);
                EventUi.Stretch(akcja.rectTransform, 0f, 0f, 24f, 0f);
            }
            btListRoot.sizeDelta = new Vector2(0f, lista.Length * 76f);
        }

        /// <summary>Panel czujników: nazwa i stan każdego urządzenia z wiadomości devices; sparowane urządzenie zamyka listę Bluetooth.</summary>
        void Czujniki(BridgeMsg m)
        {
            var wiersze = new List<string>();
            foreach ((string rodzaj, string stan, string nazwa) in new[] { ("TRENAŻER", m.trainerStatus, m.trainerName), ("BIEŻNIA", m.runStatus, m.runName),
                                                                          ("PULSOMETR", m.hrStatus, m.hrName), ("KADENCJA", m.cadenceStatus, null) })
                if (!string.IsNullOrEmpty(stan))
                    wiersze.Add(rodzaj + (string.IsNullOrEmpty(nazwa) ? "" : ": " + nazwa) + " · " + (stan == "connected" ? "połączony" : stan));
            czujnikiOpis.text = wiersze.Count > 0 ? string.Join("\n", wiersze) : "Brak połączonych urządzeń.";
            if (laczone == null || !(m.trainerStatus == "connected" && m.trainerName == laczone || m.runStatus == "connected" && m.runName == laczone)) return;
            laczone = null;
            btListPanel.SetActive(false);
        }

        void Wyczysc()
        {
            // Hidden at once, so the active rows are right before the end-of-frame destroy.
            foreach (Transform w in btListRoot)
            {
                w.gameObject.SetActive(false);
                Destroy(w.gameObject);
            }
        }

        void Przelacz(GameObject panel)
        {
            bool otworz = !panel.activeSelf;
            ZamknijPanele();
            panel.SetActive(otworz);
        }

        void ZamknijPanele()
        {
            foreach (GameObject p in Panele()) p.SetActive(false);
        }

        void Odswiez()
        {
            opcjeOpis.text = Screen.width + "×" + Screen.height + " · " + GraphicsSummary();
        }

        static void Rozdzielczosc(int i)
        {
            Vector2Int r = ResOptions()[i];
            Screen.SetResolution(r.x, r.y, i == 0 ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        /// <summary>Rozdzielczości: [0] natywna pełnoekranowa, potem mniejsze okna 16:9.</summary>
        public static List<Vector2Int> ResOptions()
        {
            Resolution n = Screen.currentResolution;
            var lista = new List<Vector2Int> { new Vector2Int(n.width, n.height) };
            foreach (int h in new[] { 1440, 1080, 900, 720 })
                if (h < n.height) lista.Add(new Vector2Int(h * 16 / 9, h));
            return lista;
        }

        /// <summary>Poziom jakości (0 niska … 2 wysoka) z dopasowaną skalą renderu URP.</summary>
        public static void ApplyQualityChip(int level)
        {
            QualitySettings.SetQualityLevel(level, true);
            if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urp)
                urp.renderScale = QualitySettings.GetQualityLevel() == 0 ? 0.8f : 1f;
        }

        /// <summary>Stały zestaw do pomiarów: najwyższa jakość, bez vSync, pełna skala renderu.</summary>
        public static void ApplyBenchmarkGraphics()
        {
            ApplyQualityChip(QualitySettings.names.Length - 1);
            QualitySettings.vSyncCount = 0;
        }

        /// <summary>Ustawienia grafiki w jednej linii.</summary>
        public static string GraphicsSummary()
        {
            float skala = GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urp ? urp.renderScale : 1f;
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "jakość {0}, lodBias {1:0.##}, cienie {2:0} m, vSync {3}, skala renderu {4:0.##}, {5}",
                QualitySettings.names[QualitySettings.GetQualityLevel()], QualitySettings.lodBias, QualitySettings.shadowDistance,
                QualitySettings.vSyncCount, skala, Screen.fullScreenMode == FullScreenMode.Windowed ? "okno" : "pełny ekran");
        }

        static RectTransform Karta(GameObject panel) { return (RectTransform)panel.transform.Find("Karta"); }

        static TMP_Text Opis(RectTransform karta)
        {
            TMP_Text t = EventUi.Text(karta, "Opis", "", 20f, HudSkin.Text2, UiRuntimeFonts.Body, TextAlignmentOptions.TopLeft, true);
            EventUi.TopLeft(t.rectTransform, 48f, 120f, 1000f, 60f);
            return t;
        }

        static Button Przycisk(RectTransform rodzic, string nazwa, string napis, UnityAction akcja, float x, float y, float w)
        {
            Button b = EventUi.Button(rodzic, nazwa, napis, EventUi.BtnStyle.Ghost, akcja, out _, 22f, 12f);
            EventUi.TopLeft((RectTransform)b.transform, x, y, w, 68f);
            return b;
        }

        /// <summary>
        /// JEDŹ z ekranu opcji: menu znika, HUD jazdy, a RideStart wczytuje trasę i startuje jazdę z opcjami
        /// (punkt startu, boty, duszek, kilka tras; trudność, CdA i ERG dla mostka). Uzbrojony trening albo
        /// test FTP jedzie w tej jeździe.
        /// </summary>
        public void RideOptionsGo(RideOptsState o)
        {
            UiFreeRide();
            StartCoroutine(RideStart.Jedz(RideOpts.Clamp(o, RideOptions.Cfg), FindFirstObjectByType<RouteManager>(), bridge));
        }
    }
}
