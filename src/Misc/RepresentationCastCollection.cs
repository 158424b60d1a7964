/*
 * Read-only view that presents a collection of TSource as a collection of T without copying,
 * reading the source on each enumeration and for Count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lib.NetExtension.Misc;

public class RepresentationCastCollection<T, TSource> : IReadOnlyCollection<T>, IEnumerable<T>, IEnumerable, ICollection<T> where TSource : T
{
    private readonly ICollection<TSource> _source;

    public RepresentationCastCollection(ICollection<TSource> source)
    {
        _source = source;
    }

    public IEnumerator<T> GetEnumerator()
    {
        foreach (TSource item in _source)
        {
            // The cast through object always succeeds, since TSource is T or derives from it.
            yield return (T)(object)item!;
        }
    }

    void ICollection<T>.Add(T item)
    {
        throw new NotSupportedException();
    }

    void ICollection<T>.Clear()
    {
        throw new NotSupportedException();
    }

    bool ICollection<T>.Contains(T item)
    {
        // Linear scan that skips null items, so Contains(null) is false even when the source holds
        // null.
        return this.Any(x => x != null && x.Equals(item));
    }

    void ICollection<T>.CopyTo(T[] array, int arrayIndex)
    {
        // Copies in enumeration order from arrayIndex: 3 items with arrayIndex 2 fill slots 2 to
        // 4.
        int index = 0;
        foreach (T item in this)
        {
            array[index + arrayIndex] = item;
            index++;
        }
    }

    bool ICollection<T>.Remove(T item)
    {
        throw new NotSupportedException();
    }

    public int Count => _source.Count;

    bool ICollection<T>.IsReadOnly => true;

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
