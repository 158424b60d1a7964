/*
 * Subscribes to an IEvent when constructed and records each received argument in a thread-safe
 * list. When the list reaches maxItemsInList, the oldest item is dropped first; OnAdded is then
 * raised. Dispose unsubscribes and clears the event field, so a second Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Misc.Events
{
    [PublicAPI]
    public sealed class EventSink<T> : IDisposable
    {
        private IEvent<T> _event;
        private readonly int _maxItemsInList;
        private readonly ThreadSafeQueryOnList<T> _receivedEventArgs;

        public event EventHandler<T> OnAdded;

        public EventSink(IEvent<T> @event, int maxItemsInList = int.MaxValue)
        {
            _event = @event;
            _maxItemsInList = maxItemsInList;
            _receivedEventArgs = new ThreadSafeQueryOnList<T>();

            @event.Add(OnEvent);
        }

        private void OnEvent(object sender, T args)
        {
            _receivedEventArgs.LockForWrite(WriteEvent);
            // Raised only after LockForWrite has returned, so subscribers to OnAdded run outside
            // the write callback.
            OnAdded?.Invoke(this, args);

            void WriteEvent(List<T> list)
            {
                // Example: with a maximum of 3 and three items stored, the first is removed before
                // the new one is added, so the last three are kept.
                if (list.Count >= _maxItemsInList)
                    list.RemoveFirst();

                list.Add(args);
            }
        }

        public IThreadSafeQuery<T> ReceivedEventArgs => _receivedEventArgs;

        public void Dispose()
        {
            _event?.Remove(OnEvent);
            _event = null;
        }
    }
}
