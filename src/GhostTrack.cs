using System;

namespace GarvoRia
{
    /// <summary>Ślad duszka: czas jazdy [s] i pozycja na trasie [m] (oraz moc [W]) w punktach.</summary>
    public class GhostTrack
    {
        readonly float[] t, d, w;

        GhostTrack(float[] t, float[] d, float[] w) { this.t = t; this.d = d; this.w = w; }

        /// <summary>Ślad z tablic; distM liczone od startD [m], watts może być null.</summary>
        public static GhostTrack From(float[] tSec, float[] distM, float[] watts, double startD)
        {
            int n = Math.Min(tSec.Length, distM.Length);
            var t = new float[n];
            var d = new float[n];
            for (int i = 0; i < n; i++) { t[i] = tSec[i]; d[i] = (float)(startD + distM[i]); }
            return new GhostTrack(t, d, watts != null && watts.Length >= n ? watts : null);
        }

        /// <summary>Najdalsza pozycja śladu [m].</summary>
        public float EndD => d.Length > 0 ? d[d.Length - 1] : 0f;

        /// <summary>Pozycja duszka [m] po sec sekundach jazdy (między punktami liniowo, poza śladem skrajna).</summary>
        public float DistAt(float sec) => Interp(t, d, sec);

        /// <summary>Moc duszka [W] po sec sekundach; 0 bez mocy w śladzie.</summary>
        public float WattsAt(float sec) => w == null ? 0f : Interp(t, w, sec);

        /// <summary>Czas [s], w którym duszek pierwszy raz minął m; przed śladem pierwszy czas.</summary>
        public float TimeAt(float m)
        {
            if (d.Length == 0 || m <= d[0]) return d.Length > 0 ? t[0] : 0f;
            for (int i = 1; i < d.Length; i++)
                if (d[i] >= m)
                    return t[i - 1] + (t[i] - t[i - 1]) * ((m - d[i - 1]) / Math.Max(1e-6f, d[i] - d[i - 1]));
            return t[t.Length - 1];
        }

        /// <summary>
        /// Duszek ruszający ze startM: tStart = chwila śladu na startM. Prawda, gdy ślad obejmuje startM
        /// i jedzie dalej co najmniej leadM (albo do endM, gdy bliżej).
        /// </summary>
        public bool Align(float startM, float endM, float leadM, out float tStart)
        {
            tStart = TimeAt(startM);
            if (d.Length < 2 || d[0] > startM + 20f) return false;
            return EndD >= Math.Min(endM, startM + leadM);
        }

        static float Interp(float[] xs, float[] ys, float x)
        {
            int n = xs.Length;
            if (n == 0) return 0f;
            if (x <= xs[0]) return ys[0];
            if (x >= xs[n - 1]) return ys[n - 1];
            int lo = 0, hi = n - 1;
            while (hi - lo > 1) { int mid = (lo + hi) / 2; if (xs[mid] <= x) lo = mid; else hi = mid; }
            return ys[lo] + (ys[hi] - ys[lo]) * ((x - xs[lo]) / Math.Max(1e-6f, xs[hi] - xs[lo]));
        }
    }
}
