using System;

namespace GarvoRia
{
    /// <summary>Jeden odcinek bloku treningu: czas i cel (W na rowerze, tempo s/km w biegu).</summary>
    [Serializable]
    public class WorkoutSeg
    {
        /// <summary>Czas w sekundach.</summary>
        public int dur;
        /// <summary>Cel na początku: W albo tempo s/km.</summary>
        public int w;
        /// <summary>Cel na końcu rampy.</summary>
        public int w2;
    }
}
