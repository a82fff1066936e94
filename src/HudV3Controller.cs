using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// HUD jazdy na HudCanvas: nakładka oczekiwania (do pierwszej telemetrii mostka), nakładka pauzy
    /// (gdy mostek zgłasza pauzę), menu pauzy oraz format tempa.
    /// </summary>
    public class HudV3Controller : MonoBehaviour
    {
        public BridgeClient bridge;
        public GameObject waitingOverlay;
        public GameObject pauseOverlay;
        /// <summary>Menu pauzy (Escape albo przycisk MENU).</summary>
        public GameObject menuPanel;

        void OnEnable()
        {
            if (bridge != null) bridge.OnTelemetry += Telemetria;
        }

        void OnDisable()
        {
            if (bridge != null) bridge.OnTelemetry -= Telemetria;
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
