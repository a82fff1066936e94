using System;
using System.Collections.Generic;

namespace GarvoRia
{
    /// <summary>
    /// Historia i statystyki konta z wiadomości mostka wpstats: ostatnie przejazdy, dystans
    /// tygodnia i XP. Liczby i lista dotyczą bieżącej dyscypliny (bieg ma własne pola stRun*).
    /// </summary>
    public static class RideLog
    {
        /// <summary>Jeden przejazd z listy stRecent; bez sport to jazda rowerem.</summary>
        [Serializable]
        public class Jazda
        {
            public string name, date, sport;
            public float km, avgW;
            public int sec, pace;
        }

        static BridgeMsg stats;

        /// <summary>Raised when the account stats arrive (wpstats).</summary>
        public static event Action Changed;

        /// <summary>Stats have come from the League (after sign-in); without them there is nothing to show.</summary>
        public static bool Loaded => stats != null;

        /// <summary>Takes the account stats the League sent (the wpstats message).</summary>
        public static void ApplyServer(BridgeMsg wpstats)
        {
            if (wpstats != null) stats = wpstats;
            Changed?.Invoke();
        }

        /// <summary>Recent rides of the current discipline, newest first as the server lists them.</summary>
        public static List<Jazda> Recent()
        {
            var lista = new List<Jazda>();
            if (stats?.stRecent == null) return lista;
            foreach (Jazda j in stats.stRecent)
                if (DyscyplinaGry.TrybBiegu(j.sport) == DyscyplinaGry.Bieganie) lista.Add(j);
            return lista;
        }

        /// <summary>This week's distance in metres for the current discipline.</summary>
        public static float WeekDistM => stats == null ? 0f : DyscyplinaGry.Bieganie ? stats.stRunWeekDist : stats.stWeekDist;

        /// <summary>XP for the current discipline.</summary>
        public static int Xp => stats == null ? 0 : DyscyplinaGry.Bieganie ? stats.stRunXp : stats.stXp;
    }
}
