using System;
using System.Globalization;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Wpis katalogu tras: dane do listy tras i kart tras.</summary>
    [Serializable]
    public class RouteEntry
    {
        public string routeId;
        /// <summary>Indeks w RouteManager.routeIds; &lt; 0 = trasa niegrywalna.</summary>
        public int routeIndex;
        public string name;
        public string city;
        /// <summary>Nazwa cyklu, w którym trasa stoi w przeglądarce tras.</summary>
        public string cykl;
        public float km;
        public float elevM;
        public float maxGradePct;
        public bool tylkoBieg;

        /// <summary>Tło minimapy (Resources/Trasy/&lt;id&gt;_mapa).</summary>
        [NonSerialized] internal Texture2D mapa;

        public bool HasMap => mapa != null;

        /// <summary>Punkty osi trasy w poziomie (x, z) [m]; mapa trasy obejmuje ich kwadrat opisany.</summary>
        [NonSerialized] internal Vector2[] xz;

        /// <summary>Trasa ma przebieg do podglądu.</summary>
        public bool HasPreview => xz != null && xz.Length > 1;

        /// <summary>Przebieg w [0,1]² (kwadrat opisany, północ w górę).</summary>
        public Vector2[] shape => HasPreview ? W(Kwadrat()) : null;

        /// <summary>Kwadrat opisany na trasie (środek w środku prostokąta ograniczającego).</summary>
        Rect Kwadrat()
        {
            Vector2 min = xz[0], max = xz[0];
            foreach (Vector2 p in xz) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
            float bok = Mathf.Max(1f, Mathf.Max(max.x - min.x, max.y - min.y));
            Vector2 s = (min + max) * 0.5f;
            return new Rect(s.x - bok * 0.5f, s.y - bok * 0.5f, bok, bok);
        }

        Vector2[] W(Rect r)
        {
            var o = new Vector2[xz.Length];
            for (int i = 0; i < o.Length; i++) o[i] = new Vector2((xz[i].x - r.x) / r.width, (xz[i].y - r.y) / r.height);
            return o;
        }

        /// <summary>
        /// Kadr mapy o proporcjach aspect obejmujący trasę z marginesem pad (ułamek): tekstura, jej UV
        /// i punkty trasy w [0,1]² kadru. Fałsz bez mapy albo przebiegu.
        /// </summary>
        public bool CropMap(float aspect, float pad, out Texture tex, out Rect uv, out Vector2[] pts)
        {
            tex = mapa; uv = new Rect(0f, 0f, 1f, 1f); pts = null;
            if (!HasMap || !HasPreview || aspect <= 0f) return false;
            Vector2 min = xz[0], max = xz[0];
            foreach (Vector2 p in xz) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
            Vector2 roz = (max - min) * (1f + 2f * pad), s = (min + max) * 0.5f;
            roz = Vector2.Max(roz, Vector2.one);
            if (roz.x / roz.y < aspect) roz.x = roz.y * aspect; else roz.y = roz.x / aspect;
            var kadr = new Rect(s - roz * 0.5f, roz);
            Rect k = Kwadrat();
            uv = new Rect((kadr.x - k.x) / k.width, (kadr.y - k.y) / k.height, kadr.width / k.width, kadr.height / k.height);
            pts = W(kadr);
            return true;
        }

        /// <summary>Kilometry po polsku: 21,5 (od 100 km bez części dziesiętnej).</summary>
        public static string Km(float km) => km.ToString(km >= 100f ? "0" : "0.0", CultureInfo.GetCultureInfo("pl-PL"));

        /// <summary>UV „cover": obraz wypełnia prostokąt o proporcjach aspect, przycięty po równo.</summary>
        public static Rect CoverUv(Texture tex, float aspect)
        {
            float a = (float)tex.width / Mathf.Max(1, tex.height);
            if (aspect >= a) { float f = a / aspect; return new Rect(0f, (1f - f) * 0.5f, 1f, f); }
            float w = aspect / a;
            return new Rect((1f - w) * 0.5f, 0f, w, 1f);
        }
    }
}
