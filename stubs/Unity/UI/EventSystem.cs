// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the current event system, selection and UI raycasts.
using System.Collections.Generic;
using UnityEngine.InputSystem.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        /// <summary>The most recently enabled event system (null when none is enabled).</summary>
        public static EventSystem current
        {
            get { return enabledSystems.Count > 0 ? enabledSystems[enabledSystems.Count - 1] : null; }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>Pixels the pressed pointer moves before a drag begins.</summary>
        public int pixelDragThreshold { get; set; } = 10;

        protected override void OnEnable()
        {
            base.OnEnable();
            enabledSystems.Remove(this);
            enabledSystems.Add(this);
        }

        protected override void OnDisable()
        {
            enabledSystems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        /// <summary>True while the mouse pointer is over a UI object that takes raycasts.</summary>
        public bool IsPointerOverGameObject()
        {
            InputSystemUIInputModule module = GetComponent<InputSystemUIInputModule>();
            return module != null && module.isActiveAndEnabled && module.PointerOver != null;
        }

        /// <summary>Every raycast-target graphic under the position, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (UiTree.Item item in UiTree.Collect())
            {
                if (!item.raycast || !item.graphic.raycastTarget || !item.clip.Contains(eventData.position)) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(item.graphic.rectTransform, eventData.position)) continue;
                raycastResults.Add(new RaycastResult { gameObject = item.graphic.gameObject, depth = item.depth, sortingOrder = item.sortingOrder });
            }
            raycastResults.Reverse();
        }

        void Update()
        {
            if (current != this) return;
            InputSystemUIInputModule module = GetComponent<InputSystemUIInputModule>();
            if (module != null && module.isActiveAndEnabled) module.Process();
        }
    }
}
