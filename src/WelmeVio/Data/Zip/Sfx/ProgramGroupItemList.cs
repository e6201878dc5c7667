using System;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// Typed list of start-menu items, forwarding item edits as its own Changed event.
	/// </summary>
	public class ProgramGroupItemList : NotifyListBase
	{
		internal ProgramGroupItemList()
		{
		}

		internal ProgramGroupItemList (ProgramGroupItemList template)
			: base (template)
		{
		}

		public bool Contains (ProgramGroupItem value)
		{
			return ListContains (value);
		}

		public int IndexOf (ProgramGroupItem value)
		{
			return ListIndexOf (value);
		}

		public new ProgramGroupItem this [int index]
		{
			get { return (ProgramGroupItem) ListGetItem (index); }
		}

		public void RemoveAt (int index)
		{
			ListRemoveAt (index);
		}

		public void Insert (int index, ProgramGroupItem value)
		{
			ListInsert (index, value);
		}

		public void Remove (ProgramGroupItem value)
		{
			ListRemove (value);
		}

		public void Clear()
		{
			ListClear();
		}

		public int Add (ProgramGroupItem value)
		{
			return ListAdd (value);
		}

		/// <summary>
		/// Builds the item from its text and file and adds it, returning the index.
		/// </summary>
		public int Add (string description, string fileToOpen)
		{
			return ListAdd (new ProgramGroupItem (description, fileToOpen));
		}

	    /// <summary>
	    /// Adds in order, one Changed per item; a bad item stops the rest.
	    /// </summary>
	    public void AddRange (ProgramGroupItem[] values)
		{
			foreach (ProgramGroupItem item in values)
			{
				this.Add (item);
			}
		}

		#region ListBase implementation

		public override bool IsFixedSize {
			get { return false; }
		}

		public override bool IsReadOnly {
			get { return false; }
		}

		/// <summary>
		/// Only ProgramGroupItem values may enter, so the indexer cast holds.
		/// </summary>
		protected override void OnValidate (object value)
		{
			base.OnValidate (value);

			if (! (value is ProgramGroupItem))
			{
				throw new ArgumentException ("Only ProgramGroupItem types can be added to a ProgramGroupItemList.", "value");
			}
		}

		#endregion
	}
}
