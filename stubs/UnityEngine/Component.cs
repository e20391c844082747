// Stands in for the Unity engine's Component, Behaviour and MonoBehaviour: lifecycle, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return this.gameObject.transform; } }
        public string tag { get { return this.gameObject.tag; } set { this.gameObject.tag = value; } }

        public T GetComponent<T>() { return this.gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return this.gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return this.gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return this.gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return this.gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return this.gameObject.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { this.gameObject.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { this.gameObject.SendMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { this.gameObject.BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { this.gameObject.BroadcastMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awoken;
        internal bool started;
        internal bool onEnableCalled;

        public bool enabled
        {
            get { return this.enabledFlag; }
            set
            {
                if (this.enabledFlag == value) return;
                this.enabledFlag = value;
                if (this.gameObject == null || !this.gameObject.activeInHierarchy || !this.awoken) return;
                if (value) this.CallEnable();
                else this.CallDisable();
            }
        }

        public bool isActiveAndEnabled { get { return this.enabledFlag && this.gameObject.activeInHierarchy; } }

        internal void Activate()
        {
            if (this.destroyed) return;
            if (!this.awoken)
            {
                this.awoken = true;
                Messages.Call(this, "Awake", null);
            }
            if (this.enabledFlag && !this.destroyed && this.gameObject.activeInHierarchy) this.CallEnable();
        }

        internal void Deactivate()
        {
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
            if (this.onEnableCalled) this.CallDisable();
        }

        private void CallEnable()
        {
            if (this.onEnableCalled) return;
            this.onEnableCalled = true;
            Messages.Call(this, "OnEnable", null);
        }

        internal void CallDisable()
        {
            if (!this.onEnableCalled) return;
            this.onEnableCalled = false;
            Messages.Call(this, "OnDisable", null);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<EngineLoop.PendingInvoke> invokes = new List<EngineLoop.PendingInvoke>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine starts even when its object is inactive; Unity refuses to start it
            // there and logs an error.
            var co = new Coroutine(routine, this);
            this.coroutines.Add(co);
            co.Step();
            return co;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return this.StartCoroutine((IEnumerator)Messages.Find(this.GetType(), methodName, 0).Invoke(this, null));
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in this.coroutines.Where(c => c.Routine == routine).ToList()) co.Stop();
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in this.coroutines.ToList()) co.Stop();
        }

        public void Invoke(string methodName, float time)
        {
            this.invokes.Add(new EngineLoop.PendingInvoke { Method = methodName, Due = Time.time + time, Rate = -1f });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            this.invokes.Add(new EngineLoop.PendingInvoke { Method = methodName, Due = Time.time + time, Rate = repeatRate });
        }

        public void CancelInvoke() { this.invokes.Clear(); }
        public void CancelInvoke(string methodName) { this.invokes.RemoveAll(i => i.Method == methodName); }
        public bool IsInvoking(string methodName) { return this.invokes.Any(i => i.Method == methodName); }
        public bool IsInvoking() { return this.invokes.Count > 0; }

    }
}
