using UnityEngine;
using UnityEngine.InputSystem;

namespace GarvoRia
{
    /// <summary>
    /// Klawisz Escape: zamyka najwyższe okno (modal, karta zawodnika, raport, ekrany i panele menu od góry), a gdy nic nie jest
    /// otwarte w czasie jazdy, otwiera albo zamyka menu pauzy.
    /// </summary>
    public class UiEscapeRouter : MonoBehaviour
    {
        public MainMenuController menu;

        void Update()
        {
            Keyboard k = Keyboard.current;
            if (k != null && k.escapeKey.wasPressedThisFrame) Escape();
        }

        /// <summary>Jedno naciśnięcie Escape; true, gdy coś zamknęło albo przełączyło.</summary>
        public bool Escape()
        {
            if (InfoModal.CloseTop()) return true;
            // Jak ich ZAMKNIJ / WSTECZ: karta zawodnika i raport na HUD, potem ekrany menu (pierwszy wybór dyscypliny nie ma WSTECZ).
            RiderProfilePopup karta = menu.hudCanvas.GetComponent<RiderProfilePopup>();
            if (karta != null && karta.panel.activeInHierarchy) { karta.UiClose(); return true; }
            if (RideReport.Current != null && RideReport.Current.IsShown) { RideReport.Current.UiClose(); return true; }
            if (RideOptionsScreen.Current != null && RideOptionsScreen.Current.AnyOpen) { RideOptionsScreen.Current.Cancel(); return true; }
            Transform wstecz = menu.transform.Find("DyscyplinaStart/Wstecz");
            if (wstecz != null) { wstecz.GetComponent<UnityEngine.UI.Button>().onClick.Invoke(); return true; }
            if (GarageController.Current != null && GarageController.Current.panel.activeInHierarchy) { GarageController.Current.UiToggle(); return true; }
            GameObject[] panele = menu.Panele();
            for (int i = panele.Length - 1; i >= 0; i--)
                if (panele[i] != null && panele[i].activeInHierarchy)
                {
                    if (panele[i] == menu.btListPanel) menu.UiBtCancel();
                    else panele[i].SetActive(false);
                    return true;
                }
            HudV3Controller hud = menu.hudCanvas.GetComponent<HudV3Controller>();
            if (hud == null || !menu.hudCanvas.activeInHierarchy || menu.menuRoot.activeInHierarchy) return false;
            hud.UiToggleMenu();
            return true;
        }
    }
}
