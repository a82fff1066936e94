// Stand-in for Unity's UnityEngine.UI.ScrollRect: a viewport that moves its content vertically with the scroll wheel.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Vertical scrolling of content (pivot at its top) inside the viewport, clamped to the content's height.</summary>
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool vertical { get; set; } = true;
        public bool horizontal { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;

        RectTransform View { get { return viewport != null ? viewport : (RectTransform)transform; } }

        /// <summary>How far the content can move: its height beyond the viewport's.</summary>
        float Range { get { return Mathf.Max(0f, content.rect.height - View.rect.height); } }

        /// <summary>1 shows the top of the content, 0 its bottom.</summary>
        public float verticalNormalizedPosition
        {
            get { return Range <= 0f ? 1f : 1f - content.anchoredPosition.y / Range; }
            set { content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1f - Mathf.Clamp01(value)) * Range); }
        }

        /// <summary>A wheel step up (positive y) moves the content down, towards its top.</summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null || !vertical) return;
            float y = content.anchoredPosition.y - data.scrollDelta.y * scrollSensitivity;
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Clamp(y, 0f, Range));
        }
    }
}
