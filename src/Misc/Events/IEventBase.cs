/*
 * Subscription members shared by typed events: add or remove Action and EventHandler callbacks,
 * plus a Remove taking any object.
 */
using System;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc.Events
{
    [PublicAPI]
    public interface IEventBase
    {
        void AddAction(Action eh);

        void AddAction(EventHandler eh);

        void Remove(object instance);

        void RemoveAction(EventHandler eh);

        void RemoveAction(Action eh);
    }
}
