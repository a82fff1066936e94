// Stand-in for Unity's UnityEngine.UI.Graphic, MaskableGraphic and VertexHelper: the mesh a UI element would draw.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Vertex and triangle lists that OnPopulateMesh fills.</summary>
    public class VertexHelper
    {
        internal readonly List<Vector3> positions = new List<Vector3>();
        internal readonly List<Color32> colors = new List<Color32>();
        internal readonly List<Vector4> uv0 = new List<Vector4>();
        internal readonly List<int> indices = new List<int>();

        public int currentVertCount { get { return positions.Count; } }

        public void Clear()
        {
            positions.Clear(); colors.Clear(); uv0.Clear(); indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            positions.Add(position); colors.Add(color); this.uv0.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0); indices.Add(idx1); indices.Add(idx2);
        }
    }

    /// <summary>A UI element drawn on its canvas: colour, raycast target and the mesh it builds.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color colorValue = Color.white;
        VertexHelper mesh;
        Rect meshRect;
        bool verticesDirty = true;

        /// <summary>The Selectable whose ColorTint transition tints this graphic.</summary>
        internal Selectable transitionSource;

        /// <summary>Tint applied on top of color by a Selectable transition (Unity keeps it on the CanvasRenderer).</summary>
        internal Color TransitionTint()
        {
            return transitionSource != null && transitionSource.targetGraphic == this ? transitionSource.Tint() : Color.white;
        }

        public virtual Color color
        {
            get { return colorValue; }
            set
            {
                if (colorValue == value) return;
                colorValue = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>The nearest enabled Canvas up the hierarchy, which this graphic draws to.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public virtual void SetVerticesDirty() { verticesDirty = true; }

        public Rect GetPixelAdjustedRect() { return rectTransform.rect; }

        /// <summary>Default mesh: one quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Quad(vh, GetPixelAdjustedRect(), color, new Rect(0f, 0f, 1f, 1f));
        }

        internal static void Quad(VertexHelper vh, Rect r, Color32 c, Rect uv)
        {
            int start = vh.currentVertCount;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(uv.xMin, uv.yMin));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(uv.xMax, uv.yMin));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(uv.xMax, uv.yMax));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(uv.xMin, uv.yMax));
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start + 2, start + 3, start);
        }

        /// <summary>The mesh in local coordinates, rebuilt when marked dirty or when the rect changed.</summary>
        internal VertexHelper Mesh()
        {
            Rect r = rectTransform.rect;
            if (mesh == null || verticesDirty || r != meshRect)
            {
                mesh = mesh ?? new VertexHelper();
                mesh.Clear();
                OnPopulateMesh(mesh);
                meshRect = r;
                verticesDirty = false;
            }
            return mesh;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>A copy of the mesh a UI Graphic builds (local coordinates), for tests.</summary>
    public sealed class UiMesh
    {
        public Vector3[] vertices;
        public Color32[] colors;
        public Vector4[] uv0;
        public int[] triangles;

        public static UiMesh Build(UI.Graphic graphic)
        {
            UI.VertexHelper vh = graphic.Mesh();
            return new UiMesh { vertices = vh.positions.ToArray(), colors = vh.colors.ToArray(), uv0 = vh.uv0.ToArray(), triangles = vh.indices.ToArray() };
        }
    }
}
