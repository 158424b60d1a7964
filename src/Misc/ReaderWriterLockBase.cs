/*
 * Reader-writer lock built on two monitors. Readers take the write monitor only long enough to
 * bump a shared count, so while a writer holds it new readers wait. The writer keeps that monitor
 * for its whole write. If readers are still inside, it releases the monitor, flags itself as
 * waiting and sleeps until a reader exit pulses the second monitor, then retries within what is
 * left of its timeout. The extended variant counts reads per thread, letting a thread that reads
 * also write; the lite one rejects that.
 */
using System;
using System.Diagnostics;
using System.Threading;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc;

[PublicAPI]
public abstract class ReaderWriterLockBase
{
    /// <summary>
    /// Slice length for the blocking Enter methods, which retry in 10-second attempts until they
    /// succeed and so never report failure.
    /// </summary>
    private const int MillisecondsTimeout = 10000;

    private readonly object _writeLock = new object();

    private readonly object _noReadersPulse = new object();

    /// <summary>
    /// Set only in the extended version; counts the reads the current thread has open, so a writer
    /// can subtract its own reads from the total.
    /// </summary>
    private readonly ThreadLocal<int>? _readerCountInCurrentThread;

    /// <summary>
    /// Thread of the most recent reader, reset to zero on any read exit; the lite version uses it
    /// to spot a thread asking to write while reading.
    /// </summary>
    private int _lastReaderThreadId;

    private int _readerCount;

    /// <summary>
    /// Set while a writer has released the write monitor to wait for readers; incoming readers spin
    /// while it is set and no reader remains, leaving the monitor to the woken writer.
    /// </summary>
    private bool _writerTryingToEnter;

    public string? Name { get; }

    protected ReaderWriterLockBase(string? name, bool extendedVersion)
    {
        Name = name;
        if (extendedVersion)
        {
            _readerCountInCurrentThread = new ThreadLocal<int>();
        }
    }

    protected void DisposeLock()
    {
        _readerCountInCurrentThread?.Dispose();
    }

    public override string ToString()
    {
        return Name ?? base.ToString()!;
    }

    public IDisposable EnterRead()
    {
        return ReadLockToken.Enter(this);
    }

    public IDisposable? TryEnterRead(int timeout)
    {
        return ReadLockToken.TryEnter(this, timeout);
    }

    public IDisposable EnterWrite()
    {
        return WriteLockToken.Enter(this);
    }

    public IDisposable? TryEnterWrite(int timeout)
    {
        return WriteLockToken.TryEnter(this, timeout);
    }

    /// <summary>
    /// The caller must hold sync. A pulse spends what was waited: 10000 ms with a pulse after 3000
    /// leaves 7000 for the next round, while a timeout sets the budget to -1 so the next call fails
    /// at once.
    /// </summary>
    private static bool WaitFor(object sync, ref int millisecondsTimeout)
    {
        if (millisecondsTimeout < 0)
        {
            return false;
        }

        Stopwatch stopwatch = Stopwatch.StartNew();
        if (!Monitor.Wait(sync, millisecondsTimeout))
        {
            millisecondsTimeout = -1;
            return false;
        }

        stopwatch.Stop();
        millisecondsTimeout -= (int)stopwatch.ElapsedMilliseconds;
        return true;
    }

    private bool TryEnterReadLock(int millisecondsTimeout)
    {
        if (_readerCount == 0 && _writerTryingToEnter)
        {
            SpinWait spinWait = default(SpinWait);
            while (_readerCount == 0 && _writerTryingToEnter)
            {
                spinWait.SpinOnce();
            }
        }

        // Monitor.TryEnter is reentrant, so a thread already holding the write lock gets a read
        // here at once; any other thread waits until the writer leaves.
        if (Monitor.TryEnter(_writeLock, millisecondsTimeout))
        {
            Interlocked.Increment(ref _readerCount);
            _lastReaderThreadId = Environment.CurrentManagedThreadId;
            if (_readerCountInCurrentThread != null)
            {
                _readerCountInCurrentThread.Value++;
            }

            // Released at once, because the monitor only orders the count against writers; reads
            // then run in parallel.
            Monitor.Exit(_writeLock);
            return true;
        }

        return false;
    }

    private void ExitReadLock()
    {
        _lastReaderThreadId = 0;
        if (_readerCountInCurrentThread != null)
        {
            _readerCountInCurrentThread.Value--;
        }

        // The pulse is sent under _noReadersPulse, and the writer checks the count under that same
        // lock before waiting, so the last exit cannot be missed. In the Ex version every exit
        // pulses, since a writer holding reads of its own waits only until the others are gone.
        if (Interlocked.Decrement(ref _readerCount) == 0 || _readerCountInCurrentThread != null)
        {
            lock (_noReadersPulse)
            {
                Monitor.PulseAll(_noReadersPulse);
            }
        }
    }

    private bool TryEnterWriteLock(int millisecondsTimeout)
    {
        // Each round retakes the write monitor with the remaining budget; returning true leaves it
        // held until ExitWriteLock.
        while (TryWaitForWriteLock(ref millisecondsTimeout))
        {
            _writerTryingToEnter = false;
            if (_readerCount <= 0)
            {
                return true;
            }

            lock (_noReadersPulse)
            {
                int otherReaderCount = _readerCount;
                if (_readerCountInCurrentThread != null)
                {
                    // A thread's own reads do not block it: with 3 reads open, 2 of them this
                    // thread's, one other remains and the writer waits for it.
                    otherReaderCount -= _readerCountInCurrentThread.Value;
                }
                else if (_lastReaderThreadId == Environment.CurrentManagedThreadId)
                {
                    // The write monitor is released before throwing, so a rejected attempt leaves
                    // other readers and writers able to enter.
                    Monitor.Exit(_writeLock);
                    throw new SynchronizationLockException("Entering write mode being in read mode is not supported");
                }

                if (otherReaderCount <= 0)
                {
                    return true;
                }

                // Released before waiting so remaining readers can exit; readers arriving while
                // others are still inside can also get in.
                _writerTryingToEnter = true;
                Monitor.Exit(_writeLock);
                if (!WaitFor(_noReadersPulse, ref millisecondsTimeout))
                {
                    break;
                }
            }
        }

        _writerTryingToEnter = false;
        return false;
    }

    /// <summary>
    /// Monitor ownership is per thread, so a write token must be disposed on the thread that
    /// entered, since Monitor.Exit from another thread throws.
    /// </summary>
    private void ExitWriteLock()
    {
        Monitor.Exit(_writeLock);
    }

    private bool TryWaitForWriteLock(ref int timeout)
    {
        if (timeout < 0)
        {
            return false;
        }

        Stopwatch stopwatch = Stopwatch.StartNew();
        if (!Monitor.TryEnter(_writeLock, timeout))
        {
            timeout = -1;
            return false;
        }

        stopwatch.Stop();
        timeout -= (int)stopwatch.ElapsedMilliseconds;
        return true;
    }

    private sealed class ReadLockToken : IDisposable
    {
        private ReaderWriterLockBase? _owner;

        private ReadLockToken(ReaderWriterLockBase owner)
        {
            _owner = owner;
        }

        public void Dispose()
        {
            if (_owner != null)
            {
                _owner.ExitReadLock();
                _owner = null;
            }
        }

        public override string ToString()
        {
            if (_owner == null)
            {
                return base.ToString() ?? "";
            }

            return "ReadLockToken for lock " + _owner;
        }

        public static ReadLockToken Enter(ReaderWriterLockBase owner)
        {
            while (true)
            {
                if (owner.TryEnterReadLock(MillisecondsTimeout))
                {
                    break;
                }
            }

            return new ReadLockToken(owner);
        }

        public static ReadLockToken? TryEnter(ReaderWriterLockBase owner, int timeout)
        {
            return owner.TryEnterReadLock(timeout) ? new ReadLockToken(owner) : null;
        }
    }

    private sealed class WriteLockToken : IDisposable
    {
        private ReaderWriterLockBase? _owner;

        private WriteLockToken(ReaderWriterLockBase owner)
        {
            _owner = owner;
        }

        public void Dispose()
        {
            if (_owner != null)
            {
                _owner.ExitWriteLock();
                _owner = null;
            }
        }

        public override string ToString()
        {
            if (_owner == null)
            {
                return base.ToString() ?? "";
            }

            return "WriteLockToken for lock " + _owner;
        }

        public static WriteLockToken Enter(ReaderWriterLockBase owner)
        {
            while (true)
            {
                if (owner.TryEnterWriteLock(MillisecondsTimeout))
                {
                    break;
                }
            }

            return new WriteLockToken(owner);
        }

        public static WriteLockToken? TryEnter(ReaderWriterLockBase owner, int timeout)
        {
            // The budget treats a negative value as spent, so an infinite timeout waits as Enter
            // does, as Monitor.TryEnter does for reads.
            if (timeout == Timeout.Infinite)
            {
                return Enter(owner);
            }

            return owner.TryEnterWriteLock(timeout) ? new WriteLockToken(owner) : null;
        }
    }
}
