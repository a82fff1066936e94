/*
 * Each test builds the base scene, points its BridgeClient at the ZSim fixture's bridge and waits
 * for it to connect. The fixture starts one Serwery with --sim for the whole class and disposes it
 * after the last test. Clicks go through Klikanie.Klik, which clicks the object's screen centre,
 * so an object covered by other UI gets no click. Menu methods such as UiFreeRide are called
 * directly where only the result matters. The tests follow sign-in, a ride's stats, sign-in
 * errors, the gate over the menu, a ride without sign-in, the order in which Escape closes
 * windows, the options and the sensor list.
 */
using System.Linq;
using GarvoRia;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

using static GarvoRia.Tests.Klikanie;

namespace GarvoRia.Tests
{
    /// <summary>The menu, the sign-in gate, FREE RIDE, Escape, options and the Bluetooth list, on the base scene with both stand-ins (the bridge's sim streams from the connection on).</summary>
    public class MenuTests : IClassFixture<MenuTests.ZSim>
    {
        /// <summary>
        /// xUnit creates the fixture once for the class and calls Dispose after its last test, so
        /// all tests share one set of servers.
        /// </summary>
        public sealed class ZSim : System.IDisposable
        {
            public readonly Serwery Serwery = Serwery.Z("--sim");
            public void Dispose() => Serwery.Dispose();
        }

        readonly MainMenuController menu;
        readonly LoginGate bramka;
        readonly BridgeClient mostek;

        public MenuTests(ZSim sim)
        {
            Serwery serwery = sim.Serwery;
            Player.Reset();
            ScenaBazowa.Zbuduj();
            menu = Object.FindAnyObjectByType<MainMenuController>();
            bramka = Object.FindAnyObjectByType<LoginGate>();
            mostek = Object.FindAnyObjectByType<BridgeClient>();
            // The scene's bridge address is replaced before anything waits on it; Czekaj's result
            // is asserted, so a connection that never comes fails the test.
            mostek.url = serwery.BridgeUrl;
            Assert.True(Serwery.Czekaj(() => mostek.Connected));
        }

        /// <summary>
        /// Two frames after the key press let each Escape below be handled before the next
        /// assertion.
        /// </summary>
        static void Escape()
        {
            StandInInput.PressKey("esc");
            Player.Frame();
            Player.Frame();
        }

        /// <summary>
        /// GameObject.Find searches by name among active objects only, so an inactive label throws.
        /// </summary>
        static string Tekst(string nazwa) => GameObject.Find(nazwa).GetComponent<TMP_Text>().text;

        [Fact]
        public void Signing_in_through_the_league_opens_the_menu()
        {
            Assert.True(bramka.loginRoot.activeInHierarchy);
            SegmentLive live = Object.FindAnyObjectByType<SegmentLive>();
            Assert.True(Serwery.Czekaj(() => live.Next.on));   // the sim nears a segment start: its banner stays off the gate
            // Unlike Zaloguj, this focuses each field with a click and types into it, so keyboard
            // input is covered too.
            foreach (var (pole, tekst) in new[] { ("Email", "rider@league.example"), ("Haslo", "garvoria") })
            {
                Klik(pole);
                StandInInput.Type(tekst);
                Player.Frames(2);
            }
            Klik("Zaloguj");
            // The gate closes only after the League answers, so the check waits; the account's
            // name is then saved under liga.playerName.
            Assert.True(Serwery.Czekaj(() => !bramka.loginRoot.activeSelf));
            Assert.True(menu.menuRoot.activeInHierarchy);
            Assert.Equal("Jan Testowy", PlayerPrefs.GetString("liga.playerName"));
        }

        [Fact]
        public void After_sign_in_and_a_ride_the_menu_lists_the_ride_in_the_account_stats()
        {
            DyscyplinaGry.UstawTymczasowo(Dyscyplina.Rower);   // an earlier test may leave running on
            Zaloguj();
            // Stats come from the signed-in account: 1250 XP and no distance yet this week.
            Assert.True(Serwery.Czekaj(() => !bramka.loginRoot.activeSelf && Tekst("Statystyki") == "XP 1250 · TEN TYDZIEŃ 0,0 KM"));
            float d = 0f;
            // The handler keeps the last telemetry distance. The simulated ride starts with
            // SendSimMode(true), and the wait ends after 5 m.
            mostek.OnTelemetry += m => d = m.d;
            menu.UiFreeRide();
            mostek.SendSimMode(true);
            Assert.True(Serwery.Czekaj(() => d > 5f));
            Escape();
            Klik("Btn2");   // ZAKOŃCZ JAZDĘ
            menu.PokazMenu();
            // Back in the menu, the stats gain a line for the ride on WULKAN with less than 1 km.
            Assert.True(Serwery.Czekaj(() => Tekst("Statystyki").Contains("\nWULKAN · 0,")));
        }

        [Fact]
        public void An_empty_or_wrong_sign_in_shows_the_error_and_the_gate_stays()
        {
            Zaloguj("rider@league.example", "");
            // An empty password is rejected at once with no wait, while a wrong one waits for the
            // League's reply.
            Assert.Equal("Podaj e-mail i hasło.", Tekst("Blad"));
            Zaloguj("rider@league.example", "zle-haslo");
            Assert.True(Serwery.Czekaj(() => Tekst("Blad") == "Nieprawidłowy e-mail lub hasło."));
            Assert.True(bramka.loginRoot.activeInHierarchy);
        }

        [Fact]
        public void The_gate_covers_the_menu_until_sign_in_and_returns_after_a_ride_without_it()
        {
            Klik("Btn5");   // OPCJE lies under the gate
            // The click lands on the gate, not on OPCJE, so the options panel stays closed.
            Assert.False(menu.optionsPanel.activeSelf);
            menu.UiFreeRide();
            menu.PokazMenu();
            // A ride without sign-in does not leave the menu open: returning shows the gate again.
            Assert.True(bramka.loginRoot.activeInHierarchy);
        }

        [Fact]
        public void Free_ride_starts_without_sign_in_and_the_hud_shows_the_ride()
        {
            Klik("JazdaBezLogowania");
            Assert.True(menu.hudCanvas.activeInHierarchy);
            Assert.False(menu.menuRoot.activeInHierarchy);
            Assert.False(bramka.loginRoot.activeInHierarchy);
            mostek.SendSimMode(true);
            // The HUD's distance moves from 0,00 KM once simulated telemetry arrives.
            Assert.True(Serwery.Czekaj(() => Tekst("Dist") != "0,00 KM"));
        }

        [Fact]
        public void Escape_closes_the_top_window_first_then_toggles_the_pause_menu()
        {
            menu.UiFreeRide();
            HudV3Controller hud = menu.hudCanvas.GetComponent<HudV3Controller>();
            RideReport raport = menu.hudCanvas.GetComponent<RideReport>();
            RiderProfilePopup popup = menu.hudCanvas.GetComponent<RiderProfilePopup>();
            // Empty sample arrays still show the report, leaving two windows stacked over the HUD.
            raport.Show(new float[0], new float[0], new float[0]);
            popup.Show("Ala", 212, 212f, 2.8f, 5400f, false, 9f);
            Escape();
            // Escape closes the popup first and the report next, and neither press opens the pause
            // menu.
            Assert.False(popup.panel.activeSelf);
            Escape();
            Assert.False(raport.IsShown);
            Assert.False(hud.menuPanel.activeSelf);
            hud.UiGraphicsOptions();
            // A modal sits over the options opened from the HUD: Escape closes the modal first and
            // leaves the options open.
            InfoModal.Show("Tytuł", "Treść", null, null, "OK", null, null, null, null, null, 0f, false, null, null, false, false);
            Escape();
            Assert.False(InfoModal.AnyOpen);
            Assert.True(menu.optionsPanel.activeSelf);
            Escape();
            Assert.False(menu.optionsPanel.activeSelf);
            Assert.False(hud.menuPanel.activeSelf);
            Escape();
            // With nothing open, Escape toggles the pause menu on and then off.
            Assert.True(hud.menuPanel.activeSelf);
            Escape();
            Assert.False(hud.menuPanel.activeSelf);

            // In the menu the screens close as their WSTECZ does.
            menu.PokazMenu();
            DyscyplinaStart.Pokaz(menu, false);
            Escape();
            // The discipline screen is destroyed, the ride options canvas deactivated and the
            // garage panel hidden, each leaving the menu root active.
            Assert.Null(GameObject.Find("DyscyplinaStart"));
            RideOptionsScreen.Open(menu);
            Escape();
            Assert.False(RideOptionsScreen.Current.transform.Find("RideOptionsCanvas").gameObject.activeSelf);
            GarageController.Current.UiToggle();
            Escape();
            Assert.False(GarageController.Current.panel.activeSelf);
            Assert.True(menu.menuRoot.activeSelf);
        }

        [Fact]
        public void Options_change_the_resolution_and_the_quality()
        {
            menu.UiFreeRide();
            menu.UiToggleOptions();
            Klik("Res2");
            Klik("Jakosc0");
            // Res2 applies the third ResOptions entry, and Jakosc0 sets quality level 0 with a LOD
            // bias of 0.7. The options text then starts with 1280×720 and the level's name.
            Assert.Equal(new Vector2Int(Screen.width, Screen.height), MainMenuController.ResOptions()[2]);
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.Equal(0.7f, QualitySettings.lodBias);
            Assert.StartsWith("1280×720 · jakość Low", Tekst("MenuCanvas/OptionsPanel/Karta/Opis"));
        }

        [Fact]
        public void The_sensors_list_shows_the_bridge_devices_cancels_and_pairs_one()
        {
            menu.UiFreeRide();
            menu.UiPairTrainer();
            // Texts of the active rows under btListRoot, in child order.
            string[] Wiersze() => menu.btListRoot.Cast<Transform>().Where(w => w.gameObject.activeSelf)
                                      .Select(w => w.GetComponentInChildren<TMP_Text>().text).ToArray();
            Assert.True(Serwery.Czekaj(() => Wiersze().Length > 0));
            // The first listing has the two simulators and the show-all row; clicking Wiersz2
            // widens it until SYMULATOR HR appears.
            Assert.Equal(new[] { "SYMULATOR", "SYMULATOR BIEZNI", "Nie widzisz trenażera? Pokaż wszystkie" }, Wiersze());
            Klik("Wiersz2");
            Assert.True(Serwery.Czekaj(() => Wiersze().Contains("SYMULATOR HR")));
            Assert.True(menu.btListPanel.activeSelf);
            menu.UiBtCancel();
            // Cancel hides the list panel, and opening it again lists the devices anew.
            Assert.False(menu.btListPanel.activeSelf);
            menu.UiPairTrainer();
            Assert.True(Serwery.Czekaj(() => Wiersze().Length > 0));
            var rogi = new Vector3[4];   // the HUD's riders list has its own Wiersz1
            ((RectTransform)menu.btListRoot.Cast<Transform>().Last(w => w.name == "Wiersz1")).GetWorldCorners(rogi);
            StandInInput.Click((rogi[0] + rogi[2]) / 2f);
            // Picking a device closes the list, and the sensors card then shows the treadmill and
            // heart-rate simulators as connected.
            Assert.True(Serwery.Czekaj(() => !menu.btListPanel.activeSelf));
            Assert.Equal("BIEŻNIA: SYMULATOR BIEZNI · połączony\nPULSOMETR: SYMULATOR HR · połączony",
                         menu.sensorsPanel.transform.Find("Karta/Opis").GetComponent<TMP_Text>().text);
        }
    }
}
