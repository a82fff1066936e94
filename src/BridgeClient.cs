using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Łącze z lokalnym mostkiem (telemetria trenażera, przekaźnik API Ligi) po WebSocket. Odbiór idzie
    /// w tle; wiadomości czekają w kolejce i zdarzenia lecą w Update, na wątku głównym. Bez połączenia
    /// klient ponawia próbę co kilka sekund.
    /// </summary>
    public class BridgeClient : MonoBehaviour
    {
        const string DomyslnyAdres = "ws://127.0.0.1:8765";
        const float PonowienieSek = 3f;

        /// <summary>Bridge address; the flag -garvoria-bridge, else ws://127.0.0.1:8765.</summary>
        public string url;

        public static BridgeClient Instance { get; private set; }
        /// <summary>Tryb filmowy (-garvoria-film): mostek lokalny, bez gniazda.</summary>
        public static bool FilmMode { get; } = Array.IndexOf(Environment.GetCommandLineArgs(), "-garvoria-film") >= 0;
        /// <summary>Klip pokazu: FakeTelemetry dopisuje tu każdą telemetrię pokazu (JSON w wierszu).</summary>
        public string showReplayPath;

        public event Action<BridgeMsg> OnTelemetry;
        /// <summary>The ride was saved to the League account.</summary>
        public event Action<BridgeMsg> OnWpResult;
        /// <summary>Devices found by a Bluetooth scan (btlist).</summary>
        public event Action<BridgeMsg> OnBtList;
        /// <summary>The ride ended (completed) or was aborted: its result.</summary>
        public event Action<BridgeMsg> OnResult;
        /// <summary>Every outgoing JSON, also while disconnected.</summary>
        public event Action<string> OnSend;
        /// <summary>Inni zawodnicy (world) i ich wiadomości (worldmsg).</summary>
        public event Action<BridgeMsg> OnWorld;
        /// <summary>ERG state of the trainer or treadmill (on, watts) after each target the game sends.</summary>
        public event Action<BridgeMsg> OnErgState;

        /// <summary>True while the socket is open, or for good after <see cref="MarkLocalConnected"/>.</summary>
        public bool Connected => localConnected || (socket != null && socket.State == WebSocketState.Open);

        /// <summary>The bridge panel runs several routes in one ride (kilka = 1 or version 1.0.25 and up).</summary>
        public bool PanelKilka { get; private set; }

        /// <summary>The last devices message; null before the first.</summary>
        public BridgeMsg Devices { get; private set; }

        readonly ConcurrentQueue<string> przychodzace = new ConcurrentQueue<string>();
        readonly Dictionary<int, Action<int, string>> wpCallbacks = new Dictionary<int, Action<int, string>>();
        int nextWpId;
        ClientWebSocket socket;
        Task odbior;
        Task wysylanie = Task.CompletedTask;
        CancellationTokenSource cts = new CancellationTokenSource();
        float nastepnaProba;
        bool localConnected;
        float pokazStart;

        void Awake()
        {
            Instance = this;
            string[] args = Environment.GetCommandLineArgs();
            int i = Array.IndexOf(args, "-garvoria-bridge");
            if (i >= 0 && i + 1 < args.Length) url = args[i + 1];
            else if (string.IsNullOrEmpty(url)) url = DomyslnyAdres;
            showReplayPath = Path.Combine(Application.persistentDataPath, "pokaz.jsonl");
        }

        void Update()
        {
            // Odpowiedzi, które przyszły przed zamknięciem, trafiają do swoich wywołań, zanim reszta dostanie 0.
            bool padlo = odbior != null && odbior.IsCompleted;
            while (przychodzace.TryDequeue(out string json)) InjectLocal(json);
            if (padlo)
            {
                // Połączenie padło: pytania do Ligi bez odpowiedzi kończą się kodem 0 (brak sieci).
                odbior = null;
                socket = null;
                var czekajace = new List<Action<int, string>>(wpCallbacks.Values);
                wpCallbacks.Clear();
                foreach (var cb in czekajace) cb(0, null);
            }
            if (odbior == null && !FilmMode && Time.unscaledTime >= nastepnaProba)
            {
                nastepnaProba = Time.unscaledTime + PonowienieSek;
                socket = new ClientWebSocket();
                odbior = Odbieraj(socket, url, cts.Token);
            }
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
            cts.Cancel();
        }

        async Task Odbieraj(ClientWebSocket ws, string adres, CancellationToken token)
        {
            try
            {
                await ws.ConnectAsync(new Uri(adres), token).ConfigureAwait(false);
                byte[] buf = new byte[16384];
                var tekst = new StringBuilder();
                while (ws.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult r = await ws.ReceiveAsync(new ArraySegment<byte>(buf), token).ConfigureAwait(false);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    tekst.Append(Encoding.UTF8.GetString(buf, 0, r.Count));
                    if (!r.EndOfMessage) continue;
                    przychodzace.Enqueue(tekst.ToString());
                    tekst.Clear();
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is UriFormatException)
            {
            }
            finally
            {
                ws.Dispose();
            }
        }

        /// <summary>Handles a message exactly as if the bridge had sent it.</summary>
        public void InjectLocal(string json)
        {
            BridgeMsg m;
            try { m = JsonUtility.FromJson<BridgeMsg>(json); }
            catch (ArgumentException e) { Debug.LogWarning("[bridge] zły JSON: " + e.Message); return; }
            if (m == null) return;
            switch (m.type)
            {
                case "telemetry": OnTelemetry?.Invoke(m); break;
                case "devices":
                    Devices = m;
                    PanelKilka = m.kilka == 1 || (Version.TryParse(m.panelVersion, out Version v) && v >= new Version(1, 0, 25));
                    break;
                case "wpResult": OnWpResult?.Invoke(m); break;
                case "world":
                case "worldmsg": OnWorld?.Invoke(m); break;
                case "btlist": OnBtList?.Invoke(m); break;
                case "result": OnResult?.Invoke(m); break;
                case "wpstats": RideLog.ApplyServer(m); break;
                case "wpProfile": Debug.Log("[bridge] profil Ligi: HTTP " + m.code); break;
                case "wpApi":
                    if (wpCallbacks.Remove(m.id, out Action<int, string> cb)) cb(m.code, m.body);
                    break;
                case "ergState": OnErgState?.Invoke(m); break;
            }
        }

        /// <summary>Marks the bridge connected without a socket (a local bridge in shots and tests).</summary>
        public void MarkLocalConnected() { localConnected = true; }

        public void SendSimMode(bool on) { Send("{\"type\":\"sim\",\"on\":" + (on ? "true" : "false") + "}"); }

        /// <summary>Options of the rides the bridge starts next: route, course length, start, difficulty, CdA, ERG, gears.</summary>
        public void SendRideOpts(RideOptsState o, string routeId, float courseM, float startM)
        {
            var inv = CultureInfo.InvariantCulture;
            Send("{\"type\":\"rideOpts\",\"route\":" + Tekst(routeId) + ",\"courseM\":" + courseM.ToString("0.#", inv) + ",\"startM\":" + startM.ToString("0.#", inv)
                + ",\"diffPct\":" + o.DiffPct + ",\"cda\":" + o.Cda.ToString("0.###", inv) + ",\"erg\":" + (o.Erg ? "true" : "false") + ",\"gearFast\":" + o.GearFast + "}");
        }
        /// <summary>Bluetooth on the bridge: "scan" (trainers), "all" (every device), "connect" (id), "cancel"; scans answer with btlist.</summary>
        public void SendBt(string action, string id) { Send("{\"type\":\"bt\",\"action\":" + Tekst(action) + ",\"id\":" + Tekst(id) + "}"); }

        /// <summary>Ends the ride; the bridge answers with a result.</summary>
        public void SendAbort() { Send("{\"type\":\"abort\"}"); }

        /// <summary>Starts a new ride on the bridge, its clock from zero (a workout's ride).</summary>
        public void SendRideStart() { Send("{\"type\":\"start\"}"); }

        /// <summary>ERG target: watts for the trainer, or pace s/km for the treadmill on a run.</summary>
        public void SendErg(float target, bool run)
        {
            Send("{\"type\":\"erg\",\"on\":true,\"" + (run ? "pace" : "watts") + "\":" + Mathf.RoundToInt(target) + "}");
        }

        /// <summary>End of the FTP test: the FTP it gave, marked on the ride.</summary>
        public void SendFtpMark(int ftpW, bool valid)
        {
            Send("{\"type\":\"ftpmark\",\"ftpW\":" + ftpW + ",\"valid\":" + (valid ? "true" : "false") + "}");
        }

        /// <summary>The workout ran to its end: the bridge ends the ride with a completed result.</summary>
        public void SendFinish() { Send("{\"type\":\"finish\"}"); }

        /// <summary>Sends weight (0 = unknown) and FTP to the League account through the bridge.</summary>
        public void SendWpSetProfile(float weightKg, int ftpW)
        {
            Send("{\"type\":\"wpSetProfile\",\"kg\":" + weightKg.ToString("0.##", CultureInfo.InvariantCulture) + ",\"ftp\":" + ftpW + "}");
        }

        /// <summary>
        /// Calls the League API (path relative to /wp-json/league/v1) through the bridge. cb gets the
        /// HTTP code and body on the main thread; code 0 means no network or no bridge.
        /// </summary>
        public void SendWpApi(string method, string path, string body, Action<int, string> cb)
        {
            int id = ++nextWpId;
            bool wyslane = Send("{\"type\":\"wpApi\",\"id\":" + id + ",\"method\":" + Tekst(method) + ",\"path\":" + Tekst(path) + ",\"body\":" + Tekst(body) + "}");
            if (!wyslane) { cb?.Invoke(0, null); return; }
            if (cb != null) wpCallbacks[id] = cb;
        }

        /// <summary>World JSON (world, worldmsg) do innych graczy przez mostek; obsłużony też lokalnie.</summary>
        public void SendWorldMessage(string json)
        {
            Send(json);
            InjectLocal(json);
        }

        /// <summary>Telemetria pokazu: dopisana do klipu pokazu i obsłużona jak z mostka. Zegar jazdy rusza na linii startu.</summary>
        public void FakeTelemetry(float d, float watts, float rpm, bool started, bool finished, float v)
        {
            if (!started) pokazStart = Time.time;
            string json = string.Format(CultureInfo.InvariantCulture,
                "{{\"type\":\"telemetry\",\"t\":{0:0.00},\"d\":{1:0.00},\"rd\":{1:0.00},\"v\":{2:0.000},\"power\":{3:0},\"power3s\":{3:0},\"cadence\":{4:0},\"finished\":{5}}}",
                Time.time - pokazStart, d, v, watts, rpm, finished ? "true" : "false");
            File.AppendAllText(showReplayPath, json + "\n");
            InjectLocal(json);
        }

        /// <summary>Sends the JSON when the socket is open; false when it is not.</summary>
        bool Send(string json)
        {
            OnSend?.Invoke(json);
            ClientWebSocket ws = socket;
            if (ws == null || ws.State != WebSocketState.Open) return false;
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            // Gniazdo przyjmuje jedno wysyłanie naraz, więc kolejne czekają na poprzednie.
            wysylanie = wysylanie.ContinueWith(_ => ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
            return true;
        }

        /// <summary>A JSON string literal; null gives "".</summary>
        static string Tekst(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s ?? "")
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }
}
