using System;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Oś trasy: punkty w świecie, skumulowane odległości i próbkowanie po metrach.
    /// Pętla zawija odległość, zwykła trasa przycina ją do [0, TotalLength].
    /// </summary>
    public class RoadPath : MonoBehaviour
    {
        /// <summary>Pół okna [m], z którego liczony jest kierunek jazdy (gładko przez wierzchołki).</summary>
        private const float PolOknaKierunku = 2f;

        /// <summary>Punkty osi w świecie (y = wysokość).</summary>
        public Vector3[] points;
        /// <summary>Trasa jest pętlą: za ostatnim punktem wraca do pierwszego.</summary>
        public bool loop;

        private float[] cum;

        /// <summary>Długość trasy [m]; 0 przed Build.</summary>
        public float TotalLength { get; private set; }

        /// <summary>Liczy skumulowane odległości z punktów; można wołać ponownie.</summary>
        public void Build()
        {
            int n = points != null ? points.Length : 0;
            int odcinki = loop && n > 1 ? n : Math.Max(0, n - 1);
            cum = new float[odcinki + 1];
            for (int i = 0; i < odcinki; i++)
                cum[i + 1] = cum[i] + Vector3.Distance(points[i], points[(i + 1) % n]);
            TotalLength = cum[odcinki];
        }

        /// <summary>Pętla: d modulo długość; zwykła trasa: d przycięte do [0, TotalLength].</summary>
        public float Wrap(float d)
        {
            if (cum == null) Build();
            if (TotalLength <= 0f) return 0f;
            return loop ? Mathf.Repeat(d, TotalLength) : Mathf.Clamp(d, 0f, TotalLength);
        }

        /// <summary>Pozycja w świecie na d [m].</summary>
        public Vector3 SamplePos(float d)
        {
            int i = Odcinek(d, out float t);
            if (i < 0) return points != null && points.Length > 0 ? points[0] : transform.position;
            return Vector3.Lerp(points[i], points[(i + 1) % points.Length], t);
        }

        /// <summary>Pozycja i obrót wzdłuż drogi (z nachyleniem) na d [m].</summary>
        public void Sample(float d, out Vector3 pos, out Quaternion rot)
        {
            var (p, kierunek) = AtM(d);
            pos = p;
            rot = kierunek.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(kierunek, Vector3.up) : Quaternion.identity;
        }

        /// <summary>Pozycja i jednostkowy kierunek jazdy na m [m].</summary>
        public (Vector3 pos, Vector3 tangent) AtM(float m)
        {
            Vector3 kierunek = SamplePos(m + PolOknaKierunku) - SamplePos(m - PolOknaKierunku);
            return (SamplePos(m), kierunek.sqrMagnitude > 1e-8f ? kierunek.normalized : Vector3.zero);
        }

        /// <summary>Nachylenie odcinka na d jako ułamek (wzniesienie przez rzut poziomy).</summary>
        public float GradeAt(float d)
        {
            int i = Odcinek(d, out _);
            if (i < 0) return 0f;
            Vector3 a = points[i], b = points[(i + 1) % points.Length];
            float poziomo = new Vector2(b.x - a.x, b.z - a.z).magnitude;
            return poziomo > 0.01f ? (b.y - a.y) / poziomo : 0f;
        }

        /// <summary>Kurs drogi na d [deg, 0 = +z, zgodnie z ruchem wskazówek zegara patrząc z góry].</summary>
        internal float Kurs(float d)
        {
            Vector3 k = AtM(d).tangent;
            return Mathf.Atan2(k.x, k.z) * Mathf.Rad2Deg;
        }

        /// <summary>Indeks odcinka zawierającego d i położenie t na nim; -1 bez odcinków.</summary>
        private int Odcinek(float d, out float t)
        {
            t = 0f;
            if (cum == null) Build();
            if (cum.Length < 2) return -1;
            d = Wrap(d);
            int i = Array.BinarySearch(cum, d);
            if (i < 0) i = ~i - 1;
            i = Mathf.Clamp(i, 0, cum.Length - 2);
            float dl = cum[i + 1] - cum[i];
            t = dl > 0f ? Mathf.Clamp01((d - cum[i]) / dl) : 0f;
            return i;
        }
    }
}
