/*
 * Lets the player pick appearance items for each part in a menu panel and mirrors the saved picks
 * on the rider figure. Each part ties together a tab label, a PlayerPrefs key, a bone path and its
 * items, and the discipline flag chooses the running set of five or the cycling set of five.
 * Choosing an item stores its id (or hands the frame to RiderFit), then OdswiezGracza re-dresses
 * the figure and Zakladka repaints the tab. Dressing walks both sets, so parts of the other
 * discipline are switched off rather than left as they were. Zbuduj fills the button arrays that
 * Zakladka indexes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Garaż (rower) albo garderoba (bieg) na MenuCanvas: pięć zakładek z pozycjami do wyboru.
    /// Wybór idzie do PlayerPrefs (liga.garage.*), a wygląd zawodnika idzie za nim: pod kośćmi
    /// postaci każda część ma węzeł z wariantami, z których widać tylko wybrany.
    /// </summary>
    public class GarageController : MonoBehaviour
    {
        /// <summary>
        /// Bone paths are relative to the rider transform, and Glowa extends the chest path.
        /// </summary>
        const string Klatka = "Postac/Hips/Spine/Chest", Glowa = Klatka + "/Neck/Head";

        /// <summary>Część wyglądu: węzeł pod kością (ścieżka od zawodnika), klucz PlayerPrefs, pozycje.</summary>
        sealed record Czesc(string nazwa, string klucz, string kosc, BiegGarderoba.Item[] items);

        /// <summary>
        /// Stroj and Skora are single instances placed in both tab sets, so the IndexOf check in
        /// OdswiezGracza finds them in either discipline and they stay visible in both.
        /// </summary>
        static readonly Czesc Stroj = new Czesc("STRÓJ", "liga.garage.stroj", Klatka, Lista("liga", "LIGA", "granat", "GRANAT", "czerwien", "CZERWIEŃ", "biel", "BIEL"));
        static readonly Czesc Skora = new Czesc("SKÓRA", "liga.garage.skora", Glowa, Lista("jasna", "JASNA", "srednia", "ŚREDNIA", "ciemna", "CIEMNA"));
        /// <summary>Zakładki roweru i biegu: strój, skóra, kask/głowa, rama/okulary, koła/buty.</summary>
        static readonly Czesc[] Rower =
        {
            Stroj, Skora,
            new Czesc("KASK", "liga.garage.kaskKsztalt", Glowa, Lista("szosowy", "SZOSOWY", "aero", "AERO", "czasowy", "CZASOWY")),
            new Czesc("RAMA", RiderFit.Klucz, "", Lista("szosa", "SZOSA", "czasowka", "CZASÓWKA", "gravel", "GRAVEL")),
            new Czesc("KOŁA", "liga.garage.kola", "", Lista("alu", "ALUMINIOWE", "karbon", "KARBONOWE", "dysk", "DYSK")),
        };
        /// <summary>
        /// Order must line up with the five tab buttons: Zakladka labels tab k with z[k], and the
        /// UiTab methods pass fixed indexes 0 to 4.
        /// </summary>
        static readonly Czesc[] Bieg =
        {
            Stroj, Skora,
            new Czesc("GŁOWA", "liga.garage.czapka", Glowa, BiegGarderoba.Glowa),
            new Czesc("OKULARY", "liga.garage.okularyKsztalt", Glowa, BiegGarderoba.Okulary),
            new Czesc("BUTY", "liga.garage.buty", "Postac/Hips", BiegGarderoba.Buty),
        };

        /// <summary>
        /// Takes alternating id and display-name arguments; 8 strings give 4 items, and a trailing
        /// odd string is dropped by the integer division.
        /// </summary>
        static BiegGarderoba.Item[] Lista(params string[] idNazwa)
        {
            var l = new BiegGarderoba.Item[idNazwa.Length / 2];
            for (int i = 0; i < l.Length; i++) l[i] = new BiegGarderoba.Item(idNazwa[2 * i], idNazwa[2 * i + 1]);
            return l;
        }

        /// <summary>The garage in the scene, or null.</summary>
        public static GarageController Current { get; private set; }

        public Transform rider;
        public GameObject panel;
        public TMP_Text title;
        public Button[] tabs, items;

        /// <summary>
        /// Index of the last shown tab, kept while the panel is closed so UiToggle reopens on it;
        /// Wybierz also uses it to find the part.
        /// </summary>
        int tab;

        void Awake()
        {
            // The most recent Awake wins; OnDestroy clears Current only if it still points here,
            // so a newer instance is not unset.
            Current = this;
            DyscyplinaGry.Changed += OdswiezGracza;
        }

        /// <summary>
        /// AddComponent in Zbuduj runs Awake before rider is assigned, so the first real dressing
        /// happens here in Start; OdswiezGracza skips while rider is null.
        /// </summary>
        void Start() { OdswiezGracza(); }

        void OnDestroy()
        {
            if (Current == this) Current = null;
            DyscyplinaGry.Changed -= OdswiezGracza;
        }

        static Czesc[] Zakladki => DyscyplinaGry.Bieganie ? Bieg : Rower;

        /// <summary>Saved choice of the part; a missing or unknown id gives its first item.</summary>
        static string Wybrane(Czesc c)
        {
            string id = PlayerPrefs.GetString(c.klucz, "");
            foreach (BiegGarderoba.Item i in c.items)
                if (i.id == id) return id;
            return c.items[0].id;
        }

        /// <summary>Puts the saved garage choices on the player's figure (parts of the other discipline hidden).</summary>
        public void OdswiezGracza()
        {
            if (rider == null) return;
            Czesc[] teraz = Zakladki;
            // A part is shown only if it belongs to the current set. For example, while running
            // KASK gets false and its node is hidden, while STRÓJ is in both sets and is shown
            // either way.
            foreach (Czesc c in Rower) Ubierz(c, System.Array.IndexOf(teraz, c) >= 0);
            foreach (Czesc c in Bieg) Ubierz(c, System.Array.IndexOf(teraz, c) >= 0);
            RiderFit.Dopasuj(rider.Find("Postac/Hips/Spine"), DyscyplinaGry.Bieganie);
        }

        void Ubierz(Czesc c, bool widac)
        {
            // An empty bone path hangs the part node straight under the rider, as for RAMA and
            // KOŁA.
            Transform kosc = c.kosc == "" ? rider : rider.Find(c.kosc);
            // Dziecko creates missing nodes, so the first dressing builds an empty node for each
            // part and each item id; whatever sits under those names is what gets toggled.
            Transform wezel = Dziecko(kosc, c.nazwa);
            wezel.gameObject.SetActive(widac);
            string id = Wybrane(c);
            // Exactly one variant ends up active: the saved id, or the first item when none
            // matches.
            foreach (BiegGarderoba.Item i in c.items) Dziecko(wezel, i.id).gameObject.SetActive(i.id == id);
        }

        static Transform Dziecko(Transform rodzic, string nazwa)
        {
            Transform t = rodzic.Find(nazwa);
            if (t != null) return t;
            t = new GameObject(nazwa).transform;
            t.SetParent(rodzic, false);
            return t;
        }

        /// <summary>Opens or closes the garage; it opens on its last tab with the rider refreshed.</summary>
        public void UiToggle()
        {
            // Closing returns before the refresh; only opening re-dresses the rider and repaints.
            bool otworz = !panel.activeSelf;
            panel.SetActive(otworz);
            if (!otworz) return;
            OdswiezGracza();
            Zakladka(tab);
        }

        public void UiTabStroj() { Zakladka(0); }
        public void UiTabSkora() { Zakladka(1); }
        public void UiTabKask() { Zakladka(2); }
        public void UiTabRower() { Zakladka(3); }
        public void UiTabKola() { Zakladka(4); }

        /// <summary>Zakładka i: podpisy zakładek dyscypliny, przyciski pozycji, wybrana wyróżniona.</summary>
        void Zakladka(int i)
        {
            tab = i;
            Czesc[] z = Zakladki;
            title.text = DyscyplinaGry.Bieganie ? "GARDEROBA" : "GARAŻ";
            // Expects tabs to have no more entries than the part set, which holds five parts.
            for (int k = 0; k < tabs.Length; k++)
            {
                tabs[k].GetComponentInChildren<TMP_Text>(true).text = z[k].nazwa;
                EventUi.Restyle(tabs[k], k == i ? EventUi.BtnStyle.Primary : EventUi.BtnStyle.Ghost, true);
            }
            string wybrane = Wybrane(z[i]);
            for (int k = 0; k < items.Length; k++)
            {
                // Parts with fewer items than the five buttons hide the rest; SKÓRA has three, so
                // buttons 3 and 4 are switched off.
                bool jest = k < z[i].items.Length;
                items[k].gameObject.SetActive(jest);
                if (!jest) continue;
                items[k].GetComponentInChildren<TMP_Text>(true).text = z[i].items[k].nazwa;
                EventUi.Restyle(items[k], z[i].items[k].id == wybrane ? EventUi.BtnStyle.Primary : EventUi.BtnStyle.Ghost, true);
            }
        }

        /// <summary>Wybór pozycji k bieżącej zakładki: zapis, wygląd zawodnika, wyróżnienie.</summary>
        void Wybierz(int k)
        {
            Czesc c = Zakladki[tab];
            // The frame choice is not written here but passed to RiderFit as a parsed model. Only
            // the other parts are saved under their key and re-dressed at once.
            if (c.klucz == RiderFit.Klucz) RiderFit.SetModelGracza(RiderFit.ParseModel(c.items[k].id));
            else
            {
                PlayerPrefs.SetString(c.klucz, c.items[k].id);
                PlayerPrefs.Save();
                OdswiezGracza();
            }
            // Repaint so the new pick gets the highlighted style.
            Zakladka(tab);
        }

        /// <summary>Garaż na płótnie menu (schowany), dla postaci zawodnika, z przyciskiem GARAŻ w menu.</summary>
        public static GarageController Zbuduj(Transform menuCanvas, RectTransform menuRoot, Transform rider)
        {
            RectTransform root = EventUi.Rect("Garage", menuCanvas);
            GarageController g = root.gameObject.AddComponent<GarageController>();
            g.rider = rider;
            RectTransform panel = EventUi.Fill(root, "GaragePanel", EventUi.CardBg).rectTransform;
            g.panel = panel.gameObject;
            g.title = EventUi.Text(panel, "Title", "GARAŻ", 56f, HudSkin.TextHi, UiRuntimeFonts.Display);
            EventUi.TopLeft(g.title.rectTransform, 64f, 48f, 900f, 70f);
            g.tabs = new Button[5];
            g.items = new Button[5];
            UnityEngine.Events.UnityAction[] zakladki = { g.UiTabStroj, g.UiTabSkora, g.UiTabKask, g.UiTabRower, g.UiTabKola };
            for (int i = 0; i < 5; i++)
            {
                // Copy of the loop index for the lambda; capturing i instead would make every item
                // button call Wybierz(5) once the loop has ended.
                int k = i;
                g.tabs[i] = EventUi.Button(panel, "Tab" + i, "", EventUi.BtnStyle.Ghost, zakladki[i], out _, 26f, 10f);
                // Tabs sit in a row 260 px apart, so tab 4 starts at x = 64 + 4·260 = 1104; the
                // item buttons below stack 84 px apart from y = 240.
                EventUi.TopLeft((RectTransform)g.tabs[i].transform, 64f + i * 260f, 140f, 240f, 60f);
                g.items[i] = EventUi.Button(panel, "Item" + i, "", EventUi.BtnStyle.Ghost, () => g.Wybierz(k), out _, 26f, 10f);
                EventUi.TopLeft((RectTransform)g.items[i].transform, 64f, 240f + i * 84f, 600f, 68f);
            }
            Button zamknij = EventUi.Button(panel, "Close", "ZAMKNIJ", EventUi.BtnStyle.Ghost, g.UiToggle, out _, 26f, 10f);
            EventUi.Place((RectTransform)zamknij.transform, Vector2.one, Vector2.one, new Vector2(-64f, -48f), new Vector2(240f, 60f));
            // The open button goes on the menu root, outside the panel that is hidden below, so it
            // stays reachable; it and ZAMKNIJ both call UiToggle.
            Button otworz = EventUi.Button(menuRoot, "GarageBtn", "GARAŻ", EventUi.BtnStyle.Ghost, g.UiToggle, out _, 28f, 10f);
            EventUi.Place((RectTransform)otworz.transform, Vector2.one, Vector2.one, new Vector2(-120f, -90f), new Vector2(300f, 70f));
            g.panel.SetActive(false);
            return g;
        }
    }
}
