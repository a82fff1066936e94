/*
 * Draws a polyline, given as points in the unit square, as a flat UI mesh. SetShape stores the
 * points and marks the vertices dirty. Unity's graphic rebuild then calls OnPopulateMesh, which
 * maps each point into the pixel-adjusted rect and emits one quad per segment, in the graphic's
 * colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Przebieg trasy jako linia UI. Punkty w [0,1]²: stretch = wprost na prostokąt (kadr mapy),
    /// inaczej wpisane z zachowaniem proporcji z marginesem padding [px].
    /// </summary>
    public class RouteShapeGraphic : MaskableGraphic
    {
        public float thickness = 2f;
        public bool stretch;
        public float padding;

        /// <summary>
        /// The caller's array is kept by reference and is only read when the mesh is rebuilt.
        /// </summary>
        Vector2[] pts;

        public void SetShape(Vector2[] points)
        {
            pts = points;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (pts == null || pts.Length < 2) return;
            Rect r = GetPixelAdjustedRect();
            // Padding is taken off both sides and clamped at zero, so a rect narrower than twice
            // the padding collapses to a zero area instead of flipping.
            float w = Mathf.Max(0f, r.width - 2f * padding), h = Mathf.Max(0f, r.height - 2f * padding);
            Vector2 skala = new Vector2(w, h), przes = new Vector2(r.xMin + padding, r.yMin + padding);
            if (!stretch)
            {
                // Keeps the aspect ratio by using the smaller side as a square and centring it: a
                // 300×100 inner area gives s=100 and moves x right by 100.
                float s = Mathf.Min(w, h);
                skala = new Vector2(s, s);
                przes += new Vector2((w - s) * 0.5f, (h - s) * 0.5f);
            }
            Color32 c = color;
            for (int i = 1; i < pts.Length; i++)
            {
                Vector2 a = przes + Vector2.Scale(pts[i - 1], skala), b = przes + Vector2.Scale(pts[i], skala);
                Vector2 kier = b - a;
                // Skips repeated points, whose zero direction has no usable normal.
                if (kier.sqrMagnitude < 1e-6f) continue;
                // Perpendicular offset of half the thickness, so each quad is exactly thickness
                // wide.
                Vector2 n = new Vector2(-kier.y, kier.x).normalized * (thickness * 0.5f);
                int k = vh.currentVertCount;
                vh.AddVert(a - n, c, Vector4.zero);
                vh.AddVert(a + n, c, Vector4.zero);
                vh.AddVert(b + n, c, Vector4.zero);
                vh.AddVert(b - n, c, Vector4.zero);
                vh.AddTriangle(k, k + 1, k + 2);
                vh.AddTriangle(k + 2, k + 3, k);
            }
        }
    }
}
