/*
 * Tests the library's reader-writer locks and the wrappers built on them. Each enter call returns
 * a token whose disposal releases the lock. The lite lock refuses a write from a thread that
 * already reads, while the Ex lock lets that thread upgrade. Cross-thread facts use events or
 * short timed waits to fix which thread holds what.
 */
using System.Threading;
using Lib.NetExtension.Misc;

namespace Lib.NetExtension.Tests;

public class LockTests
{
    [Fact]
    public void LiteLockRefusesAWriteFromAReadingThreadWhileTheExLockAllowsIt()
    {
        var lite = new ReaderWriterLockLite("lite");
        // The lite lock throws SynchronizationLockException instead of upgrading. The next write
        // succeeds only because the using has already released the read.
        using (lite.EnterRead())
            Assert.Throws<SynchronizationLockException>(() => lite.EnterWrite());
        using (lite.EnterWrite())
            Assert.Equal("lite", lite.ToString());

        using var ex = new ReaderWriterLockEx();
        // Two reads and a write nested on one thread all succeed, so the Ex lock does not wait on
        // this thread's own reads.
        using (ex.EnterRead())
        using (ex.EnterRead())
        using (ex.EnterWrite())
        {
        }
    }

    [Fact]
    public void AnotherThreadsWriteWaitsUntilTheReadIsReleased()
    {
        var rw = new ReaderWriterLockLite();
        var read = rw.EnterRead();
        var writer = Task.Run(() => rw.EnterWrite().Dispose());
        // No completion after 200 ms shows the writer is blocked by the read. Once the read is
        // disposed it has to finish within 5 seconds.
        Assert.False(writer.Wait(200));
        read.Dispose();
        Assert.True(writer.Wait(5000));
    }

    [Fact]
    public void TryEnterWriteTimesOutWhileAnotherThreadReads()
    {
        var rw = new ReaderWriterLockEx();
        using var held = new ManualResetEventSlim();
        using var release = new ManualResetEventSlim();
        var reader = Task.Run(() =>
        {
            using (rw.EnterRead())
            {
                // held signals that the read is taken, and release keeps it until the timed checks
                // are done.
                held.Set();
                release.Wait();
            }
        });
        held.Wait();
        // A timed-out TryEnterWrite returns null rather than throwing. A second read still gets in
        // beside the held one.
        Assert.Null(rw.TryEnterWrite(100));
        using (var secondRead = rw.TryEnterRead(1000))
            Assert.NotNull(secondRead);
        release.Set();
        reader.Wait();
        using var write = rw.TryEnterWrite(1000);
        Assert.NotNull(write);
    }

    [Fact]
    public void ExLockWriteFromAReadingThreadWaitsOnlyForTheOtherReaders()
    {
        using var rw = new ReaderWriterLockEx();
        using var held = new ManualResetEventSlim();
        var read = rw.EnterRead();
        var other = Task.Run(() =>
        {
            using (rw.EnterRead())
            {
                held.Set();
                Thread.Sleep(200);
            }
        });
        held.Wait();
        // This thread already reads, so the write waits only for the other task's read, which ends
        // after about 200 ms.
        using (var write = rw.TryEnterWrite(5000))
            Assert.NotNull(write);
        read.Dispose();
        other.Wait();
        using (var write = rw.TryEnterWrite(Timeout.Infinite))
            Assert.NotNull(write);
    }

    [Fact]
    public void LockableBagsGuardTheirObject()
    {
        var bag = new ReaderWriterLockableBagDefault<List<int>>();
        bag.ExecuteInWriteMode(x => x.Add(1));
        Assert.Equal(2, bag.ExecuteInWriteMode(x => { x.Add(2); return x.Count; }));
        var seen = 0;
        bag.ExecuteInReadMode(x => seen = x.Count);
        Assert.Equal(2, seen);
        using (var token = bag.EnterRead())
            Assert.Equal([1, 2], token.Object);

        using var exBag = new ReaderWriterLockableBagEx<List<int>>([]);
        using (exBag.EnterRead())
        using (var write = exBag.EnterWrite())
            write.Object.Add(3);
        Assert.Equal(3, exBag.ExecuteInReadMode(x => x.Single()));
    }

    [Fact]
    public void ThreadSafeQueriesReadAndWriteUnderTheLock()
    {
        var list = new ThreadSafeQueryOnList<int>([1, 2]);
        list.LockForWrite(x => x.Add(3));
        Assert.Equal(4, list.LockForWrite(x => { x.Add(4); return x.Count; }));
        Assert.Equal(3, list.Execute((IReadOnlyList<int> x) => x[2]));
        var sum = 0;
        list.LockForRead(x => sum = x.Sum());
        list.Execute(x => sum += x.Count);
        // The read adds 1+2+3+4 = 10 and Execute adds Count 4, giving 14.
        Assert.Equal(14, sum);
        Assert.Equal("Count = 4", list.ToString());

        var dictionary = new ThreadSafeQueryOnDictionary<string, int>([new("a", 1), new("b", 2)]);
        Assert.Equal(2, dictionary.LockForRead(x => x["b"]));
        dictionary.LockForWrite(x => x["c"] = 3);
        Assert.Equal(6, dictionary.Execute(x => x.Sum()));
        Assert.Equal("Count = 3", dictionary.ToString());
        // Duplicate keys in the initial pairs are rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => new ThreadSafeQueryOnDictionary<string, int>([new("a", 1), new("a", 2)]));
    }
}
