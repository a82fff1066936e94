// Stand-in for Unity's UnityEngine.UI.Selectable and Button: interaction state, colour-tint transition and their events.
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
            // SpriteSwap and Animation transitions do nothing here, unlike Unity, which swaps
            // sprites or sets animator triggers.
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
}
