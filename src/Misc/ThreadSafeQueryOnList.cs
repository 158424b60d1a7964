using JetBrains.Annotations;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Misc;

/// <summary>
/// Потокобезопасная структура данных для работы со списком
/// </summary>
/// <typeparam name="T">Тип данных</typeparam>
/// <remarks>ReaderWriterLockableBagDefault</remarks>
[PublicAPI]
public class ThreadSafeQueryOnList<T>: IThreadSafeQuery<T>
{
    /// <summary>
    /// Every access goes through this bag's lock. The list must not be used outside a handler once
    /// the lock is released.
    /// </summary>
    protected ReaderWriterLockableBag<List<T>> ItemsBag { get; }=new ReaderWriterLockableBagDefault<List<T>>();
    public ThreadSafeQueryOnList()
    {
    }

    /// <summary>
    /// The source is enumerated under the write lock. A slow or lazy source keeps the lock held for
    /// that long.
    /// </summary>
    public ThreadSafeQueryOnList(IEnumerable<T> source)
    {
        using var token = ItemsBag.EnterWrite();
        token.Object.AddRange(source);
    }

    /// <summary>
    /// Выполнить в режиме Read
    /// </summary>
    /// <remarks>Результат execute не должне иметь зависимости с объектом в замыкании, так как по окончании вызова значение чистится
    /// чтобы этого не происходило необходимо в функцию вернуть только вычисленные данные.</remarks>
    public TResult Execute<TResult>(Func<IReadOnlyCollection<T>, TResult> func)
    {
        return ItemsBag.ExecuteInReadMode(func);
    }

    /// <summary>
    /// This overload gives indexed access. A lambda that fits both signatures may need an explicit
    /// parameter type to pick an overload.
    /// </summary>
    public TResult Execute<TResult>(Func<IReadOnlyList<T>, TResult> func)
    {
        return ItemsBag.ExecuteInReadMode(func);
    }

    public void Execute(Action<IReadOnlyCollection<T>> handler)
    {
        using var token = ItemsBag.EnterRead();
        handler(token.Object);
    }

    /// <summary>
    /// The handler runs under the read lock and must not change the list or keep it after
    /// returning.
    /// </summary>
    public void LockForRead(Action<IReadOnlyList<T>> handler)
    {
        using var token = ItemsBag.EnterRead();
        handler(token.Object);
    }

    /// <summary>
    /// The write lock is exclusive. Readers and other writers wait until the handler returns.
    /// </summary>
    public void LockForWrite(Action<List<T>> handler)
    {
        using var token = ItemsBag.EnterWrite();
        handler(token.Object);
    }

    public TRes LockForWrite<TRes>(Func<List<T>, TRes> handler)
    {
        using var token = ItemsBag.EnterWrite();
        return handler(token.Object);
    }

    /// <summary>
    /// Count is a snapshot taken under the read lock.
    /// </summary>
    public override string ToString() => $"Count = {Execute(x => x.Count)}";
}
