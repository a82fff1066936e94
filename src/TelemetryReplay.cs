using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace GarvoRia
{
    /// <summary>
    /// Pokaz na zawodniku: poza z próbek scenariusza (ReelTimeline) nałożona na jego ruch z telemetrii
    /// pokazu (slalom, przechył, biodra na zmianę co obrót korby). Włącza ją ControllerRouter; przy
    /// włączeniu czyta klip pokazu spod <see cref="ShowUrl"/>.
    /// </summary>
    public class TelemetryReplay : MonoBehaviour
    {
        private const float PromienKolaM = 0.335f;

        /// <summary>Adres klipu pokazu (nagrana telemetria, JSON w wierszu).</summary>
        public static string ShowUrl;
        public static TelemetryReplay Instance { get; private set; }

        /// <summary>Próbki w klipie pokazu; -1 = klipu nie da się odczytać.</summary>
        public int ProbkiKlipu { get; private set; }
        /// <summary>Czas pokazu [s] ostatniej pozy.</summary>
        public float PozaT { get; private set; }

        private Transform biodra;
        private float yaw, lean, biodro, krok;
        private bool poza;

        void Awake()
        {
            Instance = this;
            biodra = transform.Find("Postac/Hips");
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        void OnEnable()
        {
            StartCoroutine(Klip());
        }

        private IEnumerator Klip()
        {
            ProbkiKlipu = -1;
            if (string.IsNullOrEmpty(ShowUrl)) yield break;
            using UnityWebRequest r = UnityWebRequest.Get(ShowUrl);
            yield return r.SendWebRequest();
            if (r.result == UnityWebRequest.Result.Success)
                ProbkiKlipu = r.downloadHandler.text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>
        /// Ustawia pozę pokazu (stosowaną po ruchu zawodnika); zwraca kąt koła [deg] na dystansie d i
        /// uniesienie postaci [m] w rytmie korby (0 w pauzie i bez kadencji).
        /// </summary>
        public (float kol, float air) UstawReel(float t, float yaw, float lean, float biodroP, float stepS, float iStep, float fCad, float d, bool paused)
        {
            PozaT = t;
            this.yaw = yaw;
            this.lean = lean;
            biodro = biodroP;
            krok = iStep;
            poza = !paused;
            float kol = Mathf.Repeat(d / PromienKolaM * Mathf.Rad2Deg, 360f);
            float air = paused || fCad <= 0f ? 0f : 0.004f * stepS * Mathf.Abs(Mathf.Sin(biodroP * Mathf.PI));
            return (kol, air);
        }

        void LateUpdate()
        {
            if (!poza) return;
            transform.rotation *= Quaternion.Euler(0f, yaw, lean);
            float strona = Mathf.Repeat(krok, 2f) < 1f ? 1f : -1f;
            if (biodra != null) biodra.localRotation = Quaternion.Euler(0f, 0f, 4f * strona * Mathf.Sin(biodro * Mathf.PI));
        }
    }
}
