using System;
using System.Resources;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// Represents a specialized list used to store the dialog messages used by Xceed Zip Self-Extractor.
	/// </summary>
	public class DialogMessageList : NotifyListBase
	{
		#region Construction

		/// <summary>
		/// Order must follow the DialogMessages enumeration. The empty entry keeps later messages
		/// at their indexes. Tokens in angle brackets are left as written in the text.
		/// </summary>
		private static readonly string[] DefaultDialogMessages = new string[]
		{
			"All files were successfully unzipped.",
			"An error occured while unzipping. One or more files were not succesfully unzipped. The error code is <ErrorNumber>.",
			"Unable to create folder '<DestinationFolder>'.",
			"Welcome to the Xceed Zip Self-Extractor. This program will unzip some files onto your system.",
			string.Empty,
			"Select the folder where you want to unzip the files to.",
			"A password is required for file:",
			"This self-extracting zip file is part of a multidisk zip file. Please insert the last disk of the set.",
			"Please insert disk #<DiskNumber>.",
			"Are you sure you want to abort the unzipping process?",
			"Folder '<DestinationFolder>' does not exist. Do you want to create it?",
			"The file '<DestinationFile>' already exists. Do you want to overwrite it?",
			"Unzipping file:"
		};

		internal DialogMessageList()
		{
			foreach( string dialogMessage in DefaultDialogMessages )
			{
				InternalAdd( dialogMessage );
			}
		}

		internal DialogMessageList( DialogMessageList template )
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
		public DialogMessages IndexOf( string value )
		{
			return (DialogMessages) ListIndexOf( value );
		}

		/// <summary>
		/// Allows retrieval and setting of strings in this list with Xceed Zip Self-Extractor dialog Messages codes.
		/// </summary>
		/// <param name="index">A valid Xceed Zip Self-Extractor dialog Message identifier</param>
		/// <returns>The string associated with the dialog Message index.</returns>
		public string this[ DialogMessages index ]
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
			// Clear empties each message and keeps every slot, so enum indexes stay valid.
			for( int i = 0; i < this.Count; i++ )
			{
				this[ (DialogMessages) i ] = string.Empty;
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
				throw new ArgumentException( "Only string types can be added to a DialogMessageList.", "value" );
			}
		}

		#endregion
	}
}
