/*
 * Checks the route gate, which applies the League's ride/maps answer to the route browser. That
 * answer can disable routes, hide run-only routes while cycling, order the cycle tiles, mark
 * routes as NEW, and move the selection off a route that is hidden. The Liga fixture serves
 * maps.json from a temporary folder that each test rewrites, and the constructor points
 * league.example at it. Buduj rebuilds the scene and waits for a unique banner so the fresh answer
 * is known to be applied. Some tests start the game as a process and read its log.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GarvoRia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace GarvoRia.Tests
{
    public class RouteGateTests : IClassFixture<RouteGateTests.Liga>
    {
        /// <summary>The League stand-in serving ride/maps from a temporary data folder the tests rewrite.</summary>
        public sealed class Liga : IDisposable
        {
            /// <summary>
            /// The data folder lives as long as the test class. Dispose stops the servers first and
            /// then deletes the folder.
            /// </summary>
            public string Dane { get; } = Directory.CreateTempSubdirectory("liga").FullName;
            public Serwery Serwery { get; }

            public Liga()
            {
                Directory.CreateDirectory(Path.Combine(Dane, "ride"));
                File.WriteAllText(Path.Combine(Dane, "ride", "config.json"), "{\"ok\":true}");
                Mapy("{\"ok\":true}");
                Serwery = Serwery.ZDanymiLigi(Dane);
            }

            public void Mapy(string json) => File.WriteAllText(Path.Combine(Dane, "ride", "maps.json"), json);

            public void Dispose()
            {
                Serwery.Dispose();
                Directory.Delete(Dane, true);
            }
        }

        const string Gory = "Góry i jeziora", Zamki = "Zamki i rzeki";
        /// <summary>RouteManager.routeIds of the base scene.</summary>
        static readonly string[] Trasy = { "wulkan", "malbork", "bydgoszcz", "sierakow" };
        readonly Liga liga;

        public RouteGateTests(Liga liga)
        {
            this.liga = liga;
            Environment.SetEnvironmentVariable("STANDIN_HOSTS", "league.example=" + liga.Serwery.LeagueUrl);
        }

        /// <summary>Builds the base scene, the League answering ride/maps with {"ok":true, reszta};
        /// waits until the gate has applied that answer (its banner arrived).</summary>
        RouteManager Buduj(string reszta, string wybrana)
        {
            // A fresh random banner id lets the wait below tell this answer apart from one a
            // previous scene already applied.
            string znak = Guid.NewGuid().ToString("N");
            liga.Mapy("{\"ok\":true,\"bandy\":[{\"id\":\"" + znak + "\"}]" + (reszta.Length > 0 ? "," + reszta : "") + "}");
            Player.Reset();
            DyscyplinaGry.UstawTymczasowo(Dyscyplina.Rower);
            // The saved selection is an index into Trasy, so the wanted route has to be in that
            // array.
            PlayerPrefs.SetInt(RouteManager.KluczTrasy, Array.IndexOf(Trasy, wybrana));
            ScenaBazowa.Zbuduj();
            Assert.True(Serwery.Czekaj(() => BandyZdalne.Bandy.Any(b => b.id == znak)));
            return Object.FindFirstObjectByType<RouteManager>();
        }

        /// <summary>A scene whose gate starts from an empty disabled list (the list is kept across scenes).</summary>
        RouteManager Scena(string reszta, string wybrana)
        {
            // The gate keeps its disabled list across scenes, so an empty answer is applied first
            // to start each test from nothing disabled.
            Buduj("", "wulkan");
            return Buduj(reszta, wybrana);
        }

        static RouteBrowser Przegladarka => Object.FindFirstObjectByType<RouteBrowser>(FindObjectsInactive.Include);

        static RectTransform Wiersz(string routeId) =>
            Przegladarka.routeLists.SelectMany(l => l.transform.Cast<Transform>()).Cast<RectTransform>().Single(r => r.name == "Row_" + routeId);

        static RectTransform Kafel(string cykl) => (RectTransform)Przegladarka.cyclesRow.Find("Cykl_" + cykl);

        static bool Nowa(Transform t) => t.Find("Nowa").gameObject.activeSelf;

        [Fact]
        public void Wylaczone_w_panelu_znikaja_z_list_a_wybrana_przechodzi_na_wulkan_albo_pierwsza_dostepna()
        {
            RouteManager rm = Scena("\"disabled\":[\"malbork\"]", "malbork");
            // Malbork is disabled, so the selection falls back to Wulkan. The next row, Bydgoszcz,
            // moves up into its slot at y = -16.
            Assert.Equal("wulkan", rm.SelectedId);
            Assert.False(Wiersz("malbork").gameObject.activeSelf);
            Assert.Equal(-16f, Wiersz("bydgoszcz").anchoredPosition.y);
            Assert.True(Kafel(Zamki).gameObject.activeSelf);

            // With Wulkan also disabled, the selection moves to the first available route. Góry
            // loses all of its rows and its tile is hidden, so Zamki shifts into the first
            // position.
            rm = Buduj("\"disabled\":[\"wulkan\",\"sierakow\",\"malbork\"]", "wulkan");
            Assert.Equal("bydgoszcz", rm.SelectedId);
            Assert.False(Kafel(Gory).gameObject.activeSelf);
            Assert.True(Kafel(Zamki).gameObject.activeSelf);
            Assert.Equal(Vector2.zero, Kafel(Zamki).anchoredPosition);
        }

        [Fact]
        public void W_wersji_dev_lista_wylaczen_jest_tylko_logowana()
        {
            liga.Mapy("{\"ok\":true,\"disabled\":[\"malbork\"]}");
            // With the dev flag the disabled list is only reported in the log and nothing is
            // hidden.
            var (code, log) = StartTests.Uruchom("wait 3\nquit\n", "-garvoria-dev");
            Assert.Equal(0, code);
            Assert.Contains("[mapy] DEV: panel WP wyłącza (malbork)", log);
            Assert.DoesNotContain("[mapy] wyłączone z panelu WP", log);
        }

        [Fact]
        public void Trasy_biegowe_sa_ukryte_poza_bieganiem_i_zmiana_dyscypliny_to_odswieza()
        {
            RouteManager rm = Scena("", "sierakow");
            // Marking Sierakow run-only takes effect only after the gate is applied again.
            // Sierakow was selected, so the selection falls back to Wulkan.
            rm.GetComponent<RouteCatalog>().entries[rm.IndexOf("sierakow")].tylkoBieg = true;
            RouteGate.I.ZastosujPonownie();
            Assert.False(Wiersz("sierakow").gameObject.activeSelf);
            Assert.Equal("wulkan", rm.SelectedId);

            // A change of discipline re-applies the gate by itself, without another call to
            // ZastosujPonownie.
            DyscyplinaGry.UstawTymczasowo(Dyscyplina.Bieg);
            Assert.True(Wiersz("sierakow").gameObject.activeSelf);
            DyscyplinaGry.UstawTymczasowo(Dyscyplina.Rower);
            Assert.False(Wiersz("sierakow").gameObject.activeSelf);
        }

        [Fact]
        public void Bez_sieci_albo_przy_ok_false_zostaje_poprzednia_lista()
        {
            Scena("\"disabled\":[\"malbork\"]", "wulkan");
            Assert.False(Wiersz("malbork").gameObject.activeSelf);

            // An answer with ok:false leaves the Malbork exclusion from the previous scene in
            // place. The one-argument-false wait just lets 1.5 s pass for the request to finish.
            liga.Mapy("{\"ok\":false,\"disabled\":[]}");
            Player.Reset();
            ScenaBazowa.Zbuduj();
            Serwery.Czekaj(() => false, 1.5f);
            Assert.False(Wiersz("malbork").gameObject.activeSelf);

            // The listener takes a free port and is then stopped, so nothing listens there and the
            // League request fails to connect.
            var wolny = new TcpListener(IPAddress.Loopback, 0);
            wolny.Start();
            int port = ((IPEndPoint)wolny.LocalEndpoint).Port;
            wolny.Stop();
            Environment.SetEnvironmentVariable("STANDIN_HOSTS", "league.example=http://127.0.0.1:" + port);
            liga.Mapy("{\"ok\":true,\"disabled\":[]}");
            Player.Reset();
            ScenaBazowa.Zbuduj();
            Serwery.Czekaj(() => false, 1.5f);
            Assert.False(Wiersz("malbork").gameObject.activeSelf);
            Assert.True(Wiersz("bydgoszcz").gameObject.activeSelf);
        }

        [Fact]
        public void Flagi_mapsoff_kafle_i_nowe_dzialaja_bez_panelu()
        {
            // Each flag takes effect without any panel answer: Wulkan is forced off, Bydgoszcz's
            // tile goes to the top, and Sierakow is marked NEW.
            var (code, log) = StartTests.Uruchom("wait 1\nquit\n",
                "-garvoria-mapsoff", "wulkan", "-garvoria-kafle", "bydgoszcz", "-garvoria-nowe", "sierakow");
            Assert.Equal(0, code);
            Assert.Contains("[mapy] wymuszone wyłączone (flaga): wulkan", log);
            Assert.Contains("[mapy] wybrana trasa wyłączona w panelu — przełączam na Malbork — Zamek", log);
            Assert.Contains("[mapy] kafle z panelu: na górze bydgoszcz · NOWA sierakow", log);
        }

        [Fact]
        public void Kolejnosc_kafli_i_znaczki_NOWA_z_panelu_trafiaja_do_przegladarki()
        {
            // Putting Bydgoszcz on top moves its cycle, Zamki, to the first tile. Sierakow's NEW
            // badge also lights the badge on its cycle's tile, Góry.
            Scena("\"kafle_gora\":[\"bydgoszcz\"],\"nowe\":[\"sierakow\"]", "wulkan");
            Transform pierwszy = Przegladarka.cyclesRow.GetChild(0);
            Assert.Equal("Cykl_" + Zamki, pierwszy.name);
            Assert.Equal(Vector2.zero, ((RectTransform)pierwszy).anchoredPosition);
            Assert.True(Nowa(Kafel(Gory)));
            Assert.False(Nowa(Kafel(Zamki)));
            Assert.True(Nowa(Wiersz("sierakow")));
            Assert.False(Nowa(Wiersz("wulkan")));
        }

        [Fact]
        public void Klik_w_kafel_otwiera_liste_cyklu_a_klik_w_wiersz_wybiera_trase()
        {
            RouteManager rm = Scena("", "wulkan");
            RouteBrowser br = Przegladarka;
            // The login screen is hidden so the click reaches the browser.
            Object.FindAnyObjectByType<LoginGate>().loginRoot.SetActive(false);   // opened from the menu, past the gate
            br.gameObject.SetActive(true);
            Kliknij(Kafel(Zamki));
            Assert.True(Wiersz("bydgoszcz").gameObject.activeInHierarchy);
            Assert.False(Wiersz("wulkan").gameObject.activeInHierarchy);
            Kliknij(Wiersz("bydgoszcz"));
            Assert.Equal("bydgoszcz", rm.SelectedId);
        }

        [Fact]
        public void Filtr_zostawia_cykle_pasujace_nazwa_cyklu_trasy_albo_miastem()
        {
            Scena("", "wulkan");
            RouteBrowser br = Przegladarka;
            // "malb" matches a route in Zamki only, so Góry is hidden and Zamki moves to the first
            // tile. "ZŁOTORYJA" matches Góry and not Zamki, and an empty filter brings back both
            // tiles.
            br.SetFilter("malb");
            Assert.False(Kafel(Gory).gameObject.activeSelf);
            Assert.Equal(Vector2.zero, Kafel(Zamki).anchoredPosition);
            br.SetFilter("ZŁOTORYJA");
            Assert.True(Kafel(Gory).gameObject.activeSelf);
            Assert.False(Kafel(Zamki).gameObject.activeSelf);
            br.SetFilter("");
            Assert.True(Kafel(Gory).gameObject.activeSelf && Kafel(Zamki).gameObject.activeSelf);
        }

        static void Kliknij(RectTransform r)
        {
            // The null camera maps the rect's centre to screen space as for an overlay canvas. The
            // frames that follow let the click be handled and the layout update.
            StandInInput.Click(RectTransformUtility.WorldToScreenPoint(null, r.TransformPoint(r.rect.center)));
            Player.Frames(3);
        }
    }
}
