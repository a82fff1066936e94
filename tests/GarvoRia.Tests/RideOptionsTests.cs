/*
 * Ride options are driven through their screen after a real sign-in. The Liga fixture copies the
 * League data folder into a temporary folder, starts Serwery on it and lets tests rewrite
 * ride/config.json, and the constructor maps league.example to that League through STANDIN_HOSTS.
 * Scena clears the saved ride options, saves route 0 and cycling, builds the scene, waits for the
 * bridge, its devices and the route, then signs in. Obiekt and Tekst look up controls by name
 * under RideOptionsCanvas, and Kliknij clicks them on screen and runs three frames. The tests
 * cover bots and the start point, a ghost ride, League flags, the portrait sheet and several
 * routes in a row.
 */
using System;
using System.IO;
using System.Linq;
using GarvoRia;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

using static GarvoRia.Tests.Klikanie;

namespace GarvoRia.Tests
{
    public class RideOptionsTests : IClassFixture<RideOptionsTests.Liga>
    {
        /// <summary>The League stand-in (data in a temporary folder whose ride/config the tests rewrite) and a bridge in sim mode.</summary>
        public sealed class Liga : IDisposable
        {
            /// <summary>
            /// Created once per fixture and deleted recursively in Dispose.
            /// </summary>
            public string Dane { get; } = Directory.CreateTempSubdirectory("liga-opcje").FullName;
            public Serwery Serwery { get; }

            public Liga()
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "league", "data"))) dir = dir.Parent;
                string wzor = Path.Combine(dir.FullName, "stubs", "league", "data");
                foreach (string f in Directory.GetFiles(wzor, "*", SearchOption.AllDirectories))
                {
                    // Keeps relative paths, so subfolders such as ride exist for Config to write
                    // into.
                    string cel = Path.Combine(Dane, Path.GetRelativePath(wzor, f));
                    Directory.CreateDirectory(Path.GetDirectoryName(cel));
                    File.Copy(f, cel);
                }
                // The config is written before the servers start, so the League reads a plain
                // config from the first request.
                Config("");
                Serwery = Serwery.ZDanymiLigi(Dane, "--speed", "10");
            }

            /// <summary>
            /// flagi is spliced in after the ok field, so it must start with a comma:
            /// ,"ro_bots_on":0 gives {"ok":true,"ro_bots_on":0}.
            /// </summary>
            public void Config(string flagi) =>
                File.WriteAllText(Path.Combine(Dane, "ride", "config.json"), "{\"ok\":true" + flagi + "}");

            public void Dispose()
            {
                // The servers stop before their data folder is removed.
                Serwery.Dispose();
                Directory.Delete(Dane, true);
            }
        }

        readonly Liga liga;
        MainMenuController menu;
        BridgeClient mostek;

        public RideOptionsTests(Liga liga)
        {
            this.liga = liga;
            // Set for each test instance, mapping league.example to the fixture's League URL.
            Environment.SetEnvironmentVariable("STANDIN_HOSTS", "league.example=" + liga.Serwery.LeagueUrl);
        }

        void Scena()
        {
            Player.Reset();
            // Saved options are dropped, and route 0 and cycling are saved before the build, so
            // each test starts from the same state.
            PlayerPrefs.DeleteKey("liga.rideOpts");
            PlayerPrefs.SetInt(RouteManager.KluczTrasy, 0);
            PlayerPrefs.SetInt(DyscyplinaStart.Klucz, (int)Dyscyplina.Rower);
            ScenaBazowa.Zbuduj();
            menu = Object.FindAnyObjectByType<MainMenuController>();
            mostek = Object.FindAnyObjectByType<BridgeClient>();
            mostek.url = liga.Serwery.BridgeUrl;
            // Sign-in waits for the bridge connection, its device list and a ready route.
            Assert.True(Serwery.Czekaj(() => mostek.Connected && mostek.Devices != null && Object.FindAnyObjectByType<RouteManager>().Ready));
            Zaloguj();
            Assert.True(Serwery.Czekaj(() => menu.menuRoot.activeInHierarchy && !Object.FindAnyObjectByType<LoginGate>().loginRoot.activeSelf));
        }

        static Transform Ekran => RideOptionsScreen.Current.transform.Find("RideOptionsCanvas");
        /// <summary>
        /// Includes inactive objects; Last takes the final match in hierarchy order when several
        /// share a name.
        /// </summary>
        static Transform Obiekt(string nazwa) => Ekran.GetComponentsInChildren<RectTransform>(true).Last(t => t.name == nazwa);
        /// <summary>
        /// The value text of a control, by default its child V, without rich-text tags.
        /// </summary>
        static string Tekst(string nazwa, string dziecko = "V") => Obiekt(nazwa).Find(dziecko).GetComponent<TMP_Text>().GetParsedText();

        /// <summary>
        /// The menu button that opens the ride options.
        /// </summary>
        const string OpcjeJazdy = "Btn7";

        static void Kliknij(string nazwa) => Klik(nazwa, 3);

        [Fact]
        public void Opcje_z_menu_jazda_z_grupa_i_zapamietane_na_nastepny_raz()
        {
            Scena();
            Kliknij(OpcjeJazdy);
            Assert.True(RideOptionsScreen.Current.gameObject.activeInHierarchy && Ekran.gameObject.activeSelf);
            // No bots by default.
            Assert.Equal("BEZ BOTÓW", Tekst("Kat_bots"));

            Kliknij("Kat_bots");
            Kliknij("Var_grupa");
            Kliknij("Plus");
            // Plus raises the group from its default of 5 to 6 bots.
            Assert.Equal("GRUPA · 6 BOTÓW", Tekst("Kat_bots"));
            Kliknij("Kat_diff");
            Kliknij("Var_50");
            Assert.Equal("50 %", Tekst("Kat_diff"));

            Kliknij("BtnDefaults");
            Assert.Equal("BEZ BOTÓW", Tekst("Kat_bots"));
            // Defaults reset both categories.
            Assert.Equal("100 %", Tekst("Kat_diff"));

            Kliknij("Kat_bots");
            Kliknij("Var_grupa");
            Kliknij("Kat_start");
            Kliknij("Var_punkt");
            // PUNKT NA MAPIE marks the route's middle; after OD NOWA a click on the preview's route there picks its nearest point.
            Vector2 Znak() { var c = new Vector3[4]; ((RectTransform)Obiekt("Start")).GetWorldCorners(c); return (c[0] + c[2]) * 0.5f; }
            Vector2 srodek = Znak();
            Kliknij("Var_nowa");
            Assert.True((Znak() - srodek).magnitude > 50f);
            StandInInput.Click(srodek);
            Player.Frames(3);
            // A click on the old spot brings the marker back within 4 px.
            Assert.True((Znak() - srodek).magnitude < 4f);
            RouteManager rm = Object.FindAnyObjectByType<RouteManager>();
            // Half the route length is where the ride should start.
            float polowa = rm.CurrentPath.TotalLength * 0.5f;
            BridgeMsg tele = null;
            mostek.OnTelemetry += m => tele = m;
            Kliknij("BtnGo");

            Assert.False(Ekran.gameObject.activeSelf);
            Assert.False(menu.menuRoot.activeSelf);
            // Waits for telemetry past the start and at least 0,5 s into the ride; the distance
            // may be 60 m before to 300 m after the midpoint.
            Assert.True(Serwery.Czekaj(() => tele != null && tele.d >= polowa - 60f && tele.t > 0.5f));
            Assert.InRange(tele.d, polowa - 60f, polowa + 300f);
            Assert.InRange(rm.rider.VisualDistance, polowa - 60f, polowa + 300f);
            // The HUD counts the distance from the start point.
            Assert.Matches(@"^0,\d\d KM$", Object.FindAnyObjectByType<FreeRidePanelHud>().distText.GetParsedText());
            var npcs = Object.FindAnyObjectByType<NpcRiders>();
            Assert.Equal(RideBots.Group, NpcRiders.RideMode);
            // Group mode: five bots are filled, all companions placed ahead of the rider.
            Assert.Equal(5, npcs.FillShared(out var snap));
            Assert.True(snap.Take(5).All(s => s.companion && s.d > rm.rider.VisualDistance));

            menu.PokazMenu();
            Kliknij(OpcjeJazdy);
            Assert.True(Ekran.gameObject.activeSelf);
            // The group is remembered at its default size of 5, since BtnDefaults undid the Plus.
            Assert.Equal("GRUPA · 5 BOTÓW", Tekst("Kat_bots"));
            Kliknij("BtnBack");
            Assert.False(Ekran.gameObject.activeSelf);
            // BtnBack closes the screen and shows the menu.
            Assert.True(menu.menuRoot.activeSelf);
        }

        [Fact]
        public void Duszek_to_wczesniejsza_jazda_z_Ligi()
        {
            Scena();
            Kliknij(OpcjeJazdy);
            Kliknij("BtnGo");
            BridgeMsg wynik = null;
            mostek.OnResult += m => wynik = m;
            // A first ride of over 100 m is aborted, leaving a ride in the League history.
            Assert.True(Serwery.Czekaj(() => Object.FindAnyObjectByType<RouteManager>().rider.VisualDistance > 100f));
            mostek.SendAbort();
            // Waits for the result and the report's close button before returning to the menu.
            Assert.True(Serwery.Czekaj(() => wynik != null && StandInInput.CentreOf("CloseBtn", out _)));
            Kliknij("CloseBtn");
            menu.PokazMenu();
            Kliknij(OpcjeJazdy);
            Kliknij("Kat_bots");
            Kliknij("Var_duszek");
            Assert.True(Serwery.Czekaj(() => RideGhosts.State == RideGhosts.ListState.Ready && StandInInput.CentreOf("Wiersz", out _)));
            var jazda = Assert.Single(RideGhosts.Rides);
            // The ghost ride's length lies between 0,1 km and the aborted ride's distance plus 0,5
            // km.
            Assert.InRange(jazda.km, 0.1f, 0.5f + wynik.distanceM / 1000f);
            Kliknij("Wiersz");
            // Choosing the row fetches the ride; the label then shows DUSZEK and its short date.
            Assert.True(Serwery.Czekaj(() => RideGhosts.Cached(jazda.id) != null));
            Assert.StartsWith("DUSZEK · " + RideGhosts.ShortDate(jazda.date), Tekst("Kat_bots"));
            Kliknij("BtnGo");
            var npcs = Object.FindAnyObjectByType<NpcRiders>();
            // In ghost mode one rider is filled, already more than 50 m along.
            Assert.True(Serwery.Czekaj(() => NpcRiders.RideMode == RideBots.Ghost && npcs.FillShared(out var s) == 1 && s[0].d > 50f));
            // The active options keep the chosen ride's id.
            Assert.Equal(jazda.id, RideOptions.Active.GhostRide);
        }

        [Fact]
        public void Konfiguracja_Ligi_chowa_kategorie_a_start_kontynuuje_ostatnia_jazde()
        {
            Scena();
            // The League now hides the bots category and shows the CdA one. The last wulkan ride
            // is saved as 5000 m at the current time.
            liga.Config(",\"ro_bots_on\":0,\"ro_cda_on\":1");
            PlayerPrefs.SetString("liga.last.wulkan", "5000|" + DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            // A 601 s frame advances the clock before the screen opens; the finally block repeats
            // it with FetchIfStale to bring the plain config back.
            Player.Frame(601f);
            try
            {
                Kliknij(OpcjeJazdy);
                // Waits until the fetched flags hide the bots category.
                Assert.True(Serwery.Czekaj(() => !Obiekt("Kat_bots").gameObject.activeSelf));
                Assert.Equal("CdA 0,35", Tekst("Kat_cda"));
                Kliknij("Kat_start");
                // The continue choice offers km 5,0 from the 5000 m saved today.
                Assert.Equal("Skończyłeś na km 5,0 (dziś)", Tekst("Var_kont", "Fill/S"));
                Kliknij("Var_kont");
                Assert.Equal("KONTYNUUJ · KM 5,0", Tekst("Kat_start"));
                Kliknij("BtnGo");
                RouteManager rm = Object.FindAnyObjectByType<RouteManager>();
                // The ride starts at the saved 5000 m, allowing 1 m of rounding.
                Assert.True(Serwery.Czekaj(() => rm.rider.VisualDistance >= 4999f));
            }
            finally
            {
                liga.Config("");
                Player.Frame(601f);
                string stara = RideConfig.Json;
                RideConfig.FetchIfStale(menu);
                // The wait's result is not asserted, so a slow refetch does not fail this test.
                Serwery.Czekaj(() => RideConfig.Json != stara);
            }
        }

        [Fact]
        public void Telefon_w_pionie_otwiera_arkusz_kategorii()
        {
            Scena();
            // 554×1200 is a portrait screen; finally restores 1920×1080 for the tests after it.
            Screen.SetResolution(554, 1200, FullScreenMode.Windowed);
            try
            {
                Kliknij(OpcjeJazdy);
                Assert.False(Obiekt("Arkusz").gameObject.activeSelf);
                Kliknij("Kat_solo");
                // In portrait, a category click opens the Arkusz sheet, titled with the category
                // and its current value.
                Assert.True(Obiekt("Arkusz").gameObject.activeSelf);
                Assert.Equal("SKUPIENIE  ·  WYŁĄCZONE", Tekst("Karta", "Tytul"));
                Kliknij("Var_1");
                Assert.Equal("SKUPIENIE  ·  WŁĄCZONE", Tekst("Karta", "Tytul"));
                Kliknij("BtnGotowe");
                Assert.False(Obiekt("Arkusz").gameObject.activeSelf);
                // Gotowe closes the sheet, and the chosen value shows on the category.
                Assert.Equal("WŁĄCZONE", Tekst("Kat_solo"));
            }
            finally { Screen.SetResolution(1920, 1080, FullScreenMode.Windowed); }
        }

        [Fact]
        public void Kilka_tras_po_kolei_z_ekranu_i_przejscie_na_nastepna_na_koncu_trasy()
        {
            Scena();
            Kliknij(OpcjeJazdy);
            Kliknij("Kat_kilka");
            Kliknij("Var_1");
            // Turning the option on asks for routes until a second one is picked.
            Assert.Equal("WYBIERZ TRASY", Tekst("Kat_kilka"));
            Kliknij("Trasa_Malbork — Zamek");
            // Two routes are listed with a length in km.
            Assert.Matches(@"^2 TRASY · \d+,\d KM$", Tekst("Kat_kilka"));
            Kliknij("BtnGo");
            // The current route wulkan comes first, then the picked Malbork.
            Assert.Equal(new[] { "wulkan", "malbork" }, RideOptions.Active.Trasy);

            RouteManager rm = Object.FindAnyObjectByType<RouteManager>();
            Assert.True(Serwery.Czekaj(() => rm.Ready && rm.SelectedId == "wulkan"));
            int wyniki = 0;
            mostek.OnResult += m => wyniki++;
            // The copy is restarted 60 m before wulkan's end so the change of route comes quickly.
            var o = RideOptions.Active.Copy();
            o.StartMode = RideStartMode.Distance;
            o.StartM = rm.CurrentPath.TotalLength - 60f;
            menu.RideOptionsGo(o);
            // Waits up to 30 s until the second route is selected and ready and the transition is
            // over; the first route's end sent one result.
            Assert.True(Serwery.Czekaj(() => KilkaTrasJazda.Idx == 1 && !KilkaTrasJazda.Przejscie && rm.SelectedId == "malbork" && rm.Ready, 30f));
            Assert.Equal(1, wyniki);
            // The rider starts near the beginning of malbork.
            Assert.True(rm.rider.VisualDistance < 200f);
            // One ride over both routes: no report at the first route's end, one report of 2 routes after the abort.
            RideReport raport = Object.FindAnyObjectByType<RideReport>();
            Assert.False(raport.IsShown);
            mostek.SendAbort();
            Assert.True(Serwery.Czekaj(() => wyniki == 2));
            // The abort ends the whole ride: a second result arrives, and the report is marked 2
            // TRASY.
            Assert.Equal("2 TRASY", raport.statusChip.text);
            // The route list is cleared once the ride ends.
            Assert.Empty(KilkaTrasJazda.Trasy);
        }
    }
}
