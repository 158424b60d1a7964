/*
 * Reader-writer lock without per-thread read counts, so nothing needs disposing.
 */
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc;

[PublicAPI]
public class ReaderWriterLockLite : ReaderWriterLockBase
{
    public ReaderWriterLockLite(string? name = null)
        : base(name, extendedVersion: false)
    {
    }
}
