using System;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// Typed list of registry entries forwarding item edits as its own Changed event.
	/// </summary>
	public class RegistryKeyList : NotifyListBase
	{
		internal RegistryKeyList()
		{
		}

		internal RegistryKeyList (RegistryKeyList template)
			: base (template)
		{
		}

		public bool Contains (RegistryKey value)
		{
			return ListContains (value);
		}

		public int IndexOf (RegistryKey value)
		{
			return ListIndexOf (value);
		}

		public new RegistryKey this [int index]
		{
			get { return (RegistryKey) ListGetItem (index); }
		}

		public void RemoveAt (int index)
		{
			ListRemoveAt (index);
		}

		public void Insert (int index, RegistryKey value)
		{
			ListInsert (index, value);
		}

		public void Remove (RegistryKey value)
		{
			ListRemove (value);
		}

		public void Clear()
		{
			ListClear();
		}

		public int Add (RegistryKey value)
		{
			return ListAdd (value);
		}

		/// <summary>
		/// The RegistryKey constructor validates first, so bad arguments throw before anything is
		/// added.
		/// </summary>
		public int Add (string keyName, string valueName, object value)
		{
			return ListAdd (new RegistryKey (keyName, valueName, value));
		}

	    public void AddRange (RegistryKey[] values)
		{
			foreach (RegistryKey item in values)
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
		/// Only RegistryKey values may enter, keeping the indexer cast valid.
		/// </summary>
		protected override void OnValidate (object value)
		{
			base.OnValidate (value);

			if (! (value is RegistryKey))
			{
				throw new ArgumentException ("Only RegistryKey types can be added to a RegistryKeyList.", "value");
			}
		}

		#endregion
	}
}
