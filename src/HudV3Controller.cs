using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// HUD jazdy na HudCanvas: nakładka oczekiwania (do pierwszej telemetrii mostka), nakładka pauzy
    /// (gdy mostek zgłasza pauzę), menu pauzy, nazwa trybu kamery przez chwilę po jego zmianie oraz format tempa.
    /// </summary>
    public class HudV3Controller : MonoBehaviour
    {
        public BridgeClient bridge;
        public GameObject waitingOverlay;
        public GameObject pauseOverlay;
        public CameraRig cameraRig;
        public GameObject cameraModeLabel;
        /// <summary>Jak długo nazwa trybu kamery zostaje na ekranie [s].</summary>
        public float cameraModeSeconds = 2f;
        private float cameraModeUntil;
        /// <summary>Menu pauzy (Escape albo przycisk MENU).</summary>
        public GameObject menuPanel;

        void OnEnable()
        {
            if (bridge != null) bridge.OnTelemetry += Telemetria;
            if (cameraRig != null) cameraRig.OnModeChanged += TrybKamery;
        }

        void OnDisable()
        {
            if (bridge != null) bridge.OnTelemetry -= Telemetria;
            if (cameraRig != null) cameraRig.OnModeChanged -= TrybKamery;
        }

        void Update()
        {
            if (cameraModeLabel != null && cameraModeLabel.activeSelf && Time.unscaledTime >= cameraModeUntil) cameraModeLabel.SetActive(false);
        }

        private void TrybKamery(CameraRig.Mode m)
        {
            string nazwa = cameraRig.ModeName;
            cameraModeLabel.GetComponentInChildren<TMP_Text>(true).text = nazwa;
            cameraModeLabel.SetActive(nazwa.Length > 0);
            cameraModeUntil = Time.unscaledTime + cameraModeSeconds;
        }

        private void Telemetria(BridgeMsg m)
        {
            if (waitingOverlay != null) waitingOverlay.SetActive(false);
            if (pauseOverlay != null) pauseOverlay.SetActive(m.paused);
        }

        /// <summary>Otwiera albo zamyka menu pauzy.</summary>
        public void UiToggleMenu()
        {
            menuPanel.SetActive(!menuPanel.activeSelf);
        }

        /// <summary>Opcje grafiki z menu pauzy: menu pauzy się chowa, otwiera się panel opcji menu głównego.</summary>
        public void UiGraphicsOptions()
        {
            menuPanel.SetActive(false);
            MainMenuController menu = FindFirstObjectByType<MainMenuController>(FindObjectsInactive.Include);
            if (!menu.optionsPanel.activeSelf) menu.UiToggleOptions();
        }

        /// <summary>Pace per km as "m:ss" (3 m/s gives "5:33"); "--:--" when there is no speed.</summary>
        public static string Tempo(float metresPerSecond)
        {
            if (metresPerSecond <= 0f) return "--:--";
            int s = Mathf.RoundToInt(1000f / metresPerSecond);
            return (s / 60) + ":" + (s % 60).ToString("00");
        }
    }
}
