using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Profil w menu: kolumna kart na karcie panelu profilu. Pierwsza karta (dane zawodnika) jest
    /// wzorem kart kont; karta Stravy powstaje z niej przez StravaTile.Ensure. RelayoutCards układa
    /// widoczne karty jedna pod drugą.
    /// </summary>
    public class ProfileScreen : MonoBehaviour
    {
        const float Margines = 48f;
        const float Gora = 110f;
        const float Odstep = 16f;

        public BridgeClient bridge;
        RectTransform kolumna, wzor;
        TMP_Text dane;

        /// <summary>Dodaje profil do panelu profilu menu (przed jego pierwszym otwarciem).</summary>
        public static ProfileScreen Zbuduj(GameObject profilePanel, BridgeClient mostek)
        {
            ProfileScreen p = profilePanel.AddComponent<ProfileScreen>();
            p.bridge = mostek;
            RectTransform karta = (RectTransform)profilePanel.transform.Find("Karta");
            p.kolumna = EventUi.Rect("Karty", karta);
            EventUi.Stretch(p.kolumna, Margines, Gora, Margines, Margines);
            p.wzor = EventUi.Rect("CardProfil", p.kolumna);
            EventUi.Card(p.wzor, "Bg", HudSkin.Navy3, 12f, false);
            EventUi.TopLeft(EventUi.Fill(p.wzor, "HeadMark", HudSkin.Lime, false).rectTransform, 24f, 24f, 6f, 22f);
            EventUi.TopLeft(EventUi.Text(p.wzor, "Head", "ZAWODNIK", 20f, HudSkin.TextHi, UiRuntimeFonts.Display).rectTransform, 40f, 20f, 400f, 28f);
            p.dane = EventUi.Text(p.wzor, "Dane", "", 17f, HudSkin.Text2, UiRuntimeFonts.Body);
            EventUi.TopLeft(p.dane.rectTransform, 24f, 60f, 600f, 26f);
            return p;
        }

        /// <summary>Przy otwarciu: dane zawodnika z PlayerPrefs, układ kart i stan karty Stravy.</summary>
        void OnEnable()
        {
            int ftp = Mathf.RoundToInt(PlayerPrefs.GetFloat("liga.ftp", 0f)), kg = Mathf.RoundToInt(PlayerPrefs.GetFloat("liga.weightKg", 0f));
            dane.text = "FTP " + (ftp > 0 ? ftp + " W" : "—") + "   ·   WAGA " + (kg > 0 ? kg + " KG" : "—");
            RelayoutCards();
            StravaTile.Ensure(kolumna, wzor, bridge);
        }

        /// <summary>Widoczne karty na całą szerokość kolumny, jedna pod drugą, o wspólnej wysokości kart.</summary>
        public void RelayoutCards()
        {
            float w = kolumna.rect.width, h = IntervalsIcuTile.HeightFor(w), y = 0f;
            for (int i = 0; i < kolumna.childCount; i++)
            {
                RectTransform c = (RectTransform)kolumna.GetChild(i);
                if (!c.gameObject.activeSelf) continue;
                EventUi.TopLeft(c, 0f, y, w, h);
                y += h + Odstep;
            }
        }
    }
}
