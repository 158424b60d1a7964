namespace Lib.NetExtension.Misc;

/// <summary>
/// Событие - возникла ошибка
/// </summary>
public class ExceptionEventArgs
{
    /// <summary>
    /// Сами данные об ошибке
    /// </summary>
    public Exception Exception { get; }

    /// <summary>
    /// If the exception has occurred in the handler, then the source : control, gesture, event subscriber, etc.
    /// </summary>
    public object ExceptionSource { get; }

    public IExceptionHandlingContext Context { get; }

    public ExceptionEventArgs(Exception? exception, object exceptionSource, IExceptionHandlingContext context)
    {
        // A null exception is accepted and stored as is, even though the property is declared
        // non-null.
        Exception = exception!;
        ExceptionSource = exceptionSource;
        Context = context;
    }
}
