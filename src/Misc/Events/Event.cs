/*
 * Strong-reference event: each subscription keeps the caller's delegate itself, so a subscriber
 * stays alive for as long as it is subscribed. EventBase creates an entry through CreateEventEntry
 * when a handler is added and calls the entry's Invoke on Raise. Entries always report that they
 * are alive, so EventBase's dead-entry pruning never removes them.
 */
using System;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc.Events
{
    [PublicAPI]
    public class Event<TEventArgs> : EventBase<TEventArgs>
    {
        #region Protected Methods

        protected override IEventEntry CreateEventEntry(EventHandler<TEventArgs> eventHandler) => new EventEntry(eventHandler);

        protected override IEventEntry CreateEventEntry(Action actionHandler) => new EventEntry(actionHandler);

        protected override IEventEntry CreateEventEntry(EventHandler eventHandler) => new EventEntry(eventHandler);

        #endregion

        #region Private Type(s)

        /// <summary>
        /// Holds exactly one of the three delegate kinds. TargetMethod and TargetObject are copied
        /// from that delegate so EventBase can match a later Remove against this entry.
        /// </summary>
        private sealed class EventEntry : IEventEntry
        {
            #region Public Property(ies)

            public System.Reflection.MethodInfo TargetMethod { get; }

            public object TargetObject { get; }

            public bool IsAlive => true;

            #endregion

            #region Public Method(s)

            /// <summary>
            /// The fields are checked in a fixed order: typed handler, untyped handler, then
            /// action. Each constructor sets only one of them, so at most one handler runs.
            /// </summary>
            public void Invoke(object sender, TEventArgs args)
            {
                if (_eventHandlerForwarder != null)
                {
                    _eventHandlerForwarder(sender, args);
                    return;
                }

                if (_untypedEventHandlerForwarder != null)
                {
                    // EventHandler takes plain EventArgs and TEventArgs is unconstrained, so the
                    // untyped handler gets EventArgs.Empty instead of args.
                    _untypedEventHandlerForwarder(sender, EventArgs.Empty);
                    return;
                }

                _actionForwarder?.Invoke();
            }

            #endregion

            #region Private Field(s)

            private readonly EventHandler<TEventArgs> _eventHandlerForwarder;
            private readonly EventHandler _untypedEventHandlerForwarder;
            private readonly Action _actionForwarder;

            #endregion

            #region Public Constructor

            public EventEntry(EventHandler<TEventArgs> eventHandler)
            {
                _eventHandlerForwarder = eventHandler.NotNull(nameof(eventHandler));
                _actionForwarder = null;
                TargetMethod = eventHandler.Method;
                TargetObject = eventHandler.Target;
            }

            public EventEntry(EventHandler eventHandler)
            {
                _eventHandlerForwarder = null;
                _untypedEventHandlerForwarder = eventHandler.NotNull(nameof(eventHandler));
                TargetMethod = eventHandler.Method;
                TargetObject = eventHandler.Target;
            }

            public EventEntry(Action actionHandler)
            {
                _eventHandlerForwarder = null;
                _actionForwarder = actionHandler.NotNull(nameof(actionHandler));
                TargetMethod = actionHandler.Method;
                TargetObject = actionHandler.Target;
            }

            #endregion
        }

        #endregion
    }
}
