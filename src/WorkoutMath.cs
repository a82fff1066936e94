using System.Collections.Generic;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Rachunki treningu: rozwinięcie bloków w odcinki, cel w chwili, strefy, zapis czasu i tempa.</summary>
    public static class WorkoutMath
    {
        /// <summary>Odcinek rozwiniętego treningu: od t0 do t1 [s], cel od wA do wB.</summary>
        public struct Flat
        {
            public float t0, t1;
            public int wA, wB;
        }

        /// <summary>Długość treningu w sekundach; null = 0.</summary>
        public static int TotalSec(WorkoutDef d)
        {
            List<Flat> f = Flatten(d);
            return f.Count > 0 ? Mathf.RoundToInt(f[f.Count - 1].t1) : 0;
        }

        /// <summary>Bloki po kolei jako odcinki; powtórzenia rozwinięte, rampa idzie od w do w2.</summary>
        public static List<Flat> Flatten(WorkoutDef d)
        {
            var wynik = new List<Flat>();
            if (d == null || d.blocks == null) return wynik;
            float t = 0f;
            foreach (WorkoutBlock b in d.blocks)
            {
                if (b == null || b.segs == null) continue;
                int razy = b.type == 2 ? Mathf.Max(1, b.reps) : 1;
                for (int r = 0; r < razy; r++)
                    foreach (WorkoutSeg s in b.segs)
                    {
                        if (s == null || s.dur <= 0) continue;
                        wynik.Add(new Flat { t0 = t, t1 = t + s.dur, wA = s.w, wB = b.type == 1 ? s.w2 : s.w });
                        t += s.dur;
                    }
            }
            return wynik;
        }

        /// <summary>Indeks odcinka, w którym wypada sekunda sec; -1 poza treningiem.</summary>
        public static int StepAt(List<Flat> flat, float sec)
        {
            for (int i = 0; i < flat.Count; i++)
                if (sec >= flat[i].t0 && sec < flat[i].t1) return i;
            return -1;
        }

        /// <summary>Cel w sekundzie sec (rampa liniowo); 0 poza treningiem.</summary>
        public static float TargetAt(List<Flat> flat, float sec)
        {
            int i = StepAt(flat, sec);
            if (i < 0) return 0f;
            Flat f = flat[i];
            return Mathf.Lerp(f.wA, f.wB, (sec - f.t0) / (f.t1 - f.t0));
        }

        /// <summary>Strefa mocy 1..6 względem FTP: do 55, 75, 90, 105, 120 % i wyżej.</summary>
        public static int ZoneOf(float watts, float ftp)
        {
            float p = watts / Mathf.Max(1f, ftp);
            return p < 0.55f ? 1 : p < 0.75f ? 2 : p < 0.90f ? 3 : p < 1.05f ? 4 : p < 1.20f ? 5 : 6;
        }

        /// <summary>Czas jako M:SS, od godziny H:MM:SS.</summary>
        public static string FmtClock(int sec)
        {
            sec = Mathf.Max(0, sec);
            return sec >= 3600 ? $"{sec / 3600}:{sec / 60 % 60:00}:{sec % 60:00}" : $"{sec / 60}:{sec % 60:00}";
        }

        /// <summary>Tempo s/km jako M:SS.</summary>
        public static string FmtPace(int secPerKm) => FmtClock(secPerKm);
    }
}
