/*
 * Each test runs on a freshly built base scene. The constructor resets Player, deletes saved
 * choices, builds the scene with ScenaBazowa.Zbuduj, runs a frame and keeps the RiderController's
 * transform. Klik fires a button's onClick by object name, Tekst reads a label under the current
 * garage panel, and Widac reports whether a path under the rider is active in the hierarchy. The
 * tests cover the garage tabs and what the rider wears, the running wardrobe, the minimap zoom and
 * tooltip, the rider popup's formatting and the route presence badges. PlayerPrefs, Player and the
 * discipline set through DyscyplinaGry are shared between tests, so the test that switches to
 * running switches back in a finally block.
 */
using GarvoRia;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace GarvoRia.Tests
{
    /// <summary>Garage, minimap, rider popup and route presence in the base scene.</summary>
    public class GarageTests
    {
        /// <summary>
        /// Path from the rider's root to the head bone; Widac appends an item path to it, such as
        /// KASK/aero.
        /// </summary>
        const string Glowa = "Postac/Hips/Spine/Chest/Neck/Head/";
        readonly Transform rider;

        public GarageTests()
        {
            Player.Reset();
            // Choices saved by other tests (also the signed-in name the minimap gives the rider's dot) are cleared.
            foreach (string k in new[] { "liga.garage.kaskKsztalt", RiderFit.Klucz, "liga.garage.czapka", MinimapHud.Klucz, "liga.playerName" }) PlayerPrefs.DeleteKey(k);
            // Keys are deleted before the build so the components created here read defaults,
            // which the tests assert: the szosowy helmet and the 2 KM minimap scale.
            ScenaBazowa.Zbuduj();
            Player.Frame();
            rider = Object.FindAnyObjectByType<RiderController>().transform;
        }

        /// <summary>
        /// Invokes onClick directly, with no screen hit test, so covering UI does not block it.
        /// GameObject.Find sees only active objects, so a hidden or missing button throws a
        /// NullReferenceException.
        /// </summary>
        static void Klik(string nazwa) => GameObject.Find(nazwa).GetComponent<Button>().onClick.Invoke();
        /// <summary>
        /// Looks the path up under GarageController.Current.panel, so it needs a live garage
        /// controller; a missing path throws.
        /// </summary>
        static string Tekst(string sciezka) => GarageController.Current.panel.transform.Find(sciezka).GetComponent<TMP_Text>().text;
        /// <summary>
        /// Uses activeInHierarchy, so an item under an inactive parent counts as hidden; the RAMA
        /// check in the run test relies on this.
        /// </summary>
        bool Widac(string sciezka) => rider.Find(sciezka).gameObject.activeInHierarchy;

        [Fact]
        public void The_garage_opens_from_the_menu_switches_tabs_and_the_rider_wears_the_choice()
        {
            Klik("GarageBtn");
            GarageController g = GarageController.Current;
            Assert.True(g.panel.activeSelf);
            // Before any choice is made, the default helmet shape szosowy is worn.
            Assert.True(Widac(Glowa + "KASK/szosowy"));

            // The helmet tab relabels the generic Item slots, so Item1 is AERO here and a
            // different item on the bike tab.
            g.UiTabKask();
            Assert.Equal("AERO", Tekst("Item1/Label"));
            Klik("Item1");
            Assert.Equal("aero", PlayerPrefs.GetString("liga.garage.kaskKsztalt"));
            Assert.True(Widac(Glowa + "KASK/aero"));
            // Only one helmet shape is active at a time: choosing aero hides szosowy.
            Assert.False(Widac(Glowa + "KASK/szosowy"));

            g.UiTabRower();
            Klik("Item1");
            Assert.Equal("czasowka", PlayerPrefs.GetString(RiderFit.Klucz));
            Assert.True(Widac("RAMA/czasowka"));
            // The czasowka frame also changes the pose, setting the spine to 55 degrees about X.
            // Unity's Quaternion == compares approximately.
            Assert.True(rider.Find("Postac/Hips/Spine").localRotation == Quaternion.Euler(55f, 0f, 0f));
        }

        [Fact]
        public void A_run_dresses_the_runner_from_the_wardrobe_and_saved_values_are_read_as_the_catalogue_has_them()
        {
            // Both values are saved before the switch to running so the wardrobe reads them: a
            // known cap and a helmet shape the catalogue lacks.
            PlayerPrefs.SetString("liga.garage.czapka", "opaska");
            PlayerPrefs.SetString("liga.garage.kaskKsztalt", "nieznany");
            // ParseModel ignores surrounding spaces and letter case, and an unknown name such as
            // mtb falls back to Szosa.
            Assert.Equal(RiderFit.Model.Czasowka, RiderFit.ParseModel(" CzasOwka"));
            Assert.Equal(RiderFit.Model.Szosa, RiderFit.ParseModel("mtb"));
            // The finally block restores cycling even when an assertion fails, because the asserts
            // after it expect Rower.
            DyscyplinaGry.UstawTymczasowo(Dyscyplina.Bieg);
            try
            {
                // In running the bike frame is hidden and the saved cap is worn on the head.
                Assert.False(Widac("RAMA"));
                Assert.True(Widac(Glowa + "GŁOWA/opaska"));
                GarageController.Current.UiToggle();
                GarageController.Current.UiTabKola();
                Assert.Equal(new[] { "GARDEROBA", "BUTY", "TRAIL" }, new[] { Tekst("Title"), Tekst("Tab4/Label"), Tekst("Item2/Label") });
                Assert.False(GarageController.Current.panel.transform.Find("Item3").gameObject.activeSelf);
            }
            finally { DyscyplinaGry.UstawTymczasowo(Dyscyplina.Rower); }
            // Back on the bike, the unknown saved shape nieznany is worn as the default szosowy.
            Assert.True(Widac(Glowa + "KASK/szosowy"));

            // ShowDemo opens a modal. The loop clicks every button labelled PRZYMIERZ, and if
            // there is none the next assertion fails.
            WardrobeNews.ShowDemo();
            Assert.True(InfoModal.AnyOpen);
            foreach (Button b in Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
                if (b.GetComponentInChildren<TMP_Text>()?.text == "PRZYMIERZ") b.onClick.Invoke();
            Assert.True(Widac(Glowa + "KASK/czasowy"));
            // Trying on also opens the garage on the helmet tab, titled GARAŻ again now that the
            // discipline is cycling.
            Assert.Equal(new[] { "GARAŻ", "CZASOWY" }, new[] { Tekst("Title"), Tekst("Item2/Label") });
        }

        [Fact]
        public void The_minimap_zooms_keeps_the_zoom_after_a_restart_and_names_the_dot_under_the_cursor()
        {
            Object.FindAnyObjectByType<MainMenuController>().hudCanvas.SetActive(true);
            MinimapHud mapa = Object.FindAnyObjectByType<MinimapHud>();
            // The minimap needs the HUD canvas active and a ready route; the assert fails if the
            // route is not ready within 10 s.
            Assert.True(Serwery.Czekaj(() => Object.FindAnyObjectByType<RouteManager>().Ready, 10f));
            Player.Frame();
            Assert.Equal("2 KM", mapa.zoomLabel.text);
            Klik("ZoomBtn");
            Player.Frame();
            // One ZoomBtn click moves the scale from 2 KM to 600 M; the label is read after a
            // frame.
            Assert.Equal("600 M", mapa.zoomLabel.text);

            // Rebuilding without deleting MinimapHud.Klucz checks that the zoom survives a
            // restart: it is read back as 2.
            Player.Reset();
            ScenaBazowa.Zbuduj();
            Object.FindAnyObjectByType<MainMenuController>().hudCanvas.SetActive(true);
            mapa = Object.FindAnyObjectByType<MinimapHud>();
            Assert.True(Serwery.Czekaj(() => Object.FindAnyObjectByType<RouteManager>().Ready, 10f));
            Player.Frame();
            Assert.Equal(2, mapa.Zoom);
            Transform ja = mapa.dotsRoot.Find("Dot_TY");
            // The rider's own dot sits at the map centre, and DotTemplate stays inactive.
            Assert.Equal(Vector2.zero, ((RectTransform)ja).anchoredPosition);
            Assert.False(mapa.dotsRoot.Find("DotTemplate").gameObject.activeSelf);

            // A null camera converts the dot's world position as on a screen-space overlay canvas;
            // the mouse then rests there for 0.3 s of frames.
            StandInInput.MouseMove(RectTransformUtility.WorldToScreenPoint(null, ja.position));
            Player.RunFor(0.3f);
            Assert.True(mapa.tooltip.gameObject.activeSelf);
            Assert.Equal("TY", mapa.tooltip.GetComponentInChildren<TMP_Text>().text);
            mapa.UiCycleZoom();
            Player.Frame();
            // After another zoom step every point in trasa is active, and no exception was
            // recorded during the test.
            foreach (Transform p in mapa.trasa) Assert.True(p.gameObject.activeSelf);
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void The_rider_popup_shows_a_ride_with_power_and_a_run_with_pace()
        {
            RiderProfilePopup popup = Object.FindAnyObjectByType<MainMenuController>().hudCanvas.GetComponent<RiderProfilePopup>();
            // As the expected text shows, the arguments are name, number, watts, W/kg, distance in
            // metres, a run flag and speed in m/s. Worked: 9 m/s × 3.6 = 32,4 KM/H and 5400 m =
            // 5,40 KM, with comma decimals and the name upper-cased.
            popup.Show("Ala", 212, 212f, 2.8f, 5400f, false, 9f);
            Assert.True(popup.panel.activeSelf);
            Assert.Equal(new[] { "ALA", "#212 · ROWER", "212 W · 2,8 W/KG\n32,4 KM/H · DYSTANS 5,40 KM" }, new[] { popup.nameText.text, popup.infoText.text, popup.statsText.text });
            // An empty name shows ZAWODNIK, and a run replaces power and speed with pace: 1000 /
            // 2.9 ≈ 344,8 s, shown as 5:45 /KM.
            popup.Show("", 0, 0f, 0f, 1500f, true, 2.9f);
            Assert.Equal(new[] { "ZAWODNIK", "BIEG", "TEMPO 5:45 /KM\nDYSTANS 1,50 KM" }, new[] { popup.nameText.text, popup.infoText.text, popup.statsText.text });
        }

        [Fact]
        public void Route_presence_badges_count_riders_on_each_route_and_add_up_on_the_cycle_tile()
        {
            // The browser may be inactive in the scene, so inactive objects are included and it is
            // switched on before painting.
            RouteBrowser b = Object.FindFirstObjectByType<RouteBrowser>(FindObjectsInactive.Include);
            b.gameObject.SetActive(true);
            // Counts per route id: malbork has 3, wulkan 0, and nieznana matches no catalogue
            // entry.
            RoutePresence.Parsuj("{\"rooms\":{\"malbork\":3,\"wulkan\":0,\"nieznana\":5}}");
            b.GetComponent<RoutePresence>().Maluj();
            // Finds the index of malbork's cycle among the catalogue's cycles; e?. skips null
            // entries.
            int cykl = b.catalog.Cycles().IndexOf(System.Array.Find(b.catalog.entries, e => e?.routeId == "malbork").cykl);
            Assert.Equal("● 3", b.routeLists[cykl].transform.Find("Row_malbork/Obecni").GetComponent<TMP_Text>().text);
            foreach (Transform k in b.cyclesRow)
                if (k.GetComponent<RouteClick>().index == cykl) Assert.Equal("● 3", k.Find("Obecni").GetComponent<TMP_Text>().text);
            foreach (GameObject lista in b.routeLists)
                if (lista.transform.Find("Row_wulkan") is Transform w) Assert.False(w.Find("Obecni").gameObject.activeSelf);
        }
    }
}
