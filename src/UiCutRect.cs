/*
 * Replaces Image's mesh with a pentagon whose top-right corner is cut off, plus an outer ring of
 * vertices pushed out by feather and faded to zero alpha for a soft edge. All vertices share one
 * UV at the texture centre.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>Prostokąt ze ściętym prawym górnym rogiem i miękką (antyaliasowaną) krawędzią.</summary>
    [AddComponentMenu("GarvoRia/UI Cut Rect")]
    public class UiCutRect : Image
    {
        [Tooltip("Ścięcie prawego górnego rogu w j. canvasu.")]
        public float cut = 16f;
        [Tooltip("Miękka krawędź (px) — antyaliasing.")]
        public float feather = 1.25f;

        private static readonly Vector2[] pts = new Vector2[5];

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            if (r.width <= 0f || r.height <= 0f) return;

            // The cut is limited to half the shorter side: a 100×20 rect with cut 16 gets c = 10.
            float c = Mathf.Clamp(cut, 0f, Mathf.Min(r.width, r.height) * 0.5f);
            float d = Mathf.Max(0f, feather);
            Color32 core = color;
            Color32 edge = color;
            edge.a = 0;

            Vector2 c0 = new Vector2(0.5f, 0.5f);
            pts[0] = new Vector2(r.xMin, r.yMin);
            pts[1] = new Vector2(r.xMax, r.yMin);
            pts[2] = new Vector2(r.xMax, r.yMax - c);
            pts[3] = new Vector2(r.xMax - c, r.yMax);
            pts[4] = new Vector2(r.xMin, r.yMax);

            // Vertices 0–4 are the opaque outline; 5–9 are the same points moved outward along the
            // averaged normals of the two edges meeting there.
            for (int i = 0; i < 5; i++) vh.AddVert(pts[i], core, c0);
            for (int i = 0; i < 5; i++)
            {
                Vector2 prev = pts[(i + 5 - 1) % 5], mid = pts[i], next = pts[(i + 1) % 5];
                Vector2 normal = (Normal(prev, mid) + Normal(mid, next)).normalized;
                vh.AddVert(mid + normal * d, edge, c0);
            }

            // Three fan triangles from vertex 0 fill the shape; with no feather the ring vertices
            // stay unused.
            for (int i = 1; i < 4; i++) vh.AddTriangle(0, i, i + 1);
            if (d <= 0f) return;
            for (int i = 0; i < 5; i++)
            {
                int next = (i + 1) % 5;
                vh.AddTriangle(i, next, 5 + next);
                vh.AddTriangle(5 + next, 5 + i, i);
            }
        }

        private static Vector2 Normal(Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            // For these counter-clockwise points this perpendicular points out of the shape.
            return new Vector2(d.y, -d.x).normalized;
        }
    }
}
