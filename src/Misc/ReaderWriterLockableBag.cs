/*
 * Guards one object with a lite reader-writer lock and hands it out only inside a read or write
 * section, either through a Token the caller disposes or through callbacks run under the lock.
 */
using System;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc;

[PublicAPI]
public class ReaderWriterLockableBag<T>
{
    /// <summary>
    /// Pairs the guarded object with a lock token; disposing it releases the read or write section
    /// it came from.
    /// </summary>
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

    private readonly ReaderWriterLockLite _lock = new ReaderWriterLockLite();

    public ReaderWriterLockableBag(T obj)
    {
        _object = obj;
    }

    public Token EnterRead()
    {
        return new Token(_object, _lock.EnterRead());
    }

    public void ExecuteInReadMode(Action<T> func)
    {
        // The using block releases the lock even when func throws.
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

    public void ExecuteInWriteMode(Action<T> func)
    {
        using (_lock.EnterWrite())
        {
            func(_object);
        }
    }

    public TRes ExecuteInWriteMode<TRes>(Func<T, TRes> func)
    {
        using IDisposable disposable = _lock.EnterWrite();
        return func(_object);
    }
}
