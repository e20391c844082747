// Stands in for the Unity engine's coroutines and yield instructions.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// A yielded WaitForEndOfFrame is not waited on here. The routine resumes in the next frame's
    /// coroutine pass, while Unity resumes it at the end of the same frame.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return this.keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly System.Func<bool> predicate;

        public WaitUntil(System.Func<bool> predicate) { this.predicate = predicate; }

        public override bool keepWaiting { get { return !this.predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected internal set; }
        /// <summary>
        /// Progress here is only 0 or 1; Unity reports values in between while the operation runs.
        /// </summary>
        public float progress { get { return this.isDone ? 1f : 0f; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator Routine;
        private readonly MonoBehaviour owner;
        private object waitingOn;
        private float waitUntil;
        internal bool Finished;
        private int steppedFrame = -1;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner)
        {
            this.Routine = routine;
            this.owner = owner;
        }

        internal void Stop()
        {
            this.Finished = true;
            this.owner.coroutines.Remove(this);
        }

        private bool Waiting()
        {
            switch (this.waitingOn)
            {
                case WaitForSeconds _: return Time.time < this.waitUntil;
                case CustomYieldInstruction c: return c.keepWaiting;
                case AsyncOperation a: return !a.isDone;
                case Coroutine co: return !co.Finished;
                default: return false;
            }
        }

        internal void Tick()
        {
            if (!this.Finished && this.steppedFrame != Time.frameCount && !this.Waiting()) this.Step();
        }

        internal void Step()
        {
            this.waitingOn = null;
            this.steppedFrame = Time.frameCount;
            bool more;
            try
            {
                more = this.Routine.MoveNext();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || this.Finished)
            {
                this.Stop();
                return;
            }
            object current = this.Routine.Current;
            if (current is IEnumerator nested && !(current is CustomYieldInstruction))
            {
                current = this.owner.StartCoroutine(nested);
            }
            if (current is WaitForSeconds w) this.waitUntil = Time.time + w.seconds;
            this.waitingOn = current;
        }
    }
}
