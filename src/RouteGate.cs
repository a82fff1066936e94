/*
 * Downloads a remote map configuration and applies it to the route selection screen. The
 * configuration holds disabled route ids, the tile order and the routes with a NOWA badge. Fetch
 * parses the JSON into the static collections Off, KafleGora and Nowe, which outlive scene changes
 * and are kept when a download fails. Apply then runs three steps in order: HideRows hides and
 * repacks list rows, HideCycleTiles hides cycle tiles, and FixSelectedRoute moves the selection
 * off a disabled route. Command-line flags can replace the downloaded lists, and downloads are
 * limited to one per RefetchAfterSec of unscaled time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace GarvoRia
{

    public class RouteGate : MonoBehaviour
    {
        const string Url = "https://league.example/wp-json/league/v1/ride/maps";
        /// <summary>
        /// Used twice: as the minimum gap between downloads in OnEnable, and as both the first
        /// delay and the repeat interval of ConfigTick.
        /// </summary>
        const float  RefetchAfterSec = 60f;

        public RouteBrowser browser;
        public RouteCatalog catalog;
        public RouteManager routes;

        /// <summary>
        /// Starting far in the past makes the first OnEnable download, because any unscaledTime
        /// minus -999 is at least 60.
        /// </summary>
        float lastFetch = -999f;

        /// <summary>
        /// Disabled route ids. It is static, so it is shared by every instance and survives scene
        /// reloads.
        /// </summary>
        static readonly HashSet<string> Off = new HashSet<string>();

        /// <summary>Panel WP „Mapy w programie → Kolejność i ikony”: kolejność kafli
        /// na ekranie wyboru trasy. Nieobecna w odpowiedzi → PUSTA.</summary>
        public static readonly List<string> KafleGora = new List<string>();

        /// <summary>Panel WP „Kolejność i ikony": trasy ze znaczkiem NOWA.
        /// Pusta → ekran znaczka nie dodaje.</summary>
        public static readonly HashSet<string> Nowe = new HashSet<string>();

        /// <summary>
        /// JsonUtility fills fields whose names match the JSON keys. A missing array stays null,
        /// and a missing ok stays false, which makes Fetch reject the response.
        /// </summary>
        [Serializable] class MapsMsg
        {
            public bool ok;
            public string[] disabled;
            public BandaDto[] bandy;    /* bandy z WordPressa */
            public string[] kafle_gora;
            public string[] nowe;
        }

        /// <summary>
        /// Clears both collections and refills them, so a null array leaves its collection empty.
        /// KafleGora keeps the order of the first occurrence of each trimmed id and skips repeats,
        /// while the set removes duplicates in Nowe.
        /// </summary>
        static void UstawKafle(string[] gora, string[] nowe)
        {
            KafleGora.Clear();
            Nowe.Clear();
            if (gora != null)
                foreach (string id in gora)
                    if (!string.IsNullOrEmpty(id) && !KafleGora.Contains(id.Trim()))
                        KafleGora.Add(id.Trim());
            if (nowe != null)
                foreach (string id in nowe)
                    if (!string.IsNullOrEmpty(id))
                        Nowe.Add(id.Trim());
            if (KafleGora.Count + Nowe.Count > 0)
                Debug.Log("[mapy] kafle z panelu: na górze "
                    + string.Join(",", KafleGora) + " · NOWA " + string.Join(",", Nowe));
        }

        /// <summary>
        /// Returns the value after an exact match of the flag, split on commas without trimming:
        /// "-garvoria-kafle a,b" gives ["a","b"]. If the flag is the last argument or is absent, it
        /// returns null.
        /// </summary>
        static string[] ArgLista(string flaga)
        {
            string[] a = Environment.GetCommandLineArgs();
            for (int i = 0; i < a.Length - 1; i++)
                if (a[i] == flaga) return a[i + 1].Split(',');
            return null;
        }

        /// <summary>Trasa wyłączona z panelu WordPress albo trasa tylko dla biegacza,
        /// gdy gracz nie biega.</summary>
        public static bool IsDisabled(string routeId)
        {
            // A null or empty id is never disabled. Otherwise the id is disabled if it is in Off,
            // or if it is runner-only while DyscyplinaGry.Bieganie is false.
            return !string.IsNullOrEmpty(routeId)
                && (Off.Contains(routeId) || (!DyscyplinaGry.Bieganie && TylkoBieg(routeId)));
        }

        /// <summary>Czy trasa z katalogu bieżącej sceny jest tylko dla biegacza.</summary>
        static bool TylkoBieg(string routeId)
        {
            // Reads the catalog of the current instance. With no instance or no entries, no route
            // counts as runner-only.
            RouteCatalog k = I != null ? I.catalog : null;
            if (k == null || k.entries == null) return false;
            foreach (RouteEntry e in k.entries)
                if (e != null && e.routeId == routeId) return e.tylkoBieg;
            return false;
        }

        /// <summary>Instancja bieżącej sceny.</summary>
        public static RouteGate I { get; private set; }

        void Awake()
        {
            // The instance that ran Awake last becomes I.
            I = this;
            // Reapplies when the discipline changes. OnDestroy removes the handler so that a
            // destroyed gate is not called.
            DyscyplinaGry.Changed += Apply;
            if (GetComponent<UpdateGate>() == null)
                gameObject.AddComponent<UpdateGate>();
            if (GetComponent<MapTilesDownloadUi>() == null)
                gameObject.AddComponent<MapTilesDownloadUi>();
            if (GetComponent<RouteExtras>() == null)
                gameObject.AddComponent<RouteExtras>();
            // Created only once and kept across scene loads with DontDestroyOnLoad.
            if (BandyZdalne.I == null)
            {
                GameObject o = new GameObject("BandyZdalne");
                DontDestroyOnLoad(o);
                o.AddComponent<BandyZdalne>();
            }
            // The first ConfigTick runs 60 s after Awake and then every 60 s.
            InvokeRepeating("ConfigTick", RefetchAfterSec, RefetchAfterSec);
        }

        void ConfigTick()
        {
            RideConfig.FetchIfStale(this);
        }

        void OnDestroy()
        {
            DyscyplinaGry.Changed -= Apply;
        }

        /// <summary>Ponownie przechodzi przez OnEnable: odświeżenie konfiguracji
        /// i listy wyłączeń (pobranie najwyżej raz na RefetchAfterSec).</summary>
        public void RefetchIfStale()
        {
            OnEnable();
        }

        /// <summary>Zastosuj wyłączenia PONOWNIE, bez pobierania.</summary>
        public void ZastosujPonownie()
        {
            Apply();
        }

        void OnEnable()
        {
            // The outer prefix scan only decides whether to search. The inner loop needs the exact
            // flag followed by a value. When both are found, Off is replaced and the download is
            // skipped. Otherwise execution continues to the throttle.
            RideConfig.FetchIfStale(this);
            /* flaga -garvoria-mapsoff id,id,... wymusza listę wyłączonych bez WordPressa */
            foreach (string a in Environment.GetCommandLineArgs())
                if (a.StartsWith("-garvoria-mapsoff"))
                {
                    string[] args = Environment.GetCommandLineArgs();
                    for (int arg = 0; arg < args.Length - 1; arg++)
                        if (args[arg] == "-garvoria-mapsoff")
                        {
                            Off.Clear();
                            foreach (string x in args[arg + 1].Split(','))
                                if (x.Trim().Length > 0) Off.Add(x.Trim());
                            Apply();
                            Debug.Log("[mapy] wymuszone wyłączone (flaga): " + string.Join(",", Off));
                            return;
                        }
                }
            // Within 60 s of the last download start, the cached lists are reapplied without a
            // request.
            if (Time.unscaledTime - lastFetch < RefetchAfterSec)
            {
                Apply();
                return;
            }
            // Set before the request starts, so enabling the gate again while a download is
            // running does not start a second one.
            lastFetch = Time.unscaledTime;
            StartCoroutine(Fetch());
        }

        IEnumerator Fetch()
        {
            using (UnityWebRequest req = UnityWebRequest.Get(Url))
            {
                // Timeout in seconds.
                req.timeout = 8;
                yield return req.SendWebRequest();
                if (req.result != UnityWebRequest.Result.Success)
                {
                    // A failed download leaves Off, KafleGora and Nowe as they were.
                    Apply();   /* bez internetu: lista zostaje z poprzedniego razu */
                    yield break;
                }
                MapsMsg msg = JsonUtility.FromJson<MapsMsg>(req.downloadHandler.text);
                if (msg == null || !msg.ok)
                {
                    Apply();
                    yield break;
                }
                // The bands and the tile lists are updated only for a response with ok set to
                // true.
                BandyZdalne.Ustaw(msg.bandy);
                UstawKafle(msg.kafle_gora, msg.nowe);
                // Cleared before it is refilled, so a response with an empty or missing disabled
                // list enables every route. On a dev non-mobile build Off stays empty and the list
                // is only logged.
                Off.Clear();
                if (msg.disabled != null && msg.disabled.Length > 0)
                    /* na dev (poza mobile) wyłączenia z panelu tylko się loguje */
                    if (GarvoRiaDev.IsDev && !LigaPlatforma.Mobilna)
                        Debug.Log("[mapy] DEV: panel WP wyłącza ("
                            + string.Join(",", msg.disabled) + ") — na dev pokazuję wszystko");
                    else
                    {
                        foreach (string id in msg.disabled) Off.Add(id);
                        Debug.Log("[mapy] wyłączone z panelu WP: " + string.Join(",", Off));
                    }
            }
            // Runs after the using block has disposed of the request.
            Apply();
        }

        void Apply()
        {
            // Without a catalog or a browser nothing is applied, including the flag overrides.
            if (catalog == null || browser == null) return;
            /* flaga do testu, bez WordPressa: -garvoria-kafle id,id,id */
            string[] ak = ArgLista("-garvoria-kafle");
            string[] an = ArgLista("-garvoria-nowe");
            // The flags override the panel lists. If only -garvoria-nowe is given, its list serves
            // as both the order and the badges: "-garvoria-nowe a,b" gives KafleGora [a,b] and
            // Nowe {a,b}.
            if (ak != null || an != null)
                UstawKafle(ak ?? an, an);
            HideRows();
            HideCycleTiles();
            FixSelectedRoute();
        }

        bool RowDisabled(RouteClick rc)
        {
            if (rc == null || catalog.entries == null) return false;
            // An index outside the catalog counts as enabled.
            if (rc.index < 0 || rc.index >= catalog.entries.Length) return false;
            return IsDisabled(catalog.entries[rc.index].routeId);
        }

        void HideRows()
        {
            browser.Uzgodnij();
            if (browser.routeLists == null) return;
            foreach (GameObject list in browser.routeLists)
            {
                if (list == null) continue;
                /* skaluje się z wiersza, nie z wysokości panelu */
                Transform t = list.transform;
                // These defaults are kept when a list has fewer than two rows or the measured step
                // is 1 or less. Example: rows at y -16 and -92 give a step of 76, so the visible
                // rows are placed at -16, -92, -168 and so on, which closes the gaps left by
                // hidden rows.
                float firstY = -16f, stepY = 76f;
                var rows = new List<RectTransform>();
                // Only direct children whose names start with Row_ are considered, in hierarchy
                // order, and each is assumed to be a RectTransform.
                foreach (Transform ch in t)
                    if (ch.name.StartsWith("Row_")) rows.Add((RectTransform)ch);
                if (rows.Count >= 2)
                {
                    firstY = rows[0].anchoredPosition.y;
                    float step = Mathf.Abs(rows[0].anchoredPosition.y - rows[1].anchoredPosition.y);
                    if (step > 1) stepY = step;
                }
                int vis = 0;
                foreach (RectTransform r in rows)
                {
                    RouteClick rc = r.GetComponent<RouteClick>();
                    /* wiersz cyklu nie chowa się tutaj — cykle obsługuje HideCycleTiles */
                    bool off = rc != null && !rc.isCycle && RowDisabled(rc);
                    r.gameObject.SetActive(!off);
                    if (!off)
                    {
                        r.anchoredPosition = new Vector2(
                            r.anchoredPosition.x, firstY - vis * stepY);
                        vis++;
                    }
                }
            }
        }

        /// <summary>Przebuduj rząd cykli (np. po zmianie grup poza RouteGate.Apply).</summary>
        public void RelayoutCycles()
        {
            if (browser != null && catalog != null) HideCycleTiles();
        }

        void HideCycleTiles()
        {
            if (browser.cyclesRow == null) return;
            browser.Uzgodnij();
            // rc.index of a cycle tile is an index into this list.
            var cyc = catalog.Cycles();
            foreach (Transform ch in browser.cyclesRow)
            {
                RouteClick rc = ch.GetComponent<RouteClick>();
                if (rc == null || !rc.isCycle) continue;
                /* cykl chowa się gdy WSZYSTKIE jego trasy (z routeIndex >= 0)
                 * są wyłączone */
                bool off = false;
                if (rc.index >= 0 && rc.index < cyc.Count)
                {
                    int grywalne = 0, wylaczone = 0;
                    foreach (RouteEntry ce in catalog.InCycle(cyc[rc.index]))
                        if (ce.routeIndex >= 0)
                        {
                            grywalne++;
                            if (IsDisabled(ce.routeId)) wylaczone++;
                        }
                    // Only routes with routeIndex >= 0 are counted. With 3 such routes all
                    // disabled the tile is hidden; with 2 of 3 disabled it stays. A cycle with no
                    // such routes stays visible.
                    off = grywalne > 0 && wylaczone == grywalne;
                }
                // A tile whose index is out of range is still passed here, with off set to false.
                browser.SetGateOff(rc.index, off);
            }
            // Laid out once, after every tile's state has been set.
            browser.LayoutGrid();
        }

        void FixSelectedRoute()
        {
            if (routes == null || catalog.entries == null) return;
            RouteEntry cur = null;
            foreach (RouteEntry e in catalog.entries)
                if (e != null && e.routeIndex == routes.Selected) { cur = e; break; }
            if (cur == null || !IsDisabled(cur.routeId))
                return;
            /* najpierw wulkan, potem pierwsza dostępna trasa */
            foreach (RouteEntry e in catalog.entries)
            {
                // The entry with id "wulkan" is preferred when it is playable and enabled.
                // Otherwise the first such entry in catalog order is chosen. If neither exists,
                // the selection stays unchanged.
                if (e != null && e.routeIndex >= 0 && e.routeId == "wulkan"
                    && !IsDisabled(e.routeId))
                {
                    Debug.Log("[mapy] wybrana trasa wyłączona w panelu — przełączam na " + e.name);
                    routes.SelectNoDownload(e.routeIndex);
                    return;
                }
            }
            foreach (RouteEntry e in catalog.entries)
            {
                if (e != null && e.routeIndex >= 0 && !IsDisabled(e.routeId))
                {
                    Debug.Log("[mapy] wybrana trasa wyłączona w panelu — przełączam na " + e.name);
                    routes.SelectNoDownload(e.routeIndex);
                    return;
                }
            }
        }
    }
}
