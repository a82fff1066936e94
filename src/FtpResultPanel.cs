/*
 * Shows the result of an FTP test on a card and lets the rider apply it once. ShowOutcome caches
 * the outcome and resets the applied flag. It then fills the label, big number, detail, formula
 * and change-from-previous lines according to the protocol and validity, and brings the panel to
 * the front. UiApply stores the new FTP locally and sends it over the bridge together with the
 * stored weight; UiClose only hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GarvoRia.Ftp;

namespace GarvoRia
{
    // Wynik testu FTP — panel nakładany na jazdę: wynik z mostu, duża liczba FTP,
    // „USTAW JAKO NOWE FTP“ (zapis: PlayerPrefs + SendWpSetProfile) i Zamknij.
    public class FtpResultPanel : MonoBehaviour
    {
        public BridgeClient bridge;
        public GameObject panel;
        public TMP_Text ftpBig;
        public TMP_Text subText;
        public TMP_Text altText;
        public TMP_Text deltaText;
        public TMP_Text applyLabel;
        public Button applyBtn;

        FtpOutcome outcome;
        bool applied;

        // Podpis liczby zależy od protokołu (rampa 75% vs śr. 20 min ×95%),
        // więc etykietę szukamy po nazwie.
        TMP_Text ftpLabel;

        public void ShowOutcome(FtpOutcome o)
        {
            // These are reset before the null check, so a null outcome also leaves UiApply doing
            // nothing.
            applied = false;
            outcome = o;
            if (panel == null || o == null) return;

            bool rampa = o.Ramp;

            // The lookup is cached only when the label is found; a missing label is searched for
            // again on every call.
            if (ftpLabel == null)
            {
                Transform t = panel.transform.Find("Card/FtpLabel");
                ftpLabel = t != null ? t.GetComponent<TMP_Text>() : null;
            }
            if (ftpLabel != null) ftpLabel.text = rampa
                ? "TWOJE FTP (75% NAJLEPSZEJ MINUTY)"
                : "TWOJE FTP (95% ŚREDNIEJ Z 20 MINUT)";

            // An invalid result shows a dash instead of a number.
            if (ftpBig != null) ftpBig.text = o.valid ? o.ftpW.ToString() + " W" : "—";

            if (subText != null)
            {
                subText.text = o.valid
                    ? (rampa
                        ? $"NAJLEPSZA 1 MIN: {o.best1MinW} W · {o.minutes} MIN RAMPY · OSTATNI PRÓG {o.lastStepW} W" + (o.protocol == FtpProtocol.Lite ? " · LITE" : "")
                        : $"ŚREDNIA Z 20 MINUT: {o.avg20W} W · CAŁE 20 MINUT PRZEJECHANE")
                    : (rampa
                        ? "TEST NIEWAŻNY — MNIEJ NIŻ 3 PEŁNE MINUTY RAMPY"
                        : $"TEST NIEWAŻNY — PRZERWANY PRZED KOŃCEM 20 MINUT ({o.minutes} MIN Z 20)");
            }
            if (altText != null)
            {
                altText.text = !o.valid ? ""
                    : (rampa
                        ? $"WZÓR: FTP = 75% × {o.best1MinW} W = {o.ftpW} W"
                        : $"WZÓR: FTP = 95% × {o.avg20W} W = {o.ftpW} W");
            }

            // Różnica względem zapisanego FTP — tylko gdy poprzednie jest sensowne.
            float poprzednie = PlayerPrefs.GetFloat("liga.ftp", 0f);
            if (deltaText != null)
            {
                // A stored value below 50 W, including the default of 0 when nothing was saved, is
                // treated as absent and hides the line.
                if (!o.valid || poprzednie < 50f)
                {
                    deltaText.text = "";
                }
                else
                {
                    int zmiana = o.ftpW - UnityEngine.Mathf.RoundToInt(poprzednie);
                    // For example, a previous 250 W and a new 265 W give +15 W and +6%; a drop
                    // prints its own minus sign and uses a different colour.
                    float proc = poprzednie > 0f ? zmiana * 100f / poprzednie : 0f;
                    deltaText.text = zmiana >= 0
                        ? string.Format("POPRZEDNIE FTP: {0:0} W · <color=#CAF603>+{1} W (+{2:0.#}%)</color>", poprzednie, zmiana, proc)
                        : string.Format("POPRZEDNIE FTP: {0:0} W · <color=#FF7359>{1} W ({2:0.#}%)</color>", poprzednie, zmiana, proc);
                }
            }

            // Applying is possible only for a valid result.
            if (applyBtn != null) applyBtn.interactable = o.valid;
            if (applyLabel != null) applyLabel.text = o.valid ? "USTAW JAKO NOWE FTP" : "WYNIK NIEWAŻNY";

            panel.SetActive(true);
            panel.transform.SetAsLastSibling(); // panel na wierzch
        }

        public void UiApply()
        {
            // The applied flag means repeated clicks send the profile only once per shown outcome.
            if (outcome == null || !outcome.valid || applied) return;
            applied = true;

            PlayerPrefs.SetFloat("liga.ftp", outcome.ftpW);
            PlayerPrefs.Save();
            // Weight falls back to 0 when it was never stored, and it is sent alongside the new
            // FTP.
            float kg = PlayerPrefs.GetFloat("liga.weightKg", 0f);
            if (bridge != null) bridge.SendWpSetProfile(kg, outcome.ftpW);

            if (applyLabel != null) applyLabel.text = "USTAWIONO";
            if (applyBtn != null) applyBtn.interactable = false;
            Debug.Log("[ftp] nowe FTP zapisane: " + outcome.ftpW + " W (PlayerPrefs + konto Ligi)");
        }

        public void UiClose()
        {
            if (panel != null) panel.SetActive(false);
        }
    }
}
