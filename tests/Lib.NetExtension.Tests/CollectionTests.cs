/*
 * Exercises the collection helpers: DeferrableObservableCollection's pending items, commit events,
 * implicit-commit policy and use from several threads, then ObservableCollectionEx,
 * RepresentationCastCollection, DelegateEqualityComparer and BaseTypeCast. The deferrable tests
 * show that Add only queues items and that CommitPending moves them into the visible list with one
 * batched Add event. Remove and Clear commit pending items first, unless the policy forbids that
 * outside a StartCommit session.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using Lib.NetExtension.Misc;

namespace Lib.NetExtension.Tests;

public class CollectionTests
{
    [Fact]
    public void DeferredItemsShowAfterACommitWithItsEvents()
    {
        var collection = new DeferrableObservableCollection<int>();
        var log = new List<string>();
        collection.PropertyChanged += (_, e) => log.Add(e.PropertyName);
        collection.BeforeCollectionChanged += (_, _) => log.Add("before");
        collection.CollectionChanged += (_, e) => log.Add($"{e.Action} {e.NewStartingIndex} {e.NewItems?.Count}");
        collection.AfterCollectionChanged += (_, _) => log.Add("after");
        collection.CommitPendingExecuted += (_, _) => log.Add("committed");

        collection.Add(1);
        collection.Add(2);
        // Added items stay pending: Count is 0, PendingCount 2 and GetTotalCount 2, while GetItem
        // already reaches them by index past the committed ones.
        Assert.Equal((0, 2, 2), (collection.Count, collection.PendingCount, collection.GetTotalCount()));
        Assert.Equal(2, collection.GetItem(1));
        log.Clear();

        collection.CommitPending();
        // One commit of two items raises the property changes first, then before, a single Add
        // event at index 0 carrying 2 items, then after and committed.
        Assert.Equal(["Count", "Item[]", "PendingCount", "before", "Add 0 2", "after", "committed"], log);
        Assert.Equal([1, 2], collection.ToArray());

        collection.Add(3);
        collection.Add(4);
        Assert.Equal(3, collection.GetItem(2));
        Assert.Equal(4, ((IDeferrableObservableCollection)collection).GetItem(3));
        log.Clear();
        collection.CommitPending();
        // The second batch starts at index 2, after the two items already committed.
        Assert.Contains("Add 2 2", log);
        Assert.Equal(4, collection[3]);
    }

    [Fact]
    public void RemoveCommitsPendingItemsFirstAndClearResets()
    {
        var collection = new DeferrableObservableCollection<string>();
        var changes = new List<NotifyCollectionChangedEventArgs>();
        collection.CollectionChanged += (_, e) => changes.Add(e);
        collection.Add("a");
        collection.Add("b");
        collection.Add("c");

        // Remove commits the three pending items first, so "b" is found at index 1 and changes[1],
        // after the commit's event, is its Remove.
        Assert.True(collection.Remove("b"));
        Assert.False(collection.Remove("x"));
        Assert.Equal((NotifyCollectionChangedAction.Remove, 1), (changes[1].Action, changes[1].OldStartingIndex));
        // Index 1 now holds "c", leaving only "a".
        collection.RemoveAt(1);
        Assert.Equal(["a"], collection.ToArray());

        collection.Add("d");
        // Clear drops committed and pending items alike and raises a Reset.
        collection.Clear();
        Assert.Equal((0, 0), (collection.Count, collection.PendingCount));
        Assert.Equal(NotifyCollectionChangedAction.Reset, changes[^1].Action);
    }

    [Fact]
    public void UnderProhibitedPolicyOnlyASessionMayCommit()
    {
        var collection = new DeferrableObservableCollection<int> { ImplicitCommitPolicy = DeferrableObservableCollectionImplicitCommitPolicy.Prohibited };
        collection.Add(1);
        // Under Prohibited, Remove and Clear outside a session throw InvalidOperationException
        // instead of committing implicitly.
        Assert.Throws<InvalidOperationException>(() => collection.Remove(1));
        Assert.Throws<InvalidOperationException>(() => collection.Clear());

        using (collection.StartCommit())
            Assert.True(collection.Remove(1));
        collection.Add(2);
        // An explicit CommitPending is still allowed outside a session.
        collection.CommitPending();
        Assert.Equal([2], collection.ToArray());

        // Two threads start together through the Barrier and open and dispose sessions a million
        // times each. Afterwards Clear outside a session must still throw, even on the empty
        // collection of later rounds, which fails if the race leaves the session count unbalanced.
        for (var round = 0; round < 20; round++)
        {
            using var start = new Barrier(2);
            Task.WaitAll(Enumerable.Range(0, 2).Select(_ => Task.Factory.StartNew(() =>
            {
                start.SignalAndWait();
                for (var i = 0; i < 1000000; i++)
                    collection.StartCommit().Dispose();
            }, TaskCreationOptions.LongRunning)).ToArray());
            Assert.Throws<InvalidOperationException>(() => collection.Clear());
            using (collection.StartCommit())
                collection.Clear();
        }
    }

    [Fact]
    public void EnumeratingWhileAnotherThreadCommitsSeesTheCommittedItemsInOrder()
    {
        var collection = new DeferrableObservableCollection<int>();
        var writer = Task.Run(() =>
        {
            for (var i = 0; i < 20000; i++)
            {
                collection.Add(i);
                collection.CommitPending();
            }
        });
        // Every enumeration taken while the writer commits must yield 0, 1, 2 and so on, with no
        // gap, no repeat and no pending item.
        while (!writer.IsCompleted)
        {
            var expected = 0;
            foreach (var item in collection)
                Assert.Equal(expected++, item);
        }
        writer.Wait();
    }

    [Fact]
    public void ObservableCollectionExServesBothObservableViews()
    {
        var collection = new ObservableCollectionEx<int>([1]);
        IObservableCollection<int> writable = collection;
        IReadOnlyObservableCollection<int> readable = collection;
        var changes = 0;
        readable.CollectionChanged += (_, _) => changes++;
        ((INotifyPropertyChanged)readable).PropertyChanged += (_, _) => changes++;
        writable.Add(2);
        Assert.Equal([1, 2], readable);
        // At least one collection change and one property change are counted; >= allows for
        // further property notifications.
        Assert.True(changes >= 2);
    }

    [Fact]
    public void RepresentationCastCollectionIsAReadOnlyViewOfTheSource()
    {
        var source = new List<string> { "a", "b" };
        ICollection<object> view = new RepresentationCastCollection<object, string>(source);
        // The item added after the view was made still shows, so the view reads the source live
        // instead of copying it.
        source.Add("c");
        Assert.Equal(["a", "b", "c"], view);
        Assert.Equal(3, view.Count);
        Assert.True(view.Contains("b"));
        Assert.False(view.Contains(null));
        var copy = new object[4];
        // CopyTo at offset 1 leaves index 0 null.
        view.CopyTo(copy, 1);
        Assert.Equal([null, "a", "b", "c"], copy);
        Assert.True(view.IsReadOnly);
        Assert.Throws<NotSupportedException>(() => view.Add("d"));
        Assert.Throws<NotSupportedException>(() => view.Remove("a"));
        Assert.Throws<NotSupportedException>(() => view.Clear());
    }

    [Fact]
    public void DelegateEqualityComparerAndBaseTypeCastWork()
    {
        var comparer = new DelegateEqualityComparer<string>((x, y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase), x => x.ToUpperInvariant().GetHashCode());
        // "a" and "A" are equal and hash alike under the case-insensitive delegates, so the set
        // keeps only one.
        Assert.Single(new HashSet<string>(["a", "A"], comparer));
        Assert.True(((System.Collections.IEqualityComparer)comparer).Equals("b", "B"));

        var byDefault = new DelegateEqualityComparer<int>((x, y) => x == y);
        // Without a hash delegate, GetHashCode falls back to the value's own hash.
        Assert.Equal(5.GetHashCode(), byDefault.GetHashCode(5));

        // Null elements pass through the cast unchanged.
        Assert.Equal(["a", null], BaseTypeCast<object>.Enumerate(new[] { "a", null }));
        Assert.Equal("a", BaseTypeCast<object>.Do("a"));
    }
}
