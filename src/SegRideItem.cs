using System;

namespace GarvoRia
{
    /// <summary>Jeden przejazd odcinka w zapisanej jeździe, z miejscem w tablicy Ligi.</summary>
    [Serializable]
    public class SegRideItem
    {
        public string seg_id;
        public string name;
        public int time_ms;
        /// <summary>Miejsce w tablicy; 0 = brak.</summary>
        public int rank;
        public int riders;
        /// <summary>Rekord trasy po tej jeździe.</summary>
        public int kom_ms;
        /// <summary>Okrążenie pętli (od 0).</summary>
        public int pass;
        public bool pb;
        /// <summary>Pierwszy mój przejazd tego odcinka.</summary>
        public bool first;
    }
}
