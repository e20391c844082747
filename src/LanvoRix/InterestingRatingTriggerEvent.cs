/*
 * Message carrying the event value T that InterestingEventFlagging subscribes to through
 * Messenger.
 */
using System;

namespace LanvoRix
{
    public class InterestingRatingTriggerEvent<T> where T : struct, IConvertible
    {
        public InterestingRatingTriggerEvent(T eventType)
        {
            this.EventType = eventType;
        }

        public T EventType { get; private set; }
    }
}
