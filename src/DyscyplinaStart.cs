/*
 * Builds a full-screen navy picker over the main menu with a title, a ROWER and a BIEG button and,
 * unless firstStart, a WSTECZ link that only destroys the screen. Picking a discipline saves it as
 * an int under Klucz, sets it for the session through DyscyplinaGry, removes the picker and turns
 * the menu root back on.
 */
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Ekran wyboru dyscypliny (rower albo bieg) nad menu; wybór zostaje w PlayerPrefs.</summary>
    public static class DyscyplinaStart
    {
        public const string Klucz = "liga.dyscyplina";

        /// <summary>firstStart: powitanie bez powrotu (wybór jest wymagany); z menu jest WSTECZ.</summary>
        public static void Pokaz(MainMenuController menu, bool firstStart)
        {
            RectTransform ekran = (RectTransform)EventUi.Fill(menu.transform, "DyscyplinaStart", HudSkin.Navy).transform;
            EventUi.TopLeft(EventUi.Text(ekran, "Tytul", firstStart ? "WITAJ! CO TRENUJESZ?" : "ZMIEŃ DYSCYPLINĘ", 56f, HudSkin.TextHi,
                                         UiRuntimeFonts.Display).rectTransform, 120f, 120f, 1400f, 80f);
            Wybor(ekran, menu, Dyscyplina.Rower, "ROWER", 120f);
            Wybor(ekran, menu, Dyscyplina.Bieg, "BIEG", 700f);
            if (!firstStart)
                EventUi.TopLeft((RectTransform)EventUi.Button(ekran, "Wstecz", "WSTECZ", EventUi.BtnStyle.Link,
                                () => Object.Destroy(ekran.gameObject), out _, 22f, 12f).transform, 120f, 640f, 300f, 68f);
        }

        static void Wybor(RectTransform ekran, MainMenuController menu, Dyscyplina d, string napis, float x)
        {
            // Only the button of the current discipline gets the Primary style, so the active
            // choice stands out and the other is Ghost.
            var styl = DyscyplinaGry.Aktualna == d ? EventUi.BtnStyle.Primary : EventUi.BtnStyle.Ghost;
            EventUi.TopLeft((RectTransform)EventUi.Button(ekran, napis, napis, styl, () =>
            {
                // The cast stores the enum value, 0 for Rower and 1 for Bieg.
                PlayerPrefs.SetInt(Klucz, (int)d);
                DyscyplinaGry.UstawTymczasowo(d);
                Object.Destroy(ekran.gameObject);
                // menu.menuRoot is reactivated here only, so the back link leaves it as it was.
                menu.menuRoot.SetActive(true);
            }, out _, 40f, 16f).transform, x, 300f, 540f, 260f);
        }
    }
}
