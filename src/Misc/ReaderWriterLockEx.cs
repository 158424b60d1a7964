/*
 * Reader-writer lock with per-thread read counts, so a reading thread may write; disposal frees
 * the counter.
 */
using System;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc;

[PublicAPI]
public sealed class ReaderWriterLockEx : ReaderWriterLockBase, IDisposable
{
    public ReaderWriterLockEx(string? name = null)
        : base(name, extendedVersion: true)
    {
    }

    public void Dispose()
    {
        DisposeLock();
    }
}
