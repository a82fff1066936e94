// Stand-in for Unity's Object: identity, destruction, instantiation and scene look-ups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int nextId;
        private readonly int id = ++nextId;
        internal bool destroyed;
        private string objName = "";

        public virtual string name { get { return objName; } set { objName = value ?? ""; } }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other) { return other is Object o ? o == this : other == null && IsNull(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        /// <summary>Destroys at the end of the current frame, as Unity does.</summary>
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float delay)
        {
            if (IsNull(obj)) return;
            StandIn.Player.QueueDestroy(obj, delay);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }
        internal virtual void DestroyNow() { destroyed = true; }

        /// <summary>
        /// Does nothing in this stub. Unity moves the object into a scene that survives scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original, null, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = (T)Instantiate((Object)original, null, false);
            GameObject go = copy is GameObject g ? g : (copy as Component)?.gameObject;
            if (go != null) go.transform.SetPositionAndRotation(position, rotation);
            return copy;
        }
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original is GameObject g ? g : (original as Component)?.gameObject;
            if (src == null)
            {
                Object clone = (Object)CopyObject(original, new Dictionary<object, object>());
                clone.name = original.name + "(Clone)";
                return clone;
            }
            GameObject copy = GameObject.CloneHierarchy(src, parent, worldPositionStays);
            if (original is GameObject) return copy;
            int idx = src.Components.IndexOf((Component)original);
            return copy.Components[idx];
        }

        /// <summary>Copies the serialized fields of an object, remapping references through map.</summary>
        internal static object CopyObject(object source, Dictionary<object, object> map)
        {
            Type t = source.GetType();
            object copy = map.TryGetValue(source, out object existing) ? existing : Activator.CreateInstance(t, true);
            map[source] = copy;
            CopyFields(source, copy, map);
            return copy;
        }

        internal static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(engine ? Serialization.IsEngineState(f) : Serialization.IsSerialized(f))) continue;
                    object v = CloneValue(f.GetValue(source), map);
                    if (!ReferenceEquals(v, Skip)) f.SetValue(target, v);
                }
            }
        }

        /// <summary>Marks a value Unity does not serialize: the copy keeps its own default.</summary>
        private static readonly object Skip = new object();

        private static object CloneValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out object m) ? m : uo;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array arr)
            {
                Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    object e = CloneValue(arr.GetValue(i), map);
                    na.SetValue(ReferenceEquals(e, Skip) ? null : e, i);
                }
                return na;
            }
            if (v is IList list && t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0]))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object e in list)
                {
                    object c = CloneValue(e, map);
                    nl.Add(ReferenceEquals(c, Skip) ? null : c);
                }
                return nl;
            }
            if (t.IsValueType) return v;
            if (t.IsDefined(typeof(SerializableAttribute), false)) return CopyObject(v, new Dictionary<object, object>(map));
            return Skip;
        }

        public static T FindAnyObjectByType<T>() where T : Object { return FindFirstObjectByType<T>(FindObjectsInactive.Exclude); }
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object { return FindFirstObjectByType<T>(inactive); }
        public static T FindFirstObjectByType<T>() where T : Object { return FindFirstObjectByType<T>(FindObjectsInactive.Exclude); }
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object
        {
            foreach (T o in Find<T>(inactive == FindObjectsInactive.Include)) return o;
            return null;
        }
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sort) where T : Object
        {
            return FindObjectsByType<T>(FindObjectsInactive.Exclude, sort);
        }
        /// <summary>
        /// The sort argument is ignored, so InstanceID order is never applied. Results come in the
        /// order of GameObject.All, with each object's components in their own order.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object
        {
            return new List<T>(Find<T>(inactive == FindObjectsInactive.Include)).ToArray();
        }

        private static IEnumerable<T> Find<T>(bool includeInactive) where T : Object
        {
            foreach (GameObject go in GameObject.All.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) { yield return g; continue; }
                foreach (Component c in go.Components.ToArray())
                {
                    if (c is T tc && !c.destroyed) yield return tc;
                }
            }
        }
    }

    /// <summary>Unity's serialization rules: public fields unless [NonSerialized], others with [SerializeField].</summary>
    internal static class Serialization
    {
        public static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        /// <summary>The engine's own components keep their state in private fields, all of it serialized in Unity.</summary>
        public static bool IsEngineState(FieldInfo f)
        {
            return !f.IsStatic && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType);
        }
    }
}
