using System;
using System.Collections.Generic;

namespace Lib.NetExtension.Misc.Events;

/// <summary>
/// Lazily creates a WeakReferencedEvent&lt;T&gt;: the event exists only after the first non-null
/// Add, and null handlers are ignored. Add, Remove and Raise all take one lock, so handlers run
/// while that lock is held.
/// </summary>
public class WeakReferencedEventBag<T> where T : class
{
    private readonly object _lock = new object();

    private WeakReferencedEvent<T> _event;

    public void Add(EventHandler<T> value)
    {
        if (value == null)
        {
            return;
        }

        lock (_lock)
        {
            _event ??= new WeakReferencedEvent<T>();

            _event.Add(value);
        }
    }

    public void Remove(EventHandler<T> value)
    {
        if (value == null)
        {
            return;
        }

        lock (_lock)
        {
            _event?.Remove(value);
        }
    }

    public void Raise(object sender, T args)
    {
        lock (_lock)
        {
            // Raising before any handler was added does nothing.
            _event?.Raise(sender, args);
        }
    }
}
