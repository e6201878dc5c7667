using System;
using System.Resources;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// Represents a specialized list used to store extension to application associations.
	/// </summary>
	public class ExtensionAssociationList : NotifyListBase
	{
		internal ExtensionAssociationList()
		{
		}

		internal ExtensionAssociationList( ExtensionAssociationList template )
			: base( template )
		{
		}

		#region Public methods

		/// <summary>
		/// Determines the presence or absence of an ExtensionAssociation in this list.
		/// </summary>
		/// <param name="value">The ExtensionAssociation to look for.</param>
		/// <returns>True if the value is present, false otherwise.</returns>
		public bool Contains( ExtensionAssociation value )
		{
			return ListContains( value );
		}

		/// <summary>
		/// Retrieves an index into this list.
		/// </summary>
		/// <param name="value">The ExtensionAssociation to look for.</param>
		/// <returns>The index for the ExtensionAssociation passed in, or -1 if it is not found.</returns>
		public int IndexOf( ExtensionAssociation value )
		{
			return ListIndexOf( value );
		}

		/// <summary>
		/// Allows access to the ExtensionAssociations in this list by index.
		/// </summary>
		/// <param name="index">An integer index within the range of list indexes.</param>
		/// <returns>The ExtensionAssociation at the specified index.</returns>
		public ExtensionAssociation this[ int index ]
		{
			get
			{
				return (ExtensionAssociation) ListGetItem( index );
			}
		}

		/// <summary>
		/// Removes the ExtensionAssociation at the specified index.
		/// </summary>
		/// <param name="index">An integer index within the range of list indexes.</param>
		public void RemoveAt( int index )
		{
			ListRemoveAt( index );
		}

		/// <summary>
		/// Insert an ExtensionAssociation into this list before position index.
		/// </summary>
		/// <param name="index">An integer index within the range of list indexes.</param>
		/// <param name="value">The ExtensionAssociation to insert.</param>
		public void Insert( int index, ExtensionAssociation value )
		{
			ListInsert( index, value );
		}

		/// <summary>
		/// Removes the specified ExtensionAssociation.
		/// </summary>
		/// <param name="value">The ExtensionAssociation to remove.</param>
		public void Remove( ExtensionAssociation value )
		{
			ListRemove( value );
		}

		/// <summary>
		/// Removes all items from this list.
		/// </summary>
		public void Clear()
		{
			ListClear();
		}

		/// <summary>
		/// Adds an ExtensionAssociation to this list
		/// </summary>
		/// <param name="value">The ExtensionAssociation to be added to this list</param>
		/// <returns>The index of the added item in this list</returns>
		public int Add( ExtensionAssociation value )
		{
			return ListAdd( value );
		}

		/// <summary>
		/// Adds an ExtensionAssociation to this list
		/// </summary>
		/// <param name="extension">The extension of the new association</param>
		/// <param name="application">The application of the new association</param>
		/// <param name="description">The description of the new association</param>
		/// <returns>The index of the added item in this list</returns>
		public int Add(string extension, string application, string description)
		{
			// A new association is built from the three values and added through the same
			// validated path.
			return ListAdd(new ExtensionAssociation(extension, application, description));
		}

		/// <summary>
		/// Adds a collection of ExtensionAssociations to this list.
		/// </summary>
		/// <param name="values">A collection of ExtensionAssociations to add to this list</param>
		public void AddRange( ExtensionAssociation[] values )
		{
			// Items are added one at a time, so an invalid item stops the loop after the earlier
			// items have already been added. A null array throws on enumeration.
			foreach( ExtensionAssociation value in values )
			{
				this.Add( value );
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
				// Unlike the caption and message lists, this list can grow and shrink.
				return false;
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

			// Only ExtensionAssociation instances are accepted, so the indexer cast cannot fail.
			if( !(value is ExtensionAssociation) )
			{
				throw new ArgumentException( "Only ExtensionAssociation types can be added to a ExtensionAssociationList.", "value" );
			}
		}

		#endregion
	}
}
