/*
 * An Exception subclass that carries only a message.
 */
using System;

namespace IXBERO.Scheduling
{
    public class SchedulerException : Exception
    {
        public SchedulerException(string message) : base(message)
        {
        }
    }
}
