using System;

namespace GarvoRia
{
    /// <summary>
    /// Odcinek trasy z konta Ligi (JSON): położenie na trasie, rekord trasy, mój najlepszy czas
    /// i (na życzenie) tablica najszybszych.
    /// </summary>
    [Serializable]
    public class SegDto
    {
        public string id;
        public string name;
        /// <summary>"climb", "sprint", "lap" (okrążenie pętli) albo "flat".</summary>
        public string type;
        public float start_m;
        public float len_m;
        /// <summary>Średnie nachylenie w %.</summary>
        public float grade;
        /// <summary>Mój najlepszy czas w ms; 0 = jeszcze nie jechany.</summary>
        public int pb_ms;
        public Kom kom;
        public Wpis[] board;

        /// <summary>Rekord trasy; time_ms 0 = brak rekordu.</summary>
        [Serializable]
        public class Kom
        {
            public bool me;
            public int time_ms;
            public string name;
        }

        /// <summary>Wiersz tablicy: najlepszy czas zawodnika; moc tylko przy moim.</summary>
        [Serializable]
        public class Wpis
        {
            public int rank;
            public string name;
            public int time_ms;
            public int w;
            public bool me;
        }
    }
}
