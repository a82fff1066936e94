using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Katalog garderoby biegacza (okulary, nakrycia głowy, buty) i typ pozycji, z którego korzysta
    /// też garaż roweru. Id pozycji idą do PlayerPrefs i do wyglądu zawodników w świecie.
    /// </summary>
    public static class BiegGarderoba
    {
        /// <summary>Pozycja garderoby: id (zapisywane), nazwa na przycisku, kolor.</summary>
        public sealed class Item
        {
            public readonly string id, nazwa;
            public readonly Color kolor;

            public Item(string id, string nazwa, Color kolor)
            {
                this.id = id;
                this.nazwa = nazwa;
                this.kolor = kolor;
            }
        }

        public static readonly Item[] Okulary =
        {
            new Item("brak", "BEZ OKULARÓW", new Color(0f, 0f, 0f, 0f)),
            new Item("sport", "SPORTOWE", new Color(0.1f, 0.1f, 0.12f)),
            new Item("lustrzane", "LUSTRZANE", new Color(0.55f, 0.75f, 0.95f)),
            new Item("oslona", "OSŁONA", new Color(0.95f, 0.45f, 0.1f)),
        };

        public static readonly Item[] Glowa =
        {
            new Item("brak", "NIC", new Color(0f, 0f, 0f, 0f)),
            new Item("czapka", "CZAPKA Z DASZKIEM", new Color(0.08f, 0.12f, 0.24f)),
            new Item("opaska", "OPASKA", new Color(0.79f, 0.96f, 0.01f)),
            new Item("buff", "CHUSTA", new Color(0.18f, 0.45f, 0.96f)),
            new Item("zimowa", "CZAPKA ZIMOWA", new Color(0.8f, 0.1f, 0.15f)),
        };

        public static readonly Item[] Buty =
        {
            new Item("treningowe", "TRENINGOWE", Color.white),
            new Item("startowe", "STARTOWE", new Color(0.79f, 0.96f, 0.01f)),
            new Item("trail", "TRAIL", new Color(0.45f, 0.3f, 0.15f)),
        };
    }
}
