namespace GarvoRia
{
    /// <summary>Okienko „nowy strój” z nowością garderoby bieżącej dyscypliny; PRZYMIERZ otwiera ją w garażu.</summary>
    public static class WardrobeNews
    {
        /// <summary>Shows the popup with the newest item: running shoes for a run, the last helmet for a ride.</summary>
        public static void ShowDemo()
        {
            bool bieg = DyscyplinaGry.Bieganie;
            BiegGarderoba.Item nowy = bieg ? BiegGarderoba.Buty[BiegGarderoba.Buty.Length - 1] : new BiegGarderoba.Item("czasowy", "KASK CZASOWY");
            string klucz = bieg ? "liga.garage.buty" : "liga.garage.kaskKsztalt";
            InfoModal.Show("NOWOŚĆ: " + nowy.nazwa, "W " + (bieg ? "GARDEROBIE" : "GARAŻU") + " CZEKA NOWA POZYCJA. PRZYMIERZ JĄ TERAZ.",
                "NOWY STRÓJ", null, "PRZYMIERZ", () => Przymierz(klucz, nowy.id, bieg), null, "PÓŹNIEJ", null, null,
                0f, true, null, null, true, false);
        }

        /// <summary>Zakłada pozycję i otwiera garaż na jej zakładce.</summary>
        static void Przymierz(string klucz, string id, bool bieg)
        {
            UnityEngine.PlayerPrefs.SetString(klucz, id);
            UnityEngine.PlayerPrefs.Save();
            GarageController g = GarageController.Current;
            if (g == null) return;
            if (g.panel.activeSelf) g.OdswiezGracza();
            else g.UiToggle();
            if (bieg) g.UiTabKola();
            else g.UiTabKask();
        }
    }
}
