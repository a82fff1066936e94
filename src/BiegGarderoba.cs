namespace GarvoRia
{
    /// <summary>
    /// Katalog garderoby biegacza (okulary, nakrycia głowy, buty) i typ pozycji, z którego korzysta
    /// też garaż roweru. Id pozycji idą do PlayerPrefs i do wyglądu zawodników w świecie.
    /// </summary>
    public static class BiegGarderoba
    {
        /// <summary>Pozycja garderoby: id (zapisywane) i nazwa na przycisku.</summary>
        public sealed record Item(string id, string nazwa);

        public static readonly Item[] Okulary =
        {
            new Item("brak", "BEZ OKULARÓW"),
            new Item("sport", "SPORTOWE"),
            new Item("lustrzane", "LUSTRZANE"),
            new Item("oslona", "OSŁONA"),
        };

        public static readonly Item[] Glowa =
        {
            new Item("brak", "NIC"),
            new Item("czapka", "CZAPKA Z DASZKIEM"),
            new Item("opaska", "OPASKA"),
            new Item("buff", "CHUSTA"),
            new Item("zimowa", "CZAPKA ZIMOWA"),
        };

        public static readonly Item[] Buty =
        {
            new Item("treningowe", "TRENINGOWE"),
            new Item("startowe", "STARTOWE"),
            new Item("trail", "TRAIL"),
        };
    }
}
