// Stand-in for Unity's Component, Behaviour and MonoBehaviour: lifecycle messages, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go?.transform; } }
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>(bool includeInactive = false) { return go.GetComponentInParent<T>(includeInactive); }
        public bool CompareTag(string t) { return go.CompareTag(t); }

        internal void Wake()
        {
            if (awoken) return;
            awoken = true;
            Messages.Send(this, "Awake");
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole GameObject. Unity instead refuses to
            // destroy a Transform component and logs an error.
            if (this is Transform) { go.DestroyNow(); return; }
            if (this is Behaviour b) b.DisableNow();
            DestroyComponent();
        }

        internal void DestroyComponent()
        {
            if (destroyed) return;
            if (awoken) Messages.Send(this, "OnDestroy");
            destroyed = true;
            go.Components.Remove(this);
            StandIn.Player.Unregister(this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        internal bool enabledCalled;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (go == null || !go.activeInHierarchy || !awoken) return;
                if (value) EnableNow(); else DisableNow();
            }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && enabledCalled && go != null && go.activeInHierarchy; } }

        internal void EnableNow()
        {
            if (enabledCalled || destroyed) return;
            enabledCalled = true;
            Messages.Send(this, "OnEnable");
        }

        internal void DisableNow()
        {
            if (!enabledCalled) return;
            enabledCalled = false;
            Messages.Send(this, "OnDisable");
            if (this is MonoBehaviour mb && (go == null || !go.activeInHierarchy || destroyed)) mb.StopAllCoroutines();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<Invocation> invokes = new List<Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            StandIn.Player.Coroutines.Add(co);
            co.Step(StandIn.Phase.Immediate);
            return co;
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray()) if (c.Root == routine) c.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) c.Stop();
        }

        public void Invoke(string methodName, float time) { AddInvoke(methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { AddInvoke(methodName, time, repeatRate); }

        private void AddInvoke(string methodName, float time, float repeat)
        {
            invokes.Add(new Invocation { Method = methodName, At = Time.time + Mathf.Max(0f, time), Repeat = repeat });
        }
    }

    internal sealed class Invocation
    {
        public string Method;
        public float At;
        public float Repeat;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float seconds;
        private float until = -1f;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        /// <summary>The wait starts when the coroutine yields it and restarts each time, so one instance can be reused.</summary>
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + seconds;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
        /// <summary>
        /// Progress here is 0 until isDone is set and then jumps to 1. In Unity it rises gradually
        /// while the operation runs.
        /// </summary>
        public virtual float progress { get { return isDone ? 1f : 0f; } }
    }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Root;
        private object waitFor;
        private float waitUntil;
        private int yieldFrame;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            owner.coroutines.Remove(this);
        }

        /// <summary>Whether the current wait is over in the given phase of the frame.</summary>
        private bool Ready(StandIn.Phase phase)
        {
            if (phase != StandIn.Phase.EndOfFrame && Time.frameCount <= yieldFrame) return false;
            switch (waitFor)
            {
                case null: return phase != StandIn.Phase.EndOfFrame;
                case WaitForSeconds _: return phase == StandIn.Phase.Update && Time.time >= waitUntil;
                case WaitForEndOfFrame _: return phase == StandIn.Phase.EndOfFrame;
                case Coroutine c: return c.Done && phase != StandIn.Phase.EndOfFrame;
                case AsyncOperation op: return op.isDone && phase != StandIn.Phase.EndOfFrame;
                default: return phase != StandIn.Phase.EndOfFrame;
            }
        }

        internal void Step(StandIn.Phase phase)
        {
            if (Done) return;
            if (phase != StandIn.Phase.Immediate)
            {
                if (!Ready(phase)) return;
                if (owner.destroyed || owner.gameObject == null || !owner.gameObject.activeInHierarchy) { Stop(); return; }
            }
            while (!Done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    StandIn.Player.Report(e);
                    Stop();
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Stop();
                        foreach (Coroutine waiter in StandIn.Player.Coroutines.ToArray()) if (waiter.waitFor == this) waiter.Step(phase);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                if (y is CustomYieldInstruction cy)
                {
                    if (!cy.keepWaiting) continue;
                    stack.Push(new KeepWaiting(cy));
                    waitFor = null;
                    yieldFrame = Time.frameCount;
                    return;
                }
                waitFor = y;
                yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) waitUntil = Time.time + w.Seconds;
                return;
            }
        }

        private sealed class KeepWaiting : IEnumerator
        {
            private readonly CustomYieldInstruction inner;
            public KeepWaiting(CustomYieldInstruction inner) { this.inner = inner; }
            public object Current { get { return null; } }
            public bool MoveNext() { return inner.keepWaiting; }
            public void Reset() { }
        }
    }

    /// <summary>Finds and calls Unity messages (Awake, Update, ...) by name on the runtime type.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        public static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (cache.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == args) { m = mi; break; }
                if (m != null) break;
            }
            cache[key] = m;
            return m;
        }

        public static void Send(Component c, string name, params object[] args)
        {
            MethodInfo m = Find(c.GetType(), name, args.Length);
            if (m == null) return;
            try
            {
                object r = m.Invoke(c, args.Length == 0 ? null : args);
                // Any message whose method returns an IEnumerator is started as a coroutine here.
                // Unity does this for Start and some event messages, but not for Awake or Update.
                if (r is IEnumerator e && c is MonoBehaviour mb && !c.destroyed) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e)
            {
                StandIn.Player.Report(e.InnerException ?? e);
            }
        }
    }
}
