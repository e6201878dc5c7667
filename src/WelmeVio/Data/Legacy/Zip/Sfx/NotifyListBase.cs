/*
 * Base for the typed lists that merges list edits and edits inside INotifyChanges items into one
 * Changed event. The insert and set hooks subscribe OnItemChanged to each incoming item, and the
 * remove, clear and set hooks unsubscribe it from outgoing items, so an item taken out of the list
 * no longer reaches it.
 */
using System;
using WelmeVio.Data.Legacy.Utils;
using WelmeVio.Data.Utils.Collections;
using WelmeVio.Data.Zip.Sfx;

namespace WelmeVio.Data.Legacy.Zip.Sfx
{
	public class NotifyListBase : ListBase, INotifyChanges
	{
		internal NotifyListBase()
		{
		}

		internal NotifyListBase(NotifyListBase template) : base (template)
		{
		}


        #region INotifyChanges members

        private ChangedEventHandler ChangedStorage;

        event ChangedEventHandler  INotifyChanges.Changed
        {
            add    { this.ChangedStorage += value; }
            remove { this.ChangedStorage -= value; }
        }

        private void OnChanged()
        {
            if (ChangedStorage != null)
                this.ChangedStorage (this, new EventArgs());
        }

        #endregion


        #region ListBase implementation

		internal void OnItemChanged(object sender, EventArgs e)
		{
			this.OnChanged();
		}

        protected override void OnInsertComplete(int index, Object value)
        {
            // Values that do not implement INotifyChanges, such as strings, are kept without a
            // subscription but still raise Changed.
            INotifyChanges item = value as INotifyChanges;

            if (item != null)
            {
                // Inserting the same item twice subscribes twice, so one change to it raises the
                // list's Changed twice; removing one copy drops one subscription.
                item.Changed += new ChangedEventHandler(this.OnItemChanged);
            }

            this.OnChanged();
        }

        protected override void OnRemoveComplete(int index, Object value)
        {
            INotifyChanges item = value as INotifyChanges;

            if (item != null)
            {
                // A fresh delegate for the same target and method is equal to the one added on
                // insert, so -= removes that subscription.
                item.Changed -= new ChangedEventHandler(this.OnItemChanged);
            }

            this.OnChanged();
        }

        protected override void OnClear(ref bool cancel)
        {
            foreach (Object value in this.Array)
            {
                INotifyChanges item = value as INotifyChanges;

                if (item != null)
                {
                    item.Changed -= new ChangedEventHandler(this.OnItemChanged);
                }
            }

			this.OnChanged();
        }

        protected override void OnSetComplete(int index, Object oldValue, Object newValue)
        {
            INotifyChanges old = oldValue as INotifyChanges;

            if (old != null)
            {
                old.Changed -= new ChangedEventHandler(this.OnItemChanged);
            }

            old = newValue as INotifyChanges;

            if (old != null)
            {
                old.Changed += new ChangedEventHandler(this.OnItemChanged);
            }

            this.OnChanged();
        }

        #endregion
    }
}
