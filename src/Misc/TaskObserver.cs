/*
 * Wraps a task so that disposing it waits for completion and discards any exception. Run starts
 * work on the thread pool, and Return waits on every task in order before collecting the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lib.NetExtension.Misc;

public class TaskObserver : IDisposable
{
    public Task Task { get; }

    public TaskObserver(Task task)
    {
        Task = task;
    }

    public void Dispose()
    {
        try
        {
            Task.Wait();
        }
        catch
        {
        }
    }

    public static TaskObserver<T> Run<T>(Func<T> func)
    {
        return new TaskObserver<T>(Task.Run(func));
    }

    public static TaskObserver Run(Action func)
    {
        return new TaskObserver(Task.Run(func));
    }

    public static T[] Return<T>(IEnumerable<TaskObserver<T>> taskObservers)
    {
        List<TaskObserver<T>> list = [];
        foreach (TaskObserver<T> taskObserver in taskObservers)
        {
            taskObserver.Dispose();
            list.Add(taskObserver);
        }

        // Result rethrows, wrapped in AggregateException, a fault that Dispose swallowed, so the
        // first faulted task in order stops the collection.
        return (from x in list
                select x.Result).ToArray();
    }

    public static T[] Return<T>(IEnumerable<Task<T>> tasks)
    {
        List<Task<T>> list = [];
        foreach (Task<T> task in tasks)
        {
            new TaskObserver(task).Dispose();
            list.Add(task);
        }

        return (from x in list
                select x.Result).ToArray();
    }
}
