using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Scena bazowa budowana w kodzie: kamera, EventSystem oraz płótna menu i HUD,
    /// które wypełniają kolejne części gry.
    /// </summary>
    public static class ScenaBazowa
    {
        /// <summary>Rozdzielczość odniesienia płócien UI.</summary>
        public static readonly Vector2 Odniesienie = new Vector2(1920f, 1080f);

        public static void Zbuduj()
        {
            var kamera = new GameObject("Main Camera", typeof(Camera));
            kamera.tag = "MainCamera";
            new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
            Plotno("MenuCanvas", 0);
            GameObject hud = Plotno("HudCanvas", 10);
            BridgeClient mostek = Mostek();
            RouteManager trasy = Trasy(kamera, mostek);
            PrzegladarkaTras();
            trasy.hud = PanelePrzejazdu.Zbuduj(hud, mostek);
        }

        /// <summary>
        /// Trasy: RouteManager z katalogiem, zawodnik z postacią, CameraRig na kamerze
        /// i wybór trasy zapamiętanej w PlayerPrefs (domyślnie pierwszej). Zawodnik słucha telemetrii mostka.
        /// </summary>
        public static RouteManager Trasy(GameObject kamera, BridgeClient mostek)
        {
            var riderGo = new GameObject("Rider");
            riderGo.SetActive(false);
            RiderController rider = riderGo.AddComponent<RiderController>();
            rider.bridge = mostek;
            PostacKolarza.Zbuduj(rider.transform);
            riderGo.SetActive(true);
            var go = new GameObject("RouteManager");
            RouteManager rm = go.AddComponent<RouteManager>();
            go.AddComponent<RouteCatalog>();
            rm.rider = rider;
            rm.cameraRig = kamera.AddComponent<CameraRig>();
            rm.npcs = new GameObject("NpcRiders").AddComponent<NpcRiders>();
            rm.npcs.routes = rm;
            rm.Select(Mathf.Clamp(PlayerPrefs.GetInt(RouteManager.KluczTrasy, 0), 0, rm.routeIds.Length - 1));
            return rm;
        }

        /// <summary>Klient mostka; adres z flagi -garvoria-bridge (domyślnie ws://127.0.0.1:8765).</summary>
        public static BridgeClient Mostek()
        {
            return new GameObject("BridgeClient").AddComponent<BridgeClient>();
        }

        /// <summary>Przeglądarka tras na MenuCanvas (ukryta do otwarcia z menu) i RouteGate na obiekcie
        /// RouteManager; pola bramki są ustawiane przed pierwszym zastosowaniem wyłączeń.</summary>
        static void PrzegladarkaTras()
        {
            RouteManager trasy = Object.FindFirstObjectByType<RouteManager>();
            RouteCatalog katalog = trasy.GetComponent<RouteCatalog>();
            var go = new GameObject("RouteBrowser", typeof(RectTransform));
            RectTransform r = (RectTransform)go.transform;
            r.SetParent(GameObject.Find("MenuCanvas").transform, false);
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.offsetMin = r.offsetMax = Vector2.zero;
            RouteBrowser przegladarka = go.AddComponent<RouteBrowser>();
            przegladarka.catalog = katalog;
            go.SetActive(false);
            RouteGate bramka = trasy.gameObject.AddComponent<RouteGate>();
            bramka.browser = przegladarka;
            bramka.catalog = katalog;
            bramka.routes = trasy;
            bramka.ZastosujPonownie();
        }

        /// <summary>Płótno nakładkowe skalowane do rozdzielczości odniesienia.</summary>
        public static GameObject Plotno(string nazwa, int kolejnosc)
        {
            var go = new GameObject(nazwa, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            Canvas c = go.GetComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = kolejnosc;
            CanvasScaler s = go.GetComponent<CanvasScaler>();
            s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            s.referenceResolution = Odniesienie;
            s.matchWidthOrHeight = 0.5f;
            return go;
        }
    }
}
