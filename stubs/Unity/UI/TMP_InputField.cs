// Stand-in for TextMeshPro's TMP_InputField: a focused field takes the typed text and Backspace; passwords show asterisks.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard = 0, EmailAddress = 6, Password = 7 }

        string value = "";

        public TMP_Text textComponent { get; set; }
        public ContentType contentType { get; set; } = ContentType.Standard;

        public string text
        {
            get { return value; }
            set { this.value = value ?? ""; Show(); }
        }

        public bool isFocused
        {
            get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject; }
        }

        void Show()
        {
            if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string('*', value.Length) : value;
        }

        protected virtual void Update()
        {
            if (!isFocused || !IsInteractable()) return;
            Keyboard k = Keyboard.current;
            string v = value;
            // Edits only the end and raises no onValueChanged, unlike TMP_InputField.
            if (k.backspaceKey.wasPressedThisFrame && v.Length > 0) v = v.Substring(0, v.Length - 1);
            v += k.typed;
            if (v != value) text = v;
        }
    }
}
