using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Kto prowadzi zawodnika: zwykle telemetria mostka, w pokazie także replay (poza z TelemetryReplay).
    /// Widok pokazu na HUD: klip, czas pozy, dystans, minięte linie startu i mety.
    /// </summary>
    public class ControllerRouter : MonoBehaviour
    {
        public static ControllerRouter Instance { get; private set; }

        public RiderController rider;
        /// <summary>Napis widoku pokazu; ukryty poza pokazem.</summary>
        public TMP_Text widok;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>Włącza pozę pokazu na zawodniku i widok pokazu.</summary>
        public void OpenShowDebug()
        {
            TelemetryReplay.Instance.enabled = true;
            widok.gameObject.SetActive(true);
        }

        void Update()
        {
            TelemetryReplay r = TelemetryReplay.Instance;
            if (r == null || !widok.gameObject.activeSelf) return;
            float d = rider.VisualDistance;
            widok.text = "POKAZ · KLIP " + (r.ProbkiKlipu < 0 ? "—" : r.ProbkiKlipu.ToString()) + " · " + r.PozaT.ToString("0.0") + " S · " + d.ToString("0") + " M"
                + (d >= ReelTimeline.FinishLineM ? " · META" : d >= ReelTimeline.StartLineM ? " · START" : "");
        }
    }
}
