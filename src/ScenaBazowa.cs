/*
 * Builds the whole runtime scene from code: a camera, an EventSystem driven by the Input System UI
 * module, and overlay canvases sorted as menu 0, login gate 1, route browser 2 (override sorting)
 * and HUD 10. Zbuduj calls the builders in an order that later steps depend on. PrzegladarkaTras
 * finds the RouteManager and the MenuCanvas by lookup, and Menu finds the BridgeClient and the
 * inactive RouteBrowser the same way. Other parts receive the bridge, the route manager or the
 * canvases as arguments. Menu finishes by hiding the HUD, so the program opens in the menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Scena bazowa budowana w kodzie: kamera, EventSystem oraz płótna menu i HUD,
    /// które wypełniają kolejne części gry.
    /// </summary>
    public static class ScenaBazowa
    {
        /// <summary>Rozdzielczość odniesienia płócien UI.</summary>
        public static readonly Vector2 Odniesienie = new Vector2(1920f, 1080f);

        public static void Zbuduj()
        {
            var kamera = new GameObject("Main Camera", typeof(Camera));
            // The tag is what Camera.main looks for.
            kamera.tag = "MainCamera";
            new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
            GameObject menu = Plotno("MenuCanvas", 0);
            GameObject hud = Plotno("HudCanvas", 10);
            // The bridge comes first because Trasy hands it to the rider, and Trasy must run
            // before PrzegladarkaTras, which looks the RouteManager up instead of taking it as an
            // argument.
            BridgeClient mostek = Mostek();
            RouteManager trasy = Trasy(kamera, mostek);
            PrzegladarkaTras();
            trasy.hud = PanelePrzejazdu.Zbuduj(hud, mostek, trasy.cameraRig);
            // Menu runs after PrzegladarkaTras because it searches for the RouteBrowser, which
            // exists only from that step on.
            MainMenuController m = Menu(menu, hud, trasy);
            // Fills the profile panel that Menu has just created, so it cannot move above Menu.
            ProfileScreen.Zbuduj(m.profilePanel, mostek);
            PanelePrzejazdu.Radio(hud, m);
            RideReport.Zbuduj(hud, mostek);
            RiderProfilePopup.Zbuduj(hud);
            MinimapHud.Zbuduj(hud, trasy);
            GarageController.Zbuduj(menu.transform, (RectTransform)m.menuRoot.transform, trasy.rider.transform);
            WorkoutHud.Zbuduj(hud, mostek);
            FtpTestHud.Zbuduj(hud, mostek);
            WorkoutsScreen.Zbuduj(m, trasy);
            new GameObject("Odcinki").AddComponent<SegmentsBootstrap>();
            // Runs after RiderProfilePopup.Zbuduj, because the riders list reads a
            // RiderProfilePopup from the HUD object with GetComponent, which finds nothing unless
            // one is already there.
            Zawodnicy(trasy, hud, mostek);
        }

        /// <summary>
        /// Menu główne na MenuCanvas: korzeń menu, panele (ukryte), lista Bluetooth i Escape; bramka logowania
        /// na własnym płótnie nad menu; na HUD licznik klatek i menu pauzy. Program startuje w menu: HUD jest ukryty.
        /// </summary>
        public static MainMenuController Menu(GameObject menuCanvas, GameObject hud, RouteManager trasy)
        {
            // The controller sits on the menu canvas itself, so the Escape router and the panels
            // added below share that object.
            MainMenuController m = menuCanvas.AddComponent<MainMenuController>();
            RectTransform plotno = (RectTransform)menuCanvas.transform;
            m.hudCanvas = hud;
            m.cameraRig = trasy.cameraRig;
            m.bridge = Object.FindFirstObjectByType<BridgeClient>();
            // The search includes inactive objects because PrzegladarkaTras deactivates the
            // browser. A default search would return null, and .gameObject would then throw.
            m.routeBrowser = Object.FindFirstObjectByType<RouteBrowser>(FindObjectsInactive.Include).gameObject;
            m.menuRoot = EventUi.Fill(plotno, "MenuRoot", HudSkin.Navy).gameObject;
            // Later siblings draw on top, so index 0 puts the navy backdrop under the earlier
            // RouteBrowser child and under every panel added after it.
            m.menuRoot.transform.SetSiblingIndex(0);
            EventUi.TopLeft(EventUi.Text((RectTransform)m.menuRoot.transform, "Tytul", "GARVORIA", 64f, HudSkin.Lime,
                                         UiRuntimeFonts.Display).rectTransform, 120f, 90f, 900f, 80f);
            m.sensorsPanel = Panel(plotno, "SensorsPanel", "CZUJNIKI");
            m.accountPanel = Panel(plotno, "AccountPanel", "KONTO");
            m.optionsPanel = Panel(plotno, "OptionsPanel", "OPCJE");
            m.profilePanel = Panel(plotno, "ProfilePanel", "PROFIL");
            m.workoutsPanel = Panel(plotno, "WorkoutsPanel", "TRENINGI");
            m.btListPanel = Panel(plotno, "BtListPanel", "URZĄDZENIA BLUETOOTH");
            // The list goes inside the card that Panel names "Karta", and its scroll container is
            // then stretched to leave room for the title and the close button.
            m.btListRoot = EventUi.ScrollColumn((RectTransform)m.btListPanel.transform.Find("Karta"), "Lista", 180f, out _);
            EventUi.Stretch((RectTransform)m.btListRoot.parent, 48f, 180f, 48f, 120f);
            m.fpsCounter = EventUi.Text((RectTransform)hud.transform, "FpsCounter", "", 14f, HudSkin.Muted, UiRuntimeFonts.Bold,
                                        TMPro.TextAlignmentOptions.TopRight);
            // Anchored to the top-right corner of the HUD, 12 px in from the side and 8 px down.
            EventUi.Place(m.fpsCounter.rectTransform, Vector2.one, Vector2.one, new Vector2(-12f, -8f), new Vector2(160f, 22f));
            // Own canvas just above the menu (MenuCanvas 0, HUD 10): MenuCanvas opens only from the menu buttons under the gate.
            GameObject bramka = Plotno("LoginGate", 1);
            LoginGate gate = bramka.AddComponent<LoginGate>();
            gate.bridge = m.bridge;
            gate.menu = m;
            menuCanvas.AddComponent<UiEscapeRouter>().menu = m;
            MenuPauzy(hud.GetComponent<HudV3Controller>(), m);
            // The HUD is deactivated only after everything on it has been wired.
            hud.SetActive(false);
            return m;
        }

        /// <summary>Menu pauzy na HUD (Escape): wznów, opcje grafiki, koniec jazdy, menu główne.</summary>
        static void MenuPauzy(HudV3Controller hud, MainMenuController m)
        {
            hud.menuPanel = Panel((RectTransform)hud.transform, "PauseMenu", "PAUZA");
            RectTransform karta = (RectTransform)hud.menuPanel.transform.Find("Karta");
            (string, UnityEngine.Events.UnityAction)[] pozycje =
            {
                ("WZNÓW", hud.UiToggleMenu), ("OPCJE GRAFIKI", hud.UiGraphicsOptions),
                ("ZAKOŃCZ JAZDĘ", () => { m.bridge.SendAbort(); hud.UiToggleMenu(); }), ("MENU GŁÓWNE", m.PokazMenu),
            };
            // Buttons stack 90 px apart from 140 px below the card top; for example, the third
            // (i=2) sits at 320. Only the first uses the Primary style.
            for (int i = 0; i < pozycje.Length; i++)
                EventUi.TopLeft((RectTransform)EventUi.Button(karta, "Btn" + i, pozycje[i].Item1, i == 0 ? EventUi.BtnStyle.Primary : EventUi.BtnStyle.Ghost,
                                pozycje[i].Item2, out _, 24f, 12f).transform, 48f, 140f + i * 90f, 520f, 72f);
        }

        /// <summary>Ukryty panel: przyciemnione tło i karta "Karta" z tytułem i przyciskiem ZAMKNIJ.</summary>
        static GameObject Panel(RectTransform plotno, string nazwa, string tytul)
        {
            // The backdrop covers the whole canvas in 55 % black and is the object that gets shown
            // and hidden; the card is centred on it at 1100×760.
            RectTransform tlo = EventUi.Fill(plotno, nazwa, new Color(0f, 0f, 0f, 0.55f)).rectTransform;
            RectTransform karta = EventUi.Card(tlo, "Karta", EventUi.CardBg).rectTransform;
            EventUi.Place(karta, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1100f, 760f));
            EventUi.TopLeft(EventUi.Text(karta, "Tytul", tytul, 34f, HudSkin.TextHi, UiRuntimeFonts.Display).rectTransform,
                            48f, 40f, 760f, 48f);
            // The close button captures the backdrop, so each panel can hide itself without going
            // through the menu controller.
            EventUi.Place((RectTransform)EventUi.Button(karta, "Zamknij", "ZAMKNIJ", EventUi.BtnStyle.Ghost, () => tlo.gameObject.SetActive(false),
                          out _, 20f, 10f).transform, Vector2.one, Vector2.one, new Vector2(-40f, -32f), new Vector2(220f, 60f));
            // Callers find the card again by the name "Karta", so renaming it would break the
            // lookups in Menu and MenuPauzy.
            tlo.gameObject.SetActive(false);
            return tlo.gameObject;
        }

        /// <summary>
        /// Trasy: RouteManager z katalogiem, zawodnik z postacią, CameraRig na kamerze
        /// i wybór trasy zapamiętanej w PlayerPrefs (domyślnie pierwszej). Zawodnik słucha telemetrii mostka.
        /// </summary>
        public static RouteManager Trasy(GameObject kamera, BridgeClient mostek)
        {
            var riderGo = new GameObject("Rider");
            // The object stays inactive while components are added, so RiderController's Awake and
            // OnEnable run only on activation, after the bridge and the rider figure are in place.
            riderGo.SetActive(false);
            RiderController rider = riderGo.AddComponent<RiderController>();
            rider.bridge = mostek;
            PostacKolarza.Zbuduj(rider.transform);
            riderGo.SetActive(true);
            var go = new GameObject("RouteManager");
            RouteManager rm = go.AddComponent<RouteManager>();
            go.AddComponent<RouteCatalog>();
            rm.rider = rider;
            rm.cameraRig = kamera.AddComponent<CameraRig>();
            rm.npcs = new GameObject("NpcRiders").AddComponent<NpcRiders>();
            rm.npcs.routes = rm;
            // The saved index is clamped into the catalogue: a stored 7 with three routes selects
            // index 2.
            rm.Select(Mathf.Clamp(PlayerPrefs.GetInt(RouteManager.KluczTrasy, 0), 0, rm.routeIds.Length - 1));
            return rm;
        }

        /// <summary>Klient mostka; adres z flagi -garvoria-bridge (domyślnie ws://127.0.0.1:8765).</summary>
        public static BridgeClient Mostek()
        {
            return new GameObject("BridgeClient").AddComponent<BridgeClient>();
        }

        /// <summary>Przeglądarka tras na MenuCanvas, rysowana nad bramką logowania (ukryta do otwarcia z menu), i RouteGate na obiekcie
        /// RouteManager; pola bramki są ustawiane przed pierwszym zastosowaniem wyłączeń.</summary>
        static void PrzegladarkaTras()
        {
            // Depends on Trasy having created the RouteManager and its RouteCatalog.
            RouteManager trasy = Object.FindFirstObjectByType<RouteManager>();
            RouteCatalog katalog = trasy.GetComponent<RouteCatalog>();
            var go = new GameObject("RouteBrowser", typeof(RectTransform));
            RectTransform r = (RectTransform)go.transform;
            // GameObject.Find sees only active objects, which MenuCanvas still is here; passing
            // false keeps the local layout instead of the world position.
            r.SetParent(GameObject.Find("MenuCanvas").transform, false);
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.offsetMin = r.offsetMax = Vector2.zero;
            // Own sorting above the sign-in gate (LoginGate 1), so the browser draws and takes clicks over it.
            Canvas warstwa = go.AddComponent<Canvas>();
            warstwa.overrideSorting = true;
            warstwa.sortingOrder = 2;
            // A nested canvas with its own sorting needs its own raycaster to receive clicks.
            go.AddComponent<GraphicRaycaster>();
            RouteBrowser przegladarka = go.AddComponent<RouteBrowser>();
            go.AddComponent<RoutePresence>();
            przegladarka.catalog = katalog;
            // Deactivated before RouteGate is attached, so the browser starts hidden whatever the
            // gate does next.
            go.SetActive(false);
            RouteGate bramka = trasy.gameObject.AddComponent<RouteGate>();
            bramka.browser = przegladarka;
            bramka.catalog = katalog;
            bramka.routes = trasy;
            // Called only once the browser, catalogue and route manager are assigned.
            bramka.ZastosujPonownie();
        }

        /// <summary>
        /// Inni zawodnicy (RemoteRiders i ich lista na HUD), fotoradary i mgła na RouteManagerze, pokaz
        /// (replay wyłączony do otwarcia, efekt kadencji i router pokazu na zawodniku, widok na HUD) i panel DEV z -garvoria-dev.
        /// </summary>
        public static void Zawodnicy(RouteManager trasy, GameObject hud, BridgeClient mostek)
        {
            RiderController rider = trasy.rider;
            var go = new GameObject("RemoteRiders");
            // The same inactive-then-activate pattern as the rider, so RemoteRiders starts up with
            // its bridge and rider already set.
            go.SetActive(false);
            RemoteRiders inni = go.AddComponent<RemoteRiders>();
            inni.bridge = mostek;
            inni.rider = rider;
            go.SetActive(true);
            trasy.remotes = inni;

            RectTransform panel = EventUi.Rect("RidersList", hud.transform);
            // The height fits six 44 px rows plus 16 px of padding (6×44+16 = 280), anchored to
            // the top-right corner 400 px down.
            EventUi.Place(panel, Vector2.one, Vector2.one, new Vector2(-24f, -400f), new Vector2(360f, 6 * 44f + 16f));
            EventUi.Card(panel, "Tlo", EventUi.CardBg, 0f, false);
            RidersList lista = panel.gameObject.AddComponent<RidersList>();
            lista.remotes = inni;
            lista.rider = rider;
            lista.popup = hud.GetComponent<RiderProfilePopup>();
            lista.wiersze = new TMPro.TMP_Text[6];
            for (int i = 0; i < lista.wiersze.Length; i++)
            {
                // A per-iteration copy, so each lambda keeps its own row; capturing i directly
                // would give every button the value 6 after the loop.
                int w = i;
                Button b = EventUi.Button(panel, "Wiersz" + (i + 1), "", EventUi.BtnStyle.Ghost, () => lista.Klik(w), out lista.wiersze[i], 20f, 0f);
                EventUi.TopLeft((RectTransform)b.transform, 8f, 8f + 44f * i, 344f, 40f);
                lista.wiersze[i].alignment = TMPro.TextAlignmentOptions.Left;
            }

            trasy.gameObject.AddComponent<GarvoRiaMgla.Sledzenie>();
            GarvoRiaFotoradar radar = trasy.gameObject.AddComponent<GarvoRiaFotoradar>();
            radar.zdarzenie = Napis(hud, "FotoradarEvent", 180f);

            // The replay component is added switched off.
            rider.gameObject.AddComponent<TelemetryReplay>().enabled = false;
            rider.gameObject.AddComponent<PlayCadEffect>();
            ControllerRouter router = rider.gameObject.AddComponent<ControllerRouter>();
            router.rider = rider;
            router.widok = Napis(hud, "PokazDebug", 240f);

            // Everything below is created only with the dev flag; otherwise the method ends here.
            if (!GarvoRiaDev.IsDev) return;
            RectTransform gear = EventUi.Rect("GearPanel", hud.transform);
            EventUi.Place(gear, new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(-24f, 24f), new Vector2(380f, 112f));
            EventUi.Card(gear, "Tlo", EventUi.CardBg, 0f, false);
            DevDriveHud dev = hud.AddComponent<DevDriveHud>();
            dev.rider = rider;
            // Each click passes the opposite of the rider's current DevDrive state.
            Button t = EventUi.Button(gear, "DevDriveToggle", "", EventUi.BtnStyle.Ghost, () => dev.SetActive(!rider.DevDrive), out dev.toggleLabel, 20f, 0f);
            EventUi.TopLeft((RectTransform)t.transform, 8f, 8f, 220f, 44f);
            EventUi.TopLeft((RectTransform)EventUi.Button(gear, "DevMinus", "−10%", EventUi.BtnStyle.Blue, () => dev.Step(-10), out _, 20f, 0f).transform, 236f, 8f, 64f, 44f);
            EventUi.TopLeft((RectTransform)EventUi.Button(gear, "DevPlus", "+10%", EventUi.BtnStyle.Blue, () => dev.Step(10), out _, 20f, 0f).transform, 308f, 8f, 64f, 44f);
            dev.gazLabel = EventUi.Text(gear, "DevGaz", "", 20f, HudSkin.Lime, UiRuntimeFonts.DisplaySemi);
            EventUi.TopLeft(dev.gazLabel.rectTransform, 12f, 60f, 356f, 44f);
        }

        /// <summary>Napis HUD wyśrodkowany u góry, y px od górnej krawędzi; ukryty do pierwszego użycia.</summary>
        static TMPro.TMP_Text Napis(GameObject hud, string nazwa, float y)
        {
            TMPro.TMP_Text t = EventUi.Text((RectTransform)hud.transform, nazwa, "", 30f, HudSkin.Lime, UiRuntimeFonts.Display, TMPro.TextAlignmentOptions.Center);
            EventUi.Place(t.rectTransform, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -y), new Vector2(900f, 48f));
            // The label starts hidden and is returned for its owner to show.
            t.gameObject.SetActive(false);
            return t;
        }

        /// <summary>Płótno nakładkowe skalowane do rozdzielczości odniesienia.</summary>
        public static GameObject Plotno(string nazwa, int kolejnosc)
        {
            var go = new GameObject(nazwa, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            Canvas c = go.GetComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = kolejnosc;
            CanvasScaler s = go.GetComponent<CanvasScaler>();
            s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            s.referenceResolution = Odniesienie;
            // 0.5 blends width and height scaling in log space: on a 3840×1080 screen the ratios 2
            // and 1 give a scale of about 1.41.
            s.matchWidthOrHeight = 0.5f;
            return go;
        }
    }
}
