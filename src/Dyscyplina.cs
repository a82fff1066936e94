namespace GarvoRia
{
    /// <summary>Dyscyplina gry: jazda na rowerze albo bieg. Nazwy angielskie to te same wartości.</summary>
    public enum Dyscyplina
    {
        Rower = 0,
        Ride = Rower,
        Bieg = 1,
        Run = Bieg,
    }
}
