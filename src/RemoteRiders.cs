/*
 * Shows other players from bridge world messages. Each position message refreshes a per-id record
 * in zdalni, and Wybierz keeps the maxRiders nearest in Widoczni with a built rig while dropping
 * silent or distant ones. Looks from worldmsg messages are kept per id in wyglady and applied when
 * a rig exists or is later built. Update moves visible rigs along the player's path from their
 * reported speed. Once a second it reselects and sends the player's own position, power from
 * telemetry included.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;

namespace GarvoRia
{
    /// <summary>
    /// Inni gracze na trasie z wiadomości `world` mostka: zastępcze postaci RemoteRider_&lt;id&gt; (dzieci
    /// tego obiektu) na ich dystansach, dalej jadące swoją prędkością; najbliżej gracza co najwyżej
    /// maxRiders, kto milknie, znika. Wygląd z `looks` (w worldmsg): skóra, kask i strój, który wolno
    /// pobrać tylko z serwerów Ligi. Co sekundę gracz wysyła przez mostek swoją pozycję.
    /// </summary>
    public class RemoteRiders : MonoBehaviour
    {
        /// <summary>Serwery, z których wolno pobrać strój innego zawodnika.</summary>
        private static readonly string[] Zaufane = { "stroje.example", "league.example" };
        /// <summary>
        /// Picked by the tint number modulo four: "tint:6" gives 6 % 4 = 2, the third tone, and
        /// "tint:-1" gives 1 through Mathf.Abs.
        /// </summary>
        private static readonly Color[] Skora =
        {
            new Color(0.96f, 0.80f, 0.69f), new Color(0.87f, 0.67f, 0.52f), new Color(0.68f, 0.48f, 0.33f), new Color(0.42f, 0.28f, 0.19f),
        };
        /// <summary>
        /// A rider unheard for longer than this is removed, but only when Wybierz runs: on each
        /// position message and on each broadcast tick.
        /// </summary>
        private const float ZapomnijSek = 5f;
        private const float NadawanieSek = 1f;

        public int maxRiders = 12;
        public BridgeClient bridge;
        public RiderController rider;
        /// <summary>Id gracza w świecie (losowe na sesję); jego własna pozycja wraca pomijana.</summary>
        public int myId;

        /// <summary>Inny zawodnik: ostatnia wiadomość, dystans liczony dalej i postać (gdy widoczny).</summary>
        public class Zdalny
        {
            /// <summary>
            /// d starts at the reported distance and advances only while the rider is in Widoczni;
            /// widziany holds the Time.time of the last message.
            /// </summary>
            public BridgeMsg.Zawodnik dane;
            public float d, widziany;
            public GameObject postac;
        }

        /// <summary>
        /// Serializable so JsonUtility can fill it. skin is read as "tint:&lt;n&gt;", helmet names
        /// the helmet mesh, and suit names the downloaded texture.
        /// </summary>
        [Serializable]
        public class Wyglad
        {
            public string suit, suitUrl, skin, helmet;
        }

        [Serializable]
        private class Wpis
        {
            public int id;
            public Wyglad look;
        }

        [Serializable]
        private class Looks
        {
            public string type;
            public Wpis[] looks;
        }

        private readonly Dictionary<int, Zdalny> zdalni = new Dictionary<int, Zdalny>();
        /// <summary>
        /// Kept apart from zdalni, so a look that arrives before the rider's first position is
        /// still applied when the rig is built; entries are not removed here.
        /// </summary>
        private readonly Dictionary<int, Wyglad> wyglady = new Dictionary<int, Wyglad>();
        /// <summary>
        /// Starts at zero, so the first Update with a path broadcasts at once.
        /// </summary>
        private float nadajO;
        /// <summary>Moc gracza [W] i jego waga [kg] z ostatniej telemetrii, wysyłane z jego pozycją (moc i W/kg).</summary>
        private float moc, waga;

        /// <summary>Widoczni zawodnicy, najbliżsi gracza.</summary>
        public readonly List<Zdalny> Widoczni = new List<Zdalny>();

        void Awake()
        {
            // A preset non-zero id is kept; otherwise a six-digit id from 100000 to 999998, since
            // the integer Range excludes its maximum.
            if (myId == 0) myId = UnityEngine.Random.Range(100000, 999999);
        }

        void OnEnable()
        {
            // Handlers are attached only if bridge is set before the component is enabled.
            if (bridge == null) return;
            bridge.OnWorld += Swiat;
            bridge.OnTelemetry += Telemetria;
        }

        void OnDisable()
        {
            if (bridge == null) return;
            bridge.OnWorld -= Swiat;
            bridge.OnTelemetry -= Telemetria;
        }

        private void Telemetria(BridgeMsg m)
        {
            moc = Mathf.Max(0f, m.power3s);
            // Weight keeps its last positive value, so telemetry without kg does not reset W/kg.
            if (m.kg > 0f) waga = m.kg;
        }

        private void Swiat(BridgeMsg m)
        {
            // worldmsg carries a second JSON document in m.json, parsed on its own; any other
            // message is treated as a position list.
            if (m.type == "worldmsg")
            {
                Looks l = null;
                try { l = JsonUtility.FromJson<Looks>(m.json); }
                catch (ArgumentException e) { Debug.LogWarning("[riders] zły JSON worldmsg: " + e.Message); }
                if (l == null || l.type != "looks" || l.looks == null) return;
                foreach (Wpis w in l.looks)
                {
                    if (w.look == null) continue;
                    // A rejected suit URL clears the suit fields only; the skin and helmet of the
                    // same entry are still stored.
                    if (!string.IsNullOrEmpty(w.look.suitUrl) && !ZLigi(w.look.suitUrl))
                    {
                        Debug.LogWarning("[riders] strój #" + w.id + " spoza Ligi odrzucony: " + w.look.suitUrl);
                        w.look.suit = w.look.suitUrl = null;
                    }
                    wyglady[w.id] = w.look;
                    // A rig that already exists is dressed now; otherwise Wybierz dresses it when
                    // it is built.
                    if (zdalni.TryGetValue(w.id, out Zdalny z) && z.postac != null) Ubierz(z.postac, w.look);
                }
                return;
            }
            if (m.riders == null) return;
            foreach (BridgeMsg.Zawodnik r in m.riders)
            {
                if (r.id == myId) continue;
                if (!zdalni.TryGetValue(r.id, out Zdalny z)) zdalni[r.id] = z = new Zdalny();
                z.dane = r;
                // Each message replaces the extrapolated distance with the reported one.
                z.d = r.d;
                z.widziany = Time.time;
            }
            Wybierz();
        }

        /// <summary>Adres https z serwera Ligi.</summary>
        public static bool ZLigi(string url)
        {
            // Needs an absolute URL, the https scheme and a host exactly equal to a listed entry,
            // so subdomains of a listed host do not match.
            return Uri.TryCreate(url, UriKind.Absolute, out Uri u) && u.Scheme == Uri.UriSchemeHttps && Array.IndexOf(Zaufane, u.Host) >= 0;
        }

        /// <summary>Najbliższych maxRiders dostaje postać (w jeździe solo nikt); reszta i zapomniani ją tracą.</summary>
        private void Wybierz()
        {
            float ja = rider != null ? rider.VisualDistance : 0f;
            var lista = new List<Zdalny>();
            // Iterates a copy so entries can be removed from zdalni inside the loop.
            foreach (var para in new List<KeyValuePair<int, Zdalny>>(zdalni))
            {
                Zdalny z = para.Value;
                if (Time.time - z.widziany > ZapomnijSek)
                {
                    zdalni.Remove(para.Key);
                    if (z.postac != null) Destroy(z.postac);
                    continue;
                }
                lista.Add(z);
            }
            // Orders by distance gap either ahead or behind: with the player at 100 m, riders at
            // 130 m and 85 m have gaps 30 and 15, so 85 m comes first.
            lista.Sort((a, b) => Mathf.Abs(a.d - ja).CompareTo(Mathf.Abs(b.d - ja)));
            Widoczni.Clear();
            for (int i = 0; i < lista.Count; i++)
            {
                Zdalny z = lista[i];
                // Riders past the limit, or all riders in a solo ride, lose their rig and stay out
                // of Widoczni, so their d is not advanced until the next message.
                if (i >= maxRiders || RideOptions.Active.Solo)
                {
                    if (z.postac != null) Destroy(z.postac);
                    z.postac = null;
                    continue;
                }
                Widoczni.Add(z);
                if (z.postac != null) continue;
                z.postac = new GameObject("RemoteRider_" + z.dane.id);
                z.postac.transform.SetParent(transform, false);
                // Each rig gets its own skin and clothes materials, so tinting one rider leaves
                // the others unchanged.
                Transform glowa = PostacKolarza.Zbuduj(z.postac.transform).transform.Find("Male_Head");
                glowa.GetComponent<SkinnedMeshRenderer>().sharedMaterial = Material("M_Skin");
                var stroj = new GameObject("Stroj").AddComponent<SkinnedMeshRenderer>();
                stroj.transform.SetParent(z.postac.transform, false);
                stroj.sharedMaterial = Material("M_Clothes");
                // Placed under Postac, the head's parent, where Ubierz finds it as Postac/Helmet.
                new GameObject("Helmet").AddComponent<SkinnedMeshRenderer>().transform.SetParent(glowa.parent, false);
                if (wyglady.TryGetValue(z.dane.id, out Wyglad w)) Ubierz(z.postac, w);
            }
        }

        private static Material Material(string nazwa)
        {
            return new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = nazwa };
        }

        private void Ubierz(GameObject postac, Wyglad w)
        {
            Material skora = postac.transform.Find("Postac/Male_Head").GetComponent<SkinnedMeshRenderer>().sharedMaterial;
            // Other skin formats, or a number that fails invariant-culture parsing, leave the
            // colour as it is.
            if (w.skin != null && w.skin.StartsWith("tint:") && int.TryParse(w.skin.Substring(5), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                skora.color = Skora[Mathf.Abs(n) % Skora.Length];
            if (!string.IsNullOrEmpty(w.helmet))
                postac.transform.Find("Postac/Helmet").GetComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = "Kask_" + w.helmet };
            if (!string.IsNullOrEmpty(w.suitUrl))
                StartCoroutine(Stroj(postac.transform.Find("Stroj").GetComponent<SkinnedMeshRenderer>().sharedMaterial, w));
        }

        /// <summary>
        /// Waits for the download; a successful, decodable image becomes the clothes material's
        /// main texture, otherwise the temporary texture is destroyed and a warning logged.
        /// </summary>
        private static IEnumerator Stroj(Material m, Wyglad w)
        {
            using UnityWebRequest r = UnityWebRequest.Get(w.suitUrl);
            yield return r.SendWebRequest();
            // LoadImage resizes this 2×2 texture to the decoded image.
            var tex = new Texture2D(2, 2) { name = w.suit };
            if (r.result == UnityWebRequest.Result.Success && tex.LoadImage(r.downloadHandler.data))
            {
                m.mainTexture = tex;
                yield break;
            }
            Destroy(tex);
            Debug.LogWarning("[riders] strój " + w.suitUrl + " niedostępny: " + r.error);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            RoadPath path = rider != null ? rider.path : null;
            foreach (Zdalny z in Widoczni)
            {
                // Dead reckoning: at v = 10 m/s and 60 frames a second, d grows by about 0.167 m
                // per frame.
                z.d += z.dane.v * dt;
                if (path == null || z.postac == null) continue;
                z.postac.GetComponent<BikeSync>().overrideSpeed = z.dane.v;
                path.Sample(path.Wrap(z.d), out Vector3 pos, out Quaternion rot);
                // For non-negative ids, id % 3 - 1 is -1, 0 or 1, giving lanes 0.8 m left of, on,
                // or right of the player's lane base; id 100004 leaves remainder 2, so +0.8 m.
                float pas = rider.laneBase + (z.dane.id % 3 - 1) * 0.8f;
                z.postac.transform.SetPositionAndRotation(pos + rot * Vector3.right * pas + Vector3.up * rider.rideHeight, rot);
            }
            // Reselection and broadcast run once per NadawanieSek and only while the player has a
            // path.
            if (Time.time < nadajO || path == null) return;
            nadajO = Time.time + NadawanieSek;
            Wybierz();
            if (bridge == null) return;
            LoginGate bramka = FindFirstObjectByType<LoginGate>(FindObjectsInactive.Include);
            // Braces are doubled for string.Format and the invariant culture keeps dots as decimal
            // marks. Quotes are removed from the name, userId is 0 unless logged in, and wkg is 0
            // with no weight: 250 W at 70 kg sends 3.57.
            bridge.SendWorldMessage(string.Format(CultureInfo.InvariantCulture,
                "{{\"type\":\"world\",\"riders\":[{{\"id\":{0},\"userId\":{6},\"name\":\"{1}\",\"d\":{2:0.0},\"v\":{3:0.00},\"power\":{4:0},\"wkg\":{7:0.00},\"cadence\":{5:0},\"sport\":\"{8}\"}}],\"total\":1}}",
                myId, PlayerPrefs.GetString("liga.playerName", "Zawodnik Ligi").Replace("\"", ""), rider.VisualDistance, rider.SmoothSpeed, moc, rider.SmoothCadence,
                bramka != null && bramka.Zalogowany ? PlayerPrefs.GetInt("liga.userId", 0) : 0, waga > 0f ? moc / waga : 0f, DyscyplinaGry.Bieganie ? "run" : "ride"));
        }
    }
}
