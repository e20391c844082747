// Stands in for the Unity engine's AndroidJavaClass: the Android side is a device, so static calls are recorded and printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        /// <summary>Every static call made, as "class.method(arg, ...)".</summary>
        public static readonly List<string> Calls = new List<string>();

        private readonly string className;

        /// <summary>As in the engine, Java classes exist only when the player runs on Android.</summary>
        public AndroidJavaClass(string className)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                throw new Exception("AndroidJavaClass " + className + ": Java classes are only available on Android");
            }
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            string call = this.className + "." + methodName + "(" + string.Join(", ", args.Select(a => a == null ? "null" : a.ToString())) + ")";
            Calls.Add(call);
            Console.WriteLine("Android: " + call);
        }

        public void Dispose()
        {
        }
    }
}
