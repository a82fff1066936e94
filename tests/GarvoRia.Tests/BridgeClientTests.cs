using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using GarvoRia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GarvoRia.Tests
{
    public class BridgeClientTests : IClassFixture<Serwery>
    {
        readonly Serwery serwery;

        public BridgeClientTests(Serwery serwery)
        {
            this.serwery = serwery;
            Player.Reset();
        }

        [Fact]
        public void Sim_mode_streams_telemetry_and_abort_gives_a_result()
        {
            BridgeClient c = serwery.Klient();
            Assert.True(Serwery.Czekaj(() => c.Connected && c.PanelKilka));
            var tele = new List<BridgeMsg>();
            BridgeMsg wynik = null;
            c.OnTelemetry += m => tele.Add(m);
            c.OnResult += m => wynik = m;

            c.SendSimMode(true);
            Assert.True(Serwery.Czekaj(() => tele.Count >= 4));
            BridgeMsg a = tele[0], b = tele[tele.Count - 1];
            Assert.True(b.t > a.t && b.RideD > a.RideD && b.power3s > 0f);
            Assert.Equal("ride", b.sport);

            c.SendAbort();
            Assert.True(Serwery.Czekaj(() => wynik != null));
            Assert.False(wynik.completed);
            Assert.True(wynik.distanceM >= b.RideD && wynik.timeSec >= b.t);
        }

        [Fact]
        public async Task Profile_reaches_the_league_and_WP_calls_come_back_through_the_callback()
        {
            BridgeClient c = serwery.Klient();
            Assert.True(Serwery.Czekaj(() => c.Connected));
            c.SendWpSetProfile(78.5f, 265);
            int code = -1;
            string body = null;
            c.SendWpApi("GET", "/ride/maps", null, (k, b) => { code = k; body = b; });
            Assert.True(Serwery.Czekaj(() => code >= 0));
            Assert.Equal(200, code);
            Assert.Contains("\"disabled\":[]", body);

            using var http = new HttpClient();
            string profil = await http.GetStringAsync(serwery.LeagueUrl + "/wp-json/league/v1/ride/profile");
            Assert.Contains("\"kg\":78.5", profil);
            Assert.Contains("\"ftp\":265", profil);
        }

        [Fact]
        public void WP_call_gives_code_0_without_a_bridge_and_without_a_league()
        {
            BridgeClient bezMostka = new GameObject("Bez").AddComponent<BridgeClient>();
            bezMostka.url = "ws://127.0.0.1:1";
            int code = -1;
            bezMostka.SendWpApi("GET", "/ride/maps", null, (k, b) => code = k);
            Assert.Equal(0, code);

            using Serwery bezLigi = Serwery.BezLigi();
            BridgeClient c = bezLigi.Klient();
            Assert.True(Serwery.Czekaj(() => c.Connected));
            code = -1;
            c.SendWpApi("GET", "/ride/maps", null, (k, b) => code = k);
            Assert.True(Serwery.Czekaj(() => code >= 0));
            Assert.Equal(0, code);
        }
    }
}
