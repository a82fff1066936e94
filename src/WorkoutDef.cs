using System;

namespace GarvoRia
{
    /// <summary>Trening: nazwa, sport ("run" = bieg, pusty = rower) i bloki.</summary>
    [Serializable]
    public class WorkoutDef
    {
        public string id;
        public string name;
        public string sport;
        public WorkoutBlock[] blocks;

        /// <summary>Trening biegowy: cele to tempo w s/km.</summary>
        public bool Bieg => sport == "run";
    }
}
