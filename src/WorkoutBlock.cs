using System;

namespace GarvoRia
{
    /// <summary>Blok treningu: 0 stały, 1 rampa w→w2, 2 powtórzenia odcinków.</summary>
    [Serializable]
    public class WorkoutBlock
    {
        public int type;
        /// <summary>Liczba powtórzeń bloku typu 2.</summary>
        public int reps;
        public WorkoutSeg[] segs;
    }
}
