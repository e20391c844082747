// Stands in for the Unity engine's GameObject: components, activation, lookups and messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool keptOnLoad;
        internal bool hostMade;
        private string goName;

        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when a tag is set that is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true)
        {
            this.hostMade = Messages.depth == 0;
            EngineLoop.Register(this.transform);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) this.AddComponent(t);
        }

        internal GameObject(string name, bool registered)
        {
            this.goName = name;
            var tr = new Transform();
            tr.gameObject = this;
            this.components.Add(tr);
        }

        public override string name { get { return this.goName; } set { this.goName = value; } }
        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)this.components[0]; } }
        public bool activeSelf { get { return this.activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (this.destroyed || !this.activeSelfFlag) return false;
                Transform parent = this.transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (this.activeSelfFlag == value) return;
            bool was = this.activeInHierarchy;
            this.activeSelfFlag = value;
            bool now = this.activeInHierarchy;
            if (!was && now) this.Wake();
            else if (was && !now) this.Sleep();
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in this.transform.children.ToList())
            {
                foreach (GameObject g in child.gameObject.SelfAndDescendants()) yield return g;
            }
        }

        internal void Wake()
        {
            foreach (GameObject g in this.SelfAndDescendants().ToList())
            {
                if (!g.activeInHierarchy) continue;
                foreach (Behaviour b in g.components.OfType<Behaviour>().ToList())
                {
                    b.Activate();
                }
            }
        }

        internal void Sleep()
        {
            foreach (GameObject g in this.SelfAndDescendants().ToList())
            {
                foreach (Behaviour b in g.components.OfType<Behaviour>().ToList())
                {
                    b.Deactivate();
                }
            }
        }

        public T AddComponent<T>() where T : Component { return (T)this.AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            // RequireComponent attributes on the type are ignored here; Unity adds the required
            // components as well.
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            this.components.Add(c);
            EngineLoop.Register(c);
            if (c is Behaviour b && this.activeInHierarchy) b.Activate();
            return c;
        }

        public T GetComponent<T>() { return this.components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return this.components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return this.components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return this.GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return this.SelfAndDescendants().Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.GetComponents<T>()).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = this.transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        /// <summary>An active object by name, or by a path of names from a root object ("Root/Child").</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split(new[] { '/' }, 2);
            foreach (GameObject g in EngineLoop.LiveComponents().OfType<Transform>().Select(t => t.gameObject))
            {
                if (path.Length == 1 && g.activeInHierarchy && g.name == name) return g;
                if (path.Length == 2 && g.name == path[0] && g.transform.parent == null)
                {
                    Transform found = g.transform.Find(path[1]);
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
            }
            return null;
        }

        public void SendMessage(string methodName) { this.SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { this.SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { this.SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in this.components.ToList())
            {
                if (!c.destroyed && c is MonoBehaviour) received |= Messages.Call(c, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName) { this.BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object value) { this.BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { this.BroadcastMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            // Every object is sent DontRequireReceiver and the options argument goes unused, so no
            // error is ever logged. Unity logs one under RequireReceiver when nothing receives the
            // message.
            foreach (GameObject g in this.SelfAndDescendants().Where(g => g.activeInHierarchy).ToList())
            {
                g.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            }
        }

        internal override void MarkDestroyPending()
        {
            foreach (GameObject g in this.SelfAndDescendants())
            {
                g.destroyPending = true;
                foreach (Component c in g.components) c.destroyPending = true;
            }
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
