// Stands in for the Unity engine's UnityException, the exception the engine's own calls throw.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
