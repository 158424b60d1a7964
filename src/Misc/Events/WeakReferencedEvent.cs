/*
 * Event variant that holds subscribers only weakly. Each entry stores the handler's target in a
 * WeakReference and calls the method through a forwarder obtained from the method's MethodInfo, so
 * subscribing does not keep the target alive. Once the target has been collected, IsAlive becomes
 * false and EventBase prunes the entry on a later add or remove. Static handlers have no target
 * reference and never die.
 */
using System;
using System.Reflection;

namespace Lib.NetExtension.Misc.Events
{
    public class WeakReferencedEvent<TEventArgs> : EventBase<TEventArgs> where TEventArgs : class
    {
        #region Protected Method(s)

        protected override IEventEntry CreateEventEntry(EventHandler<TEventArgs> eventHandler) => new EventEntry(eventHandler);

        protected override IEventEntry CreateEventEntry(Action actionHandler) => new EventEntry(actionHandler);

        protected override IEventEntry CreateEventEntry(EventHandler eventHandler) => new EventEntry(eventHandler);

        #endregion

        #region Private Type(s)

        private sealed class EventEntry : IEventEntry
        {
            private readonly WeakReference _targetReference;
            private readonly EventHandlerForwarder.ForwarderDelegate _untypedEventHandlerForwarder;
            private readonly EventHandlerForwarder.ForwarderDelegate _eventHandlerForwarder;
            private readonly ActionForwarder.ForwarderDelegate _actionForwarder;

            #region Public Property(ies)

            public MethodInfo TargetMethod { get; }

            /// <summary>
            /// Null once the target has been collected, and always null for a static handler.
            /// </summary>
            public object TargetObject => _targetReference?.Target;

            /// <summary>
            /// A static handler has no reference, so it counts as alive for good.
            /// </summary>
            public bool IsAlive => _targetReference == null || _targetReference.IsAlive;

            #endregion

            #region Public Method(s)

            /// <summary>
            /// With a weak reference, the reference is passed to whichever forwarder is set, and
            /// the forwarder resolves the target itself. The bool returned by the action forwarder
            /// is ignored here. Without a reference, the forwarder is called with null only when
            /// its own method is static.
            /// </summary>
            public void Invoke(object sender, TEventArgs args)
            {
                if (_targetReference != null)
                {
                    if (_eventHandlerForwarder != null)
                    {
                        _eventHandlerForwarder(_targetReference, sender, args);
                        return;
                    }

                    if (_untypedEventHandlerForwarder != null)
                    {
                        _untypedEventHandlerForwarder(_targetReference, sender, args);
                        return;
                    }

                    _actionForwarder?.Invoke(_targetReference);
                    return;
                }

                if (_eventHandlerForwarder != null && _eventHandlerForwarder.Method.IsStatic)
                {
                    _eventHandlerForwarder(null, sender, args);
                    return;
                }

                if (_untypedEventHandlerForwarder != null && _untypedEventHandlerForwarder.Method.IsStatic)
                {
                    _untypedEventHandlerForwarder(null, sender, args);
                    return;
                }

                if (_actionForwarder != null && _actionForwarder.Method.IsStatic)
                    _actionForwarder(null);
            }

            #endregion

            #region Public Constructor

            public EventEntry(EventHandler<TEventArgs> eventHandler)
            {
                TargetMethod = eventHandler.Method;
                // No WeakReference is created when the target is null, that is, for a static
                // method.
                _targetReference = eventHandler.Target != null ? new WeakReference(eventHandler.Target) : null;
                _eventHandlerForwarder = EventHandlerForwarder.GetForwarder(TargetMethod);
                _actionForwarder = null;
            }

            public EventEntry(EventHandler eventHandler)
            {
                TargetMethod = eventHandler.Method;
                _targetReference = eventHandler.Target != null ? new WeakReference(eventHandler.Target) : null;
                _untypedEventHandlerForwarder = EventHandlerForwarder.GetForwarder(TargetMethod);
                _actionForwarder = null;
            }

            public EventEntry(Action actionHandler)
            {
                TargetMethod = actionHandler.Method;
                _targetReference = actionHandler.Target != null ? new WeakReference(actionHandler.Target) : null;
                // ActionForwarder.GetForwarder throws for methods of compiler-generated classes,
                // so adding an action that is a capturing lambda fails here, at subscription time.
                _actionForwarder = ActionForwarder.GetForwarder(TargetMethod);
                _eventHandlerForwarder = null;
            }

            #endregion
        }

        #endregion
    }
}
