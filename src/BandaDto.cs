using System;

namespace GarvoRia
{
    /// <summary>Banda (baner) z panelu WP, element „bandy” w odpowiedzi /ride/maps.</summary>
    [Serializable]
    public class BandaDto
    {
        public string id;
    }
}
