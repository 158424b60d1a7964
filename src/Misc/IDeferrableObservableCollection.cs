using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc
{
   /// <summary>
   /// Tracks pending, uncommitted items apart from the rest. PendingCount and GetTotalCount each
   /// have their own change event.
   /// </summary>
   [PublicAPI]
   public interface IDeferrableObservableCollection : IEnumerable, ICollection, INotifyCollectionChanged, INotifyPropertyChanged
   {
      /// <summary>
      /// The number of not committed items.
      /// </summary>
      int PendingCount { get; }

      /// <summary>
      /// Determines total number of elements in a collection.
      /// </summary>
      /// <returns>Total items count.</returns>
      int GetTotalCount();

      /// <summary>
      /// Gets an element with the specified index.
      /// </summary>
      /// <param name="index">Index of element.</param>
      /// <exception cref="InvalidOperationException">Negative index or greater or equal to total count.</exception>
      object GetItem(int index);

      /// <summary>
      /// PendingCountChanged and CommitPendingExecuted are the notifications tied to this call.
      /// </summary>
      void CommitPending();

      event EventHandler CountChanged;
      event EventHandler PendingCountChanged;

      /// <summary>
      /// This Before/After pair is separate from INotifyCollectionChanged.CollectionChanged, so
      /// handlers can act on either side of a change.
      /// </summary>
      event NotifyCollectionChangedEventHandler BeforeCollectionChanged;
      event NotifyCollectionChangedEventHandler AfterCollectionChanged;
      
      event EventHandler CommitPendingExecuted;
   }
}
