/*
 * Typed event handle that adds and removes EventHandler<TEventArgs> subscribers.
 */
using System;

namespace Lib.NetExtension.Misc.Events
{
    public interface IEvent<TEventArgs> : IEventBase
    {
        void Add(EventHandler<TEventArgs> eh);

        void Remove(EventHandler<TEventArgs> eh);
    }
}
