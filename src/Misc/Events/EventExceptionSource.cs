/*
 * Static hub that passes an event object and an exception to any ExceptionOccurred subscribers;
 * with none, OnException does nothing.
 */
using System;

namespace Lib.NetExtension.Misc.Events
{
    public static class EventExceptionSource
    {
        #region Public Event(s)

        public static event Action<IEventBase, Exception> ExceptionOccurred;

        #endregion

        #region Internal Method(s)

        internal static void OnException(IEventBase ev, Exception e) =>
            ExceptionOccurred?.Invoke(ev, e);

        #endregion
    }
}
