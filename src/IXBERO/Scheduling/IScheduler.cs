/*
 * Starts a routine of yield statements and returns a handle to it.
 */
using System.Collections.Generic;

namespace IXBERO.Scheduling
{
    public interface IScheduler
    {
        ICoroutine StartCoroutine(IEnumerator<IYieldStatement> routine);
    }
}
