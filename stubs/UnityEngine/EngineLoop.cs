// Stands in for the Unity engine's player loop: one call runs one frame; pause and quit reach every behaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal class PendingInvoke
        {
            public string Method;
            public float Due;
            public float Rate;
        }

        private static readonly List<Component> live = new List<Component>();
        private static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();

        internal static IEnumerable<GameObject> Roots()
        {
            return live.OfType<Transform>().Where(t => !t.destroyed && t.parent == null).Select(t => t.gameObject).ToList();
        }

        internal static IEnumerable<Component> LiveComponents() { return live.Where(c => !c.destroyed).ToList(); }

        internal static void Register(Component c)
        {
            if (!live.Contains(c)) live.Add(c);
        }

        internal static void ScheduleDestroy(Object obj, float at) { destroys.Add(new KeyValuePair<Object, float>(obj, at)); }

        /// <summary>Runs one frame: Start, Update, coroutines, invokes, LateUpdate, then deferred destroys.</summary>
        public static void RunFrame()
        {
            SceneManagement.SceneManager.TakeScene();
            Time.frameCount++;
            Time.time += Time.deltaTime * Time.timeScale;
            Time.unscaledTime += Time.deltaTime;
            List<MonoBehaviour> behaviours = Active();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!b.started && !b.destroyPending && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    Messages.Call(b, "Start", null);
                }
            }
            Each(behaviours, "Update");
            // Active() leaves out disabled behaviours, so their coroutines and invokes wait until
            // the behaviour is enabled again. In Unity, disabling a script stops neither, and both
            // keep running.
            foreach (MonoBehaviour b in Active())
            {
                foreach (Coroutine co in b.coroutines.ToList())
                {
                    if (!b.destroyed && b.gameObject.activeInHierarchy) co.Tick();
                }
                foreach (PendingInvoke inv in b.invokes.ToList())
                {
                    if (inv.Due > Time.time || b.destroyed || !b.invokes.Contains(inv)) continue;
                    if (inv.Rate > 0) inv.Due += inv.Rate;
                    else b.invokes.Remove(inv);
                    Messages.Call(b, inv.Method, null);
                }
            }
            Each(Active(), "LateUpdate");
            foreach (KeyValuePair<Object, float> d in destroys.ToList())
            {
                if (d.Value <= Time.time)
                {
                    destroys.Remove(d);
                    DestroyNow(d.Key);
                }
            }
            SceneManagement.SceneManager.LoadPending();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        public static void Pause(bool paused) { Each(Active(), "OnApplicationPause", paused); }

        /// <summary>Sends OnApplicationQuit, then destroys every object, as the end of the player does.</summary>
        public static void Quit()
        {
            Each(Active(), "OnApplicationQuit");
            Reset();
        }

        /// <summary>Destroys every object at once and sets the clock back: a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (Component c in live.ToList())
            {
                if (c is Transform && c.gameObject.transform.parent == null) DestroyNow(c.gameObject);
            }
            live.Clear();
            destroys.Clear();
            SceneManagement.SceneManager.Forget();
            Time.time = 0f;
            Time.unscaledTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            Time.realtimeStart += Time.realtimeSinceStartup;
        }

        /// <summary>Real time goes on for the given seconds without a frame, as a device left running.</summary>
        public static void PassRealTime(float seconds) { Time.realtimeStart -= seconds; }

        private static List<MonoBehaviour> Active()
        {
            return live.OfType<MonoBehaviour>().Where(b => !b.destroyed && b.isActiveAndEnabled).ToList();
        }

        private static void Each(List<MonoBehaviour> behaviours, string method, object arg = null)
        {
            foreach (MonoBehaviour b in behaviours)
            {
                if (!b.destroyed && b.isActiveAndEnabled) Messages.Call(b, method, arg);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyComponent(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.destroyed = true;
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b)
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    mb.CancelInvoke();
                }
                b.CallDisable();
                if (b.awoken) Messages.Call(b, "OnDestroy", null);
            }
            c.destroyed = true;
            live.Remove(c);
        }
    }

    internal static class Messages
    {
        private static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

        /// <summary>How many engine calls into behaviours are running; 0 while the host's own code runs.</summary>
        internal static int depth;

        internal static MethodInfo Find(Type type, string name, int args)
        {
            string key = type.FullName + ":" + name + ":" + args;
            if (cache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethodDefinition);
            }
            cache[key] = found;
            return found;
        }

        /// <summary>Calls the named method once on the component, with the argument when it takes one.</summary>
        internal static bool Call(Component target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name, 1);
            object[] args = new[] { arg };
            if (m == null || (arg != null && !m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
            {
                m = Find(target.GetType(), name, 0);
                args = null;
            }
            if (m == null) return false;
            depth++;
            try
            {
                object result = m.Invoke(target, args);
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            finally
            {
                depth--;
            }
            return true;
        }
    }
}
