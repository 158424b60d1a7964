/*
 * Hands a read-only collection of T either to a caller's function, returning its result, or to an
 * action.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc
{
    [PublicAPI]
    public interface IThreadSafeQuery<out T>
    {
        TResult Execute<TResult>(Func<IReadOnlyCollection<T>, TResult> func);

        void Execute(Action<IReadOnlyCollection<T>> handler);
    }
}
