using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Menu główne na MenuCanvas i przełącznik menu/HUD: panele czujników, konta, opcji, profilu,
    /// treningów i lista urządzeń Bluetooth.
    /// </summary>
    public class MainMenuController : MonoBehaviour
    {
        public GameObject menuRoot;
        public GameObject hudCanvas;
        public GameObject sensorsPanel;
        public GameObject accountPanel;
        public GameObject optionsPanel;
        public GameObject profilePanel;
        public GameObject workoutsPanel;
        public GameObject btListPanel;
        /// <summary>Treść przewijanej listy urządzeń: wiersz = Button, TMP_Text i dziecko "Act".</summary>
        public RectTransform btListRoot;
        public CameraRig cameraRig;
        /// <summary>Licznik klatek na HUD.</summary>
        public TMP_Text fpsCounter;

        float fpsCzas;
        int fpsKlatki;

        void Update()
        {
            // The count is refreshed twice a second from the frames of that half-second.
            fpsKlatki++;
            fpsCzas += Time.unscaledDeltaTime;
            if (fpsCzas < 0.5f || fpsCounter == null) return;
            fpsCounter.text = Mathf.RoundToInt(fpsKlatki / fpsCzas) + " FPS";
            fpsKlatki = 0;
            fpsCzas = 0f;
        }
    }
}
