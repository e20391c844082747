// Stands in for the Unity engine's Object: names, liveness as null, Destroy, Instantiate, FindObjectsOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        internal bool destroyPending;
        private string objectName = "";

        public virtual string name
        {
            get { return this is Component c && c.gameObject is GameObject go ? go.name : this.objectName; }
            set { if (this is Component c && c.gameObject is GameObject go) go.name = value; else this.objectName = value; }
        }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && this.destroyed); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return this.name + " (" + this.GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (t <= 0f) obj.MarkDestroyPending();
            EngineLoop.ScheduleDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            obj.MarkDestroyPending();
            EngineLoop.DestroyNow(obj);
        }

        internal virtual void MarkDestroyPending() { this.destroyPending = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            // A non-root object is passed over silently here; Unity logs a warning that
            // DontDestroyOnLoad only works for root objects.
            if (go != null && go.transform.parent == null) go.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent); }
        public static Object Instantiate(Object original) { return Clone(original, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = (T)Clone(original, null);
            Transform tr = copy is GameObject g ? g.transform : ((Component)(Object)copy).transform;
            tr.position = position;
            tr.rotation = rotation;
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only registered components are searched, so asking for GameObject finds nothing
            // here, while Unity also returns active game objects.
            return EngineLoop.LiveComponents().Where(c => c.gameObject.activeInHierarchy).OfType<T>().ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        private static Object Clone(Object original, Transform parent)
        {
            if (original is GameObject go)
            {
                return CloneTree(go, parent);
            }
            if (original is Component comp)
            {
                GameObject copy = CloneTree(comp.gameObject, parent);
                int index = comp.gameObject.components.IndexOf(comp);
                return copy.components[index];
            }
            Object plain = (Object)Activator.CreateInstance(original.GetType(), true);
            CopySerializedFields(original, plain, new Dictionary<Object, Object>());
            plain.name = original.name + "(Clone)";
            return plain;
        }

        private static GameObject CloneTree(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = CopyObjects(original, map);
            root.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopySerializedFields(pair.Key, pair.Value, map);
                }
            }
            if (parent != null)
            {
                root.transform.SetParent(parent, false);
            }
            var all = new List<GameObject>();
            Collect(root, all);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components)
                {
                    EngineLoop.Register(c);
                }
            }
            foreach (GameObject g in all)
            {
                if (g.activeInHierarchy)
                {
                    g.Wake();
                }
            }
            return root;
        }

        private static void Collect(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (Transform child in g.transform.children)
            {
                Collect(child.gameObject, all);
            }
        }

        private static GameObject CopyObjects(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, false);
            copy.activeSelfFlag = original.activeSelf;
            copy.tag = original.tag;
            copy.layer = original.layer;
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            copy.transform.localRotation = original.transform.localRotation;
            foreach (Component c in original.components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = copy;
                if (c is Behaviour b) ((Behaviour)nc).enabledFlag = b.enabled;
                copy.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in original.transform.children.ToList())
            {
                GameObject childCopy = CopyObjects(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        private static void CopySerializedFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    // Values are copied by reference, except that arrays and List<T> get new
                    // containers, so a field holding a serializable class is shared with the
                    // original here; Unity's serialization gives the clone its own copy of such a
                    // value.
                    f.SetValue(target, Remap(f.GetValue(source), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }
}
