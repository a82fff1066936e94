// Stand-in for Unity's UnityEngine.UI.Slider: a left-to-right value; a press on it sets the value at the pointer.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float valueNow;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>Clamped to minValue..maxValue; a change calls onValueChanged.</summary>
        public float value
        {
            get { return valueNow; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input) { Set(input, false); }

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            if (v == valueNow) return;
            valueNow = v;
            if (notify) onValueChanged.Invoke(v);
        }

        /// <summary>The value at the pointer's place along the slider's rect.</summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (eventData.button != PointerEventData.InputButton.Left || !IsInteractable()) return;
            var rt = (RectTransform)transform;
            Vector3 local = rt.InverseTransformPoint(new Vector3(eventData.position.x, eventData.position.y, rt.position.z));
            Rect r = rt.rect;
            value = minValue + (maxValue - minValue) * Mathf.Clamp01((local.x - r.xMin) / r.width);
        }
    }
}
