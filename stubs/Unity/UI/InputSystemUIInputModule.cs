// Stand-in for Unity's Input System package UI module (UnityEngine.InputSystem.UI.InputSystemUIInputModule): mouse pointer and submit into UI events.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.InputSystem.UI
{
    /// <summary>Run by its EventSystem each frame: hover enter/exit, press, release, click, wheel and submit.</summary>
    public class InputSystemUIInputModule : UIBehaviour
    {
        /// <summary>UI scroll delta per mouse-wheel notch.</summary>
        public float scrollDeltaPerTick = 6f;

        PointerEventData pointer;
        Vector2 lastPosition;

        internal GameObject PointerOver { get { return pointer != null ? pointer.pointerEnter : null; } }

        internal void Process()
        {
            EventSystem system = GetComponent<EventSystem>();
            Mouse mouse = Mouse.current;
            if (mouse != null) ProcessMouse(system, mouse);
            ProcessSubmit(system);
        }

        void ProcessMouse(EventSystem system, Mouse mouse)
        {
            if (pointer == null) pointer = new PointerEventData(system);
            Vector2 position = mouse.position.ReadValue();
            pointer.delta = position - lastPosition;
            pointer.position = lastPosition = position;
            // Only the left button is handled, unlike Unity's module, which also sends events for
            // the right and middle buttons.
            pointer.button = PointerEventData.InputButton.Left;
            var hits = new List<RaycastResult>();
            system.RaycastAll(pointer, hits);
            pointer.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : new RaycastResult();
            GameObject over = pointer.pointerCurrentRaycast.gameObject;
            EnterAndExit(over);

            if (mouse.leftButton.wasPressedThisFrame)
            {
                // Pressing anything but the selected object (or its selectable) clears the selection.
                Selectable selectable = over != null ? over.GetComponentInParent<Selectable>() : null;
                GameObject selectTarget = selectable != null ? selectable.gameObject : null;
                if (system.currentSelectedGameObject != selectTarget) system.SetSelectedGameObject(null);
                pointer.eligibleForClick = true;
                pointer.pointerClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                pointer.pointerPress = ExecuteEvents.ExecuteHierarchy(over, pointer, ExecuteEvents.pointerDownHandler) ?? pointer.pointerClick;
                pointer.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
                pointer.pressPosition = position;
            }
            // A press that moves past the event system's drag threshold begins a drag; a drag ends the click.
            if (mouse.leftButton.isPressed && pointer.pointerDrag != null && !pointer.dragging
                && (position - pointer.pressPosition).sqrMagnitude >= system.pixelDragThreshold * system.pixelDragThreshold)
            {
                pointer.dragging = true;
                pointer.eligibleForClick = false;
                ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.beginDragHandler);
            }
            if (pointer.dragging && pointer.delta != Vector2.zero) ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.dragHandler);
            if (mouse.leftButton.wasReleasedThisFrame)
            {
                ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (pointer.eligibleForClick && clickHandler != null && clickHandler == pointer.pointerClick)
                    ExecuteEvents.Execute(clickHandler, pointer, ExecuteEvents.pointerClickHandler);
                // No drop event goes to the object under the pointer, unlike Unity, which sends
                // one before ending a drag.
                if (pointer.dragging) ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.endDragHandler);
                pointer.dragging = false;
                pointer.pointerDrag = null;
                pointer.eligibleForClick = false;
                pointer.pointerPress = null;
                pointer.pointerClick = null;
            }

            Vector2 scroll = mouse.scroll.ReadValue();
            if (scroll != Vector2.zero)
            {
                pointer.scrollDelta = scroll * scrollDeltaPerTick;
                ExecuteEvents.ExecuteHierarchy(ExecuteEvents.GetEventHandler<IScrollHandler>(over), pointer, ExecuteEvents.scrollHandler);
                pointer.scrollDelta = Vector2.zero;
            }
        }

        /// <summary>Exit goes to the old object and its parents below the common ancestor, enter to the new ones.</summary>
        void EnterAndExit(GameObject over)
        {
            if (over == pointer.pointerEnter && over != null) return;
            Transform common = null;
            if (over != null && pointer.pointerEnter != null)
                for (Transform t = over.transform; t != null && common == null; t = t.parent)
                    if (pointer.hovered.Contains(t.gameObject)) common = t;

            for (int i = pointer.hovered.Count - 1; i >= 0; i--)
            {
                GameObject left = pointer.hovered[i];
                if (left != null && common != null && IsSelfOrParent(left.transform, common)) continue;
                pointer.hovered.RemoveAt(i);
                if (left != null) ExecuteEvents.Execute(left, pointer, ExecuteEvents.pointerExitHandler);
            }
            pointer.pointerEnter = over;
            for (Transform t = over != null ? over.transform : null; t != null && t != common; t = t.parent)
            {
                pointer.hovered.Add(t.gameObject);
                ExecuteEvents.Execute(t.gameObject, pointer, ExecuteEvents.pointerEnterHandler);
            }
        }

        static bool IsSelfOrParent(Transform candidate, Transform of)
        {
            for (Transform t = of; t != null; t = t.parent)
                if (t == candidate) return true;
            return false;
        }

        /// <summary>Enter (keyboard or numpad) or the gamepad's south button submits the selected object.</summary>
        static void ProcessSubmit(EventSystem system)
        {
            Keyboard keyboard = Keyboard.current;
            Gamepad gamepad = Gamepad.current;
            // Only submit is sent, while Unity's module also sends move and cancel events.
            bool submit = (keyboard != null && (keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame))
                || (gamepad != null && gamepad.buttonSouth.wasPressedThisFrame);
            if (submit && system.currentSelectedGameObject != null)
                ExecuteEvents.Execute(system.currentSelectedGameObject, new BaseEventData(system), ExecuteEvents.submitHandler);
        }
    }
}
