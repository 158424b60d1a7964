/*
 * Observable collection that also implements the read-only and writable observable collection
 * interfaces, adding only constructors that seed it from a sequence or a list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lib.NetExtension.Misc;

public class ObservableCollectionEx<T> : ObservableCollection<T>, IReadOnlyObservableCollection<T>, IObservableCollection<T>
{
    public ObservableCollectionEx()
    {
    }

    public ObservableCollectionEx(IEnumerable<T> collection) : base(collection)
    {
    }

    public ObservableCollectionEx(List<T> list) : base(list)
    {
    }
}
