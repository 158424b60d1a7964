/*
 * Gives subclasses disposal that runs once, guarded by a private lock, plus helpers that run code
 * under that same lock so it cannot overlap with Dispose.
 */
using System;
using System.Threading;

namespace Lib.NetExtension.Misc;

public abstract class DisposableObject : IDisposable
{
    private bool _isDisposed;

    private readonly object _isDisposedLock = new();

    protected abstract void Dispose(bool disposing);

    protected void CheckIsNotDisposed()
    {
        if (_isDisposed)
        {
            throw new ObjectDisposedException("Object is already disposed");
        }
    }

    /// <summary>
    /// Timeout is in milliseconds, and Timeout.Infinite waits for ever; failing to get the lock in
    /// time throws TimeoutException without running the action.
    /// </summary>
    protected void ExecuteInDisposeLock(Action action, int timeout = Timeout.Infinite)
    {
        if (!Monitor.TryEnter(_isDisposedLock, timeout))
        {
            throw new TimeoutException();
        }

        try
        {
            action.Invoke();
        }
        finally
        {
            Monitor.Exit(_isDisposedLock);
        }
    }

    protected T ExecuteInDisposeLock<T>(Func<T> action, int timeout = Timeout.Infinite)
    {
        if (!Monitor.TryEnter(_isDisposedLock, timeout))
        {
            throw new TimeoutException();
        }

        try
        {
            return action();
        }
        finally
        {
            Monitor.Exit(_isDisposedLock);
        }
    }

    public bool IsDisposed => _isDisposed;

    public void Dispose()
    {
        lock (_isDisposedLock)
        {
            if (_isDisposed)
            {
                return;
            }

            // The flag is set before Dispose(true) runs, so a second or concurrent call returns
            // early, and CheckIsNotDisposed already throws inside the override.
            _isDisposed = true;
            Dispose(true);
        }

        GC.SuppressFinalize(this);
    }
}
