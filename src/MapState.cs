namespace GarvoRia
{
    /// <summary>Stan danych trasy do jazdy na kilku trasach.</summary>
    public enum MapState
    {
        Downloading,
        /// <summary>Trasa wyłączona, niedostępna.</summary>
        Offline,
        Error,
        /// <summary>Dane trasy są na miejscu.</summary>
        Pobrana,
    }
}
