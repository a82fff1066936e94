// Stand-in for Unity's UnityEngine.UI.ScrollRect and Scrollbar: vertical wheel scrolling of the content within the viewport.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Shows value and size through its handle's anchors.</summary>
    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        float valueField, sizeField = 0.2f;

        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public float value { get { return valueField; } set { valueField = Mathf.Clamp01(value); UpdateVisuals(); } }
        /// <summary>Handle length as a share of the bar (0..1).</summary>
        public float size { get { return sizeField; } set { sizeField = Mathf.Clamp01(value); UpdateVisuals(); } }

        void UpdateVisuals()
        {
            if (handleRect == null) return;
            bool reverse = direction == Direction.RightToLeft || direction == Direction.TopToBottom;
            float start = (reverse ? 1f - value : value) * (1f - size);
            Vector2 min = handleRect.anchorMin, max = handleRect.anchorMax;
            if (direction == Direction.BottomToTop || direction == Direction.TopToBottom) { min.y = start; max.y = start + size; }
            else { min.x = start; max.x = start + size; }
            handleRect.anchorMin = min;
            handleRect.anchorMax = max;
        }
    }

    /// <summary>Moves its content vertically inside the viewport, never past the content's edges.</summary>
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public RectTransform content { get; set; }
        /// <summary>The visible area; the ScrollRect's own rect when null.</summary>
        public RectTransform viewport { get; set; }
        public bool vertical { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar verticalScrollbar { get; set; }

        RectTransform View { get { return viewport != null ? viewport : transform as RectTransform; } }

        /// <summary>Content bottom and top in the viewport's local space.</summary>
        void ContentSpan(out float min, out float max)
        {
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            min = float.MaxValue; max = float.MinValue;
            foreach (Vector3 c in corners)
            {
                float y = View.InverseTransformPoint(c).y;
                min = Mathf.Min(min, y); max = Mathf.Max(max, y);
            }
        }

        /// <summary>0 shows the bottom of the content, 1 its top. Content that fits reads 1 when its bottom lies above the viewport's bottom, else 0.</summary>
        public float verticalNormalizedPosition
        {
            get
            {
                if (content == null) return 0f;
                ContentSpan(out float min, out float max);
                Rect view = View.rect;
                float hidden = (max - min) - view.height;
                if (hidden <= 0f) return view.yMin > min ? 1f : 0f;
                return (view.yMin - min) / hidden;
            }
            set
            {
                if (content == null) return;
                ContentSpan(out float min, out float max);
                Rect view = View.rect;
                float hidden = (max - min) - view.height;
                if (hidden <= 0f) return;
                Move(view.yMin - Mathf.Clamp01(value) * hidden - min);
            }
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null || !vertical) return;
            // Wheel down (negative y) moves the content up, showing what lies below.
            float dy = -data.scrollDelta.y * scrollSensitivity;
            ContentSpan(out float min, out float max);
            Rect view = View.rect;
            float low = view.yMax - max, high = view.yMin - min;
            if (low > high) return;
            Move(Mathf.Clamp(dy, low, high));
        }

        /// <summary>Moves the content by dy in the viewport's local units.</summary>
        void Move(float dy)
        {
            Vector3 a = View.TransformPoint(Vector3.zero), b = View.TransformPoint(new Vector3(0f, dy, 0f));
            if (content.parent != null) { a = content.parent.InverseTransformPoint(a); b = content.parent.InverseTransformPoint(b); }
            content.anchoredPosition += new Vector2(b.x - a.x, b.y - a.y);
        }

        void LateUpdate()
        {
            if (verticalScrollbar == null || content == null) return;
            ContentSpan(out float min, out float max);
            verticalScrollbar.size = max - min > 0f ? Mathf.Clamp01(View.rect.height / (max - min)) : 1f;
            verticalScrollbar.value = verticalNormalizedPosition;
        }
    }
}
