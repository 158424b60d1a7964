using JetBrains.Annotations;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Misc;

/// <summary>
/// Потокобезопасная структура данных для работы с ключами-значениями
/// </summary>
/// <typeparam name="TKey">Тип ключа</typeparam>
/// <typeparam name="T">Тип данных</typeparam>
/// <remarks>ReaderWriterLockableBagDefault</remarks>
[PublicAPI]
public class ThreadSafeQueryOnDictionary<TKey, T>:IThreadSafeQuery<T>
{
    /// <summary>
    /// Every read and write goes through this bag's lock, so the dictionary itself must never leak
    /// out of a handler and be used after the lock is released.
    /// </summary>
    protected ReaderWriterLockableBag<Dictionary<TKey, T>> ItemsBag { get; } = new ReaderWriterLockableBagDefault<Dictionary<TKey, T>>();
    public ThreadSafeQueryOnDictionary()
    {

    }
    /// <summary>
    /// The source is copied under the write lock. A duplicate key in the source makes the copy
    /// fail, depending on how AddRange handles it.
    /// </summary>
    public ThreadSafeQueryOnDictionary(IEnumerable<KeyValuePair<TKey, T>> source) 
    {
        using var token = ItemsBag.EnterWrite();
        token.Object.AddRange(source);
    }
    /// <summary>
    /// Выполнить в режиме Read
    /// </summary>
    /// <remarks>Результат execute не должне иметь зависимости с объектом в замыкании, так как по окончании вызова значение чистится</remarks>
    public TResult Execute<TResult>(Func<IReadOnlyCollection<T>, TResult> func)
    {
        // Only the Values collection reaches the caller, so keys are hidden here. Use LockForRead
        // to see them.
        return ItemsBag.ExecuteInReadMode(d => func(d.Values));
    }

    /// <summary>
    /// The handler runs while the read lock is held. It must not keep the collection or start a
    /// write on this object, or it may block.
    /// </summary>
    public void Execute(Action<IReadOnlyCollection<T>> handler)
    {
        using var token = ItemsBag.EnterRead();
        handler(token.Object.Values);
    }
    public void LockForRead(Action<IReadOnlyDictionary<TKey, T>> handler)
    {
        using var token = ItemsBag.EnterRead();
        handler(token.Object);
    }
    public TRes LockForRead<TRes>(Func<IReadOnlyDictionary<TKey, T>, TRes> handler)
    {
        using var token = ItemsBag.EnterRead();
        return handler(token.Object);
    }
    /// <summary>
    /// The write lock is exclusive, so the handler may change the dictionary freely. It should stay
    /// short, because every reader waits on it.
    /// </summary>
    public void LockForWrite(Action<Dictionary<TKey, T>> handler)
    {
        using var token = ItemsBag.EnterWrite();
        handler(token.Object);
    }
    public TRes LockForWrite<TRes>(Func<Dictionary<TKey, T>, TRes> handler)
    {
        using var token = ItemsBag.EnterWrite();
        return handler(token.Object);
    }

    /// <summary>
    /// Count is read under the read lock, so it is a snapshot that can be out of date as soon as it
    /// is returned.
    /// </summary>
    public override string ToString() => $"Count = {Execute(x => x.Count)}";
}
