/*
 * Tests BridgeClient's websocket link to a bridge. Against the shared Serwery fixture, it checks
 * that connecting sets PanelKilka, that OnTelemetry handlers run on the test's own thread and that
 * an abort ends the sim ride. It also checks that a WP API call yields code 0 when no bridge is
 * reachable or the bridge has no league. A hand-built HttpListener websocket server checks the
 * case where an answer arrives just before the bridge closes. Each test starts from
 * Player.Reset().
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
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
            // xUnit builds a new instance for each test, so this reset runs before every test
            // while the Serwery fixture is shared.
            Player.Reset();
        }

        [Fact]
        public void Devices_come_on_connect_telemetry_on_the_main_thread_and_abort_ends_the_sim_ride()
        {
            BridgeClient c = serwery.Klient();
            Assert.True(Serwery.Czekaj(() => c.Connected && c.PanelKilka));
            // glowny is the test thread's id; every telemetry callback compares itself against it
            // and clears naGlownym on a mismatch.
            int tele = 0, glowny = System.Environment.CurrentManagedThreadId;
            bool naGlownym = true;
            c.OnTelemetry += m => { tele++; naGlownym &= System.Environment.CurrentManagedThreadId == glowny; };
            c.SendSimMode(true);
            Assert.True(Serwery.Czekaj(() => tele >= 2));
            c.SendAbort();
            // The ride stops: within 10 s comes a second without telemetry (it runs at 5 a second).
            bool stoi = false;
            for (int proba = 0; proba < 10 && !stoi; proba++)
            {
                int przed = tele;
                // A condition that never holds turns Czekaj into a plain wait of the given one
                // second.
                Serwery.Czekaj(() => false, 1f);
                stoi = tele == przed;
            }
            Assert.True(stoi);
            Assert.True(naGlownym);
        }

        [Fact]
        public void WP_call_gives_code_0_without_a_bridge_and_without_a_league()
        {
            // Nothing listens on loopback port 1, and the assertion follows the call directly, so
            // the callback must already have run with code 0 before SendWpApi returns.
            BridgeClient bezMostka = new GameObject("Bez").AddComponent<BridgeClient>();
            bezMostka.url = "ws://127.0.0.1:1";
            int code = -1;
            bezMostka.SendWpApi("GET", "/ride/maps", null, (k, b) => code = k);
            Assert.Equal(0, code);

            using Serwery bezLigi = Serwery.BezLigi();
            // Here the bridge is connected but has no league, so code 0 arrives asynchronously and
            // the test waits for it.
            BridgeClient c = bezLigi.Klient();
            Assert.True(Serwery.Czekaj(() => c.Connected));
            code = -1;
            c.SendWpApi("GET", "/ride/maps", null, (k, b) => code = k);
            Assert.True(Serwery.Czekaj(() => code >= 0));
            Assert.Equal(0, code);
        }

        [Fact]
        public void An_answer_that_came_before_the_bridge_closed_still_reaches_the_callback()
        {
            // Port 0 makes the OS pick a free port; the listener is stopped again so that
            // HttpListener can bind that port.
            var wolny = new TcpListener(IPAddress.Loopback, 0);
            wolny.Start();
            string adres = "127.0.0.1:" + ((IPEndPoint)wolny.LocalEndpoint).Port + "/";
            wolny.Stop();
            var serwer = new HttpListener();
            serwer.Prefixes.Add("http://" + adres);
            serwer.Start();
            // The server accepts one websocket, reads the request, answers id 1 with code 200 and
            // then closes its output.
            Task odpowiedz = Task.Run(async () =>
            {
                WebSocket ws = (await (await serwer.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket;
                await ws.ReceiveAsync(new byte[4096], CancellationToken.None);
                await ws.SendAsync(Encoding.UTF8.GetBytes("{\"type\":\"wpApi\",\"id\":1,\"code\":200}"), WebSocketMessageType.Text, true, CancellationToken.None);
                await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            });
            BridgeClient c = new GameObject("BridgeClient").AddComponent<BridgeClient>();
            c.url = "ws://" + adres;
            Assert.True(Serwery.Czekaj(() => c.Connected));
            int code = -1;
            c.SendWpApi("GET", "/ride/maps", null, (k, b) => code = k);
            Assert.True(odpowiedz.Wait(5000));
            // No frame runs until the close has arrived too, so one Update sees both the answer and the close.
            for (int i = 0; i < 500 && c.Connected; i++) Thread.Sleep(10);
            // Extra margin after Connected drops before the single frame is run.
            Thread.Sleep(100);
            Player.Frame();
            serwer.Stop();
            // The callback only gets 200 if that one Player.Frame handled the answer before the
            // close tore the client down.
            Assert.Equal(200, code);
        }
    }
}
