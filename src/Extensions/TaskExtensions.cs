using System.Threading.Tasks;

namespace Lib.NetExtension.Extensions;

public static class TaskExtensions
{
    public static bool IsFinished(this Task task)
    {
        // IsCompleted is already true for canceled and faulted tasks, so the extra checks change
        // nothing.
        return task.IsCanceled || task.IsCompleted || task.IsFaulted;
    }

    /// <summary>
    /// Waits for <paramref name="task"/> to finish during the timeout that is determined by <paramref name="millisecondsTimeout"/>.
    /// Exceptions thrown by the task are swallowed and treated as completion.
    /// </summary>
    /// <param name="task">Task</param>
    /// <param name="millisecondsTimeout">The number of milliseconds to wait</param>
    /// <returns>true if the Task finished (successfully or not) within the allotted time; otherwise, false</returns>
    public static bool WaitForAnyResult(this Task task, int millisecondsTimeout)
    {
        try
        {
            // Wait rethrows a fault or cancellation as AggregateException; that still means the
            // task finished.
            return task.Wait(millisecondsTimeout);
        }
        catch
        {
            return true;
        }
    }
}
