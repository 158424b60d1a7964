using System.Collections.Specialized;
using System.ComponentModel;

namespace Lib.NetExtension.Misc;

/// <summary>
/// Read-only view of a collection that reports its changes.
/// </summary>
public interface IReadOnlyObservableCollection<T> : IReadOnlyCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
{
}
