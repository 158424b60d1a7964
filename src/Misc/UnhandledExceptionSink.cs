namespace Lib.NetExtension.Misc;

/// <summary>
/// Класс-помощник для обработки исключений
/// </summary>
public static class UnhandledExceptionSink
{
    /// <summary>
    /// Raised for every registered exception
    /// </summary>
    public static event Action<object, ExceptionEventArgs>? ExceptionOccurred;

    /// <param name="e">Exception</param>
    /// <param name="catcher">Accepter of exception. Usually singleton in which event ExceptionOccurred is subscribed (ErrorRegistrator for example)</param>
    /// <param name="exceptionSource"> If the exception has occurred in the handler, then the source : control, gesture, event subscriber, etc.</param>
    public static void RegisterException(Exception e, object catcher, object exceptionSource, IExceptionHandlingContext context)
    {
        // Handlers run synchronously on the caller's thread. If no one has subscribed, the
        // exception is dropped without any trace.
        ExceptionOccurred?.Invoke(catcher, new ExceptionEventArgs(e, exceptionSource, context));
    }
}
