using System.Collections.Generic;

namespace GarvoRia
{
    /// <summary>Treningi biegowe: wbudowane i zapisane przez gracza (cele to tempo s/km).</summary>
    public static class WorkoutBieg
    {
        static List<WorkoutDef> tymczasowe;

        /// <summary>Treningi biegowe dostarczane z grą.</summary>
        public static List<WorkoutDef> Wbudowane() => new List<WorkoutDef>
        {
            new WorkoutDef { id = "bieg_interwaly_1min", name = "Interwały 10 × 1 min", sport = "run", blocks = new[] {
                Blok(600, 420),
                new WorkoutBlock { type = 2, reps = 10, segs = new[] { new WorkoutSeg { dur = 60, w = 300 }, new WorkoutSeg { dur = 60, w = 420 } } },
                Blok(300, 440) } },
            new WorkoutDef { id = "bieg_tempo_20min", name = "Tempo 20 min", sport = "run", blocks = new[] {
                Blok(600, 420), Blok(1200, 330), Blok(300, 440) } },
        };

        static WorkoutBlock Blok(int dur, int tempo) =>
            new WorkoutBlock { segs = new[] { new WorkoutSeg { dur = dur, w = tempo } } };

        /// <summary>Treningi biegowe gracza (albo te pokazane na chwilę).</summary>
        public static List<WorkoutDef> Lista() => tymczasowe ?? WorkoutLog.Wczytaj("treningi-bieg.json");

        /// <summary>Pokazuje tę listę jako treningi biegowe gracza, bez zapisu.</summary>
        public static void PokazTymczasowo(List<WorkoutDef> list) { tymczasowe = list; }
    }
}
