using System.Collections.Generic;
using UnityEngine;

namespace GarvoRia.Ftp
{
    /// <summary>
    /// Reguły testu FTP: plan progów każdego protokołu i wynik z próbek mocy. Rampy: Ramp od 100 W
    /// +20 W co minutę, Lite od 80 W +10 W co minutę, Ftp20 od 120 W +20 W co 2 minuty; FTP = 75 %
    /// najlepszej minuty, ważny od 3 pełnych minut. Test20: 20 minut, FTP = 95 % średniej.
    /// </summary>
    public static class FtpTest
    {
        /// <summary>Plan rampy sięga 30 minut; test kończy się wcześniej odmową.</summary>
        const int PlanSek = 1800;
        const int Test20Sek = 1200;

        /// <summary>Start [W], przyrost [W] i długość progu [s] rampy.</summary>
        static (int start, int krok, int sek) Rampa(FtpProtocol p) =>
            p == FtpProtocol.Lite ? (80, 10, 60) : p == FtpProtocol.Ftp20 ? (120, 20, 120) : (100, 20, 60);

        public static int FtpFromBest(int best1MinW) => Mathf.RoundToInt(best1MinW * 0.75f);

        /// <summary>Plan testu jako trening: progi rampy albo 20 minut na 105 % dotychczasowego FTP.</summary>
        public static WorkoutDef Plan(FtpProtocol p, float ftp)
        {
            var bloki = new List<WorkoutBlock>();
            if (p == FtpProtocol.Test20)
                bloki.Add(Blok(Test20Sek, Mathf.RoundToInt(ftp * 1.05f)));
            else
            {
                var r = Rampa(p);
                for (int k = 0; k * r.sek < PlanSek; k++) bloki.Add(Blok(r.sek, r.start + k * r.krok));
            }
            return new WorkoutDef { id = "ftp-" + p.ToString().ToLowerInvariant(), name = "TEST FTP", blocks = bloki.ToArray() };
        }

        static WorkoutBlock Blok(int sek, int w) => new WorkoutBlock { segs = new[] { new WorkoutSeg { dur = sek, w = w } } };

        /// <summary>Wynik testu zakończonego w sekundzie koniec, z próbek (t, W).</summary>
        public static FtpOutcome Outcome(FtpProtocol p, List<Vector2> probki, float koniec)
        {
            var o = new FtpOutcome { protocol = p };
            if (p == FtpProtocol.Test20)
            {
                float suma = 0f;
                int n = 0;
                foreach (Vector2 s in probki)
                    if (s.x <= Test20Sek) { suma += s.y; n++; }
                o.avg20W = n > 0 ? Mathf.RoundToInt(suma / n) : 0;
                o.minutes = Mathf.FloorToInt(Mathf.Min(koniec, Test20Sek) / 60f);
                o.valid = koniec >= Test20Sek && o.avg20W > 0;
                o.ftpW = o.valid ? Mathf.RoundToInt(o.avg20W * 0.95f) : 0;
                return o;
            }
            var r = Rampa(p);
            o.best1MinW = Mathf.RoundToInt(NajlepszaMinuta(probki));
            o.minutes = Mathf.FloorToInt(koniec / 60f);
            o.lastStepW = r.start + Mathf.FloorToInt(koniec / r.sek) * r.krok;
            o.valid = o.minutes >= 3 && o.best1MinW > 0;
            o.ftpW = o.valid ? FtpFromBest(o.best1MinW) : 0;
            return o;
        }

        /// <summary>Najwyższa średnia próbek z pełnego okna 60 s (próbki w kolejności czasu).</summary>
        static float NajlepszaMinuta(List<Vector2> probki)
        {
            float best = 0f, suma = 0f;
            int od = 0;
            for (int i = 0; i < probki.Count; i++)
            {
                suma += probki[i].y;
                while (probki[od].x <= probki[i].x - 60f) suma -= probki[od++].y;
                if (probki[i].x >= 60f) best = Mathf.Max(best, suma / (i - od + 1));
            }
            return best;
        }
    }
}
