// Stand-in for Unity's GameObject: components, active state and the lifecycle calls they trigger.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool active = true;

        public Transform transform { get; private set; }
        /// <summary>
        /// Unity throws when code assigns a tag that is not defined in the project. This stub
        /// accepts any string. New objects start as "Untagged", as in Unity.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.Exists(components, t => typeof(RectTransform).IsAssignableFrom(t));
            Attach(rect ? new RectTransform() : new Transform());
            All.Add(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        /// <summary>Creates an object for a clone without running any lifecycle call yet.</summary>
        private GameObject(string name, Transform t, bool activeSelf)
        {
            this.name = name;
            active = activeSelf;
            Attach(t);
        }

        private void Attach(Transform t)
        {
            transform = t;
            t.go = this;
            Components.Insert(0, t);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.active) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Propagate(this, !was);
        }

        /// <summary>Runs Awake/OnEnable or OnDisable over a subtree whose hierarchy state flipped.</summary>
        internal static void Propagate(GameObject go, bool nowActive)
        {
            if (nowActive) go.Activate(); else go.Deactivate();
            foreach (Transform ch in go.transform.children.ToArray())
                if (ch.gameObject.active && !ch.gameObject.destroyed) Propagate(ch.gameObject, nowActive);
        }

        private void Activate()
        {
            foreach (Component c in Components.ToArray())
            {
                if (c.destroyed || !activeInHierarchy) continue;
                c.Wake();
                if (c is Behaviour b && b.enabled) b.EnableNow();
            }
        }

        private void Deactivate()
        {
            foreach (Component c in Components.ToArray())
                if (c is Behaviour b) b.DisableNow();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type r in new[] { req.m_Type0, req.m_Type1 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            // In Unity, the RectTransform comes from the added type's own RequireComponent
            // attribute. Here, every type in the UnityEngine.UI or TMPro namespace, and any type
            // named Canvas, also causes the swap, whatever attributes it has.
            if (typeof(RectTransform).IsAssignableFrom(type) || NeedsRect(type))
            {
                if (!(transform is RectTransform)) ToRectTransform();
                if (typeof(RectTransform).IsAssignableFrom(type)) return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            Components.Add(c);
            StandIn.Player.Register(c);
            if (activeInHierarchy)
            {
                c.Wake();
                if (c is Behaviour b && b.enabled && activeInHierarchy && !c.destroyed) b.EnableNow();
            }
            return c;
        }

        private static bool NeedsRect(Type t)
        {
            string ns = t.Namespace ?? "";
            return ns == "UnityEngine.UI" || ns == "TMPro" || t.Name == "Canvas";
        }

        private void ToRectTransform()
        {
            Transform old = transform;
            var rt = new RectTransform();
            rt.go = this;
            rt.localPosition = old.localPosition;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            rt.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (Transform ch in rt.children) ch.parentT = rt;
            Components[0] = rt;
            transform = rt;
            old.destroyed = true;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in Components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            foreach (Component c in Components)
                if (!c.destroyed && c is T t) r.Add(t);
            return r.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            Collect(transform, includeInactive, r);
            return r.ToArray();
        }
        private static void Collect<T>(Transform t, bool includeInactive, List<T> r)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.Components)
                if (!c.destroyed && c is T tc) r.Add(tc);
            foreach (Transform ch in t.children) Collect(ch, includeInactive, r);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        /// <summary>
        /// Unity reports an error for a tag that is not defined in the project. This stub only
        /// compares the two strings, so an undefined tag gives false unless it was assigned to this
        /// object.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in All)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    string path = name.TrimStart('/');
                    // A path must hold at least two names. With one name after a leading slash,
                    // cut is -1 and Substring throws, whereas Unity returns that root object.
                    int cut = path.IndexOf('/');
                    if (go.transform.parent == null && go.name == path.Substring(0, cut))
                    {
                        Transform t = go.transform.Find(path.Substring(cut + 1));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                }
                else if (go.name == name) return go;
            }
            return null;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform ch in transform.children.ToArray()) ch.gameObject.DestroyNow();
            foreach (Component c in Components.ToArray())
            {
                if (c is Behaviour b) b.DisableNow();
            }
            foreach (Component c in Components.ToArray()) c.DestroyComponent();
            transform.SetParentRaw(null);
            destroyed = true;
            All.Remove(this);
        }

        internal static GameObject CloneHierarchy(GameObject src, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<object, object>();
            var order = new List<GameObject>();
            GameObject root = CloneNode(src, map, order);
            root.name = src.name + "(Clone)";
            foreach (GameObject o in order)
                for (int i = 1; i < o.Components.Count; i++)
                {
                    Component from = (Component)FindKey(map, o.Components[i]);
                    CopyFields(from, o.Components[i], map);
                }
            if (parent != null) root.transform.SetParentRaw(parent);
            if (parent == null || worldPositionStays)
                root.transform.SetPositionAndRotation(src.transform.position, src.transform.rotation);
            foreach (GameObject o in order) All.Add(o);
            foreach (GameObject o in order)
                foreach (Component c in o.Components) StandIn.Player.Register(c);
            if (root.activeInHierarchy) Propagate(root, true);
            return root;
        }

        private static object FindKey(Dictionary<object, object> map, object value)
        {
            foreach (var kv in map) if (ReferenceEquals(kv.Value, value)) return kv.Key;
            return null;
        }

        private static GameObject CloneNode(GameObject src, Dictionary<object, object> map, List<GameObject> order)
        {
            Transform t = src.transform is RectTransform ? new RectTransform() : new Transform();
            t.CopyLocal(src.transform);
            var copy = new GameObject(src.name, t, src.active) { tag = src.tag };
            map[src] = copy;
            map[src.transform] = t;
            order.Add(copy);
            foreach (Component c in src.Components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.go = copy;
                copy.Components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform ch in src.transform.children)
            {
                GameObject cc = CloneNode(ch.gameObject, map, order);
                cc.transform.parentT = t;
                t.children.Add(cc.transform);
            }
            return copy;
        }
    }
}
