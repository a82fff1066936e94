using System.Collections.Generic;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Trening uzbrojony na jazdę albo trwający: cel w sekundzie jazdy (W, w biegu tempo s/km),
    /// pominięte kroki i intensywność. Podczas testu FTP cele idą z jego planu, a po końcu testu
    /// jest schładzanie.
    /// </summary>
    public static class WorkoutRun
    {
        public static bool Active;
        public static WorkoutDef Pending;
        public static string Name;
        /// <summary>Sekundy treningu przeskoczone przyciskiem POMIŃ.</summary>
        public static float Skipped;
        public static int StepCount;
        public static int TotalSec;
        /// <summary>Intensywność w procentach (100 = jak w planie).</summary>
        public static int IntensityPct => Mathf.RoundToInt(intensywnosc * 100f);
        /// <summary>Cele są tempem biegu w s/km.</summary>
        public static bool Bieg => Pending != null && Pending.Bieg;

        /// <summary>Kroki uzbrojonego treningu.</summary>
        public static List<WorkoutMath.Flat> Kroki { get; private set; } = new List<WorkoutMath.Flat>();
        static float intensywnosc = 1f;

        /// <summary>Uzbraja trening na następną jazdę; kończy trwający test FTP.</summary>
        public static void Arm(WorkoutDef def)
        {
            Pending = def;
            Name = def.name;
            Kroki = WorkoutMath.Flatten(def);
            StepCount = Kroki.Count;
            TotalSec = WorkoutMath.TotalSec(def);
            Skipped = 0f;
            intensywnosc = 1f;
            FtpTestRun.Active = false;
            Active = true;
        }

        /// <summary>Rozbraja trening po końcu jazdy.</summary>
        public static void Rozbroj()
        {
            Active = false;
            Pending = null;
            Name = null;
        }

        /// <summary>Sekunda planu treningu w sekundzie jazdy t.</summary>
        public static float CzasTreningu(float t) => t + Skipped;

        /// <summary>Indeks kroku w sekundzie jazdy t; -1 poza treningiem.</summary>
        public static int KrokW(float t) => WorkoutMath.StepAt(Kroki, CzasTreningu(t));

        /// <summary>Cel w sekundzie jazdy: W albo tempo s/km, z intensywnością; 0 poza treningiem.</summary>
        public static float TargetAt(float tSec)
        {
            if (FtpTestRun.Active && FtpTestRun.EndSec >= 0f && tSec >= FtpTestRun.EndSec) return FtpTestRun.SchladzanieW;
            float cel = WorkoutMath.TargetAt(Kroki, CzasTreningu(tSec));
            return Bieg ? cel / intensywnosc : cel * intensywnosc;
        }

        /// <summary>Mnożnik intensywności od 0,5 do 1,5: moc razy, tempo biegu przez (szybciej).</summary>
        public static void SetIntensity(float factor)
        {
            intensywnosc = Mathf.Clamp(factor, 0.5f, 1.5f);
        }

        /// <summary>POMIŃ: przeskakuje do końca kroku trwającego w sekundzie jazdy t.</summary>
        public static void Pomin(float t)
        {
            int i = KrokW(t);
            if (i >= 0) Skipped += Kroki[i].t1 - CzasTreningu(t);
        }
    }
}
