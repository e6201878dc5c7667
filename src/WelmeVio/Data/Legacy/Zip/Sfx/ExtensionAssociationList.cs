/*
 * Typed list of ExtensionAssociation objects built on NotifyListBase, so list edits and changes
 * inside items surface through one Changed event. Every public member forwards to a ListXxx helper
 * of the base, and OnValidate turns away any value that is not an ExtensionAssociation.
 */
using System;

namespace WelmeVio.Data.Legacy.Zip.Sfx
{
	public class ExtensionAssociationList : NotifyListBase
	{
		internal ExtensionAssociationList()
		{
		}

		internal ExtensionAssociationList (ExtensionAssociationList template)
			: base (template)
		{
		}

		public bool Contains (ExtensionAssociation value)
		{
			return ListContains (value);
		}

		public int IndexOf (ExtensionAssociation value)
		{
			return ListIndexOf (value);
		}

		/// <summary>
		/// Get-only typed indexer that hides the base one; the cast holds because OnValidate admits
		/// only ExtensionAssociation values.
		/// </summary>
		public new ExtensionAssociation this [int index]
		{
			get { return (ExtensionAssociation) ListGetItem (index); }
		}

		public void RemoveAt (int index)
		{
			ListRemoveAt (index);
		}

		public void Insert (int index, ExtensionAssociation value)
		{
			ListInsert (index, value);
		}

		public void Remove (ExtensionAssociation value)
		{
			ListRemove (value);
		}

		public void Clear()
		{
			ListClear();
		}

		public int Add (ExtensionAssociation value)
		{
			return ListAdd (value);
		}

		public int Add (string extension, string application, string description)
		{
			return ListAdd (new ExtensionAssociation (extension, application, description));
		}

		/// <summary>
		/// Items are added one at a time, so a failing Add ends the loop with the earlier items
		/// kept; a null array throws NullReferenceException from the foreach.
		/// </summary>
		public void AddRange (ExtensionAssociation[] values)
		{
			foreach (ExtensionAssociation item in values)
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

		protected override void OnValidate (object value)
		{
			base.OnValidate (value);

			if (! (value is ExtensionAssociation))
			{
				throw new ArgumentException ("Only ExtensionAssociation types can be added to a ExtensionAssociationList.", "value");
			}
		}

		#endregion
	}
}
