using System;
using System.Resources;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// Represents a specialized list used to store the dialog strings used by Xceed Zip Self-Extractor.
	/// </summary>
	public class DialogStringList : NotifyListBase
	{
		#region Construction

		/// <summary>
		/// Order must follow the DialogStrings enumeration, because entries are indexed by casting
		/// enum values.
		/// </summary>
		private static readonly string[] DefaultDialogStrings = new string[]
		{
			"Overall progress:",
			"The Xceed Zip Self-Extractor",
			"Current destination folder:"
		};

		internal DialogStringList()
		{
			foreach( string dialogString in DefaultDialogStrings )
			{
				InternalAdd( dialogString );
			}
		}

		internal DialogStringList( DialogStringList template )
			: base( template )
		{
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Determind the presence or absence of a string in this list.
		/// </summary>
		/// <param name="value">The string to look for.</param>
		/// <returns>True if the value is present, false otherwise.</returns>
		public bool Contains( string value )
		{
			return ListContains( value );
		}

		/// <summary>
		/// Retrieve an index into this list.
		/// </summary>
		/// <param name="value">The string to look for.</param>
		/// <returns>The index for the string passed in, or -1 if it is not found.</returns>
		public DialogStrings IndexOf( string value )
		{
			return (DialogStrings) ListIndexOf( value );
		}

		/// <summary>
		/// Allows retrieval and setting of strings in this list with Xceed Zip Self-Extractor dialog string codes.
		/// </summary>
		/// <param name="index">A valid Xceed Zip Self-Extractor dialog string identifier</param>
		/// <returns>The string associated with the dialog string index.</returns>
		public string this[ DialogStrings index ]
		{
			get
			{
				return (string) ListGetItem( (int) index );
			}

			set
			{
				ListSetItem( (int) index, value );
			}
		}

		/// <summary>
		/// Resets all items in this list. Replaces calls to RemoveAt( n ) for all n.
		/// </summary>
		public void Clear()
		{
			// Clear empties each string and keeps the fixed number of slots.
			for( int i = 0; i < this.Count; i++ )
			{
				this[ (DialogStrings) i ] = string.Empty;
			}
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets a value indicating whether the list is fixed size or not.
		/// </summary>
		public override bool IsFixedSize
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the list is read-only or not.
		/// </summary>
		public override bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Takes necessary steps to validate the Value property before it is set.
		/// </summary>
		/// <param name="value">Value property to validate.</param>
		protected override void OnValidate( object value )
		{
			base.OnValidate( value );

			// Only strings are accepted, so the string casts in the indexer cannot fail.
			if( !(value is string) )
			{
				throw new ArgumentException( "Only string types can be added to a DialogStringList.", "value" );
			}
		}

		#endregion
	}
}
