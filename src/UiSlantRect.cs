using UnityEngine;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>Tło UI w kształcie równoległoboku: górna krawędź przesunięta w prawo o skos (najwyżej maxSkew).</summary>
    public class UiSlantRect : MaskableGraphic
    {
        /// <summary>Skos w j. canvasu.</summary>
        public float slant;
        /// <summary>Największy dopuszczalny skos w j. canvasu.</summary>
        public float maxSkew = 24f;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            if (r.width <= 0f || r.height <= 0f) return;
            // The skew never passes maxSkew nor half the width, so the quad keeps its orientation.
            float s = Mathf.Clamp(slant, 0f, Mathf.Min(maxSkew, r.width * 0.5f));
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0f, 0f));
            vh.AddVert(new Vector3(r.xMax - s, r.yMin), c, new Vector4(1f, 0f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1f, 1f));
            vh.AddVert(new Vector3(r.xMin + s, r.yMax), c, new Vector4(0f, 1f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }
}
