using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Odcinki w grze: klient Ligi, pomiar na żywo, baner startu, panel wyścigu, neon, karta po jeździe
    /// i ekran rankingów, powiązane z mostkiem i trasami sceny. Trzyma ekran rankingów dla karty.
    /// </summary>
    public class SegmentsBootstrap : MonoBehaviour
    {
        public static SegmentsScreen Screen { get; private set; }

        void Awake()
        {
            // Składniki dochodzą do nieaktywnego obiektu, żeby przy OnEnable miały już swoje powiązania.
            var go = new GameObject("OdcinkiUi");
            go.SetActive(false);
            go.transform.SetParent(transform, false);
            SegmentsClient client = go.AddComponent<SegmentsClient>();
            client.bridge = FindFirstObjectByType<BridgeClient>(FindObjectsInactive.Include);
            client.routes = FindFirstObjectByType<RouteManager>(FindObjectsInactive.Include);
            SegmentLive live = go.AddComponent<SegmentLive>();
            live.bridge = client.bridge;
            live.client = client;
            SegPrompt prompt = go.AddComponent<SegPrompt>();
            prompt.live = live;
            SegRaceHud hud = go.AddComponent<SegRaceHud>();
            hud.live = live;
            hud.prompt = prompt;
            go.AddComponent<SegNeon>().live = live;
            SegmentResultCard card = go.AddComponent<SegmentResultCard>();
            card.bridge = client.bridge;
            card.live = live;
            card.client = client;
            Screen = go.AddComponent<SegmentsScreen>();
            Screen.client = client;
            go.SetActive(true);
        }
    }
}
