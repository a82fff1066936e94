// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent): persistent listener lists are not kept, only runtime ones.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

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

    /// <summary>An event with one argument, e.g. Slider.onValueChanged.</summary>
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}
