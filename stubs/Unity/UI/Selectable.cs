// Stand-in for Unity's UnityEngine.UI.Selectable, Button and Slider: interaction state, colour-tint transition and their events.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        // Unity's default ColorBlock (colour multiplier 1).
        static readonly Color NormalColor = Color.white;
        static readonly Color HighlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f);
        static readonly Color PressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f);
        static readonly Color DisabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f);

        Graphic targetGraphicValue;
        bool hovered, pressed;

        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;

        public Graphic targetGraphic
        {
            get { return targetGraphicValue; }
            set { targetGraphicValue = value; if (value != null) value.transitionSource = this; }
        }

        protected override void Awake()
        {
            base.Awake();
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
        }

        protected override void OnDisable()
        {
            hovered = pressed = false;
            base.OnDisable();
        }

        /// <summary>Interactable, and no CanvasGroup up the hierarchy forbids interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.interactable) return false;
            return true;
        }

        /// <summary>The ColorTint colour for the current state (white without a ColorTint transition).</summary>
        internal Color Tint()
        {
            if (transition != Transition.ColorTint || !IsActive()) return Color.white;
            if (!IsInteractable()) return DisabledColor;
            if (pressed) return PressedColor;
            EventSystem system = EventSystem.current;
            if (hovered || (system != null && system.currentSelectedGameObject == gameObject)) return HighlightedColor;
            return NormalColor;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { hovered = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { hovered = false; }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && eventData.eventSystem != null) eventData.eventSystem.SetSelectedGameObject(gameObject);
            pressed = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) pressed = false;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>Calls onClick when the button is active and interactable.</summary>
        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    /// <summary>A horizontal value slider: a press sets the value at the pointer.</summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float minValueField, maxValueField = 1f, valueField;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>Stretched from the left to the value (its anchorMax.x follows the normalized value).</summary>
        public RectTransform fillRect { get; set; }
        /// <summary>Anchored at the value (its anchors' x follow the normalized value).</summary>
        public RectTransform handleRect { get; set; }
        public bool wholeNumbers { get; set; }

        public float minValue { get { return minValueField; } set { minValueField = value; Set(valueField, true); } }
        public float maxValue { get { return maxValueField; } set { maxValueField = value; Set(valueField, true); } }
        public float value { get { return valueField; } set { Set(value, true); } }

        public float normalizedValue
        {
            get { return Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value); }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }

        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
            if (wholeNumbers) v = Mathf.Round(v);
            bool changed = v != valueField;
            valueField = v;
            UpdateVisuals();
            if (changed && notify) onValueChanged.Invoke(v);
        }

        void UpdateVisuals()
        {
            float n = normalizedValue;
            if (fillRect != null) fillRect.anchorMax = new Vector2(n, fillRect.anchorMax.y);
            if (handleRect != null)
            {
                handleRect.anchorMin = new Vector2(n, handleRect.anchorMin.y);
                handleRect.anchorMax = new Vector2(n, handleRect.anchorMax.y);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            RectTransform area = transform as RectTransform;
            Vector3 local = area.InverseTransformPoint(new Vector3(eventData.position.x, eventData.position.y, area.position.z));
            Rect r = area.rect;
            if (r.width > 0f) normalizedValue = Mathf.Clamp01((local.x - r.xMin) / r.width);
        }
    }
}
