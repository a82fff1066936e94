using System.Globalization;
using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Karta zawodnika na HudCanvas: nazwa, numer konta, dyscyplina i jego bieżąca jazda.</summary>
    public class RiderProfilePopup : MonoBehaviour
    {
        public GameObject panel;
        public TMP_Text nameText, infoText, statsText;
        /// <summary>Ranga i notka pod statystykami: Show je czyści, wypełnia je wołający (film z profilem rywala).</summary>
        public TMP_Text rankText, noteText;
        /// <summary>Metryczka zawodnika (numer konta, dyscyplina).</summary>
        public TMP_Text metaText => infoText;

        /// <summary>
        /// Shows the rider: power [W] and W/kg (a ride only), distance on the route [m], speed [m/s]
        /// (a run shows pace instead of speed).
        /// </summary>
        public void Show(string name, int userId, float watts, float wkg, float distanceM, bool run, float speedMs)
        {
            panel.SetActive(true);
            panel.transform.SetAsLastSibling();
            nameText.text = string.IsNullOrEmpty(name) ? "ZAWODNIK" : name.ToUpperInvariant();
            rankText.text = noteText.text = "";
            infoText.text = (userId > 0 ? "#" + userId + " · " : "") + (run ? "BIEG" : "ROWER");
            string km = (distanceM / 1000f).ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',') + " KM";
            statsText.text = run
                ? "TEMPO " + HudV3Controller.Tempo(speedMs) + " /KM\nDYSTANS " + km
                : Mathf.RoundToInt(watts) + " W · " + wkg.ToString("0.0", CultureInfo.InvariantCulture).Replace('.', ',') + " W/KG\n"
                  + (speedMs * 3.6f).ToString("0.0", CultureInfo.InvariantCulture).Replace('.', ',') + " KM/H · DYSTANS " + km;
        }

        public void UiClose() { panel.SetActive(false); }

        /// <summary>Karta (schowana) na środku HudCanvas; komponent na samym płótnie.</summary>
        public static RiderProfilePopup Zbuduj(GameObject hud)
        {
            RiderProfilePopup p = hud.AddComponent<RiderProfilePopup>();
            RectTransform karta = EventUi.Card((RectTransform)hud.transform, "RiderPopup", EventUi.CardBg).rectTransform;
            EventUi.Place(karta, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(560f, 300f));
            p.panel = karta.gameObject;
            p.nameText = EventUi.Ellipsis(EventUi.Text(karta, "Name", "", 40f, HudSkin.TextHi, UiRuntimeFonts.Display));
            EventUi.TopLeft(p.nameText.rectTransform, 32f, 24f, 496f, 52f);
            p.infoText = EventUi.Text(karta, "Info", "", 22f, HudSkin.Label, UiRuntimeFonts.Body);
            EventUi.TopLeft(p.infoText.rectTransform, 32f, 80f, 496f, 30f);
            p.statsText = EventUi.Text(karta, "Stats", "", 28f, HudSkin.Lime, UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopLeft, true);
            EventUi.TopLeft(p.statsText.rectTransform, 32f, 124f, 496f, 80f);
            p.rankText = EventUi.Text(karta, "Rank", "", 20f, HudSkin.TextHi, UiRuntimeFonts.DisplaySemi);
            EventUi.TopLeft(p.rankText.rectTransform, 32f, 210f, 290f, 28f);
            p.noteText = EventUi.Ellipsis(EventUi.Text(karta, "Note", "", 18f, HudSkin.Label, UiRuntimeFonts.Body));
            EventUi.TopLeft(p.noteText.rectTransform, 32f, 242f, 290f, 28f);
            var zamknij = EventUi.Button(karta, "Close", "ZAMKNIJ", EventUi.BtnStyle.Ghost, p.UiClose, out _, 22f, 8f);
            EventUi.Place((RectTransform)zamknij.transform, new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(-24f, 20f), new Vector2(200f, 54f));
            p.panel.SetActive(false);
            return p;
        }
    }
}
