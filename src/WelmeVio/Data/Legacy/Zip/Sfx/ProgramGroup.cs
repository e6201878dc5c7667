/*
 * Titled group of ProgramGroupItem entries whose Changed event fires when the title is set or when
 * its item list reports a change. An item edit travels from the item to the list's OnItemChanged,
 * then the list's Changed, then ListChanged here, then the group's Changed.
 */
using System;
using WelmeVio.Data.Legacy.Utils;
using WelmeVio.Data.Zip.Sfx;

namespace WelmeVio.Data.Legacy.Zip.Sfx
{
	public class ProgramGroup : INotifyChanges
	{
		private string m_title = string.Empty;
		/// <summary>
		/// Created once and exposed without a setter, so the subscription made in the constructor
		/// covers the group's whole lifetime.
		/// </summary>
		private ProgramGroupItemList m_itemList = new ProgramGroupItemList();

		public ProgramGroup (string title)
		{
			m_title = title;
			((INotifyChanges) m_itemList).Changed += new ChangedEventHandler (this.ListChanged);
		}

		public string Title
		{
			get { return m_title; }
			set { m_title = value; OnChanged(); }
		}

		public ProgramGroupItemList Items
		{
			get { return m_itemList; }
		}

		private void ListChanged (object sender, EventArgs e)
		{
			this.OnChanged();
		}

		#region INotifyChanges members

		private ChangedEventHandler ChangedStorage;

		event ChangedEventHandler INotifyChanges.Changed
		{
			add    { this.ChangedStorage += value; }
			remove { this.ChangedStorage -= value; }
		}

		private void OnChanged()
		{
			if (ChangedStorage != null)
			{
				ChangedStorage(this, new EventArgs());
			}
		}

		#endregion
	}
}
