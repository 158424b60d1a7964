using System.Collections.Specialized;
using System.ComponentModel;

namespace Lib.NetExtension.Misc;

/// <summary>
/// Writable view of a collection that reports its changes.
/// </summary>
public interface IObservableCollection<T> : ICollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
{
}
