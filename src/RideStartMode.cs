namespace GarvoRia
{
    /// <summary>Gdzie zaczyna się jazda; Distance to inna nazwa Miarowy.</summary>
    public enum RideStartMode
    {
        /// <summary>Na linii startu.</summary>
        Od_nowa = 0,
        /// <summary>Tam, gdzie skończyła się ostatnia jazda na tej trasie.</summary>
        Kontynuuj = 1,
        /// <summary>W punkcie StartM [m] wybranym na mapie.</summary>
        Miarowy = 2, Distance = Miarowy,
        /// <summary>100 m przed wybranym odcinkiem.</summary>
        Odcinek = 3,
        /// <summary>W punkcie StartM po odliczaniu.</summary>
        Countdown = 4,
    }
}
