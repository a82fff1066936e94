/*
 * Draws the minimap each frame from the current RouteManager path. The route is resampled into a
 * fixed pool of point markers, and the player's dot is projected with the same centre and scale,
 * so both share one world-to-panel mapping. World x and z become panel x and y, and any marker
 * outside the mask rectangle is deactivated. Zoom lives only in PlayerPrefs, so UiCycleZoom
 * changes it and the next Update picks it up. Zbuduj must build the child layout that Update and
 * Dymek look up: 64 route points under trasa, and DotTemplate and Tooltip under dotsRoot.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Minimapa HUD-u: oś bieżącej trasy z góry (punkty) i kropki zawodników w oknie `mask`; poza
    /// oknem kropek nie widać. Trzy przybliżenia (cała trasa, 2 km, 600 m wokół zawodnika), zapisane
    /// w liga.minimap.zoom. Co 250 ms dymek z nazwą kropki pod kursorem.
    /// </summary>
    public class MinimapHud : MonoBehaviour
    {
        public const string Klucz = "liga.minimap.zoom";
        const int PunktyTrasy = 64;
        const float Tick = 0.25f, PromienKursora = 16f;
        /// <summary>Szerokość okna w metrach dla przybliżeń 1 i 2; 0 = cała trasa.</summary>
        static readonly float[] Okno = { 0f, 2000f, 600f };
        /// <summary>
        /// Labels are indexed in parallel with Okno, so both arrays need the same length.
        /// </summary>
        static readonly string[] Podpisy = { "CAŁA", "2 KM", "600 M" };

        public RouteManager routes;
        public Transform dotsRoot;
        public RectTransform mask;
        public Transform tooltip;
        public RectTransform trasa;
        public TMP_Text zoomLabel;

        /// <summary>
        /// The player's own dot, created on the first Update that has a usable path and reused
        /// after that.
        /// </summary>
        Transform ja;
        /// <summary>
        /// Unscaled time of the next tooltip refresh, so Dymek runs about four times a second
        /// instead of every frame.
        /// </summary>
        float nastepnyTick;

        /// <summary>
        /// Defaults to 1 (the 2 km window) when nothing is saved; the clamp keeps a stale or edited
        /// saved value from indexing past Okno or Podpisy.
        /// </summary>
        public int Zoom => Mathf.Clamp(PlayerPrefs.GetInt(Klucz, 1), 0, Okno.Length - 1);

        /// <summary>Next zoom level (after the closest comes the whole route); saved.</summary>
        public void UiCycleZoom()
        {
            // Wraps 2 back to 0, so from the default the cycle is 1 → 2 → 0 → 1.
            PlayerPrefs.SetInt(Klucz, (Zoom + 1) % Okno.Length);
            PlayerPrefs.Save();
        }

        void Update()
        {
            RoadPath path = routes.CurrentPath;
            // The label is set before the early return, so the button follows clicks even when
            // there is no route.
            zoomLabel.text = Podpisy[Zoom];
            if (path == null || path.TotalLength <= 0f) return;
            if (ja == null)
            {
                // The dot name comes from the saved player name, falling back to "TY"; it is what
                // the tooltip later shows.
                ja = Kropka(PlayerPrefs.GetString("liga.playerName", "TY"));
                ja.GetComponent<Graphic>().color = HudSkin.Lime;
            }
            Vector3 gracz = routes.rider.transform.position;
            Vector2 srodek = new Vector2(gracz.x, gracz.z);
            float skala;
            // Zoomed views centre on the player, and scale is panel pixels per metre. For example,
            // a 360 px mask at 600 m gives 0.6 px/m, so a point 300 m away lands at 180 px,
            // exactly on the edge.
            if (Okno[Zoom] > 0f) skala = mask.rect.width / Okno[Zoom];
            else
            {
                // The whole-route view ignores the player and fits the x/z bounding box of all
                // path points; min and max start at ±1e9 so the first point replaces both.
                Vector2 min = new Vector2(1e9f, 1e9f), max = -min;
                foreach (Vector3 p in path.points)
                {
                    min = Vector2.Min(min, new Vector2(p.x, p.z));
                    max = Vector2.Max(max, new Vector2(p.x, p.z));
                }
                srodek = (min + max) / 2f;
                // Fits the larger side into 90% of the mask width. A 4000 m wide route gives 0.081
                // px/m and spans 324 px, leaving 18 px on each side. Max(1f, …) avoids dividing by
                // zero for a single-point route.
                skala = 0.9f * mask.rect.width / Mathf.Max(1f, Mathf.Max(max.x - min.x, max.y - min.y));
            }
            for (int i = 0; i < PunktyTrasy; i++)
            {
                // Samples are evenly spaced from distance 0 to TotalLength inclusive, because i
                // reaches PunktyTrasy − 1; trasa needs at least PunktyTrasy children.
                Vector3 p = path.SamplePos(path.TotalLength * i / (PunktyTrasy - 1));
                Postaw(trasa.GetChild(i), p, srodek, skala);
            }
            Postaw(ja, gracz, srodek, skala);
            // Unscaled time keeps the tooltip refreshing while Time.timeScale is 0.
            if (Time.unscaledTime >= nastepnyTick)
            {
                nastepnyTick = Time.unscaledTime + Tick;
                Dymek();
            }
        }

        /// <summary>Stawia znacznik na mapie; poza oknem mapy chowa go.</summary>
        void Postaw(Transform t, Vector3 swiat, Vector2 srodek, float skala)
        {
            // Offset from the view centre in panel pixels, with world z mapped to panel y.
            Vector2 lok = (new Vector2(swiat.x, swiat.z) - srodek) * skala;
            ((RectTransform)t).anchoredPosition = lok;
            // Bounds are inclusive against half the mask size; a hidden marker is still moved.
            t.gameObject.SetActive(Mathf.Abs(lok.x) <= mask.rect.width / 2f && Mathf.Abs(lok.y) <= mask.rect.height / 2f);
        }

        /// <summary>Nowa kropka „Dot_nazwa” z wzorca DotTemplate; nazwa idzie do dymka.</summary>
        Transform Kropka(string nazwa)
        {
            Transform wzor = dotsRoot.Find("DotTemplate");
            // The clone copies the template's inactive state, so it stays hidden until Postaw
            // finds it inside the window.
            Transform k = Instantiate(wzor.gameObject, dotsRoot).transform;
            k.name = "Dot_" + nazwa;
            return k;
        }

        /// <summary>Dymek nad widoczną kropką w promieniu kursora; bez niej dymek znika.</summary>
        void Dymek()
        {
            // Without a mouse the probe point is far off screen, so no dot matches and the tooltip
            // is hidden.
            Vector2 mysz = Mouse.current != null ? Mouse.current.position.ReadValue() : new Vector2(-1e4f, -1e4f);
            foreach (Transform k in dotsRoot)
            {
                // Only active children with the Dot_ prefix count, which excludes the inactive
                // DotTemplate and the Tooltip itself. The dot's world position is passed with a
                // null camera and compared with the mouse in screen pixels.
                if (!k.name.StartsWith("Dot_") || !k.gameObject.activeSelf
                    || Vector2.Distance(RectTransformUtility.WorldToScreenPoint(null, k.position), mysz) > PromienKursora) continue;
                // Tooltip and dots share dotsRoot as parent, so the dot's local position plus 28
                // puts the tooltip just above it; the first match in child order wins.
                tooltip.localPosition = k.localPosition + new Vector3(0f, 28f, 0f);
                // Substring(4) strips the "Dot_" prefix.
                tooltip.GetComponentInChildren<TMP_Text>(true).text = k.name.Substring(4);
                tooltip.gameObject.SetActive(true);
                return;
            }
            tooltip.gameObject.SetActive(false);
        }

        /// <summary>Minimapa w prawym górnym rogu HudCanvas: okno, punkty trasy, kropki, dymek, przycisk przybliżenia.</summary>
        public static MinimapHud Zbuduj(GameObject hud, RouteManager routes)
        {
            // The 360×360 window sits in the top-right corner, 24 px from both edges, and also
            // serves as the mask for Postaw and the scale.
            RectTransform okno = EventUi.Fill(hud.transform, "Minimap", EventUi.CardBg, false).rectTransform;
            EventUi.Place(okno, Vector2.one, Vector2.one, new Vector2(-24f, -24f), new Vector2(360f, 360f));
            MinimapHud m = okno.gameObject.AddComponent<MinimapHud>();
            m.routes = routes;
            m.mask = okno;
            m.trasa = EventUi.Rect("Trasa", okno);
            // Exactly PunktyTrasy centre-anchored 5 px points, so the anchored positions from
            // Postaw are offsets from the centre.
            for (int i = 0; i < PunktyTrasy; i++)
                EventUi.Place(EventUi.Fill(m.trasa, "P" + i, HudSkin.Text2, false).rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(5f, 5f));
            RectTransform kropki = EventUi.Rect("Dots", okno);
            m.dotsRoot = kropki;
            RectTransform wzor = EventUi.Fill(kropki, "DotTemplate", HudSkin.Blue, false).rectTransform;
            EventUi.Place(wzor, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(14f, 14f));
            // The template stays inactive; Kropka clones it for each dot.
            wzor.gameObject.SetActive(false);
            RectTransform dymek = EventUi.Fill(kropki, "Tooltip", HudSkin.Navy, false).rectTransform;
            EventUi.Place(dymek, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0f), Vector2.zero, new Vector2(220f, 40f));
            EventUi.Text(dymek, "Name", "", 20f, HudSkin.TextHi, UiRuntimeFonts.Body, TextAlignmentOptions.Center);
            dymek.gameObject.SetActive(false);
            m.tooltip = dymek;
            // The button's label is handed out into zoomLabel, which Update fills from Podpisy.
            Button zoom = EventUi.Button(okno, "ZoomBtn", "", EventUi.BtnStyle.Ghost, m.UiCycleZoom, out m.zoomLabel, 20f, 6f);
            EventUi.Place((RectTransform)zoom.transform, new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(-8f, 8f), new Vector2(110f, 40f));
            return m;
        }
    }
}
