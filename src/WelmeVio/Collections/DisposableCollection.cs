/*
 * A collection of disposable items that disposes each item as it leaves. Removing or replacing an
 * item disposes it unless the same object still sits at another index, clearing disposes every
 * entry, and disposing the collection disposes all items still held. Inserts, removals,
 * replacements and clears share one lock, while Dispose uses a separate lock and flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WelmeVio.Collections
{
   public sealed class DisposableCollection<T> : Collection<T>, IDisposable
      where T : class, IDisposable
   {
      #region Private Fields

      bool disposed;
      object _lock = new object();
      object disposeLock = new object();

      #endregion

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <c>DisposableCollection</c> class.
      /// </summary>
      public DisposableCollection() { }

      /// <summary>
      /// Initializes a new instance of the <c>DisposableCollection</c> class
      /// that contains elements copied from the specified list.
      /// </summary>
      /// <param name="list">List from which the elements are copied.</param>
      public DisposableCollection(IList<T> list) : base(list) { }

      #endregion

      #region Protected Methods

      protected override void InsertItem(int index, T item)
      {
         lock(_lock)
         {
            base.InsertItem(index, item);
         }
      }

      protected override void RemoveItem(int index)
      {
         lock(_lock)
         {
            // Captured before removal so it can still be disposed once it is out of the list.
            T item = this.Items[index];
            base.RemoveItem(index);

            List<T> backingList = this.Items as List<T>;

            // For a list [a, a], removing index 0 leaves a at index 0, so it is not disposed.
            // Nothing is disposed when the backing store is not a List<T>, as with the
            // list-wrapping constructor.
            if(backingList != null && backingList.IndexOf(item) < 0)
            {
               using(item)
               {
               }
            }
         }
      }

      protected override void SetItem(int index, T item)
      {
         lock(_lock)
         {
            T previous = this.Items[index];
            base.SetItem(index, item);

            List<T> backingList = this.Items as List<T>;

            // Setting an index to the object it already holds skips disposal.
            if(previous != item && backingList != null && backingList.IndexOf(previous) < 0)
            {
               using(previous)
               {
               }
            }
         }
      }

      protected override void ClearItems()
      {
         lock(_lock)
         {
            foreach(T item in this.Items)
            {
               using(item)
               {
               }
            }

            base.ClearItems();
         }
      }

      #endregion

      #region IDisposable Members

      public void Dispose()
      {
         this.Dispose(true);
      }

      private void Dispose(bool disposing)
      {
         // The finalizer passes false, so items are disposed only through an explicit Dispose
         // call. The flag is checked again inside the lock so concurrent callers dispose once.
         if (!this.disposed && disposing)
         {
            lock (this.disposeLock)
            {
               if (!this.disposed)
               {
                  if (this.Items != null)
                  {
                     foreach (T item in this.Items)
                         using (item)
                         {
                         }
                  }

                  // The items stay in the list after being disposed.
                  this.disposed = true;
               }
            }
         }
      }

      ~DisposableCollection()
      {
         this.Dispose(false);
      }

      #endregion
   }
}
