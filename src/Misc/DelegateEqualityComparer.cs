/*
 * Adapts an equality delegate and an optional hash delegate to both the generic and the
 * non-generic comparer interfaces; without a hash delegate, hashing falls back to the item's own
 * GetHashCode.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lib.NetExtension.Misc;

public class DelegateEqualityComparer<T> : IEqualityComparer<T>, IEqualityComparer
{
    private readonly Func<T, T, bool> _compareFunc;
    private readonly Func<T, int> _hashFunc;

    public DelegateEqualityComparer(Func<T, T, bool> compareFunc, Func<T, int> hashFunc = null)
    {
        _compareFunc = compareFunc;
        _hashFunc = hashFunc;
    }

    public bool Equals(T x, T y)
    {
        return _compareFunc(x, y);
    }

    bool IEqualityComparer.Equals(object x, object y)
    {
        // The casts throw InvalidCastException for objects that are not of type T.
        return Equals((T)x, (T)y);
    }

    public int GetHashCode(T obj)
    {
        return _hashFunc == null ? obj.GetHashCode() : _hashFunc(obj);
    }

    int IEqualityComparer.GetHashCode(object obj)
    {
        return GetHashCode((T)obj);
    }
}
