using System;
using System.Collections.Generic;
using System.Reflection;
using Lib.NetExtension.Extensions;

#pragma warning disable RCS1176
namespace Lib.NetExtension.Misc.Events
{
    /// <summary>
    /// Shared base of both event kinds. It keeps the list of entries that subclasses build, and
    /// every access to that list happens under one lock. Raise takes the current list and
    /// increments a counter under the lock, then invokes the entries outside it. While that counter
    /// is above zero, any change first replaces the list with a copy, so a raise in progress keeps
    /// iterating an unchanged list. Exceptions thrown by handlers are caught per entry and routed
    /// to OnExceptionInRaise, so the remaining handlers still run.
    /// </summary>
    public abstract class EventBase<TEventArgs> : IEventRaiseable<TEventArgs>, IEvent<TEventArgs>, IEventBase
    {
        #region Protected Constructor

        protected EventBase()
        {
        }

        #endregion

        #region Protected Interface(s)

        /// <summary>
        /// The pair TargetObject and TargetMethod identifies a subscription. An entry whose IsAlive
        /// is false is deleted when a lookup comes across it.
        /// </summary>
        protected interface IEventEntry
        {
            bool IsAlive { get; }
            object TargetObject { get; }
            MethodInfo TargetMethod { get; }
            void Invoke(object sender, TEventArgs args);
        }

        #endregion

        #region Protected Abstract Methods

        protected abstract IEventEntry CreateEventEntry(EventHandler<TEventArgs> eventHandler);

        protected abstract IEventEntry CreateEventEntry(Action actionHandler);

        protected abstract IEventEntry CreateEventEntry(EventHandler eventHandler);

        #endregion

        #region Protected Methods Override

        /// <summary>
        /// Registers the exception with this event as its source; the context may be null.
        /// </summary>
        protected void SendExceptionToUnhandledExceptionSink(Exception e, object targetReference, IExceptionHandlingContext context) =>
            UnhandledExceptionSink.RegisterException(e, this, targetReference, context);

        protected virtual void OnExceptionInRaise(MethodInfo targetMethod, object targetReference, Exception e) =>
            SendExceptionToUnhandledExceptionSink(e, targetReference, null);

        #endregion

        #region Private Field(s)

        private readonly object _eventEntriesLock = new object();

        /// <summary>
        /// Not readonly, because PrepareForModification swaps it for a copy while a raise is
        /// running.
        /// </summary>
        private List<IEventEntry> _eventEntries = new List<IEventEntry>();

        /// <summary>
        /// Number of Raise calls currently iterating; it is read and written only under
        /// _eventEntriesLock.
        /// </summary>
        private int _inRaiseCounter;

        #endregion

        #region Private Method(s)

        /// <summary>
        /// The caller must hold the lock and must already have called PrepareForModification,
        /// because dead entries are removed here. The scan runs backward so that RemoveAt does not
        /// shift entries that are still to be visited. Targets are compared by reference. An entry
        /// with no target, that is a static handler, matches only a delegate with no target and the
        /// same method.
        /// </summary>
        private int IndexOfEntry(Delegate d)
        {
            var target = d.Target;
            var method = d.Method;

            for (var i = _eventEntries.Count - 1; i >= 0; i--)
            {
                var ee = _eventEntries[i];
                ee.AssertNoNull();

                if (!ee.IsAlive)
                {
                    _eventEntries.RemoveAt(i);
                    continue;
                }

                if (ee.TargetObject != null)
                {
                    if (ee.TargetObject == target && ee.TargetMethod == method)
                        return i;
                }
                else if (target == null && ee.TargetMethod == method)
                {
                    return i;
                }
            }

            return -1;
        }

        private void AddInternal(EventHandler<TEventArgs> eh)
        {
            var ee = CreateEventEntry(eh);
            AddEventEntry(eh, ee);
        }

        private void AddInternal(Action eh)
        {
            var ee = CreateEventEntry(eh);
            AddEventEntry(eh, ee);
        }

        private void AddInternal(EventHandler eh)
        {
            var ee = CreateEventEntry(eh);
            AddEventEntry(eh, ee);
        }

        /// <summary>
        /// Because matching uses target and method, adding the same handler twice replaces the
        /// existing entry in place and keeps its position in raise order, so it does not run twice.
        /// </summary>
        private void AddEventEntry(Delegate d, IEventEntry entry)
        {
            lock (_eventEntriesLock)
            {
                PrepareForModification();
                var i = IndexOfEntry(d);
                if (i < 0)
                {
                    _eventEntries.Add(entry);
                }
                else
                {
                    _eventEntries[i] = entry;
                }
            }
        }

        /// <summary>
        /// Example: a handler subscribes during Raise, so the counter is 1. The list is copied and
        /// the new entry goes into the copy; the running raise does not call it, but the next raise
        /// does.
        /// </summary>
        private void PrepareForModification()
        {
            if (_inRaiseCounter > 0)
                _eventEntries = _eventEntries.ToList(_eventEntries.Count);
        }

        #endregion

        #region Public Method(s) Interface Implementation | IEvent<TEventArgs>

        public void Add(EventHandler<TEventArgs> eh) => AddInternal(eh);

        public void AddAction(Action eh) => AddInternal(eh);

        public void AddAction(EventHandler eh) => AddInternal(eh);

        public void Remove(EventHandler<TEventArgs> eh)
        {
            eh.NotNull(nameof(eh));
            lock (_eventEntriesLock)
            {
                PrepareForModification();
                var i = IndexOfEntry(eh);
                if (i >= 0) _eventEntries.RemoveAt(i);
            }
        }

        public void RemoveAction(EventHandler eh)
        {
            eh.NotNull(nameof(eh));
            lock (_eventEntriesLock)
            {
                PrepareForModification();
                var i = IndexOfEntry(eh);
                if (i >= 0) _eventEntries.RemoveAt(i);
            }
        }

        public void RemoveAction(Action eh)
        {
            eh.NotNull(nameof(eh));
            lock (_eventEntriesLock)
            {
                PrepareForModification();
                var i = IndexOfEntry(eh);
                if (i >= 0) _eventEntries.RemoveAt(i);
            }
        }

        /// <summary>
        /// Removes every entry whose target is this very instance, whatever its method, and also
        /// any dead entries it passes.
        /// </summary>
        public void Remove(object instance)
        {
            instance.NotNull(nameof(instance));

            lock (_eventEntriesLock)
            {
                PrepareForModification();
                for (var i = _eventEntries.Count - 1; i >= 0; i--)
                {
                    var ee = _eventEntries[i];
                    ee.AssertNoNull();

                    if (!ee.IsAlive)
                    {
                        _eventEntries.RemoveAt(i);
                        continue;
                    }

                    if (ee.TargetObject != instance)
                        continue;

                    _eventEntries.RemoveAt(i);
                }
            }
        }

        public void Clear()
        {
            lock (_eventEntriesLock)
            {
                PrepareForModification();
                _eventEntries.Clear();
            }
        }

        /// <summary>
        /// Entries whose weak target is dead are still counted here until a later add or remove
        /// prunes them.
        /// </summary>
        public bool HasSubscribers
        {
            get
            {
                lock (_eventEntriesLock)
                {
                    return _eventEntries.Count > 0;
                }
            }
        }

        #endregion

        #region Public Method(s) Interface Implementation | IEventRaiseable<TEventArgs>

        public void Raise(object sender, TEventArgs e)
        {
            IReadOnlyList<IEventEntry> eventEntries;
            lock (_eventEntriesLock)
            {
                eventEntries = _eventEntries;
                // Copy a list is expensive. Avoid the copy if possible:
                // If list changed while raising the event, we will need to create a copy.
                _inRaiseCounter += 1;
            }

            try
            {
                for (var i = 0; i < eventEntries.Count; i++)
                    InvokeEntry(eventEntries[i]);
            }
            finally
            {
                // Runs in finally, so the counter is restored even if OnExceptionInRaise throws;
                // otherwise every later change would keep copying the list.
                lock (_eventEntriesLock)
                {
                    _inRaiseCounter -= 1;
                }
            }

            // Each entry is wrapped on its own, so one failing handler does not stop the loop.
            void InvokeEntry(IEventEntry ee)
            {
                ee.AssertNoNull();
                try
                {
                    ee.Invoke(sender, e);
                }
                catch (Exception exception)
                {
                    OnExceptionInRaise(ee.TargetMethod, ee.TargetObject, exception);
                }
            }
        }

        #endregion
    }
}
#pragma warning restore RCS1176
