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

namespace GarvoRia.Tests
{
    public class RideOptionsTests : IClassFixture<RideOptionsTests.Liga>
    {
        /// <summary>The League stand-in (data in a temporary folder whose ride/config the tests rewrite) and a bridge in sim mode.</summary>
        public sealed class Liga : IDisposable
        {
            public string Dane { get; } = Directory.CreateTempSubdirectory("liga-opcje").FullName;
            public Serwery Serwery { get; }

            public Liga()
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "league", "data"))) dir = dir.Parent;
                string wzor = Path.Combine(dir.FullName, "stubs", "league", "data");
                foreach (string f in Directory.GetFiles(wzor, "*", SearchOption.AllDirectories))
                {
                    string cel = Path.Combine(Dane, Path.GetRelativePath(wzor, f));
                    Directory.CreateDirectory(Path.GetDirectoryName(cel));
                    File.Copy(f, cel);
                }
                Config("");
                Serwery = Serwery.ZDanymiLigi(Dane);
            }

            public void Config(string flagi) =>
                File.WriteAllText(Path.Combine(Dane, "ride", "config.json"), "{\"ok\":true" + flagi + "}");

            public void Dispose()
            {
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
            Environment.SetEnvironmentVariable("STANDIN_HOSTS", "league.example=" + liga.Serwery.LeagueUrl);
        }

        void Scena()
        {
            Player.Reset();
            PlayerPrefs.DeleteKey("liga.rideOpts");
            PlayerPrefs.SetInt(RouteManager.KluczTrasy, 0);
            PlayerPrefs.SetInt(DyscyplinaStart.Klucz, (int)Dyscyplina.Rower);
            ScenaBazowa.Zbuduj();
            menu = Object.FindAnyObjectByType<MainMenuController>();
            mostek = Object.FindAnyObjectByType<BridgeClient>();
            mostek.url = liga.Serwery.BridgeUrl;
            Assert.True(Serwery.Czekaj(() => mostek.Connected && mostek.Devices != null && Object.FindAnyObjectByType<RouteManager>().Ready));
            GameObject.Find("Email").GetComponent<TMP_InputField>().text = "rider@league.example";
            GameObject.Find("Haslo").GetComponent<TMP_InputField>().text = "garvoria";
            Kliknij("Zaloguj");
            Assert.True(Serwery.Czekaj(() => menu.menuRoot.activeInHierarchy && !Object.FindAnyObjectByType<LoginGate>().loginRoot.activeSelf));
        }

        static Transform Ekran => RideOptionsScreen.Current.transform.Find("RideOptionsCanvas");
        static string Tekst(string kat, string dziecko = "V") =>
            Ekran.GetComponentsInChildren<RectTransform>(true).First(t => t.name == kat).Find(dziecko).GetComponent<TMP_Text>().GetParsedText();

        const string OpcjeJazdy = "Btn8";

        static void Kliknij(string nazwa)
        {
            Assert.True(StandInInput.CentreOf(nazwa, out Vector2 p), nazwa + " is not visible");
            StandInInput.Click(p);
            Player.Frames(3);
        }

        [Fact]
        public void Opcje_z_menu_jazda_z_grupa_i_zapamietane_na_nastepny_raz()
        {
            Scena();
            Kliknij(OpcjeJazdy);
            Assert.True(RideOptionsScreen.Current.gameObject.activeInHierarchy && Ekran.gameObject.activeSelf);
            Assert.Equal("BEZ BOTÓW", Tekst("Kat_bots"));

            Kliknij("Kat_bots");
            Kliknij("Var_grupa");
            Kliknij("Plus");
            Assert.Equal("GRUPA · 6 BOTÓW", Tekst("Kat_bots"));
            Kliknij("Kat_diff");
            Kliknij("Var_50");
            Assert.Equal("50 %", Tekst("Kat_diff"));

            Kliknij("BtnDefaults");
            Assert.Equal("BEZ BOTÓW", Tekst("Kat_bots"));
            Assert.Equal("100 %", Tekst("Kat_diff"));

            Kliknij("Kat_bots");
            Kliknij("Var_grupa");
            Kliknij("Kat_start");
            Kliknij("Var_punkt");
            RouteManager rm = Object.FindAnyObjectByType<RouteManager>();
            float polowa = rm.CurrentPath.TotalLength * 0.5f;
            BridgeMsg tele = null;
            mostek.OnTelemetry += m => tele = m;
            Kliknij("BtnGo");

            Assert.False(Ekran.gameObject.activeSelf);
            Assert.False(menu.menuRoot.activeSelf);
            Assert.True(Serwery.Czekaj(() => tele != null && tele.d >= polowa - 1f && tele.t > 0.5f));
            Assert.InRange(tele.d, polowa - 1f, polowa + 40f);
            Assert.InRange(rm.rider.VisualDistance, polowa - 1f, polowa + 40f);
            var npcs = Object.FindAnyObjectByType<NpcRiders>();
            Assert.Equal(RideBots.Group, NpcRiders.RideMode);
            Assert.Equal(5, npcs.FillShared(out var snap));
            Assert.True(snap.Take(5).All(s => s.companion && s.d > rm.rider.VisualDistance));

            menu.PokazMenu();
            Kliknij(OpcjeJazdy);
            Assert.True(Ekran.gameObject.activeSelf);
            Assert.Equal("GRUPA · 5 BOTÓW", Tekst("Kat_bots"));
            Kliknij("BtnBack");
            Assert.False(Ekran.gameObject.activeSelf);
            Assert.True(menu.menuRoot.activeSelf);
        }
    }
}
