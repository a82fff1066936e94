using UnityEngine;

namespace GarvoRia
{
    /// <summary>HUD jazdy na HudCanvas: nakładki oczekiwania i pauzy oraz format tempa.</summary>
    public class HudV3Controller : MonoBehaviour
    {
        public GameObject waitingOverlay;
        public GameObject pauseOverlay;

        /// <summary>Pace per km as "m:ss" (3 m/s gives "5:33"); "--:--" when there is no speed.</summary>
        public static string Tempo(float metresPerSecond)
        {
            if (metresPerSecond <= 0f) return "--:--";
            int s = Mathf.RoundToInt(1000f / metresPerSecond);
            return (s / 60) + ":" + (s % 60).ToString("00");
        }
    }
}
