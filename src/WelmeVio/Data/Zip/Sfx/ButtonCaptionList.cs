using System;
using System.Resources;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// Represents a specialized list used to store the button captions used by Xceed Zip Self-Extractor.
	/// </summary>
	public class ButtonCaptionList : NotifyListBase
	{
		#region Construction

		/// <summary>
		/// Order must follow the Buttons enumeration, because captions are indexed by casting enum
		/// values.
		/// </summary>
		private static readonly string[] DefaultButtonCaptions = new string[]
		{
			"&Ok",
			"&Cancel",
			"&Abort",
			"&Skip",
			"Al&ways skip",
			"&Yes",
			"&No",
			"A&ll",
			"N&one",
			"&Continue",
			"&Exit",
			"&Agree",
			"&Refuse"
		};

		internal ButtonCaptionList()
		{
			foreach (string buttonCaption in DefaultButtonCaptions)
			{
				InternalAdd( buttonCaption );
			}
		}

		internal ButtonCaptionList( ButtonCaptionList template )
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
		public Buttons IndexOf( string value )
		{
			return (Buttons) ListIndexOf( value );
		}

		/// <summary>
		/// Allows retrieval and setting of strings in this list with Xceed Zip Self-Extractor button caption codes.
		/// </summary>
		/// <param name="index">A valid Xceed Zip Self-Extractor button caption identifier</param>
		/// <returns>The string associated with the button caption index.</returns>
		public string this[ Buttons index ]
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
			// Clear empties each caption but keeps every slot, since the list has a fixed size.
			for( int i = 0; i < this.Count; i++ )
			{
				this[ (Buttons) i ] = string.Empty;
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
				throw new ArgumentException( "Only string types can be added to a ButtonCaptionList.", "value" );
			}
		}

		#endregion
	}
}
