using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using GarvoRia;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GarvoRia.Tests
{
    /// <summary>The profile's Strava card against the stand-ins; the League's account settings come from a temporary data folder.</summary>
    public sealed class StravaTileTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own League data
        /// folder.
        /// </summary>
        readonly string dane = Directory.CreateTempSubdirectory("garvoria-liga").FullName;
        Serwery serwery;
        MainMenuController menu;

        void Konto(string json)
        {
            Directory.CreateDirectory(Path.Combine(dane, "ride"));
            File.WriteAllText(Path.Combine(dane, "ride", "strava.json"), json);
        }

        /// <summary>Starts the stand-ins and the scene, connects the bridge and opens the profile from the menu.</summary>
        void OtworzProfil(string konto)
        {
            Konto(konto);
            // The file is written before the servers start, so the first status request already
            // sees it.
            serwery = Serwery.ZDanymiLigi(dane);
            Player.Reset();
            ScenaBazowa.Zbuduj();
            BridgeClient mostek = UnityEngine.Object.FindAnyObjectByType<BridgeClient>();
            mostek.url = serwery.BridgeUrl;
            Assert.True(Serwery.Czekaj(() => mostek.Connected));
            menu = UnityEngine.Object.FindAnyObjectByType<MainMenuController>();
            UnityEngine.Object.FindAnyObjectByType<LoginGate>().loginRoot.SetActive(false);   // the profile opens from the menu, past the gate
            menu.UiToggleProfile();
        }

        /// <summary>Closes and opens the profile again (the card asks for the status anew).</summary>
        void OtworzPonownie()
        {
            menu.profilePanel.SetActive(false);
            menu.UiToggleProfile();
        }

        static string Przycisk => StravaTile.Card.Find("BtnStrava/Label").GetComponent<TMP_Text>().text;
        static string Status => StravaTile.Card.Find("StravaStatus").GetComponent<TMP_Text>().text;

        static void Kliknij()
        {
            // Fails if the button has no on-screen position; two frames then let the click be
            // handled.
            Assert.True(StandInInput.CentreOf("BtnStrava", out Vector2 p));
            StandInInput.Click(p);
            Player.Frames(2);
        }

        /// <summary>
        /// A ready account that is allowed, set to automatic upload and has an athlete name.
        /// </summary>
        const string Gotowe = "{\"allowed\":true,\"ready\":true,\"auto\":true,\"athlete\":\"Jan\"}";

        [Fact]
        public void Profil_z_menu_laczy_Strave_przez_strone_polaczenia()
        {
            OtworzProfil(Gotowe);
            Assert.True(Serwery.Czekaj(() => StravaTile.CardVisible && Przycisk == "POŁĄCZ"));
            Assert.StartsWith("Połącz konto, a jazdy", Status);

            TextWriter konsola = Console.Out;
            var log = new StringWriter();
            // Console output is captured only around the click, because the program logs
            // "[OpenURL]" with the link it would open; finally restores the console even if the
            // wait fails.
            Console.SetOut(log);
            try
            {
                Kliknij();
                Assert.True(Serwery.Czekaj(() => Przycisk == "CZEKAM…"));
            }
            finally { Console.SetOut(konsola); }
            // An empty group value means no such link was logged.
            string url = Regex.Match(log.ToString(), @"\[OpenURL\] (https://ride\.example/ride-strava/\S+)").Groups[1].Value;
            Assert.NotEqual("", url);

            using (var http = new HttpClient())
                Assert.Equal("Strava linked; back to the game.", http.GetStringAsync(url.Replace("https://ride.example", serwery.LeagueUrl)).Result);
            // The card has to notice the completed link within 8 seconds.
            Assert.True(Serwery.Czekaj(() => Przycisk == "ZARZĄDZAJ", 8f));
            Assert.StartsWith("Połączono. Jazdy lecą same", Status);
        }

        [Fact]
        public void Przy_bieganiu_karta_mowi_o_biegach()
        {
            // The discipline chosen on an earlier start, as DyscyplinaStart saves it.
            PlayerPrefs.SetInt(DyscyplinaStart.Klucz, (int)Dyscyplina.Bieg);
            PlayerPrefs.Save();
            try
            {
                OtworzProfil(Gotowe);
                Assert.True(Serwery.Czekaj(() => StravaTile.CardVisible && Przycisk == "POŁĄCZ"));
                Assert.StartsWith("Połącz konto, a biegi same trafią na Stravę", Status);
            }
            finally
            {
                // The key is removed and the discipline reset to Rower even if the test fails, so
                // later tests start with cycling.
                PlayerPrefs.DeleteKey(DyscyplinaStart.Klucz);
                PlayerPrefs.Save();
                DyscyplinaGry.UstawTymczasowo(Dyscyplina.Rower);
            }
        }

        [Fact]
        public void Stan_konta_decyduje_o_karcie_a_nieudany_link_daje_SPROBUJ_PONOWNIE()
        {
            OtworzProfil(Gotowe);
            Assert.True(Serwery.Czekaj(() => StravaTile.CardVisible && Przycisk == "POŁĄCZ"));

            // Konto przestało być gotowe: link odmówiony (403) ⇒ ponów; nowy stan ⇒ WKRÓTCE, bez klikania.
            Konto("{\"allowed\":true,\"ready\":false}");
            Kliknij();
            Assert.True(Serwery.Czekaj(() => Przycisk == "SPRÓBUJ PONOWNIE"));
            OtworzPonownie();
            Assert.True(Serwery.Czekaj(() => Przycisk == "WKRÓTCE"));
            // In the WKRÓTCE state the button also stops accepting clicks.
            Assert.False(StravaTile.Card.Find("BtnStrava").GetComponent<UnityEngine.UI.Button>().interactable);

            // Niedozwolone ⇒ karta znika, a karty profilu układają się od nowa.
            Konto("{\"allowed\":false,\"ready\":true}");
            OtworzPonownie();
            Assert.True(Serwery.Czekaj(() => !StravaTile.CardVisible));
        }

        public void Dispose()
        {
            // The servers are null when OtworzProfil failed before starting them.
            serwery?.Dispose();
            Player.Reset();
        }
    }
}
