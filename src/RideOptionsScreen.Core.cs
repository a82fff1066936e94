/*
 * Builds and refreshes the pre-ride options screen as one runtime canvas. Open creates a single
 * shared component. Otworz reads the saved RideOptsState from PlayerPrefs, or the defaults, and
 * clamps it to the config. It restores the multi-route list only when that list starts with the
 * selected route, asks for segments and the ghost list, then builds the canvas and calls Refresh.
 * Build picks one of four layouts from screen shape and platform, plus a scale u that every
 * design-unit size passes through S. Go writes the clamped state back under the same key and hands
 * it to the menu; WSTECZ only hides the canvas.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Ekran opcji jazdy przed startem (rdzeń): pola, układy, otwarcie z menu, podgląd i podpis,
    /// start, kilka tras, treningi, wiersze i kafle wariantów, JEDŹ / PRZYWRÓĆ DOMYŚLNE / WSTECZ.
    /// Wybór zostaje zapamiętany (PlayerPrefs liga.rideOpts) na następną jazdę.
    /// </summary>
    public partial class RideOptionsScreen : MonoBehaviour
    {
        /// <summary>
        /// Layout chosen in Build; it decides the scale, the preview size, row heights and whether
        /// categories are tiles with a bottom sheet (Pion).
        /// </summary>
        public enum Uklad { Komputer, Pion, Poziom, Laptop }

        /// <summary>Kafel wariantu; bez pick kafel tylko informuje.</summary>
        class Var
        {
            /// <summary>
            /// The key only names the tile's GameObject; the title and sub are the visible texts.
            /// </summary>
            public string key, title, sub;
            /// <summary>
            /// A tile with en false is drawn at 45 % alpha and does not react to clicks, even when
            /// it has a pick.
            /// </summary>
            public bool on, en = true;
            public Action pick;
        }

        /// <summary>
        /// Keeps the parts of one category tile, so LayoutKafle can recolour and move tiles without
        /// building them again.
        /// </summary>
        class KatBtn
        {
            public string id;
            public Button btn;
            public UiSlantRect bg;
            public RectTransform rt;
            public TMP_Text t, v;
        }

        /// <summary>
        /// PlayerPrefs key read in Otworz and written in Go; both sides store RideOptsState as
        /// JsonUtility JSON.
        /// </summary>
        const string Klucz = "liga.rideOpts";
        /// <summary>
        /// Sizes in design units; each passes through S (times u) before it reaches a
        /// RectTransform.
        /// </summary>
        const float KomGoW = 300f, KomDockGap = 10f, KomDockH = 107f, KomDockY = 835f, KafelCut = 24f;
        const float PionTop = 80f, PionStopka = 160f, KomTop = 84f, KomPodW = 1360f, KomPodH = 460f;
        const float KomHudX = 0f, KomHudY = 84f, KomHudW = 1360f, KomHudH = 740f, KomWarW = 456f, KomWarMaxH = 730f;
        const string NPanel = "Ta opcja wymaga nowszego panelu mostka. Zaktualizuj mostek, żeby ją włączyć.";
        const string CdaMail = "kontakt@trenazer.example";
        const string Remembered = "Zapamiętamy te opcje na następną jazdę.";
        const string RememberedPion = "Zapamiętamy na następną jazdę";

        static readonly Color KatBg = new Color(0.08f, 0.12f, 0.24f, 0.92f);
        static readonly Color Amber = new Color(1f, 0.72f, 0.18f, 1f);
        static readonly Color CapBg = new Color(0.05f, 0.08f, 0.17f, 0.85f);
        static readonly Color WarBg = new Color(0.06f, 0.09f, 0.19f, 0.94f);
        static readonly Color OverlayDark = new Color(0f, 0f, 0f, 0.6f);
        static readonly Color VarEdge = new Color(1f, 1f, 1f, 0.14f);
        static readonly Color VarFill = new Color(0.08f, 0.12f, 0.24f, 1f);
        /// <summary>
        /// Fill of the selected variant tile; unselected tiles use VarFill.
        /// </summary>
        static readonly Color VarFillOn = new Color(0.13f, 0.22f, 0.10f, 1f);

        /// <summary>
        /// KatIds and KatNames are parallel arrays, and BuildKafle reads KatNames[i] for KatIds[i],
        /// so both must keep the same length and order.
        /// </summary>
        static readonly string[] KatIds = { "trening", "start", "kilka", "erg", "segs", "bots", "solo", "diff", "biegi", "cda" };
        static readonly string[] KatNames = { "TRENING", "START NA TRASIE", "KILKA TRAS", "ERG", "ODCINKI", "BOTY", "SKUPIENIE",
                                              "ODCZUWANIE PODJAZDÓW", "REAKCJA NA BIEGI", "CdA" };
        static readonly Dictionary<string, Texture2D> miniWykresy = new Dictionary<string, Texture2D>();
        static Texture2D cienTex;
        static readonly CultureInfo Pl = CultureInfo.GetCultureInfo("pl-PL");

        /// <summary>Otwarty (albo ostatnio otwarty) ekran opcji.</summary>
        public static RideOptionsScreen Current { get; private set; }
        /// <summary>Zrzuty: 1 = panel mostka przyjmuje opcje, 0 = stary panel, -1 = wg mostka.</summary>
        public static int DebugPanel = -1;
        /// <summary>Zrzuty: lista treningów zamiast zapisanych.</summary>
        public static List<WorkoutDef> DebugTreningi;
        /// <summary>Zrzuty: konfiguracja opcji zamiast tej z Ligi.</summary>
        public static RideOptions.Konfig DebugCfg;

        Uklad uk;
        RectTransform frame;
        /// <summary>
        /// bw and bh are the frame size in design units and u the pixels per design unit; Build
        /// sets all three, and u starts at 1 before the first build.
        /// </summary>
        float bw, bh, u = 1f;
        Canvas canvas;
        MainMenuController menu;
        RouteManager rm;

        TMP_Text titleT, chipT, btnGoLabel, capH, capP, capP2, arkuszTytul;
        RectTransform chip, katArea, notch, warTlo, scrollContent, podRoot, warRoot, warContent, capBox, capPill, arkuszRoot, arkuszKarta;
        RectTransform startZnak, startChip;
        ScrollRect scroll;
        readonly List<KatBtn> kats = new List<KatBtn>();
        Button btnGo, btnDefaults;

        /// <summary>
        /// Working copy of the options; Otworz, Defaults and DebugSet replace it, and only Go saves
        /// it.
        /// </summary>
        RideOptsState st = new RideOptsState();
        /// <summary>
        /// kat is the open category; lastKat survives Hide, so the next opening returns to the same
        /// category.
        /// </summary>
        string kat = "", lastKat = "";
        bool kilkaOn;
        /// <summary>
        /// Extra routes after the current one, lowercase and without the current route; KilkaKlik
        /// keeps at most four, five routes in all.
        /// </summary>
        readonly List<string> kilkaLista = new List<string>();
        RideStartMode stMode;
        /// <summary>
        /// stM is the chosen start point in metres; lastM and lastAt come from RideStart.Ostatnia,
        /// and odliczanie is set only by DebugStart.
        /// </summary>
        float stM, lastM, odliczanie;
        string stSeg = "";
        bool lastOk;
        long lastAt;
        List<SegDto> segs = new List<SegDto>();
        /// <summary>
        /// Bumped on every change of the segment list, including the reset in Otworz.
        /// </summary>
        int segsVer;
        float varH;
        bool pelny, arkusz;
        /// <summary>
        /// Build and DebugSet empty sigVar and sigPod, so the next comparison against a fresh
        /// signature always differs.
        /// </summary>
        string pillTxt = "", sigVar = "", sigPod = "";
        /// <summary>
        /// Screen size and safe area at the time of the last Build.
        /// </summary>
        int builtW, builtH;
        Rect builtSafe;
        float nextTick;
        int wersjaKadrow;
        /// <summary>Przebieg trasy w podglądzie: punkty [0,1]² i prostokąt [px, y w górę], na który padają.</summary>
        Vector2[] podPts;
        Rect podMapa;

        /// <summary>
        /// The screenshot override wins over the live League config whenever it is set.
        /// </summary>
        RideOptions.Konfig Cfg => DebugCfg ?? RideOptions.Cfg;
        /// <summary>
        /// Falls back to a scene search that includes inactive objects; the search runs on every
        /// access while Instance is null.
        /// </summary>
        BridgeClient Bridge => BridgeClient.Instance != null ? BridgeClient.Instance : FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
        BridgeMsg Dev => Bridge != null ? Bridge.Devices : null;

        bool Ftp => FtpTestRun.Active;
        bool Workout => !Ftp && WorkoutRun.Active && WorkoutRun.Pending != null;
        bool StartShown => !Ftp;
        /// <summary>
        /// DebugPanel overrides the bridge: 1 forces support and 0 forces none; at -1 the bridge's
        /// device message must report rideOpts 1.
        /// </summary>
        bool PanelOk => DebugPanel >= 0 ? DebugPanel > 0 : Dev != null && Dev.rideOpts == 1;
        bool StartOk => PanelOk;
        bool KilkaOk => Bridge != null && Bridge.PanelKilka;
        bool ErgNo => Dev != null && Dev.trainerErg == "no";
        /// <summary>
        /// Erg only matters during a workout or FTP test; the FTP test forces erg on unless the
        /// trainer reports "no".
        /// </summary>
        bool ErgOn => (Workout || Ftp) && (st.Erg || Ftp) && !ErgNo;
        bool SegCdaOk => !CdaWybor || st.StandardCda;
        bool Cps => Dev != null && Dev.trainerKind == "CPS";
        bool ZSylwetki => RideOpts.Sylwetka;
        /// <summary>
        /// True only while the canvas exists and is active; Hide deactivates it but keeps it.
        /// </summary>
        internal bool AnyOpen => canvas != null && canvas.gameObject.activeSelf;
        string TwojeCda => Pl2(RideOpts.OwnCda);

        /// <summary>Otwiera opcje jazdy dla trasy wybranej w menu; opcje z ostatniej jazdy.</summary>
        public static void Open(MainMenuController menu)
        {
            // One component is made on first use and reused for every later opening.
            if (Current == null) Current = new GameObject("RideOptionsScreen").AddComponent<RideOptionsScreen>();
            Current.Otworz(menu);
        }

        void Otworz(MainMenuController m)
        {
            menu = m;
            rm = FindFirstObjectByType<RouteManager>();
            // The menu hosts the config download coroutine; the fetch itself is rate-limited.
            RideConfig.FetchIfStale(m);
            string zapis = PlayerPrefs.GetString(Klucz, "");
            // An empty saved string means defaults; saved or default, the state is clamped to the
            // current config before use.
            st = RideOpts.Clamp(zapis.Length > 0 ? JsonUtility.FromJson<RideOptsState>(zapis) : RideOptions.Defaults(), Cfg);
            string id = RouteId().ToLowerInvariant();
            kilkaLista.Clear();
            // Saved routes are reused only when the first one is the current route; example: saved
            // ["a","b","c"] with route "A" restores b and c, and with route "b" the list stays
            // empty.
            if (st.Trasy.Length > 1 && st.Trasy[0].ToLowerInvariant() == id)
                for (int i = 1; i < st.Trasy.Length; i++) kilkaLista.Add(st.Trasy[i].ToLowerInvariant());
            kilkaOn = kilkaLista.Count > 0;
            // The start mode is reset to Od_nowa on every opening rather than taken from the saved
            // state; only the last position is looked up.
            lastOk = RideStart.Ostatnia(RouteId(), out lastM, out lastAt);
            stMode = RideStartMode.Od_nowa;
            stM = 0f;
            stSeg = "";
            segs = new List<SegDto>();
            // Bumping the version at the reset marks the old segments as gone even if no reply
            // comes.
            segsVer++;
            var sc = FindFirstObjectByType<SegmentsClient>();
            if (sc != null && id.Length > 0)
                sc.Route(RouteId(), false, r =>
                {
                    // A reply that arrives after the player switched route is ignored by comparing
                    // against the id captured at the call.
                    if (r == null || r.segments == null || RouteId().ToLowerInvariant() != id) return;
                    segs = new List<SegDto>(r.segments);
                    // Sorting by start_m lets NextSeg's Find return the first segment at or after
                    // a point.
                    segs.Sort((a, b) => a.start_m.CompareTo(b.start_m));
                    segsVer++;
                });
            // The ghost list is requested only when ghosts are enabled and the loaded list belongs
            // to another route or is not Ready.
            if (Cfg.ro_ghost_on != 0 && (RideGhosts.Route != id || RideGhosts.State != RideGhosts.ListState.Ready))
                RideGhosts.RequestList(Bridge, id);
            kat = lastKat;
            arkusz = false;
            // Each opening destroys the old canvas and builds from scratch, so a changed screen
            // size or layout applies.
            if (canvas != null) Destroy(canvas.gameObject);
            canvas = null;
            Build();
            canvas.gameObject.SetActive(true);
            Refresh();
        }

        float S(float units) => units * u;

        /// <summary>Buduje płótno ekranu w układzie dobranym do ekranu; kategorie i podpisy od nowa.</summary>
        void Build()
        {
            canvas = EventUi.MakeCanvas("RideOptionsCanvas", 20, transform);
            builtW = Screen.width;
            builtH = Screen.height;
            builtSafe = UiCzytelnosc.SafeArea;
            Vector2 cs = EventUi.CanvasSize();
            Vector4 ins = EventUi.SafeInsets();
            // Portrait or phone gives Pion, any other mobile Poziom, and on desktop an aspect of
            // 1.7 or more gives Komputer; example: 1920×1080 (1.78) is Komputer, 1440×900 (1.6) is
            // Laptop.
            uk = EventUi.Portrait || UiCzytelnosc.Phone ? Uklad.Pion : LigaPlatforma.Mobilna ? Uklad.Poziom : cs.x / cs.y >= 1.7f ? Uklad.Komputer : Uklad.Laptop;
            var root = (RectTransform)canvas.transform;
            EventUi.Fill(root, "Tlo", new Color(HudSkin.Navy.r, HudSkin.Navy.g, HudSkin.Navy.b, 0.97f));
            // Outer margin in canvas pixels; w and h are the space left after safe-area insets and
            // both margins.
            float m = uk == Uklad.Pion ? 16f : 24f;
            float w = cs.x - ins.x - ins.z - 2f * m, h = cs.y - ins.y - ins.w - 2f * m;
            // Reference design size per layout; u fits it into the available space.
            Vector2 wzor = uk == Uklad.Komputer ? new Vector2(1840f, 1000f) : uk == Uklad.Pion ? new Vector2(500f, 900f) : new Vector2(1480f, 840f);
            // Pion: pełna szerokość telefonu w pionie, na poziomym ekranie kolumna najwyżej 640 j. na środku.
            u = uk == Uklad.Pion ? Mathf.Min(w / wzor.x, h / 1000f) : Mathf.Min(w / wzor.x, h / wzor.y);
            // Example Pion on a 400×800 area: u = min(400/500, 800/1000) = 0.8 and bw = min(500,
            // 640) = 500; on a wide landscape screen bw is capped at 640 units.
            bw = uk == Uklad.Pion ? Mathf.Min(w / u, 640f) : w / u;
            bh = h / u;
            frame = EventUi.Rect("Ramka", root);
            // When bw is narrower than the available width (Pion on a wide screen), the frame is
            // centred horizontally.
            EventUi.TopLeft(frame, ins.x + m + (w - S(bw)) * 0.5f, ins.y + m, S(bw), h);
            kats.Clear();
            sigVar = sigPod = "";
            arkuszRoot = null;
            if (uk == Uklad.Komputer)
            {
                // Komputer only: a shadow strip placed just above the background, whose bottom
                // edge meets the bottom of the dock.
                var cien = EventUi.Rect("Cien", root).gameObject.AddComponent<RawImage>();
                cien.texture = CienTex();
                cien.raycastTarget = false;
                cien.transform.SetSiblingIndex(1);
                EventUi.TopLeft(cien.rectTransform, 0f, ins.y + m + S(KomDockY + KomDockH) - S(128f), cs.x, S(128f));
            }
            BuildHeader();
            BuildKats();
            BuildBody();
            BuildFooter();
            // The sheet is moved to the end so it draws over the header, body and footer.
            if (arkuszRoot != null) arkuszRoot.SetAsLastSibling();
        }

        void Hide()
        {
            // Hiding also closes the Pion sheet, so it is shut on the next opening.
            arkusz = false;
            if (canvas != null) canvas.gameObject.SetActive(false);
        }

        /// <summary>WSTECZ: z powrotem do menu bez zmian.</summary>
        internal void Cancel() => Hide();

        /// <summary>PRZYWRÓĆ DOMYŚLNE: domyślne opcje, jedna trasa, start od nowa.</summary>
        void Defaults()
        {
            // Defaults changes only the working copy; nothing is saved until JEDŹ.
            st = RideOpts.Clamp(RideOptions.Defaults(), Cfg);
            kilkaOn = false;
            kilkaLista.Clear();
            stMode = RideStartMode.Od_nowa;
            stM = 0f;
            stSeg = "";
            Refresh();
        }

        /// <summary>JEDŹ: zapamiętuje opcje i startuje jazdę z nimi przez menu.</summary>
        void Go()
        {
            // An empty plan means a single-route ride; see KilkaPlan for when it is empty.
            st.Trasy = KilkaPlan();
            st.StartMode = stMode;
            // Od_nowa always saves 0 m, whatever point was picked before.
            st.StartM = stMode == RideStartMode.Od_nowa ? 0f : stM;
            var o = RideOpts.Clamp(st, Cfg);
            // The clamped copy is what is saved and what the ride gets, so the next opening starts
            // from the same values.
            PlayerPrefs.SetString(Klucz, JsonUtility.ToJson(o));
            PlayerPrefs.Save();
            Hide();
            // Without a menu the options are still saved, but no ride starts.
            if (menu != null) menu.RideOptionsGo(o);
        }

        // ---- trasa ----

        string RouteId() => rm != null ? rm.SelectedId ?? "" : "";

        /// <summary>
        /// Falls back to the route id when the selected index is outside the names array.
        /// </summary>
        string RouteName() =>
            rm != null && rm.Selected >= 0 && rm.routeNames != null && rm.Selected < rm.routeNames.Length ? rm.routeNames[rm.Selected] : RouteId();

        RouteEntry Entry() => KilkaWpis(RouteId());

        string ModeChip() => Ftp ? "TEST FTP" : Workout ? "TRENING" : DyscyplinaGry.Bieganie ? "BIEG" : "JAZDA";

        float LenM()
        {
            // The loaded path length is preferred; otherwise catalog km times 1000, and 0 when
            // neither exists.
            if (rm != null && rm.CurrentPath != null) return rm.CurrentPath.TotalLength;
            var e = Entry();
            return e != null ? e.km * 1000f : 0f;
        }

        /// <summary>Ile duszek musi przejechać za punktem startu, żeby było z kim jechać.</summary>
        float LeadM() => Mathf.Min(500f, LenM() * 0.1f);

        // ---- start ----

        string StartLabel()
        {
            switch (stMode)
            {
                // Kontynuuj shows the stored point; Odcinek names the segment or a generic text
                // when the id is not in the list.
                case RideStartMode.Kontynuuj: return "KONTYNUUJ · KM " + Km(stM);
                case RideStartMode.Odcinek: var s = SegById(stSeg); return s != null ? "PRZED: " + SegName(s).ToUpperInvariant() : "PRZED ODCINKIEM";
                // A measured start under 1 m reads as OD NOWA.
                case RideStartMode.Miarowy: return stM >= 1f ? "KM " + Km(stM) : "OD NOWA";
                case RideStartMode.Countdown: return "KM " + Km(stM) + " · ODLICZANIE " + Mathf.RoundToInt(odliczanie) + " S";
                default: return "OD NOWA";
            }
        }

        void PickStart(RideStartMode mode, float m, string segId)
        {
            stMode = mode;
            // The point is clamped to [0, route length]; with an unknown length (0) every start
            // becomes 0 m.
            stM = Mathf.Clamp(m, 0f, Mathf.Max(0f, LenM()));
            stSeg = segId ?? "";
            Refresh();
        }

        SegDto SegById(string id) => string.IsNullOrEmpty(id) ? null : segs.Find(s => s.id == id);

        /// <summary>
        /// Depends on the sort in Otworz; returns null when no segment starts at or after m.
        /// </summary>
        SegDto NextSeg(float m) => segs.Find(s => s.start_m >= m);

        static string SegName(SegDto s) => string.IsNullOrEmpty(s.name) ? "Odcinek" : s.name;

        // ---- formaty ----

        static string Km(float m) => RouteEntry.Km(m / 1000f);
        static string Pl1(float v) => v.ToString("0.0", Pl);
        static string Pl2(double v) => v.ToString("0.00", Pl);
        static string PlCda(double v) => "CdA " + Pl2(v);
        /// <summary>
        /// Polish plural: 1 bot, 3 boty, 13 botów, 22 boty, 25 botów.
        /// </summary>
        static string BotWord(int n) => n == 1 ? "bot" : n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 12 || n % 100 > 14) ? "boty" : "botów";
        static string SylwetkaTxt() => Mathf.RoundToInt(RideOpts.WzrostCm) + " cm · " + Mathf.RoundToInt(RideOpts.WagaKg) + " kg";

        // ---- kilka tras ----

        int KilkaIle() => 1 + kilkaLista.Count;

        float KilkaKm()
        {
            float km = 0f;
            // With no plan the current route alone is summed; ids missing from the catalog add
            // nothing.
            foreach (string id in KilkaPlan().Length > 0 ? KilkaPlan() : new[] { RouteId() })
            {
                var e = KilkaWpis(id);
                if (e != null) km += e.km;
            }
            return km;
        }

        /// <summary>Trasy do wyboru: grywalne i niewyłączone, w kolejności katalogu.</summary>
        List<RouteEntry> KilkaKatalog()
        {
            var o = new List<RouteEntry>();
            var cat = rm != null ? rm.GetComponent<RouteCatalog>() : null;
            if (cat != null && cat.entries != null)
                foreach (var e in cat.entries)
                    if (e != null && e.routeIndex >= 0 && !(e.tylkoBieg && !DyscyplinaGry.Bieganie)) o.Add(e);
            return o;
        }

        RouteEntry KilkaWpis(string id)
        {
            var cat = rm != null ? rm.GetComponent<RouteCatalog>() : null;
            if (cat == null || cat.entries == null || string.IsNullOrEmpty(id)) return null;
            foreach (var e in cat.entries)
                if (e != null && string.Equals(e.routeId, id, StringComparison.OrdinalIgnoreCase)) return e;
            return null;
        }

        /// <summary>Dane trasy: wyłączona w Lidze = niedostępna, bez danych = błąd, inaczej na miejscu.</summary>
        MapState KilkaStan(RouteEntry e, out long bytes, out float progress)
        {
            // In this method bytes stay 0 and progress -1, so no size or progress bar results from
            // it.
            bytes = 0;
            progress = -1f;
            // A route disabled in the League is Offline before any data check; otherwise the route
            // data is loaded again on each call.
            if (RouteGate.IsDisabled(e.routeId)) return MapState.Offline;
            return TrasaDane.Wczytaj(e.routeId) != null ? MapState.Pobrana : MapState.Error;
        }

        static bool Pobrana(MapState s) => s == MapState.Pobrana;

        /// <summary>
        /// Example: 3 145 728 bytes gives "3,0 MB"; 1 500 bytes gives "2 KB", rounded up.
        /// </summary>
        static string Rozmiar(long bytes) =>
            bytes >= 1 << 20 ? (bytes / 1048576f).ToString("0.0", Pl) + " MB" : Mathf.CeilToInt(bytes / 1024f) + " KB";

        /// <summary>Ponowne wczytanie danych trasy; gdy są, trasa trafia do jazdy.</summary>
        void KilkaPobierz(RouteEntry e)
        {
            // Found data goes through the same toggle as a click, so a route already chosen would
            // be removed.
            if (TrasaDane.Wczytaj(e.routeId) != null) KilkaKlik(e.routeId);
            else Debug.LogWarning("[opcje] brak danych trasy " + e.routeId);
        }

        void KilkaKlik(string routeId)
        {
            string id = routeId.ToLowerInvariant();
            // A click removes a chosen route; otherwise it adds it only while fewer than five
            // routes are set, current one included, so with four extras a fifth add is ignored.
            if (!kilkaLista.Remove(id) && KilkaIle() < 5) kilkaLista.Add(id);
            Refresh();
        }

        /// <summary>Kolejność tras jazdy (bieżąca pierwsza); pusta przy jednej trasie.</summary>
        string[] KilkaPlan()
        {
            // Empty when the multi-route switch is off, the bridge panel lacks support, no extras
            // are chosen or no route is selected.
            if (!kilkaOn || !KilkaOk || kilkaLista.Count == 0 || RouteId().Length == 0) return new string[0];
            var o = new List<string> { RouteId() };
            foreach (string id in kilkaLista)
            {
                var e = KilkaWpis(id);
                // Ids missing from the catalog are dropped, and the catalog's casing of each id is
                // used.
                if (e != null) o.Add(e.routeId);
            }
            return o.ToArray();
        }

        /// <summary>Z wyboru wypadają trasy, których już nie ma (wyłączone, bez danych) i bieżąca.</summary>
        void KilkaPoPobraniu()
        {
            string biez = RouteId().ToLowerInvariant();
            // Drops the current route, routes gone from the catalog and routes whose state is not
            // Pobrana.
            kilkaLista.RemoveAll(id => id == biez || KilkaWpis(id) == null || !Pobrana(KilkaStan(KilkaWpis(id), out _, out _)));
        }

        string KilkaStanySig()
        {
            var sb = new System.Text.StringBuilder();
            // One digit per catalog entry, so the string changes when any route's state changes.
            foreach (var e in KilkaKatalog()) sb.Append((int)KilkaStan(e, out _, out _));
            return sb.ToString();
        }

        Texture KadrTrasy(string id, RouteEntry e) => KadryOpcji.Kadr(e != null ? e.routeId : id);

        // ---- treningi ----

        List<WorkoutDef> Treningi() => DebugTreningi ?? WorkoutLog.All();

        string TreningiSig()
        {
            var sb = new System.Text.StringBuilder();
            // Ids joined in list order; adding, removing or reordering workouts changes the
            // string.
            foreach (var t in Treningi()) sb.Append(t.id).Append(',');
            return sb.ToString();
        }

        /// <summary>
        /// Total seconds rounded to minutes; example 1 820 s gives "30 min".
        /// </summary>
        static string TreningMin(WorkoutDef d) => Mathf.RoundToInt(WorkoutMath.TotalSec(d) / 60f) + " min";

        void TreningWybierz(WorkoutDef d)
        {
            // Arming the workout changes Workout, which changes the chip, the erg logic and the
            // view.
            WorkoutRun.Arm(d);
            Refresh();
        }

        void TreningBez()
        {
            WorkoutRun.Rozbroj();
            Refresh();
        }

        /// <summary>Nowy trening: opcje się chowają, otwiera się panel treningów.</summary>
        void TreningUtworz()
        {
            // The options screen is hidden first so the workouts panel is not covered by it.
            Hide();
            if (menu != null) menu.UiToggleWorkouts();
        }

        // ---- podgląd i podpis ----

        string Widok() =>
            uk != Uklad.Komputer ? "mapa"
            : kat == "trening" && Workout ? "trening"
            : kat == "kilka" && kilkaOn && KilkaOk && kilkaLista.Count > 0 ? "kilka" : "mapa";

        string PodSig()
        {
            // Joins every input the preview depends on: layout, view, route and screen size; the
            // workout adds its id, the FTP from PlayerPrefs (200 by default) and erg, and the
            // multi-route view adds the plan and the stills version.
            string w = Widok();
            return uk + "|" + w + "|" + RouteId() + "|" + builtW + "x" + builtH
                + (w == "trening" ? "|" + WorkoutRun.Pending.id + "|" + PlayerPrefs.GetFloat("liga.ftp", 200f) + "|" + ErgOn : "")
                + (w == "kilka" ? "|" + string.Join(",", KilkaPlan()) + "|" + KadryOpcji.Wersja : "");
        }

        /// <summary>
        /// Komputer uses a fixed size; Pion uses the frame width at 16:9, and the other layouts 362
        /// units at 4:3.
        /// </summary>
        float PodW() => uk == Uklad.Komputer ? KomPodW : uk == Uklad.Pion ? bw : 362f;

        /// <summary>
        /// Example: Poziom gives 362 × 0.75 = 271.5 units of height.
        /// </summary>
        float PodH(float podW) => uk == Uklad.Komputer ? KomPodH : podW * (uk == Uklad.Pion ? 0.5625f : 0.75f);

        /// <summary>Podgląd: trening albo kolejność tras (Komputer, na pełną wysokość) albo mapa trasy z punktem startu.</summary>
        void BuildPreview()
        {
            // Children are destroyed from the last index down, so the loop's indices stay valid.
            for (int i = podRoot.childCount - 1; i >= 0; i--) Destroy(podRoot.GetChild(i).gameObject);
            startZnak = startChip = null;
            string w = Widok();
            // The workout and multi-route views fill the whole preview area, and the pill names
            // them.
            pelny = w != "mapa";
            pillTxt = w == "trening" ? "TRENING" : w == "kilka" ? "KILKA TRAS" : "";
            var tlo = EventUi.Card(podRoot, "Tlo", HudSkin.Navy3, 0f, false).rectTransform;
            EventUi.Stretch(tlo, 0f, 0f, 0f, 0f);
            // Both full views are built at the Komputer HUD size and return before any map is
            // made.
            if (w == "trening") { TreningViewKom(podRoot, KomHudW, KomHudH, WorkoutRun.Pending); return; }
            if (w == "kilka") { KilkaViewKom(podRoot, KomHudW, KomHudH, new List<string>(KilkaPlan())); return; }

            float pw = PodW(), ph = PodH(pw);
            var e = Entry();
            var photo = EventUi.Rect("Ortofoto", podRoot).gameObject.AddComponent<RawImage>();
            photo.raycastTarget = false;
            var shape = EventUi.Rect("Przebieg", podRoot).gameObject.AddComponent<RouteShapeGraphic>();
            var klik = shape.gameObject.AddComponent<Button>();
            klik.transition = Selectable.Transition.None;
            klik.onClick.AddListener(() => KlikPodgladu(shape.rectTransform));
            shape.color = HudSkin.Lime;
            shape.thickness = S(3f);
            podPts = null;
            // When the map crop works, its points cover the whole preview rect, so the route line
            // is stretched with no padding.
            if (e != null && e.CropMap(pw / ph, 0.08f, out var tex, out var uv, out var pts))
            {
                photo.texture = tex;
                photo.uvRect = uv;
                shape.stretch = true;
                shape.padding = 0f;
                podPts = pts;
                podMapa = new Rect(0f, 0f, S(pw), S(ph));
            }
            else
            {
                // Fallback: the route still, cropped to cover, and the catalog preview shape in a
                // centred square; example at u = 1, 362×271.5 gives a 239.5 square at (61.25, 16).
                Texture kadr = KadrTrasy(RouteId(), e);
                photo.enabled = kadr != null;
                if (kadr != null) { photo.texture = kadr; photo.uvRect = CoverUvY(kadr, pw / ph, 0.5f); }
                shape.stretch = false;
                shape.padding = S(16f);
                podPts = e != null && e.HasPreview ? e.shape : null;
                float s = Mathf.Min(S(pw), S(ph)) - 2f * S(16f);
                podMapa = new Rect((S(pw) - s) * 0.5f, (S(ph) - s) * 0.5f, s, s);
            }
            shape.SetShape(podPts);
            bool kom = uk == Uklad.Komputer;
            float ly = Pk(ph, 0.88f, ph - 34f);
            Legenda(podRoot, 16f, ly, HudSkin.Lime, "TRASA");
            Legenda(podRoot, 126f, ly, HudSkin.Blue, "START");
            // The marker and chip are made empty here; UpdateStartView places them and fills the
            // text.
            startZnak = EventUi.Fill(podRoot, "Start", HudSkin.Blue, false).rectTransform;
            startChip = EventUi.Chip(podRoot, "StartChip", " ", OverlayDark, Color.white, S(kom ? 26f : 30f), S(kom ? 12.5f : 15f));
            UpdateStartView();
        }

        /// <summary>Punkt startu na przebiegu (ułamek długości trasy) i jego plakietka.</summary>
        void UpdateStartView()
        {
            if (startZnak == null || startChip == null) return;
            // A line needs at least two points; without it both marker and chip are hidden.
            bool jest = podPts != null && podPts.Length > 1;
            EventUi.Show(startZnak, jest);
            EventUi.Show(startChip, jest);
            if (!jest) return;
            float m = stMode == RideStartMode.Od_nowa ? 0f : stM, len = LenM();
            // The start is placed as its share of the route length; an unknown length puts it at
            // the first point.
            Vector2 p = PunktNaPrzebiegu(len > 0f ? Mathf.Clamp01(m / len) : 0f);
            // podMapa counts y upward, so the top-left placement below uses ph minus this value.
            float x = podMapa.x + p.x * podMapa.width, yDol = podMapa.y + p.y * podMapa.height;
            float ph = S(PodH(PodW())), z = S(14f);
            EventUi.TopLeft(startZnak, x - z * 0.5f, ph - yDol - z * 0.5f, z, z);
            string txt = "START · KM " + Km(m);
            var t = startChip.GetComponentInChildren<TMP_Text>(true);
            if (t == null || t.text != txt) EventUi.SetChip(startChip, txt, OverlayDark, Color.white);
            // The chip sits right of the marker and is clamped to stay inside the preview width
            // and below its top edge.
            EventUi.TopLeft(startChip, Mathf.Clamp(x + z, 0f, Mathf.Max(0f, S(PodW()) - startChip.sizeDelta.x)),
                Mathf.Max(0f, ph - yDol - startChip.sizeDelta.y - z * 0.5f), startChip.sizeDelta.x, startChip.sizeDelta.y);
        }

        /// <summary>Punkt na łamanej podPts w ułamku f jej długości.</summary>
        Vector2 PunktNaPrzebiegu(float f)
        {
            // Segment lengths are measured in preview pixels, so a wide map does not favour
            // horizontal segments.
            Vector2 skala = new Vector2(podMapa.width, podMapa.height);
            float razem = 0f;
            for (int i = 1; i < podPts.Length; i++) razem += Vector2.Scale(podPts[i] - podPts[i - 1], skala).magnitude;
            float cel = f * razem;
            for (int i = 1; i < podPts.Length; i++)
            {
                float d = Vector2.Scale(podPts[i] - podPts[i - 1], skala).magnitude;
                // Example: points (0,0), (0.5,0), (0.5,0.5) on a 100×100 map have segments of 50
                // and 50; f = 0.75 gives 75, leaves 25 for the second segment and returns (0.5,
                // 0.25).
                if (cel <= d && d > 0f) return Vector2.Lerp(podPts[i - 1], podPts[i], cel / d);
                cel -= d;
            }
            // Reached when f is 1 or rounding leaves a remainder; the last point is the route's
            // end.
            return podPts[podPts.Length - 1];
        }

        /// <summary>Klik w podgląd: start w punkcie przebiegu najbliższym kliknięcia (PUNKT NA MAPIE).</summary>
        void KlikPodgladu(RectTransform r)
        {
            // Clicks do nothing unless the bridge panel accepts start options and a line is drawn.
            if (!StartOk || podPts == null || podPts.Length < 2) return;
            // The mouse position is made relative to the map rect's corner, in the same pixel
            // scale as the points.
            Vector2 klik = (Vector2)r.InverseTransformPoint(Mouse.current.position.ReadValue()) - r.rect.min - podMapa.position, skala = podMapa.size;
            float razem = 0f, przy = 0f, best = float.MaxValue;
            // Picks the nearest vertex, not the nearest point on a segment, and records the drawn
            // distance up to it.
            for (int i = 0; i < podPts.Length; i++)
            {
                if (i > 0) razem += Vector2.Scale(podPts[i] - podPts[i - 1], skala).magnitude;
                float d = (Vector2.Scale(podPts[i], skala) - klik).sqrMagnitude;
                if (d < best) { best = d; przy = razem; }
            }
            // Example: nearest vertex at 30 % of the drawn length on a 20 km route gives a
            // measured start at 6 000 m.
            PickStart(RideStartMode.Miarowy, razem > 0f ? przy / razem * LenM() : 0f, "");
        }

        /// <summary>Podpis pod podglądem: kategoria z wartością, opis wybranego wariantu i szczegół.</summary>
        void Caption(out string head, out string p, out string p2, out bool warn)
        {
            // Without an open category all four outputs stay empty and warn is false.
            head = p = p2 = "";
            warn = false;
            if (kat.Length == 0) return;
            head = KatNazwa(kat) + "  ·  " + KatValue(kat, out int tone);
            // Tone 1 marks a value needing attention; the tiles show it in amber.
            warn = tone == 1;
            var lista = Variants(out _, out string note, out bool noteWarn, out _);
            var wyb = lista.Find(v => v.on);
            p = wyb != null ? wyb.sub : "";
            // For the start category the segment count wins over the route list and notes.
            if (kat == "start" && segs.Count > 0) p2 = "Na trasie " + segs.Count + " " + Odc(segs.Count) + ".";
            else if (kat == "kilka" && KilkaPlan().Length > 1)
            {
                var nazwy = new List<string>();
                // Routes missing from the catalog or without a name show their id.
                foreach (string id in KilkaPlan()) { var e = KilkaWpis(id); nazwy.Add(e != null && !string.IsNullOrEmpty(e.name) ? e.name : id); }
                p2 = string.Join("  ›  ", nazwy);
            }
            else if (noteWarn) p2 = note;
        }

        // ---- Pion: kafle kategorii i arkusz ----

        void BuildKafle()
        {
            katArea = EventUi.Rect("Kategorie", frame);
            notch = null;
            for (int i = 0; i < KatIds.Length; i++)
            {
                string id = KatIds[i];
                var btn = EventUi.Button(katArea, "Kat_" + id, "", EventUi.BtnStyle.Ghost, delegate
                {
                    // A tile tap opens the sheet for that category and remembers it for the next
                    // opening.
                    kat = id;
                    lastKat = id;
                    arkusz = true;
                    Refresh();
                }, out var lbl, S(14f), KafelCut * 0.5f);
                // The button's own label is hidden; each tile draws its own name and value texts.
                lbl.gameObject.SetActive(false);
                var kb = new KatBtn { id = id, btn = btn, bg = btn.GetComponent<UiSlantRect>(), rt = (RectTransform)btn.transform };
                // Two categories get shorter names so they fit a half-width tile.
                string t = id == "diff" ? "PODJAZDY" : id == "biegi" ? "BIEGI" : KatNames[i];
                kb.t = EventUi.Ellipsis(EventUi.Text(kb.rt, "T", t, S(14f), HudSkin.Text2, UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopLeft));
                kb.v = EventUi.Text(kb.rt, "V", "", S(19f), HudSkin.Lime, UiRuntimeFonts.Display, TextAlignmentOptions.TopLeft, true);
                kats.Add(kb);
            }
        }

        /// <summary>Pion: kafle widocznych kategorii po dwa w rzędzie pod nagłówkiem.</summary>
        void LayoutKafle()
        {
            const float top = 84f, h = 104f, gap = 12f;
            // Two columns; example bw 500 gives (500 − 12) / 2 = 244 units per tile.
            float w = (bw - gap) * 0.5f;
            int j = 0;
            foreach (var kb in kats)
            {
                // Hidden categories are skipped without raising j, so visible tiles pack with no
                // gaps.
                bool vis = KatVisible(kb.id);
                EventUi.Show(kb.rt, vis);
                if (!vis) continue;
                // A tile is highlighted only while its sheet is open.
                bool sel = arkusz && kb.id == kat;
                kb.v.text = KatValue(kb.id, out int tone);
                kb.bg.color = sel ? HudSkin.Blue : KatBg;
                var fx = kb.btn.GetComponent<UiButtonFx>();
                if (fx != null) fx.RebaseTint();
                kb.t.color = sel ? new Color(1f, 1f, 1f, 0.88f) : HudSkin.Text2;
                // Tone 2 is muted, tone 1 amber, and otherwise the value is white on the selected
                // tile and lime on the rest.
                kb.v.color = tone == 2 ? HudSkin.Muted : tone == 1 ? Amber : sel ? Color.white : HudSkin.Lime;
                EventUi.TopLeft(kb.rt, S((j % 2) * (w + gap)), S(top + (j / 2) * (h + gap)), S(w), S(h));
                EventUi.TopLeft(kb.t.rectTransform, S(16f), S(12f), S(w - 32f), S(20f));
                EventUi.TopLeft(kb.v.rectTransform, S(16f), S(38f), S(w - 32f), S(58f));
                j++;
            }
        }

        /// <summary>Pion: arkusz od dołu (przyciemnienie zamyka), w nim przewijana treść kategorii.</summary>
        RectTransform BuildArkusz()
        {
            arkuszRoot = EventUi.Rect("Arkusz", frame);
            // The sheet reaches 16 units past the frame on every side, over the outer margin.
            EventUi.Stretch(arkuszRoot, -S(16f), -S(16f), -S(16f), -S(16f));
            var zaciemnij = EventUi.Fill(arkuszRoot, "Przyciemnienie", OverlayDark);
            var zb = zaciemnij.gameObject.AddComponent<Button>();
            zb.targetGraphic = zaciemnij;
            zb.transition = Selectable.Transition.None;
            // Tapping the dark overlay closes the sheet like GOTOWE.
            zb.onClick.AddListener(() => { arkusz = false; Refresh(); });
            arkuszKarta = EventUi.Card(arkuszRoot, "Karta", HudSkin.Navy3, 0f, true).rectTransform;
            arkuszTytul = EventUi.Ellipsis(EventUi.Text(arkuszKarta, "Tytul", "", S(22f), HudSkin.TextHi, UiRuntimeFonts.Display, TextAlignmentOptions.MidlineLeft));
            EventUi.TopLeft(arkuszTytul.rectTransform, S(32f), S(14f), S(bw - 170f), S(44f));
            var gotowe = EventUi.Button(arkuszKarta, "BtnGotowe", "GOTOWE", EventUi.BtnStyle.Blue, () => { arkusz = false; Refresh(); }, out _, S(17f), 9f);
            EventUi.TopLeft((RectTransform)gotowe.transform, S(bw - 124f), S(12f), S(120f), S(48f));
            var tresc = EventUi.ScrollColumn(arkuszKarta, "Scroll", S(70f), out scroll);
            // Built hidden; it shows only while arkusz is true.
            arkuszRoot.gameObject.SetActive(false);
            return tresc;
        }

        /// <summary>Pion: podgląd, podpis (wysokość y) i warianty jeden pod drugim; arkusz rośnie do 86 % ekranu.</summary>
        void LayoutArkusz(float podW, float podH, float y)
        {
            float x0 = 16f;
            EventUi.TopLeft(podRoot, S(x0), 0f, S(podW), S(podH));
            EventUi.TopLeft(capBox, S(x0), S(podH + 8f), S(podW), S(y));
            EventUi.TopLeft(warRoot, S(x0), S(podH + 16f + y), S(bw), S(varH));
            // Total scroll height: preview, caption, variants, gaps and 24 units at the bottom.
            float razem = podH + 16f + y + varH + 24f;
            scrollContent.sizeDelta = new Vector2(0f, S(razem));
            // Example: 600 units of content with bh 1000 gives min(670, 889.52) = 670, and the
            // card top lands at 1032 − 670 = 362.
            float h = Mathf.Min(razem + 70f, (bh + 32f) * 0.86f);
            EventUi.TopLeft(arkuszKarta, 0f, S(bh + 32f - h), S(bw + 32f), S(h));
            arkuszTytul.text = KatNazwa(kat) + "  ·  " + KatValue(kat, out _);
        }

        // ---- wiersze, stepper i kafle wariantów ----

        float WierszH() => uk == Uklad.Komputer ? 40f : uk == Uklad.Pion ? 54f : 46f;

        /// <summary>Wiersz listy: tekst z lewej, dopisek z prawej; zaznaczony niebieski.</summary>
        float Row(RectTransform parent, float y, float w, string text, string right, bool on, Action click)
        {
            bool kom = uk == Uklad.Komputer;
            float h = WierszH();
            // A null click yields a button with no action.
            var b = EventUi.Button(parent, "Wiersz", "", on ? EventUi.BtnStyle.Blue : EventUi.BtnStyle.Ghost, click != null ? new UnityEngine.Events.UnityAction(click) : null, out var lbl, S(12f), 9f);
            lbl.gameObject.SetActive(false);
            var rt = (RectTransform)b.transform;
            EventUi.TopLeft(rt, 0f, S(y), S(w), S(h));
            // 110 units on the right are reserved only when there is right-hand text.
            float rw = right.Length > 0 ? 110f : 0f;
            EventUi.TopLeft(EventUi.Ellipsis(EventUi.Text(rt, "T", text, S(kom ? 14f : 17f), HudSkin.TextHi, UiRuntimeFonts.Bold, TextAlignmentOptions.MidlineLeft)).rectTransform,
                S(16f), 0f, S(w - 32f - rw), S(h));
            if (rw > 0f)
                EventUi.TopLeft(EventUi.Text(rt, "R", right, S(kom ? 13f : 16f), HudSkin.Text2, UiRuntimeFonts.Bold, TextAlignmentOptions.MidlineRight).rectTransform,
                    S(w - 16f - rw), 0f, S(rw), S(h));
            return h;
        }

        /// <summary>Stepper: etykieta, −, wartość, +.</summary>
        float Stepper(RectTransform parent, float y, float w, string label, string value, Action minus, Action plus)
        {
            bool kom = uk == Uklad.Komputer;
            // The stepper is 4 units taller than a row, and its − and + buttons are squares of
            // that height.
            float h = WierszH() + 4f, bt = h;
            var box = EventUi.Card(parent, "Stepper", VarFill, 0f, false).rectTransform;
            EventUi.TopLeft(box, 0f, S(y), S(w), S(h));
            EventUi.TopLeft(EventUi.Text(box, "L", label, S(kom ? 12.5f : 15f), HudSkin.Text2, UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.MidlineLeft).rectTransform,
                S(16f), 0f, S(w - 3f * bt - 110f), S(h));
            var mb = EventUi.Button(box, "Minus", "−", EventUi.BtnStyle.Ghost, () => minus(), out _, S(kom ? 20f : 24f), 5.4f);
            EventUi.TopLeft((RectTransform)mb.transform, S(w - 2f * bt - 110f), 0f, S(bt), S(h));
            EventUi.TopLeft(EventUi.Text(box, "V", value, S(kom ? 17f : 21f), HudSkin.Lime, UiRuntimeFonts.Display, TextAlignmentOptions.Center).rectTransform,
                S(w - bt - 110f), 0f, S(110f), S(h));
            var pb = EventUi.Button(box, "Plus", "+", EventUi.BtnStyle.Ghost, () => plus(), out _, S(kom ? 20f : 24f), 5.4f);
            EventUi.TopLeft((RectTransform)pb.transform, S(w - bt), 0f, S(bt), S(h));
            return h;
        }

        /// <summary>
        /// Kafel wariantu: obwódka (lime = wybrany), tytuł h i opis hsub; maly = sam tytuł z krótkim opisem,
        /// wiersz = tytuł z lewej i opis z prawej w jednej linii. Zwraca wysokość.
        /// </summary>
        float VarTile(RectTransform parent, Var v, float x, float y, float w, float h, float hsub, bool maly, bool wiersz)
        {
            // Clickable only when enabled and when it has a pick action.
            bool klik = v.en && v.pick != null;
            var card = EventUi.Card(parent, "Var_" + v.key, v.on ? HudSkin.Lime : VarEdge, 0f, true);
            var rt = card.rectTransform;
            var fill = EventUi.Card(rt, "Fill", v.on ? VarFillOn : VarFill, 0f, false).rectTransform;
            EventUi.Stretch(fill, S(2f), S(2f), S(2f), S(2f));
            var btn = rt.gameObject.AddComponent<Button>();
            btn.targetGraphic = card;
            btn.transition = Selectable.Transition.None;
            btn.interactable = klik;
            if (klik) btn.onClick.AddListener(() => v.pick());
            float a = v.en ? 1f : 0.45f;
            var t = EventUi.Ellipsis(EventUi.Text(fill, "T", v.title, S(h), new Color(1f, 1f, 1f, a), UiRuntimeFonts.Display, TextAlignmentOptions.TopLeft));
            var s = EventUi.Text(fill, "S", v.sub ?? "", S(hsub), new Color(HudSkin.Text2.r, HudSkin.Text2.g, HudSkin.Text2.b, a), UiRuntimeFonts.Bold,
                wiersz ? TextAlignmentOptions.MidlineRight : TextAlignmentOptions.TopLeft, !wiersz);
            float wys;
            if (wiersz)
            {
                // One-line form: 22 units taller than the title, 40 % of width for the title and
                // the rest for the description.
                wys = h + 22f;
                EventUi.TopLeft(t.rectTransform, S(14f), S((wys - h - 6f) * 0.5f), S(w * 0.4f), S(h + 6f));
                EventUi.TopLeft(EventUi.Ellipsis(s).rectTransform, S(w * 0.4f + 14f), 0f, S(w * 0.6f - 28f), S(wys));
            }
            else
            {
                float tw = w - 28f;
                // The measured height in pixels is divided by u back into design units; the small
                // form caps it at 2.6 times the description font size.
                float hs = (v.sub ?? "").Length > 0 ? Mathf.Ceil(s.GetPreferredValues(s.text, S(tw), 0f).y) / u : 0f;
                if (maly) hs = Mathf.Min(hs, hsub * 2.6f);
                // Example: title 18 and description 40 units give 12 + 18 + 6 + 4 + 40 + 12 = 92
                // units.
                wys = 12f + h + 6f + 4f + hs + 12f;
                EventUi.TopLeft(t.rectTransform, S(14f), S(12f), S(tw), S(h + 6f));
                EventUi.TopLeft(s.rectTransform, S(14f), S(12f + h + 10f), S(tw), S(hs));
            }
            // The card is placed only now, once its height is known.
            EventUi.TopLeft(rt, S(x), S(y), S(w), S(wys));
            return wys;
        }

        /// <summary>Wiersz trasy do kilku tras: plakietka (START, numer, +), nazwa, opis albo stan i pasek postępu.</summary>
        float KilkaRow(RectTransform parent, float y, float w, string badge, string name, string desc, bool on, bool blocked, Action click,
                       float progress = -1f, string status = null)
        {
            bool kom = uk == Uklad.Komputer;
            float h = WierszH() + 8f;
            var b = EventUi.Button(parent, "Trasa_" + name, "", on ? EventUi.BtnStyle.Blue : EventUi.BtnStyle.Ghost, click != null ? new UnityEngine.Events.UnityAction(click) : null, out var lbl, S(12f), 9f);
            lbl.gameObject.SetActive(false);
            // Rows without a click action are not interactable.
            b.interactable = click != null;
            var rt = (RectTransform)b.transform;
            EventUi.TopLeft(rt, 0f, S(y), S(w), S(h));
            float x = 14f;
            if (badge.Length > 0)
            {
                var c = EventUi.Chip(rt, "Nr", badge, on ? HudSkin.Lime : OverlayDark, on ? HudSkin.Ink : Color.white, S(26f), S(12.5f));
                EventUi.TopLeft(c, S(x), S((h - 26f) * 0.5f), c.sizeDelta.x, S(26f));
                // The name starts after the badge plus 10 units.
                x += c.sizeDelta.x / u + 10f;
            }
            // A status text replaces the description when given.
            string opis = !string.IsNullOrEmpty(status) ? status : desc;
            // The right-hand text gets at most 200 units or 40 % of the row.
            float rw = opis.Length > 0 ? Mathf.Min(200f, w * 0.4f) : 0f;
            EventUi.TopLeft(EventUi.Ellipsis(EventUi.Text(rt, "T", name, S(kom ? 14f : 17f), new Color(1f, 1f, 1f, blocked ? 0.4f : 1f), UiRuntimeFonts.Bold,
                TextAlignmentOptions.MidlineLeft)).rectTransform, S(x), 0f, S(w - x - rw - 14f), S(h));
            if (rw > 0f)
                EventUi.TopLeft(EventUi.Ellipsis(EventUi.Text(rt, "R", opis, S(kom ? 12.5f : 15f), HudSkin.Text2, UiRuntimeFonts.Bold,
                    TextAlignmentOptions.MidlineRight)).rectTransform, S(w - 14f - rw), 0f, S(rw), S(h));
            // A negative progress means no bar; otherwise a 4-unit bar at the bottom fills its
            // share of the width.
            if (progress >= 0f)
            {
                var pasek = EventUi.Fill(rt, "Postep", HudSkin.Lime, false).rectTransform;
                EventUi.TopLeft(pasek, 0f, S(h - 4f), S(w * Mathf.Clamp01(progress)), S(4f));
            }
            return h;
        }

        // ---- SmokeRunner ----

        public void DebugSet(RideOptsState s)
        {
            st = s;
            // Clearing the signatures makes Refresh rebuild the variants and the preview for the
            // new state.
            sigVar = sigPod = "";
            Refresh();
        }

        /// <summary>Zakładka zrzutu: 1 = boty, 2 = CdA, inne = pierwsza widoczna kategoria.</summary>
        public void DebugTab(int tab)
        {
            kat = tab == 1 ? "bots" : tab == 2 ? "cda" : "";
            // A requested category that is not visible falls back to the first visible one in
            // KatIds order.
            if (!KatVisible(kat)) kat = "";
            if (kat.Length == 0) foreach (string id in KatIds) if (KatVisible(id)) { kat = id; break; }
            lastKat = kat;
            Refresh();
        }

        public void DebugKilka(string[] routeIds)
        {
            kilkaOn = true;
            kilkaLista.Clear();
            foreach (string id in routeIds)
                if (KilkaIle() < 5 && !string.Equals(id, RouteId(), StringComparison.OrdinalIgnoreCase)) kilkaLista.Add(id.ToLowerInvariant());
            kat = lastKat = "kilka";
            Refresh();
        }

        public void DebugKat(string katId)
        {
            kat = lastKat = katId;
            Refresh();
        }

        /// <summary>Podgląd startu: tryb, punkt [m] i odliczanie [s].</summary>
        public void DebugStart(RideStartMode mode, float m, float sek)
        {
            // The countdown is only shown in StartLabel for the Countdown mode.
            odliczanie = sek;
            kat = lastKat = "start";
            PickStart(mode, m, "");
        }

        public void DebugArkusz(bool open)
        {
            arkusz = open;
            Refresh();
        }
    }
}
