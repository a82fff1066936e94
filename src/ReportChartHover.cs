using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GarvoRia
{
    /// <summary>
    /// Kursor wykresu raportu: pionowa kreska i podpis (czas, moc, kadencja) próbki pod myszą albo
    /// pod wskazanym ułamkiem szerokości.
    /// </summary>
    public class ReportChartHover : MonoBehaviour
    {
        public RideReport report;
        public RectTransform marker;
        public TMP_Text label;

        readonly Vector3[] rogi = new Vector3[4];

        void Update()
        {
            if (Mouse.current == null) return;
            Vector2 mysz = Mouse.current.position.ReadValue();
            var r = (RectTransform)transform;
            if (!RectTransformUtility.RectangleContainsScreenPoint(r, mysz)) return;
            r.GetWorldCorners(rogi);
            ShowAt((mysz.x - rogi[0].x) / Mathf.Max(1f, rogi[2].x - rogi[0].x));
        }

        /// <summary>Puts the marker at x01 of the chart width and labels the sample there.</summary>
        public void ShowAt(float x01)
        {
            if (!report.Probka(x01, out float s, out float w, out float c)) { Ukryj(); return; }
            x01 = Mathf.Clamp01(x01);
            marker.anchorMin = new Vector2(x01, 0f);
            marker.anchorMax = new Vector2(x01, 1f);
            marker.gameObject.SetActive(true);
            int t = Mathf.RoundToInt(s);
            label.text = $"{t / 60}:{t % 60:00} · " + (report.Bieg ? "" : Mathf.RoundToInt(w) + " W · ")
                + Mathf.RoundToInt(c) + (report.Bieg ? " SPM" : " RPM");
        }

        internal void Ukryj()
        {
            marker.gameObject.SetActive(false);
        }
    }
}
