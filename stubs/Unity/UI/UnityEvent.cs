// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent): persistent listener lists are not kept, only runtime ones.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>Calls its runtime listeners in the order they were added.</summary>
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke()
        {
            // A copy, so listeners may add or remove listeners while being called.
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}
