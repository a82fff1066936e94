/*
 * Tests FtpResultPanel on the HUD. For each FtpOutcome it checks the label, the big value, the
 * detail line, the formula line and the change from the stored FTP. It also checks that the apply
 * button is enabled only for a valid result. A second test clicks Apply twice through the UI and
 * checks three things: liga.ftp is saved, exactly one wpSetProfile message is sent, and the
 * profile read back from the fixture bridge carries the new FTP and the stored weight. Close must
 * hide the panel.
 */
using System.IO;
using GarvoRia;
using GarvoRia.Ftp;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GarvoRia.Tests
{
    public class FtpResultPanelTests : IClassFixture<Serwery>
    {
        readonly Serwery serwery;
        readonly FtpResultPanel wynik;

        public FtpResultPanelTests(Serwery serwery)
        {
            this.serwery = serwery;
            // A fresh folder per test: applying saves liga.ftp, which the other test must not read back.
            System.Environment.SetEnvironmentVariable("STANDIN_DATA", Directory.CreateTempSubdirectory("garvoria").FullName);
            Player.Reset();
            ScenaBazowa.Zbuduj();
            Object.FindAnyObjectByType<MainMenuController>().UiFreeRide();
            // The result panel is a component on the HudCanvas object that the free-ride scene
            // builds.
            wynik = GameObject.Find("HudCanvas").GetComponent<FtpResultPanel>();
        }

        static string Widac(TMP_Text t) => t.GetParsedText();
        string Etykieta => Widac(wynik.panel.transform.Find("Card/FtpLabel").GetComponent<TMP_Text>());

        [Fact]
        public void Each_outcome_shows_its_own_text()
        {
            Assert.False(wynik.panel.activeSelf);
            // Lite protocol: 75 % of a best minute of 310 W is 232.5, shown as 233 W.
            wynik.ShowOutcome(new FtpOutcome { valid = true, ftpW = 233, best1MinW = 310, minutes = 9, lastStepW = 280, protocol = FtpProtocol.Lite });
            Assert.True(wynik.panel.activeInHierarchy);
            Assert.Equal("TWOJE FTP (75% NAJLEPSZEJ MINUTY)", Etykieta);
            Assert.Equal("233 W", Widac(wynik.ftpBig));
            Assert.Equal("NAJLEPSZA 1 MIN: 310 W · 9 MIN RAMPY · OSTATNI PRÓG 280 W · LITE", Widac(wynik.subText));
            Assert.Equal("WZÓR: FTP = 75% × 310 W = 233 W", Widac(wynik.altText));
            // The data folder is fresh and has no liga.ftp yet, so no change line is shown.
            Assert.Equal("", Widac(wynik.deltaText));
            Assert.True(wynik.applyBtn.interactable);
            Assert.Equal("USTAW JAKO NOWE FTP", Widac(wynik.applyLabel));

            // Two minutes is under the three full ramp minutes a valid result needs, so the value
            // is a dash and Apply is disabled.
            wynik.ShowOutcome(new FtpOutcome { valid = false, minutes = 2 });
            Assert.Equal("—", Widac(wynik.ftpBig));
            Assert.Equal("TEST NIEWAŻNY — MNIEJ NIŻ 3 PEŁNE MINUTY RAMPY", Widac(wynik.subText));
            Assert.Equal("", Widac(wynik.altText));
            Assert.False(wynik.applyBtn.interactable);
            Assert.Equal("WYNIK NIEWAŻNY", Widac(wynik.applyLabel));

            // Test20 protocol: 95 % of a 20-minute average of 280 W gives 266 W.
            wynik.ShowOutcome(new FtpOutcome { valid = true, ftpW = 266, avg20W = 280, minutes = 20, protocol = FtpProtocol.Test20 });
            Assert.Equal("TWOJE FTP (95% ŚREDNIEJ Z 20 MINUT)", Etykieta);
            Assert.Equal("ŚREDNIA Z 20 MINUT: 280 W · CAŁE 20 MINUT PRZEJECHANE", Widac(wynik.subText));
            Assert.Equal("WZÓR: FTP = 95% × 280 W = 266 W", Widac(wynik.altText));

            // An invalid Test20 result reports the minutes done out of 20.
            wynik.ShowOutcome(new FtpOutcome { valid = false, minutes = 12, protocol = FtpProtocol.Test20 });
            Assert.Equal("TEST NIEWAŻNY — PRZERWANY PRZED KOŃCEM 20 MINUT (12 MIN Z 20)", Widac(wynik.subText));

            // With 250 W stored, 275 W shows as +25 W (+10 %). The Ftp20 outcome still gets the
            // best-minute label.
            PlayerPrefs.SetFloat("liga.ftp", 250f);
            wynik.ShowOutcome(new FtpOutcome { valid = true, ftpW = 275, best1MinW = 367, minutes = 12, lastStepW = 340, protocol = FtpProtocol.Ftp20 });
            Assert.Equal("TWOJE FTP (75% NAJLEPSZEJ MINUTY)", Etykieta);
            Assert.Equal("POPRZEDNIE FTP: 250 W · +25 W (+10%)", Widac(wynik.deltaText));
            // 225 W against the stored 250 W gives -25 W (-10 %).
            wynik.ShowOutcome(new FtpOutcome { valid = true, ftpW = 225, best1MinW = 300, minutes = 10, lastStepW = 300 });
            Assert.Equal("POPRZEDNIE FTP: 250 W · -25 W (-10%)", Widac(wynik.deltaText));
        }

        [Fact]
        public void Applying_saves_the_FTP_and_sends_it_to_the_league_once_and_closing_hides_the_panel()
        {
            BridgeClient mostek = Object.FindAnyObjectByType<BridgeClient>();
            mostek.url = serwery.BridgeUrl;
            Assert.True(Serwery.Czekaj(() => mostek.Connected));
            int wyslane = 0;
            // Counts outgoing bridge messages whose JSON contains wpSetProfile.
            mostek.OnSend += json => { if (json.Contains("wpSetProfile")) wyslane++; };
            // The stored weight should travel with the FTP and show up in the profile read back
            // below.
            PlayerPrefs.SetFloat("liga.weightKg", 72.5f);
            wynik.ShowOutcome(new FtpOutcome { valid = true, ftpW = 266, avg20W = 280, minutes = 20, protocol = FtpProtocol.Test20 });

            Assert.True(StandInInput.CentreOf("ApplyBtn", out Vector2 zastosuj));
            StandInInput.Click(zastosuj);
            Player.Frames(2);
            // The second click must send nothing, because after applying the button reads
            // USTAWIONO and is no longer interactable.
            StandInInput.Click(zastosuj);
            Player.Frames(2);

            Assert.Equal(1, wyslane);
            Assert.Equal(266f, PlayerPrefs.GetFloat("liga.ftp"));
            Assert.Equal("USTAWIONO", Widac(wynik.applyLabel));
            Assert.False(wynik.applyBtn.interactable);
            string profil = null;
            // Reads the profile back from the fixture bridge to check what the league received.
            mostek.SendWpApi("GET", "/ride/profile", null, (k, b) => profil = b);
            Assert.True(Serwery.Czekaj(() => profil != null));
            Assert.Contains("\"kg\":72.5", profil);
            Assert.Contains("\"ftp\":266", profil);

            Assert.True(StandInInput.CentreOf("CloseBtn", out Vector2 zamknij));
            StandInInput.Click(zamknij);
            Player.Frames(2);
            Assert.False(wynik.panel.activeSelf);
        }
    }
}
