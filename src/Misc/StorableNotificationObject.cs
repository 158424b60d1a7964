/*
 * Base for notifying objects whose properties persist through a storage context. Each property
 * keeps its last value in a per-object cache keyed by the calling member's name. A getter calls
 * RestoreProperty, which falls back to storage and then to a default. A setter calls
 * StoreProperty, which writes through to storage and raises change notification only when the
 * value differs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Lib.NetExtension.Misc;

public abstract class StorableNotificationObject : NotificationObject
{
    private readonly Dictionary<string, object?> _cachedPropertyValues = [];

    private readonly object _lock = new object();

    protected IStorageContext StorageContext { get; }

    protected StorableNotificationObject(IStorageContext storageContext)
    {
        StorageContext = storageContext;
    }

    protected StorableNotificationObject(Func<StorableNotificationObject, IStorageContext> storageContextFunc)
    {
        // The function receives this before StorageContext is set.
        StorageContext = storageContextFunc(this);
    }

    protected T RestoreProperty<T>(T defaultValue, [CallerMemberName] string? propertyName = "")
    {
        lock (_lock)
        {
            if (_cachedPropertyValues.TryGetValue(propertyName!, out object? value))
            {
                return (T)value!;
            }

            if (!StorageContext.GetValue<T>(propertyName, out T storedValue))
            {
                storedValue = defaultValue;
            }

            // The default is cached but not stored, so storage is read at most once per property.
            _cachedPropertyValues[propertyName!] = storedValue;
            return storedValue;
        }
    }

    protected bool StoreProperty<T>(T value, [CallerMemberName] string? propertyName = "")
    {
        lock (_lock)
        {
            bool unchanged = false;
            if (_cachedPropertyValues.TryGetValue(propertyName!, out object? cachedValue))
            {
                // Without a cached value the new one always counts as changed, even if storage
                // already holds it.
                unchanged = object.Equals(cachedValue, value);
            }

            if (unchanged)
            {
                return false;
            }

            _cachedPropertyValues[propertyName!] = value;
            StorageContext.Store(propertyName, value);
        }

        // Raised after the lock is released, so handlers run outside it.
        RaisePropertyChanged(propertyName);
        return true;
    }
}
