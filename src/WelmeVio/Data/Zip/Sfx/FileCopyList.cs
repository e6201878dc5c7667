using System;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// Typed list of file copies; edits to a contained FileCopy bubble up as this list's Changed
	/// event.
	/// </summary>
	public class FileCopyList : NotifyListBase
	{
		internal FileCopyList()
		{
		}

		internal FileCopyList (FileCopyList template)
			: base (template)
		{
		}

		public bool Contains (FileCopy value)
		{
			return ListContains (value);
		}

		public int IndexOf (FileCopy value)
		{
			return ListIndexOf (value);
		}

		public new FileCopy this [int index]
		{
			get { return (FileCopy) ListGetItem (index); }
		}

		public void RemoveAt (int index)
		{
			ListRemoveAt (index);
		}

		public void Insert (int index, FileCopy value)
		{
			ListInsert (index, value);
		}

		public void Remove (FileCopy value)
		{
			ListRemove (value);
		}

		public void Clear()
		{
			ListClear();
		}

		public int Add (FileCopy value)
		{
			return ListAdd (value);
		}

		/// <summary>
		/// Wraps the two names in a new FileCopy and adds it, returning its index.
		/// </summary>
		public int Add (string sourceFileName, string destinationFileName)
		{
			return ListAdd (new FileCopy (sourceFileName, destinationFileName));
		}

		/// <summary>
		/// Adds one by one, so Changed fires once per item and an invalid item stops the loop
		/// partway.
		/// </summary>
		public void AddRange (FileCopy[] values)
		{
			foreach (FileCopy item in values)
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
		/// Only FileCopy items may enter, which keeps the indexer cast valid.
		/// </summary>
		protected override void OnValidate (object value)
		{
			base.OnValidate (value);

			if (! (value is FileCopy))
			{
				throw new ArgumentException ("Only FileCopy types can be added to a FileCopyList.", "value");
			}
		}

		#endregion
	}
}
