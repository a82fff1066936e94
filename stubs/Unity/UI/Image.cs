// Stand-in for Unity's UnityEngine.UI.Image and RawImage: fill and uv rules shape the mesh; textures are not sampled.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial360 = 4 }

        Type typeValue;
        float fillAmountValue = 1f;
        FillMethod fillMethodValue = FillMethod.Radial360;
        int fillOriginValue;

        /// <summary>The sprite shown; the stand-in draws the colour only.</summary>
        public Sprite sprite { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public Type type { get { return typeValue; } set { typeValue = value; SetVerticesDirty(); } }
        /// <summary>Share of the image shown when type is Filled, clamped to 0..1.</summary>
        public float fillAmount { get { return fillAmountValue; } set { fillAmountValue = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public FillMethod fillMethod { get { return fillMethodValue; } set { fillMethodValue = value; SetVerticesDirty(); } }
        /// <summary>Horizontal: 0 left, 1 right. Vertical: 0 bottom, 1 top. Radial360: 0 bottom, 1 right, 2 top, 3 left.</summary>
        public int fillOrigin { get { return fillOriginValue; } set { fillOriginValue = value; SetVerticesDirty(); } }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            if (type != Type.Filled) { Quad(vh, r, color, new Rect(0f, 0f, 1f, 1f)); return; }
            if (fillAmount <= 0f) return;
            if (fillMethod == FillMethod.Radial360) { Radial(vh, r); return; }
            bool horizontal = fillMethod == FillMethod.Horizontal;
            float size = (horizontal ? r.width : r.height) * fillAmount;
            float uvSize = fillAmount;
            Rect part = r, uv = new Rect(0f, 0f, 1f, 1f);
            if (horizontal)
            {
                part.xMin = fillOrigin == 1 ? r.xMax - size : r.xMin; part.width = size;
                uv.xMin = fillOrigin == 1 ? 1f - uvSize : 0f; uv.width = uvSize;
            }
            else
            {
                part.yMin = fillOrigin == 1 ? r.yMax - size : r.yMin; part.height = size;
                uv.yMin = fillOrigin == 1 ? 1f - uvSize : 0f; uv.height = uvSize;
            }
            Quad(vh, part, color, uv);
        }

        /// <summary>A clockwise fan from the centre, starting at fillOrigin, over fillAmount of a turn.</summary>
        void Radial(VertexHelper vh, Rect r)
        {
            Color32 c = color;
            Vector2 centre = r.center;
            vh.AddVert(centre, c, new Vector4(0.5f, 0.5f));
            int steps = Mathf.Max(1, Mathf.CeilToInt(fillAmount * 72f));
            float start = -90f + 90f * fillOrigin;
            for (int i = 0; i <= steps; i++)
            {
                float angle = (start - 360f * fillAmount * i / steps) * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                // The ray from the centre meets the rect's border where the first of the two slabs ends.
                float tx = Mathf.Abs(dir.x) > 1e-6f ? r.width / 2f / Mathf.Abs(dir.x) : float.MaxValue;
                float ty = Mathf.Abs(dir.y) > 1e-6f ? r.height / 2f / Mathf.Abs(dir.y) : float.MaxValue;
                Vector2 p = centre + dir * Mathf.Min(tx, ty);
                vh.AddVert(p, c, new Vector4((p.x - r.xMin) / r.width, (p.y - r.yMin) / r.height));
                if (i > 0) vh.AddTriangle(0, i, i + 1);
            }
        }
    }

    /// <summary>Shows a texture (or the part in uvRect).</summary>
    public class RawImage : MaskableGraphic
    {
        Texture textureValue;
        Rect uvRectValue = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get { return textureValue; } set { textureValue = value; SetVerticesDirty(); } }
        public Rect uvRect { get { return uvRectValue; } set { uvRectValue = value; SetVerticesDirty(); } }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Quad(vh, GetPixelAdjustedRect(), color, uvRect);
        }
    }
}
