/*
 * Routes each message by the type argument of Send, not the message's runtime type: Subscribe
 * files a handler under typeof(T), and Send<T> calls only the handlers filed under that same T.
 */
using System;
using System.Collections.Generic;

namespace LanvoRix
{
    /// <summary>
    /// Delivers each message sent to the subscribers of the message's own type, in the order
    /// they subscribed.
    /// </summary>
    public class Messenger
    {
        private readonly Dictionary<Type, List<Delegate>> _subscribers = new Dictionary<Type, List<Delegate>>();

        public void Subscribe<T>(Action<T> handler)
        {
            List<Delegate> handlers;
            if (!_subscribers.TryGetValue(typeof(T), out handlers))
            {
                handlers = new List<Delegate>();
                _subscribers[typeof(T)] = handlers;
            }
            handlers.Add(handler);
        }

        public void Send<T>(T message)
        {
            List<Delegate> handlers;
            if (_subscribers.TryGetValue(typeof(T), out handlers))
            {
                // Iterating a copy lets a handler subscribe more handlers during a send; those are
                // first called on the next send.
                foreach (Delegate handler in handlers.ToArray())
                {
                    ((Action<T>)handler)(message);
                }
            }
        }
    }
}
