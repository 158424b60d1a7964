using System;

namespace Lib.NetExtension.Misc.Events;

/// <summary>
/// Counterpart for plain EventHandler, built on a lazily created
/// WeakReferencedEvent&lt;EventArgs&gt;. Null handlers are ignored, and all three operations take
/// one lock, which is also held while the handlers run.
/// </summary>
public class WeakReferencedEventBag
{
    private readonly object _lock = new object();

    private WeakReferencedEvent<EventArgs> _event;

    public void Add(EventHandler value)
    {
        if (value == null)
        {
            return;
        }

        lock (_lock)
        {
            _event ??= new WeakReferencedEvent<EventArgs>();

            // Stored as an untyped-handler entry, so Remove must go through RemoveAction to find
            // it.
            _event.AddAction(value);
        }
    }

    public void Remove(EventHandler value)
    {
        if (value == null)
        {
            return;
        }

        lock (_lock)
        {
            _event?.RemoveAction(value);
        }
    }

    public void Raise(object sender, EventArgs args)
    {
        lock (_lock)
        {
            _event?.Raise(sender, args);
        }
    }
}
