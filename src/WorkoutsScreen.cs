/*
 * Builds and switches the views of the menu's workout panel: list, FTP intro, route picker, import
 * and editor, all inside the "Karta" card. Each view is registered in widoki so Widok can show
 * just one. Picking a workout opens the route picker; picking a route selects it, arms WorkoutRun
 * and starts the ride. FTP buttons begin FtpTestRun and start the ride the same way. Import lists
 * the *.json files in the import folder, saves a valid one through WorkoutLog and returns to the
 * list.
 */
using System.Collections.Generic;
using System.IO;
using GarvoRia.Ftp;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Panel treningów w menu: lista treningów gracza (w biegu także wbudowanych), nowy trening
    /// w kreatorze, wstęp do testu FTP z wyborem protokołu, wybór trasy treningu i import plików
    /// JSON z folderu import w danych aplikacji.
    /// </summary>
    public class WorkoutsScreen : MonoBehaviour
    {
        /// <summary>Panel otwiera się od widoku importu (do zrzutów).</summary>
        public static bool DebugShowImport;

        public MainMenuController menu;
        public RouteManager routes;
        public WorkoutEditor editor;
        public GameObject listView, ftpView, pickerView, importView;
        public RectTransform listRoot, pickerRoot, importRoot;
        public TMPro.TMP_Text pickerTitle, importMessage;

        /// <summary>
        /// Every registered view, including the editor; Widok toggles them by reference.
        /// </summary>
        readonly List<GameObject> widoki = new List<GameObject>();

        void OnEnable()
        {
            // Runs on each opening of the panel, not just the first.
            if (DebugShowImport) UiImport(); else UiList();
        }

        /// <summary>Pokazuje jeden widok karty, resztę chowa.</summary>
        public void Widok(GameObject w)
        {
            foreach (GameObject v in widoki) v.SetActive(v == w);
        }

        public void UiList()
        {
            Widok(listView);
            var lista = new List<WorkoutDef>();
            // Running lists the built-in workouts before the player's own; cycling uses
            // WorkoutLog.All, which may be the temporary list.
            if (DyscyplinaGry.Bieganie) { lista.AddRange(WorkoutBieg.Wbudowane()); lista.AddRange(WorkoutBieg.Lista()); }
            else lista.AddRange(WorkoutLog.All());
            // Each lambda captures its own d, so every row opens the picker for its own workout;
            // the label shows its length, e.g. 3725 s as 1:02:05.
            Wiersze(listRoot, lista.ConvertAll(d => ("Trening-" + d.id,
                d.name + " · " + WorkoutMath.FmtClock(WorkoutMath.TotalSec(d)), (UnityEngine.Events.UnityAction)(() => ShowPicker(d)))));
        }

        public void UiNew()
        {
            // The id comes from the current UTC ticks; running sets sport "run", cycling leaves it
            // null, and the workout starts with no blocks.
            editor.Open(new WorkoutDef { id = "w" + System.DateTime.UtcNow.Ticks, name = "", sport = DyscyplinaGry.Bieganie ? "run" : null, blocks = new WorkoutBlock[0] });
        }

        public void UiFtpIntro() { Widok(ftpView); }

        /// <summary>Wybór trasy dla treningu; trasa zaczyna jazdę z uzbrojonym treningiem.</summary>
        public void ShowPicker(WorkoutDef def)
        {
            Widok(pickerView);
            pickerTitle.text = "WYBIERZ TRASĘ · " + (def.name ?? "").ToUpperInvariant();
            var wiersze = new List<(string, string, UnityEngine.Events.UnityAction)>();
            for (int i = 0; i < routes.routeIds.Length; i++)
            {
                // Local copy so each route lambda keeps its own index instead of the loop
                // variable.
                int idx = i;
                // Falls back to the route id when names are missing or fewer than the ids.
                string nazwa = routes.routeNames != null && i < routes.routeNames.Length ? routes.routeNames[i] : routes.routeIds[i];
                wiersze.Add(("Trasa-" + routes.routeIds[i], nazwa, () =>
                {
                    if (routes.Selected != idx) routes.Select(idx);
                    // Arming comes before the ride starts so telemetry finds the workout active;
                    // Arm also ends any FTP test.
                    WorkoutRun.Arm(def);
                    menu.UiStartWorkoutRide();
                }));
            }
            Wiersze(pickerRoot, wiersze);
        }

        /// <summary>Import: pliki *.json z folderu import; dobry trening trafia do treningów gracza.</summary>
        public void UiImport()
        {
            Widok(importView);
            string folder = Path.Combine(Application.persistentDataPath, "import");
            // Makes sure the folder exists before GetFiles reads it; an existing folder is left as
            // is.
            Directory.CreateDirectory(folder);
            importMessage.text = "PLIKI .JSON Z FOLDERU " + folder;
            var wiersze = new List<(string, string, UnityEngine.Events.UnityAction)>();
            foreach (string plik in Directory.GetFiles(folder, "*.json"))
                wiersze.Add(("Plik-" + Path.GetFileName(plik), Path.GetFileName(plik), () => Importuj(plik)));
            Wiersze(importRoot, wiersze);
        }

        void Importuj(string plik)
        {
            WorkoutDef d = null;
            // JsonUtility throws ArgumentException on malformed JSON; catching it leaves d null,
            // so the file gets the invalid message below.
            try { d = JsonUtility.FromJson<WorkoutDef>(File.ReadAllText(plik)); }
            catch (System.ArgumentException) { }
            // Valid means a non-blank name and at least one segment with positive duration.
            if (d == null || string.IsNullOrWhiteSpace(d.name) || WorkoutMath.TotalSec(d) <= 0)
            {
                importMessage.text = "NIEPRAWIDŁOWY PLIK TRENINGU: " + Path.GetFileName(plik);
                return;
            }
            // Without an id, the file name stands in, so importing the same file again replaces
            // its earlier entry in Zapisz.
            if (string.IsNullOrEmpty(d.id)) d.id = Path.GetFileNameWithoutExtension(plik);
            WorkoutLog.Zapisz(d);
            // Clears the flag so the next opening shows the list.
            DebugShowImport = false;
            UiList();
        }

        void UiFtpStart(FtpProtocol p)
        {
            FtpTestRun.Begin(p);
            menu.UiStartWorkoutRide();
        }

        /// <summary>Wiersze-przyciski (nazwa obiektu, napis, akcja) od nowa pod korzeniem listy.</summary>
        static void Wiersze(RectTransform root, List<(string nazwa, string napis, UnityEngine.Events.UnityAction akcja)> wiersze)
        {
            for (int k = root.childCount - 1; k >= 0; k--) Destroy(root.GetChild(k).gameObject);
            for (int i = 0; i < wiersze.Count; i++)
                EventUi.TopLeft((RectTransform)EventUi.Button(root, wiersze[i].nazwa, wiersze[i].napis, EventUi.BtnStyle.Ghost,
                    wiersze[i].akcja, out _, 22f, 0f).transform, 0f, i * 64f, 1004f, 56f);
            // Content height is 64 per row so the scroll column covers every row, e.g. 5 rows give
            // 320.
            root.sizeDelta = new Vector2(root.sizeDelta.x, wiersze.Count * 64f);
        }

        /// <summary>Ekran na panelu treningów menu: widoki w jego karcie "Karta".</summary>
        public static WorkoutsScreen Zbuduj(MainMenuController menu, RouteManager trasy)
        {
            GameObject panel = menu.workoutsPanel;
            WorkoutsScreen s = panel.AddComponent<WorkoutsScreen>();
            s.menu = menu;
            s.routes = trasy;
            // The panel must have a child named "Karta", or the cast target is null.
            var karta = (RectTransform)panel.transform.Find("Karta");
            s.listView = Widok(s, karta, "List");
            RectTransform lv = (RectTransform)s.listView.transform;
            Przycisk(lv, "NewBtn", "NOWY TRENING", EventUi.BtnStyle.Primary, s.UiNew, 48f, 0f);
            Przycisk(lv, "FtpBtn", "TEST FTP", EventUi.BtnStyle.Blue, s.UiFtpIntro, 328f, 0f);
            Przycisk(lv, "ImportBtn", "IMPORT", EventUi.BtnStyle.Ghost, s.UiImport, 608f, 0f);
            s.listRoot = Kolumna(lv, 80f);

            s.ftpView = Widok(s, karta, "FtpIntro");
            RectTransform fv = (RectTransform)s.ftpView.transform;
            EventUi.TopLeft(EventUi.Text(fv, "Info", "TEST FTP: RAMPA ROŚNIE CO MINUTĘ AŻ DO ODMOWY (FTP = 75% NAJLEPSZEJ MINUTY), " +
                "TEST 20 MIN TO 20 MINUT NA MAKSA (FTP = 95% ŚREDNIEJ). JEDŹ Z KADENCJĄ POWYŻEJ 50 RPM.", 22f, HudSkin.Text2,
                UiRuntimeFonts.Body, TMPro.TextAlignmentOptions.TopLeft, true).rectTransform, 48f, 0f, 1004f, 120f);
            string[] napisy = { "RAMPA", "RAMPA LITE", "RAMPA 2 MIN", "20 MIN" };
            FtpProtocol[] protokoly = { FtpProtocol.Ramp, FtpProtocol.Lite, FtpProtocol.Ftp20, FtpProtocol.Test20 };
            // The label and protocol arrays are parallel: index i of one matches index i of the
            // other.
            for (int i = 0; i < 4; i++)
            {
                // Local copy so each button's lambda starts its own protocol.
                FtpProtocol p = protokoly[i];
                Przycisk(fv, "Ftp" + p, napisy[i], EventUi.BtnStyle.Primary, () => s.UiFtpStart(p), 48f + i * 252f, 150f);
            }
            Przycisk(fv, "BackBtn", "WRÓĆ", EventUi.BtnStyle.Ghost, s.UiList, 48f, 240f);

            s.pickerView = Widok(s, karta, "Picker");
            RectTransform pv = (RectTransform)s.pickerView.transform;
            s.pickerTitle = EventUi.Text(pv, "Title", "", 24f, HudSkin.TextHi, UiRuntimeFonts.DisplaySemi);
            EventUi.TopLeft(s.pickerTitle.rectTransform, 48f, 0f, 720f, 40f);
            Przycisk(pv, "BackBtn", "WRÓĆ", EventUi.BtnStyle.Ghost, s.UiList, 792f, 0f);
            s.pickerRoot = Kolumna(pv, 80f);

            s.importView = Widok(s, karta, "Import");
            RectTransform iv = (RectTransform)s.importView.transform;
            s.importMessage = EventUi.Text(iv, "Message", "", 18f, HudSkin.Text2, UiRuntimeFonts.Body, TMPro.TextAlignmentOptions.TopLeft, true);
            EventUi.TopLeft(s.importMessage.rectTransform, 48f, 0f, 720f, 60f);
            Przycisk(iv, "BackBtn", "WRÓĆ", EventUi.BtnStyle.Ghost, s.UiList, 792f, 0f);
            s.importRoot = Kolumna(iv, 80f);

            // The editor joins widoki so switching to any other view hides it.
            s.editor = WorkoutEditor.Zbuduj(s, karta, (RectTransform)panel.transform);
            s.widoki.Add(s.editor.gameObject);
            return s;
        }

        static GameObject Widok(WorkoutsScreen s, RectTransform karta, string nazwa)
        {
            RectTransform v = EventUi.Rect(nazwa, karta);
            // Each view fills the card below a 100-unit top band.
            EventUi.Stretch(v, 0f, 100f, 0f, 0f);
            s.widoki.Add(v.gameObject);
            return v.gameObject;
        }

        static RectTransform Kolumna(RectTransform v, float gora)
        {
            RectTransform k = EventUi.ScrollColumn(v, "Lista", gora, out _);
            // Stretches the column's parent with 48 side margins, gora from the top and 24 from
            // the bottom.
            EventUi.Stretch((RectTransform)k.parent, 48f, gora, 48f, 24f);
            return k;
        }

        static void Przycisk(RectTransform v, string nazwa, string napis, EventUi.BtnStyle styl, UnityEngine.Events.UnityAction akcja, float x, float y)
        {
            EventUi.TopLeft((RectTransform)EventUi.Button(v, nazwa, napis, styl, akcja, out _, 22f, 8f).transform, x, y, 260f, 52f);
        }
    }
}
