/*
 * Presents the single entry of a GZIP archive as an AbstractFile. Each instance holds a
 * GZipStorageHandler for the host file and a full name. Every property and operation takes a
 * disposable item token for that name from the handler, works on the item through the token, and
 * disposes it before returning. Failures pass through PrepareException, so callers get FileSystem
 * exception types tied to this file or to the host file. Constructors either read the name from
 * the archive's first item or accept a caller's name, which must not contain any folder part.
 */
using System;
using System.IO;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.GZip
{
	/// <summary>
	/// Represents a GZIP archive.
	/// </summary>
	/// <remarks>
	/// This is the file entry point for an archive.
	/// </remarks>
	public sealed class GZippedFile
		: AbstractFile
	{
		//--------------------------------------------------------------------
		// MEMBERS
		//--------------------------------------------------------------------

		private GZipStorageHandler m_handler;
		/// <summary>
		/// DoName drops the first character of this value, so it is expected to start with the
		/// directory separator; the name-taking constructors add that separator.
		/// </summary>
		private string m_fullName = string.Empty;


		//--------------------------------------------------------------------
		// CONSTRUCTOR
		//--------------------------------------------------------------------
		#region Constructor

		// Constructors
		public GZippedFile( AbstractFile gzipFile )
		{
			if( gzipFile == null )
				throw new ArgumentNullException( "gzipFile" );

			try
			{
				// A null session means no events are raised. Failures are reported against the
				// host file because this object is not yet usable.
				m_handler = GZipStorageHandler.GetStorageHandler( null, gzipFile );
			}
			catch( Exception except )
			{
				throw PrepareException( except, gzipFile );
			}

			// The name is copied out while the token is alive, and the using block then disposes
			// the token. A null token means no first item could be reached.
			using( GZipStorageItemHandlerToken token = m_handler.GetFirstItemToken( true ) )
			{
				if( token == null )
					throw new FileSystemInternalException( "Could not create nor access first item in the archive.", gzipFile );

				m_fullName = token.ItemHandler.FullName;
			}
		}

		public GZippedFile( FileSystemEvents events, object userData, AbstractFile gzipFile )
		{
			if( events == null )
				throw new ArgumentNullException( "events" );
			if( gzipFile == null )
				throw new ArgumentNullException( "gzipFile" );

			// The session is created with this before construction finishes, so the handler below
			// is bound to this object's events and user data.
			FileSystemEventsSession session = events.CreateSession( this, userData );
			try
			{
				m_handler = GZipStorageHandler.GetStorageHandler( session, gzipFile );
			}
			catch( Exception except )
			{
				throw PrepareException( except, gzipFile );
			}

			using( GZipStorageItemHandlerToken token = m_handler.GetFirstItemToken( true ) )
			{
				if( token == null )
					throw new FileSystemInternalException( "Could not create nor access first item in the archive.", gzipFile );

				m_fullName = token.ItemHandler.FullName;
			}
		}

		public GZippedFile( AbstractFile gzipFile, string fullName )
		{
			if( gzipFile == null )
				throw new ArgumentNullException( "gzipFile" );
			if( fullName == null )
				throw new ArgumentNullException( "fullName" );
			if( fullName.Length == 0 )
				throw new ArgumentException( "The fullName cannot be empty.", "fullName" );

			// On Windows, "/readme.txt" becomes "\readme.txt", is trimmed to "readme.txt", and is
			// stored as "\readme.txt". "a/b.txt" becomes "a\b.txt" and is rejected. "///" trims to
			// empty and is rejected.
			fullName = fullName.Replace( Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar ).TrimStart( Path.DirectorySeparatorChar );
			// Verify the fullname is composed of known data only and that we can perform our internal initialization
			if( fullName.Length == 0 )
				throw new ArgumentException( "The fullName must contain a filename.", "fullName" );
			else if( fullName.IndexOf( Path.DirectorySeparatorChar ) != -1 )
				throw new ArgumentException( "A GZIP archive does not support subfolders. The fullName cannot contain a path.", "fullName" );

			try
			{
				m_handler = GZipStorageHandler.GetStorageHandler( null, gzipFile );
				// Unlike the first two constructors, the name is not checked against the archive's
				// contents here, so the item may not exist yet.
				m_fullName = Path.DirectorySeparatorChar + fullName;
			}
			catch( Exception except )
			{
				throw PrepareException( except, gzipFile );
			}
		}

		public GZippedFile( FileSystemEvents events, object userData, AbstractFile gzipFile, string fullName )
		{
			if( events == null )
				throw new ArgumentNullException( "events" );
			if( gzipFile == null )
				throw new ArgumentNullException( "gzipFile" );
			if( fullName == null )
				throw new ArgumentNullException( "fullName" );
			if( fullName.Length == 0 )
				throw new ArgumentException( "The fullName cannot be empty.", "fullName" );

			fullName = fullName.Replace( Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar ).TrimStart( Path.DirectorySeparatorChar );
			// Verify the fullname is composed of known data only and that we can perform our internal initialization
			if( fullName.Length == 0 )
				throw new ArgumentException( "The fullName must contain a filename.", "fullName" );
			else if( fullName.IndexOf( Path.DirectorySeparatorChar ) != -1 )
				throw new ArgumentException( "A GZIP archive does not support subfolders. The fullName cannot contain a path.", "fullName" );

			FileSystemEventsSession session = events.CreateSession( this, userData );
			try
			{
				m_handler = GZipStorageHandler.GetStorageHandler( session, gzipFile );
				m_fullName = Path.DirectorySeparatorChar + fullName;
			}
			catch( Exception except )
			{
				throw PrepareException( except, gzipFile );
			}
		}

		/// <summary>
		/// Reuses a handler that already exists, so several GZippedFile objects can share one
		/// archive.
		/// </summary>
		internal GZippedFile( GZipStorageHandler handler, string fullName )
		{
			if( handler == null )
				throw new ArgumentNullException( "handler" );
			if( fullName == null )
				throw new ArgumentNullException( "fullName" );
			if( fullName.Length == 0 )
				throw new ArgumentException( "The fullName cannot be empty.", "fullName" );

			// Verify the archive storage handler can perform initialization
			try
			{
				// Refresh the handler
				handler.Refresh( null );
			}
			catch( Exception except )
			{
				// The exception is tied to the archive's main file because this object's fields
				// are not set yet.
				throw PrepareException( except, handler.MainFile );
			}

			m_handler = handler;
			m_fullName = fullName;
		}

		#endregion


		//--------------------------------------------------------------------
		// GZippedFile Properties
		//--------------------------------------------------------------------
		#region GZippedFile Properties

		public string Comment
		{
			get
			{
				try
				{
					using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
						return token.GZipItemHandler.Comment;
				}
				catch( Exception except )
				{
					throw PrepareException( except );
				}
			}
			set
			{
				try
				{
					// A null comment is stored as an empty string, so the item handler never
					// receives null.
					if( value == null )
						value = string.Empty;
					using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
						token.GZipItemHandler.Comment = value;
				}
				catch( Exception except )
				{
					throw PrepareException( except );
				}
			}
		}

		public byte[] ExtraHeader
		{
			get
			{
				try
				{
					using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
					{
						// A null header becomes an empty array. Otherwise a clone is returned, so
						// callers cannot change the handler's own array.
						byte[] result = token.GZipItemHandler.ExtraHeader;
						if( result == null )
							return new byte[ 0 ];
						else
							return (byte[])result.Clone();
					}
				}
				catch( Exception except )
				{
					throw PrepareException( except );
				}
			}
		}

		public bool IsTextFile
		{
			get
			{
				try
				{
					using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
						return token.GZipItemHandler.IsTextFile;
				}
				catch( Exception except )
				{
					throw PrepareException( except );
				}
			}
			set
			{
				try
				{
					using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
						token.GZipItemHandler.IsTextFile = value;
				}
				catch( Exception except )
				{
					throw PrepareException( except );
				}
			}
		}

		#endregion


		//--------------------------------------------------------------------
		// AbstractFile Members
		//--------------------------------------------------------------------
		#region AbstractFile Members

		#region Properties

		public override AbstractFile HostFile
		{
			// The host is the archive's main file, not a folder inside the archive.
			get { return m_handler.MainFile; }
		}

		protected override bool DoHasAttributes
		{
			get { return false; }
		}

		protected override FileAttributes DoAttributes
		{
			get
			{
				// This placeholder goes with DoHasAttributes being false, and any attempt to set
				// attributes throws.
				return FileAttributes.Normal;
			}
			set
			{
				throw new FileSystemNotSupportedException( "A GZippedFile does not support attributes.", this );
			}
		}

		protected override bool DoHasLastWriteDateTime
		{
			get { return true; }
		}

		protected override DateTime DoLastWriteDateTime
		{
			get
			{
				try
				{
					// Last-write time is the only date this class supports, so it alone is read
					// from and written to the item.
					using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
						return token.GZipItemHandler.LastWriteDateTime;
				}
				catch( Exception except )
				{
					throw PrepareException( except );
				}
			}
			set
			{
				try
				{
					using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
						token.GZipItemHandler.LastWriteDateTime = value;
				}
				catch( Exception except )
				{
					throw PrepareException( except );
				}
			}
		}

		protected override bool DoHasLastAccessDateTime
		{
			get { return false; }
		}

		protected override DateTime DoLastAccessDateTime
		{
			// MinValue is returned only because DoHasLastAccessDateTime is false; it is not a real
			// timestamp.
			get { return DateTime.MinValue; }
			set { throw new FileSystemNotSupportedException( "A GZippedFile does not support a LastAccessDateTime.", this ); }
		}

		protected override bool DoHasCreationDateTime
		{
			get { return false; }
		}

		protected override DateTime DoCreationDateTime
		{
			get { return DateTime.MinValue; }
			set { throw new FileSystemNotSupportedException( "A GZippedFile does not support a CreationDateTime.", this ); }
		}

		protected override bool DoExists
		{
			get
			{
				try
				{
					using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
						return token.ItemHandler.Exists;
				}
				catch( Exception except )
				{
					throw PrepareException( except );
				}
			}
		}

		protected override string DoFullName
		{
			get { return m_fullName; }
		}

		protected override string DoName
		{
			// Strips the leading separator, so "\readme.txt" gives "readme.txt".
			get { return m_fullName.Substring( 1 ); }
			set
			{
				try
				{
					using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
					{
						// ParentFullName is joined directly with the new name. m_fullName changes
						// only after RenameTo returns, so a failed rename leaves the old name in
						// place.
						string newFullName = token.ItemHandler.ParentFullName + value;
						token.ItemHandler.RenameTo( newFullName );
						m_fullName = newFullName;
					}
				}
				catch( Exception except )
				{
					throw PrepareException( except );
				}
			}
		}

		protected override long DoSize
		{
			get
			{
				try
				{
					using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
						return token.GZipItemHandler.Size;
				}
				catch( Exception except )
				{
					throw PrepareException( except );
				}
			}
		}

		protected override AbstractFolder DoParentFolder
		{
			// A GZIP archive has no subfolders, so the parent is always the root.
			get { return RootFolder; }
		}

		protected override AbstractFolder DoRootFolder
		{
			// Each call builds a new GZipArchive over the same shared handler.
			get { return new GZipArchive( m_handler ); }
		}

		#endregion

		#region Methods

		protected override Stream DoOpenRead( FileSystemEventsSession session, FileShare share )
		{
			try
			{
				// The token is disposed when this method returns, but the stream it opened is
				// returned to the caller.
				using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
					return token.GZipItemHandler.OpenRead( session, share );
			}
			catch( Exception except )
			{
				throw PrepareException( except );
			}
		}

		protected override Stream DoOpenWrite( FileSystemEventsSession session, bool overwrite, FileShare share )
		{
			// Writing is allowed only as a full, unshared overwrite; any other request fails
			// before the handler is used.
			if( !overwrite )
				throw new FileSystemNotSupportedException( "Cannot open a GZippedFile for appending.", this );
			else if( share != FileShare.None )
				throw new FileSystemNotSupportedException( "Cannot open a GZippedFile for writing with sharing.", this );

			try
			{
				using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
				{
					return token.ItemHandler.OpenWrite( session );
				}
			}
			catch( Exception except )
			{
				throw PrepareException( except );
			}
		}

		protected override void DoRefresh( FileSystemEventsSession session )
		{
			try
			{
				// Reloads the handler's view of the archive. Because the handler is shared, the
				// refresh affects every object built on it.
				m_handler.Refresh( session );
			}
			catch( Exception except )
			{
				throw PrepareException( except );
			}
		}

		protected internal override void DoCreate( FileSystemEventsSession session )
		{
			try
			{
				using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
				{
					// The existence check and the create use the same token, so both act on the
					// same item.
					if( token.ItemHandler.Exists )
						throw new ItemAlreadyExistsException( "The file already exists.", this );
					else
						token.ItemHandler.Create();
				}
			}
			catch( Exception except )
			{
				throw PrepareException( except );
			}
		}

		protected internal override void DoDelete( FileSystemEventsSession session )
		{
			try
			{
				using( GZipStorageItemHandlerToken token = m_handler.GetItemToken( m_fullName ) )
				{
					// Deleting a missing item throws rather than doing nothing.
					if( !token.ItemHandler.Exists )
						throw new ItemDoesNotExistException( "The file does not exist.", this );
					else
						token.ItemHandler.Delete();
				}
			}
			catch( Exception except )
			{
				throw PrepareException( except );
			}
		}

		protected override void DoApplyPropertiesFrom( FileSystemEventsSession session, FileSystemItem sourceItem )
		{	// Copy all the appliable properties from the source to 'this'
			// Only the last-write time is copied. MinValue is treated as unset and skipped, and a
			// target that cannot take the value is ignored.
			if( sourceItem.HasLastWriteDateTime && sourceItem.LastWriteDateTime != DateTime.MinValue )
			{
				try
				{
					LastWriteDateTime = sourceItem.LastWriteDateTime;
				}
				catch( FileSystemNotSupportedException )
				{}
			}
		}

		/// <summary>
		/// Intentionally empty, so copying properties from a GZippedFile to another item copies
		/// nothing.
		/// </summary>
		protected override void DoApplyPropertiesTo( FileSystemEventsSession session, FileSystemItem targetItem )
		{	// Special case for GZippedFile since we cannot modify individual attributes
		}

		public override bool IsSameAs( FileSystemItem target )
		{
			GZippedFile gzipFile = target as GZippedFile;
			// Two objects are the same only if they share the same handler instance (reference
			// comparison) and have equal full names.
			return ( gzipFile != null && ( gzipFile.m_handler == m_handler && gzipFile.FullName == FullName ) );
		}

		#endregion

		#region Special Handling

		/// <summary>
		/// Any path that starts with the separator counts as rooted, whatever follows it.
		/// </summary>
		protected override bool IsPathRooted( string path )
		{	// Everything is rooted in a GZIP archive since there is only one folder and it is the root folder
			return path.StartsWith( Path.DirectorySeparatorChar.ToString() );
		}

		private Exception PrepareException( Exception except, AbstractFile gzipFile )
		{
			// FileSystemExceptions keep their type and get this item only if they have none.
			// NotSupportedExceptions become FileSystemNotSupportedException. Public exceptions
			// pass through unchanged, and everything else is wrapped as an internal error. The
			// constructors use this version with the host file because this object is not usable
			// yet.
			FileSystemException fileSystemException = except as FileSystemException;
			if( fileSystemException != null )
			{
				if( fileSystemException.Item == null )
					fileSystemException.Item = gzipFile;
				return fileSystemException;
			}
			
			if( except is NotSupportedException )
				return new FileSystemNotSupportedException( gzipFile, except );
			if( except.IsPublicException() )
				return except;

			return new FileSystemInternalException( gzipFile, except );
		}

		/// <summary>
		/// Same mapping as the constructor version, but failures are attributed to this file.
		/// </summary>
		private Exception PrepareException( Exception except )
		{
			FileSystemException fileSystemException = except as FileSystemException;
			if( fileSystemException != null )
			{
				if( fileSystemException.Item == null )
					fileSystemException.Item = this;
				return fileSystemException;
			}
			
			if( except is NotSupportedException )
				return new FileSystemNotSupportedException( this, except );
			if( except.IsPublicException() )
				return except;

			return new FileSystemInternalException( this, except );
		}

		#endregion

		#endregion
	}
}
