using System;
using System.Collections;

namespace WelmeVio.Data.Utils.Collections
{
	/// <summary>
	/// Base of the typed lists of the library: an IList over an ArrayList whose derived classes
	/// give the typed members and may check or follow each change.
	/// </summary>
	public abstract class ListBase : IList
	{
		private ArrayList m_list;

		protected ListBase()
		{
			m_list = new ArrayList();
		}

		protected ListBase(ListBase template)
		{
			m_list = (template == null) ? new ArrayList() : new ArrayList(template.m_list);
		}

		#region Hooks

		public virtual bool IsFixedSize
		{
			get { return false; }
		}

		public virtual bool IsReadOnly
		{
			get { return false; }
		}

		protected virtual void OnValidate(object value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
		}

		protected virtual void OnClear(ref bool cancel)
		{
		}

		protected virtual void OnInsertComplete(int index, object value)
		{
		}

		protected virtual void OnRemoveComplete(int index, object value)
		{
		}

		protected virtual void OnSetComplete(int index, object oldValue, object newValue)
		{
		}

		private void CheckWritable()
		{
			if (IsReadOnly)
				throw new NotSupportedException("The list is read-only.");
		}

		private void CheckResizable()
		{
			CheckWritable();
			if (IsFixedSize)
				throw new NotSupportedException("The list has a fixed size.");
		}

		#endregion

		#region Protected list members

		/// <summary>
		/// The items, for the derived lists to go through.
		/// </summary>
		protected object[] Array
		{
			get { return m_list.ToArray(); }
		}

		/// <summary>
		/// Adds an item as the list is first filled: no check, no change notice.
		/// </summary>
		protected int InternalAdd(object value)
		{
			return m_list.Add(value);
		}

		protected int ListAdd(object value)
		{
			CheckResizable();
			OnValidate(value);
			int index = m_list.Add(value);
			OnInsertComplete(index, value);
			return index;
		}

		protected void ListInsert(int index, object value)
		{
			CheckResizable();
			OnValidate(value);
			m_list.Insert(index, value);
			OnInsertComplete(index, value);
		}

		protected void ListRemove(object value)
		{
			int index = m_list.IndexOf(value);
			if (index >= 0)
				ListRemoveAt(index);
		}

		protected void ListRemoveAt(int index)
		{
			CheckResizable();
			object value = m_list[index];
			m_list.RemoveAt(index);
			OnRemoveComplete(index, value);
		}

		protected void ListClear()
		{
			CheckResizable();
			bool cancel = false;
			OnClear(ref cancel);
			if (cancel)
				return;

			object[] removed = m_list.ToArray();
			m_list.Clear();
			for (int i = 0; i < removed.Length; i++)
				OnRemoveComplete(i, removed[i]);
		}

		protected bool ListContains(object value)
		{
			return m_list.Contains(value);
		}

		protected int ListIndexOf(object value)
		{
			return m_list.IndexOf(value);
		}

		protected object ListGetItem(int index)
		{
			return m_list[index];
		}

		protected void ListSetItem(int index, object value)
		{
			CheckWritable();
			OnValidate(value);
			object old = m_list[index];
			m_list[index] = value;
			OnSetComplete(index, old, value);
		}

		protected void ListCopyTo(Array array, int index)
		{
			m_list.CopyTo(array, index);
		}

		#endregion

		#region IList

		public int Count
		{
			get { return m_list.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_list.GetEnumerator();
		}

		object IList.this[int index]
		{
			get { return ListGetItem(index); }
			set { ListSetItem(index, value); }
		}

		int IList.Add(object value)
		{
			return ListAdd(value);
		}

		bool IList.Contains(object value)
		{
			return ListContains(value);
		}

		void IList.Clear()
		{
			ListClear();
		}

		int IList.IndexOf(object value)
		{
			return ListIndexOf(value);
		}

		void IList.Insert(int index, object value)
		{
			ListInsert(index, value);
		}

		void IList.Remove(object value)
		{
			ListRemove(value);
		}

		void IList.RemoveAt(int index)
		{
			ListRemoveAt(index);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			ListCopyTo(array, index);
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return m_list.SyncRoot; }
		}

		#endregion
	}
}
