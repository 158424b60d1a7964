/*
 * Observer for a Task<T> whose Result blocks until the task completes.
 */
using System.Threading.Tasks;

namespace Lib.NetExtension.Misc;

public class TaskObserver<T> : TaskObserver
{
    public new Task<T> Task { get; }

    public T Result => Task.Result;

    public TaskObserver(Task<T> task)
    : base(task)
    {
        Task = task;
    }
}
