using UnityEngine;

namespace IXBERO.Scheduling
{
    /// <summary>
    /// What a routine yields: it gives the form Unity's coroutines wait on, or the form the IXBERO
    /// Scheduler waits on (a double game time, an AsyncOperation, a nested IEnumerator or null).
    /// </summary>
    public interface IYieldStatement
    {
        object UnityYieldable();

        object UnityYieldable(MonoBehaviour runner);

        object IXBEROYieldable();
    }
}
