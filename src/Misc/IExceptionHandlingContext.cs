namespace Lib.NetExtension.Misc;

/// <summary>
/// Marker for what a caller knows about where an exception was handled. It is passed along as is.
/// </summary>
public interface IExceptionHandlingContext
{
}
