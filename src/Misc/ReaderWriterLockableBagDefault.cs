/*
 * Bag whose guarded object is created through T's parameterless constructor.
 */
using System;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc;

public class ReaderWriterLockableBagDefault<T> : ReaderWriterLockableBag<T> where T : new()
{
    public ReaderWriterLockableBagDefault()
        : base(Activator.CreateInstance<T>())
    {
    }
}
