using System.Collections.Generic;
using GarvoRia.Ftp;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Trwający test FTP: plan protokołu jako cele WorkoutRun, próbki mocy z jazdy i wynik. Po końcu
    /// testu (odmowa albo ZAKOŃCZ) cele schodzą na schładzanie 75 W, aż jazda się skończy.
    /// </summary>
    public static class FtpTestRun
    {
        public const float SchladzanieW = 75f;

        public static bool Active;
        public static FtpProtocol Protocol;
        /// <summary>Sekunda jazdy, w której test się skończył; -1 = trwa.</summary>
        public static float EndSec = -1f;
        public static FtpOutcome LastOutcome;
        static readonly List<Vector2> probki = new List<Vector2>();

        /// <summary>Zaczyna test: plan protokołu idzie do WorkoutRun jako uzbrojony trening.</summary>
        public static void Begin(FtpProtocol p)
        {
            Protocol = p;
            probki.Clear();
            EndSec = -1f;
            LastOutcome = null;
            WorkoutRun.Arm(FtpTest.Plan(p, PlayerPrefs.GetFloat("liga.ftp", 200f)));
            Active = true;
        }

        /// <summary>Próbka mocy w sekundzie jazdy t, póki test trwa.</summary>
        public static void Probka(float t, float w)
        {
            if (Active && EndSec < 0f) probki.Add(new Vector2(t, w));
        }

        /// <summary>Kończy test w sekundzie t i liczy wynik; drugi raz zwraca ten sam.</summary>
        public static FtpOutcome Zakoncz(float t)
        {
            if (EndSec >= 0f) return LastOutcome;
            EndSec = t;
            return LastOutcome = FtpTest.Outcome(Protocol, probki, t);
        }
    }
}
