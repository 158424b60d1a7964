/*
 * Keeps a committed list and a pending list behind one lock. Add only appends to the pending list,
 * and a commit moves the whole batch into the committed list with a single Add notification.
 * Count, Contains, CopyTo and enumeration see committed items only, while GetItem and the indexer
 * also reach the pending tail. Remove and RemoveAt commit first, and Clear drops both lists. When
 * the implicit commit policy is Prohibited, Clear and any commit with pending items throw unless a
 * session from StartCommit is open. Change events are raised while the lock is held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using Lib.NetExtension.Extensions;
using static Lib.NetExtension.Misc.BaseTypeCast<System.Collections.IList>;

namespace Lib.NetExtension.Misc;

/// <summary>
/// Specialized IObservableCollection implementation that allows to suppress CollectionChanged events when adding a large number of elements to the collection.
/// </summary>
/// <typeparam name="T">Type of collection elements</typeparam>
/// <remarks>
/// Thread-safe
/// </remarks>
[PublicAPI]
public sealed class DeferrableObservableCollection<T> : NotificationObject, ICollection<T>, IReadOnlyList<T>, IDeferrableObservableCollection, ICollection, INotifyCollectionChanged
{
    /// <summary>
    /// Number of open commit sessions; CheckIsCommitPossible treats a value above zero as
    /// permission to commit.
    /// </summary>
    private int _commitSessionCounter;

    public DeferrableObservableCollectionImplicitCommitPolicy ImplicitCommitPolicy { get; set; }

    private sealed class CommitSession : IDisposable
    {
        private readonly DeferrableObservableCollection<T> _owner;

        public CommitSession(DeferrableObservableCollection<T> owner)
        {
            _owner = owner;
            // Sessions nest; each one raises the counter and its Dispose lowers it again, atomically,
            // since sessions may start and end on several threads at once.
            Interlocked.Increment(ref _owner._commitSessionCounter);
        }

        public void Dispose()
        {
            Interlocked.Decrement(ref _owner._commitSessionCounter);
        }
    }

    /// <summary>
    /// Dispose the returned object to close the session; sessions nest, so commits stay allowed
    /// until every open session is disposed.
    /// </summary>
    public IDisposable StartCommit()
    {
        return new CommitSession(this);
    }

    public void CommitPending()
    {
        // The session is opened here so that an explicit call commits even under the Prohibited
        // policy.
        using (StartCommit())
        {
            lock (_addingDataLock)
            {
                CommitPendingInternal();
            }
        }
    }

    private void CommitPendingInternal()
    {
        // With nothing pending there is no policy check and no change events, only
        // CommitPendingExecuted.
        if (_addingData.Count > 0)
        {
            CheckIsCommitPossible();

            _data.AddRange(_addingData);
            // The old list becomes the event's item list, and a fresh list replaces it instead of
            // being cleared, so handlers get the batch intact.
            var list = _addingData;
            _addingData = new List<T>();

            OnCountChanged();
            OnPendingCountChanged();

            // The batch starts where the committed list used to end: with 10 committed and 3
            // pending, Count becomes 13 and the index is 10.
            var index = Count - list.Count;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list, index));
        }

        // Raised on every call, even when there was nothing to commit.
        CommitPendingExecuted?.Invoke(this, EventArgs.Empty);
    }

    private void CheckIsCommitPossible()
    {
        // A session opened on any thread lets the commit pass, since the counter belongs to the
        // instance.
        if (ImplicitCommitPolicy == DeferrableObservableCollectionImplicitCommitPolicy.Prohibited && _commitSessionCounter <= 0)
        {
            throw new InvalidOperationException("Commit is not allowed");
        }
    }

    #region IEnumerable<> implementation

    private readonly List<T> _data = new();

    /// <summary>
    /// Enumerates a copy taken under the lock, so a commit on another thread cannot break the
    /// enumeration.
    /// </summary>
    public IEnumerator<T> GetEnumerator()
    {
        lock (_addingDataLock)
        {
            return _data.ToList().GetEnumerator();
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    #endregion

    #region ICollection implementation

    private List<T> _addingData = new();

    /// <summary>
    /// Guards both lists, is handed out as SyncRoot and through Lock/Unlock, and is taken again by
    /// nested calls such as GetTotalCount, which works because Monitor locks are reentrant.
    /// </summary>
    private readonly object _addingDataLock = new();

    /// <summary>
    /// Waits until the pending points are committed
    /// </summary>
    public void Add(T item)
    {
        lock (_addingDataLock)
        {
            // Pending items stay invisible to Count and CollectionChanged until a commit.
            _addingData.Add(item);

            OnPendingCountChanged();
        }
    }

    public void ResetCapacity()
    {
        lock (_addingDataLock)
        {
            // Clear takes the same lock again, which Monitor allows on the owning thread;
            // capacities then drop to zero so both buffers are released.
            Clear();

            _addingData.Capacity = 0;
            _data.Capacity = 0;
        }
    }

    /// <summary>
    /// Waits until the pending points are committed
    /// </summary>
    public void Clear()
    {
        lock (_addingDataLock)
        {
            // Checked even when both lists are empty, so under the Prohibited policy Clear needs
            // an open session.
            CheckIsCommitPossible();

            var hadItems = _data.Any();

            _data.Clear();

            var hadPendingItems = _addingData.Any();

            _addingData.Clear();

            if (hadItems)
            {
                OnCountChanged();
            }

            if (hadPendingItems)
            {
                OnPendingCountChanged();
            }

            // Only committed items are reported to collection listeners; dropping pending items
            // changes PendingCount alone.
            if (hadItems)
            {
                OnCollectionReset();
            }
        }
    }

    private void OnCountChanged()
    {
        OnPropertyChanged("Count");
        // "Item[]" is the property name that bindings use for indexer changes.
        OnPropertyChanged("Item[]");

        CountChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnPendingCountChanged()
    {
        OnPropertyChanged("PendingCount");

        PendingCountChanged?.Invoke(this, EventArgs.Empty);
    }

    public bool Contains(T item)
    {
        lock (_addingDataLock)
        {
            // Pending items are not searched.
            return _data.Contains(item);
        }
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        lock (_addingDataLock)
        {
            _data.CopyTo(array, arrayIndex);
        }
    }

    public void CopyTo(Array array, int index)
    {
        lock (_addingDataLock)
        {
            // Do views the list as IList, so the non-generic CopyTo(Array, int) is the one called.
            Do(_data).CopyTo(array, index);
        }
    }

    /// <summary>
    /// Waits until the pending points are committed
    /// </summary>
    public bool Remove(T item)
    {
        lock (_addingDataLock)
        {
            // Committing first makes indices match those GetItem gave for pending items; under the
            // Prohibited policy, with pending items and no session, this throws before anything is
            // removed.
            CommitPendingInternal();

            var index = _data.IndexOf(item);
            if (index >= 0)
            {
                var removedItem = _data[index];
                _data.RemoveAt(index);

                OnCountChanged();
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { removedItem }, index));

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Waits until the pending points are committed
    /// </summary>
    public void RemoveAt(int index)
    {
        lock (_addingDataLock)
        {
            CommitPendingInternal();

            // An index outside the committed range throws here, after the pending items have
            // already been committed.
            var item = _data[index];
            _data.RemoveAt(index);

            OnCountChanged();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { item }, index));
        }
    }

    public int Count
    {
        get
        {
            lock (_addingDataLock)
            {
                return _data.Count;
            }
        }
    }

    public int PendingCount
    {
        get
        {
            lock (_addingDataLock)
            {
                return _addingData.Count;
            }
        }
    }

    public object SyncRoot => _addingDataLock;

    public bool IsSynchronized => false;

    public bool IsReadOnly => false;

    #endregion

    #region IObservableCollection Implementation

    /// <summary>
    /// Fires when a element is added or removed from the collection
    /// </summary>
    public event NotifyCollectionChangedEventHandler CollectionChanged;

    #endregion

    public int GetTotalCount()
    {
        lock (_addingDataLock)
        {
            // Count and PendingCount take the lock again; holding it across both keeps the sum
            // consistent.
            return Count + PendingCount;
        }
    }

    object IDeferrableObservableCollection.GetItem(int index)
    {
        lock (_addingDataLock)
        {
            // Same lookup as the typed GetItem below, with the result boxed to object.
            if (index < _data.Count)
            {
                return _data[index];
            }

            return _addingData[index - _data.Count];
        }
    }

    public T GetItem(int index)
    {
        lock (_addingDataLock)
        {
            // Indices run over committed items first, then pending ones: with 10 committed, index
            // 12 returns the third pending item.
            if (index < _data.Count)
            {
                return _data[index];
            }

            return _addingData[index - _data.Count];
        }
    }

    /// <summary>
    /// Lets a caller hold the collection lock across several calls; each Lock needs a matching
    /// Unlock on the same thread.
    /// </summary>
    public void Lock()
    {
        Monitor.Enter(_addingDataLock);
    }

    public void Unlock()
    {
        Monitor.Exit(_addingDataLock);
    }

    public event EventHandler CountChanged;

    public event EventHandler PendingCountChanged;

    public event NotifyCollectionChangedEventHandler BeforeCollectionChanged;

    public event NotifyCollectionChangedEventHandler AfterCollectionChanged;

    public event EventHandler CommitPendingExecuted;

    private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        BeforeCollectionChanged?.Invoke(this, e);

        // AfterCollectionChanged runs in finally, so it fires even if a CollectionChanged handler
        // throws; an exception from BeforeCollectionChanged skips both.
        try
        {
            CollectionChanged?.Invoke(this, e);
        }
        finally
        {
            AfterCollectionChanged?.Invoke(this, e);
        }
    }

    private void OnCollectionReset()
    {
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    /// <summary>
    /// Like GetItem, this reaches pending items, so indices run up to GetTotalCount() - 1, beyond
    /// Count.
    /// </summary>
    public T this[int index] => GetItem(index);

    public override string ToString()
    {
        return $"Committed: {Count}, Pending: {PendingCount}, Total: {GetTotalCount()}";
    }
}
