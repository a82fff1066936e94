// Stand-in for Unity's Canvas, CanvasGroup and RenderMode (UI module): canvases keep the state that layout, raycasts and captures read.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        RenderMode mode = RenderMode.ScreenSpaceOverlay;

        /// <summary>A nested canvas follows its root canvas's mode.</summary>
        public RenderMode renderMode
        {
            get { return isRootCanvas ? mode : rootCanvas.renderMode; }
            set { mode = value; }
        }

        public int sortingOrder { get; set; }
        /// <summary>A nested canvas with this set draws at its own sortingOrder instead of its parent's.</summary>
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }

        /// <summary>True when no canvas sits above this one in the hierarchy.</summary>
        public bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas above = t.GetComponent<Canvas>();
                    if (above != null) root = above;
                }
                return root;
            }
        }
    }

    /// <summary>Fades and blocks raycasts for its whole subtree.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>The graphics of the active, enabled canvases in draw order (sorting order, then hierarchy order).</summary>
    internal static class UiTree
    {
        internal struct Item
        {
            public Graphic graphic;
            public int sortingOrder;
            public int depth;
            /// <summary>Product of the CanvasGroup alphas above the graphic.</summary>
            public float alpha;
            /// <summary>The canvas has an enabled GraphicRaycaster and no CanvasGroup above blocks raycasts.</summary>
            public bool raycast;
            /// <summary>Screen area the RectMask2Ds above leave visible (unbounded without one).</summary>
            public Rect clip;
        }

        static readonly Rect Unclipped = new Rect(-1e7f, -1e7f, 2e7f, 2e7f);

        internal static List<Item> Collect()
        {
            var items = new List<Item>();
            int depth = 0;
            foreach (Canvas root in Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None))
                if (root.isActiveAndEnabled && root.isRootCanvas)
                    Walk(root.transform, root.sortingOrder, 1f, true, Raycaster(root), Unclipped, items, ref depth);
            // OrderBy is stable, so hierarchy order stays within one sorting order.
            return items.OrderBy(i => i.sortingOrder).ToList();
        }

        static bool Raycaster(Canvas canvas)
        {
            GraphicRaycaster raycaster = canvas.GetComponent<GraphicRaycaster>();
            return raycaster != null && raycaster.enabled;
        }

        static void Walk(Transform t, int order, float alpha, bool blocks, bool raycaster, Rect clip, List<Item> items, ref int depth)
        {
            if (!t.gameObject.activeSelf) return;
            Canvas canvas = t.GetComponent<Canvas>();
            if (canvas != null)
            {
                if (!canvas.enabled) return;
                if (canvas.overrideSorting) order = canvas.sortingOrder;
                raycaster = Raycaster(canvas);
            }
            foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                if (group.enabled)
                {
                    alpha *= group.alpha;
                    blocks &= group.blocksRaycasts;
                }
            RectMask2D mask = t.GetComponent<RectMask2D>();
            if (mask != null && mask.enabled)
            {
                var c = new Vector3[4];
                ((RectTransform)t).GetWorldCorners(c);
                clip = Rect.MinMaxRect(Mathf.Max(clip.xMin, c[0].x), Mathf.Max(clip.yMin, c[0].y), Mathf.Min(clip.xMax, c[2].x), Mathf.Min(clip.yMax, c[2].y));
            }
            foreach (Graphic graphic in t.GetComponents<Graphic>())
                if (graphic.enabled)
                    items.Add(new Item { graphic = graphic, sortingOrder = order, depth = depth++, alpha = alpha, raycast = blocks && raycaster, clip = clip });
            for (int i = 0; i < t.childCount; i++)
                Walk(t.GetChild(i), order, alpha, blocks, raycaster, clip, items, ref depth);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Without a camera (ScreenSpaceOverlay) world coordinates are screen pixels.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        /// <summary>Whether a screen point lies inside the rectangle (ScreenSpaceOverlay: screen = world).</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }
    }
}
