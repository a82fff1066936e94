using System;

namespace GarvoRia
{
    /// <summary>
    /// Jedna wiadomość mostka, czytana przez JsonUtility: nazwy pól to klucze JSON. Typ wiadomości
    /// (telemetry, devices, wpApi, wpResult, world, worldmsg) mówi, które pola niesie.
    /// (telemetry, devices, result, wpstats, wpApi, wpResult) mówi, które pola niesie.
    /// </summary>
    [Serializable]
    public class BridgeMsg
    {
        public string type;

        // telemetry
        /// <summary>Ride time in seconds.</summary>
        public float t;
        /// <summary>Position on the route in metres.</summary>
        public float d;
        /// <summary>Distance ridden in metres; see <see cref="RideD"/>.</summary>
        public float rd;
        /// <summary>Speed [m/s] and cadence [rpm]; the rider follows them when DevDrive is off.</summary>
        public float v;
        public float cadence;
        /// <summary>The ride is paused on the bridge.</summary>
        public bool paused;
        /// <summary>3-second average power in W; below 0 means no reading.</summary>
        public float power3s;
        /// <summary>"ride" or "run".</summary>
        public string sport;
        /// <summary>Metres climbed so far.</summary>
        public float ascent;
        /// <summary>Route progress 0..1 as the bridge counts it.</summary>
        public float progress;
        /// <summary>The bridge reached the end of the course.</summary>
        public bool finished;

        /// <summary>Instant power [W] and heart rate [bpm]; the ride report records them each second.</summary>
        public float power;
        public float hr;

        // result (koniec jazdy)
        public bool completed;
        public float distanceM, timeSec, avgW, maxW, avgHr, maxHr, avgCadence, wkg, kg;
        public string rideId;

        // wpstats (statystyki konta, RideLog)
        public int stXp, stRunXp;
        public float stWeekDist, stRunWeekDist;
        public RideLog.Jazda[] stRecent;

        // devices
        public string panelVersion;
        public int kilka;
        /// <summary>The panel takes ride options (1).</summary>
        public int rideOpts;
        /// <summary>"yes"/"no": the trainer holds ERG targets; trainerKind "CPS" = a power meter only.</summary>
        public string trainerErg;
        public string trainerKind;
        /// <summary>Sparowane urządzenia: stan ("connected"…) i nazwa trenażera, bieżni i pulsometru; stan czujnika kadencji.</summary>
        public string trainerStatus, trainerName, runStatus, runName, hrStatus, hrName, cadenceStatus;

        // btlist: urządzenia znalezione przez skan Bluetooth mostka
        public BtDevice[] devices;

        [Serializable]
        public class BtDevice
        {
            public string deviceId;
            public string deviceName;
        }

        // wpApi (odpowiedź)
        public int id;
        public int code;
        public string body;

        // world: inni zawodnicy; worldmsg: JSON w napisie (np. looks)
        public Zawodnik[] riders;
        public int total;
        public string json;

        /// <summary>Zawodnik z wiadomości world.</summary>
        [Serializable]
        public class Zawodnik
        {
            public int id, userId;
            public string name, sport;
            public float d, v, power, wkg, cadence;
        }

        // ergState
        /// <summary>ERG holds the target; watts = the target it holds.</summary>
        public bool on;
        public float watts;

        // wpResult (jazda zapisana na koncie Ligi)
        public bool ok;
        /// <summary>Odcinki jazdy policzone przez Ligę: JSON SegRideResp.</summary>
        public string segJson;

        /// <summary>Distance ridden in metres (JSON key rd), unlike <see cref="d"/>, the route position.</summary>
        public float RideD => rd;
    }
}
