/*
 * Guards one object with the extended reader-writer lock, so a thread that reads can also enter
 * write, and offers tokens or read callbacks; disposing the bag disposes the lock.
 */
using System;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc;

[PublicAPI]
public sealed class ReaderWriterLockableBagEx<T> : IDisposable
{
    [PublicAPI]
    public sealed class Token : IDisposable
    {
        private readonly IDisposable _lockToken;

        public T Object { get; }

        public Token(T o, IDisposable lockToken)
        {
            Object = o;
            _lockToken = lockToken;
        }

        public void Dispose()
        {
            _lockToken.Dispose();
        }
    }

    private readonly T _object;

    private readonly ReaderWriterLockEx _lock = new ReaderWriterLockEx();

    public ReaderWriterLockableBagEx(T obj)
    {
        _object = obj;
    }

    public Token EnterRead()
    {
        return new Token(_object, _lock.EnterRead());
    }

    public void ExecuteInReadMode(Action<T> func)
    {
        using (_lock.EnterRead())
        {
            func(_object);
        }
    }

    public TRes ExecuteInReadMode<TRes>(Func<T, TRes> func)
    {
        using IDisposable disposable = _lock.EnterRead();
        return func(_object);
    }

    public Token EnterWrite()
    {
        return new Token(_object, _lock.EnterWrite());
    }

    /// <summary>
    /// After this, entering fails, because the lock's per-thread read counter is disposed and
    /// throws ObjectDisposedException when read.
    /// </summary>
    public void Dispose()
    {
        _lock.Dispose();
    }
}
