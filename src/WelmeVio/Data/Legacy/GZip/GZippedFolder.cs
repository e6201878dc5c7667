using System;
using System.Collections;
using System.IO;
using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.GZip
{
	//#########################################################################
	//###  Class: GZippedFolder  ##############################################
	//#########################################################################

	/// <summary>
	/// This class is used to handle the "file" that acts as a folder in the
	/// GZIP archive handler.
	/// </summary>
	public class GZippedFolder : AbstractFolder
	{
		//=====================================================================
		//===  Fields  ========================================================
		//=====================================================================

		GZipStorageHandler m_handler;

		//=====================================================================
		//===  Constructors  ==================================================
		//=====================================================================

		/// <summary>
		/// Initializes a new instance of the GZippedFolder class.
		/// </summary>
		/// <param name="gzipFile">
		/// The underlying file this folder will be using in the filesystem.
		/// </param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown when the gzipFile parameter is null.
		/// </exception>
		protected GZippedFolder(AbstractFile gzipFile)
		{
			if (gzipFile == null)
				throw new ArgumentNullException("gzipFile");

			try
			{
				// The root folder does not check for a first item. It is valid even when the
				// archive holds no file.
				m_handler = GZipStorageHandler.GetStorageHandler(null, gzipFile);
			}
			catch (Exception except)
			{
				throw PrepareException(except, gzipFile);
			}
		}

		/// <summary>
		/// Initializes a new instance of the GZippedFolder class.
		/// </summary>
		/// <param name="events">
		/// The events that should be called from this folder.
		/// </param>
		/// <param name="userData">
		/// User defined data for the event handlers. Pass null if not needed.
		/// </param>
		/// <param name="gzipFile">
		/// The underlying file this folder will be using in the filesystem.
		/// </param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown when the events or gzipFile parameters are null.
		/// </exception>
		protected GZippedFolder(FileSystemEvents events, object userData, AbstractFile gzipFile)
		{
			if (events == null)
				throw new ArgumentNullException("events");
			if (gzipFile == null)
				throw new ArgumentNullException("gzipFile");

			try
			{
				// Here the session is created inside the try block, so a failure from
				// CreateSession is also mapped through PrepareException.
				FileSystemEventsSession session = events.CreateSession(this, userData);
				m_handler = GZipStorageHandler.GetStorageHandler(session, gzipFile);
			}
			catch (Exception except)
			{
				throw PrepareException(except, gzipFile);
			}
		}

		internal GZippedFolder(GZipStorageHandler handler)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");

			try
			{
				// The shared handler is refreshed before it is adopted, just as in the internal
				// GZippedFile constructor.
				handler.Refresh(null);
			}
			catch (Exception except)
			{
				throw PrepareException(except, handler.MainFile);
			}

			m_handler = handler;
		}

		//=====================================================================
		//===  Properties  ====================================================
		//=====================================================================

		/// <summary>
		/// Gets the custom Host File for this archive.
		/// </summary>
		public override AbstractFile HostFile
		{
			get { return m_handler.MainFile; }
		}

		//=====================================================================
		//===  FileSystemItem - Properties  ===================================
		//=====================================================================

		/// <summary>
		/// Gets a value indicating whether this file supports attributes.
		/// </summary>
		protected override bool DoHasAttributes
		{
			get { return false; }
		}

		/// <summary>
		/// Gets or sets the attributes for this file.
		/// </summary>
		/// <exception cref="System.NotSupportedException">
		/// Always thrown, GZIP folders does not support attributes.
		/// </exception>
		protected override FileAttributes DoAttributes
		{
			// The folder reports the Directory attribute, so generic code treats it as a folder
			// even though attributes are unsupported.
			get { return FileAttributes.Directory; }
			set { throw new FileSystemNotSupportedException("A GZippedFolder does not support attributes.", this); }
		}

		/// <summary>
		/// Gets a value indicating whether this file supports the
		/// LastWriteDateTime.
		/// </summary>
		protected override bool DoHasLastWriteDateTime
		{
			get { return false; }
		}

		/// <summary>
		/// Gets or sets the LastWriteDateTime for this file.
		/// </summary>
		/// <exception cref="System.NotSupportedException">
		/// Always thrown, GZIP folders does not support a LastWriteDateTime.
		/// </exception>
		protected override DateTime DoLastWriteDateTime
		{
			get { return DateTime.MinValue; }
			set { throw new FileSystemNotSupportedException("A GZippedFolder does not support a LastWriteDateTime.", this); }
		}

		/// <summary>
		/// Gets a value indicating whether this file supports the
		/// LastAccessDateTime.
		/// </summary>
		protected override bool DoHasLastAccessDateTime
		{
			get { return false; }
		}

		/// <summary>
		/// Gets or sets the LastAccessDateTime for this file.
		/// </summary>
		/// <exception cref="System.NotSupportedException">
		/// Always thrown, GZIP folders does not support a LastAccessDateTime.
		/// </exception>
		protected override DateTime DoLastAccessDateTime
		{
			get { return DateTime.MinValue; }
			set { throw new FileSystemNotSupportedException("A GZippedFolder does not support a LastAccessDateTime.", this); }
		}

		/// <summary>
		/// Gets a value indicating whether this file supports the
		/// CreationDateTime.
		/// </summary>
		protected override bool DoHasCreationDateTime
		{
			get { return false; }
		}

		/// <summary>
		/// Gets or sets the CreationDateTime for this file.
		/// </summary>
		/// <exception cref="System.NotSupportedException">
		/// Always thrown, GZIP folders does not support a CreationDateTime.
		/// </exception>
		protected override DateTime DoCreationDateTime
		{
			get { return DateTime.MinValue; }
			set { throw new FileSystemNotSupportedException("A GZippedFolder does not support a CreationDateTime.", this); }
		}

		/// <summary>
		/// Checks wether the item exists or not in the filesystem.
		/// </summary>
		protected override bool DoExists
		{
			// The root folder always exists. Whether the archive holds an item is shown only
			// through the child list.
			get { return true; }
		}

		/// <summary>
		/// Gets the full name of the file.
		/// </summary>
		protected override string DoFullName
		{
			get { return FileSystemItem.FolderSeparator; }
		}

		/// <summary>
		/// Gets a value indicating whether this folder is a root folder.
		/// </summary>
		protected override bool DoIsRoot
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		protected override string DoName
		{
			get { return String.Empty; }
			set { throw new FileSystemNotSupportedException("Cannot rename a root folder.", this); }
		}

		/// <summary>
		/// Gets the parent folder of the file.
		/// </summary>
		protected override AbstractFolder DoParentFolder
		{
			get { return null; }
		}

		/// <summary>
		/// Gets the root folder of the file.
		/// </summary>
		protected override AbstractFolder DoRootFolder
		{
			get { return this; }
		}

		/// <summary>
		/// Gets an array of items contained by this folder.
		/// </summary>
		protected override FileSystemItem[] DoGetChildItems(FileSystemEventsSession session)
		{
			try
			{
				// Only existing items are listed, so a name that has been requested but not yet
				// created does not show up as a child.
				return (FileSystemItem[])InternalGetItems(true).ToArray(typeof(FileSystemItem));
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// Gets an array of folders contained by this folder.
		/// </summary>
		protected override AbstractFolder[] DoGetFolders(FileSystemEventsSession session, bool recursive, Filter[] filters)
		{
			// A GZIP archive never has any folders.
			return new AbstractFolder[0];
		}

		/// <summary>
		/// Gets a file child relative to this folder.
		/// </summary>
		/// <param name="fileName">The simple name of the file.</param>
		/// <returns>The file object.</returns>
		protected override AbstractFile DoGetFile(FileSystemEventsSession session, string fileName)
		{
			// This object is created without checking existence, so a file that is not there yet
			// can be returned and then created.
			return new GZippedFile(m_handler, FileSystemItem.FolderSeparator + fileName);
		}

		/// <summary>
		/// Gets a folder child relative to this folder.
		/// </summary>
		/// <param name="folderName">The simple name of the folder.</param>
		/// <returns>The folder object.</returns>
		protected override AbstractFolder DoGetFolder(FileSystemEventsSession session, string folderName)
		{
			throw new FileSystemNotSupportedException("A GZip archive cannot contain subfolders.", this);
		}

		/// <summary>
		/// Refreshes the folder status in the filesystem.
		/// </summary>
		/// <param name="session">
		/// The FileSystemEventsSession object that holds all the options for
		/// this operation.
		/// </param>
		protected override void DoRefresh(FileSystemEventsSession session)
		{
			try
			{
				m_handler.Refresh(session);
			}
			catch (Exception except)
			{
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// Creates the folder in the filesystem. The root folder always
		/// exists, so this method always throws.
		/// </summary>
		/// <param name="session">
		/// The FileSystemEventsSession object that holds all the options for
		/// this operation.
		/// </param>
		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			throw new FileSystemInternalException("Trying to create an already existing GZippedFolder.", this);
		}

		/// <summary>
		/// Deletes the folder from the filesystem.
		/// </summary>
		/// <param name="session">
		/// The FileSystemEventsSession object that holds all the options for
		/// this operation.
		/// </param>
		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			throw new FileSystemInternalException("Trying to delete a root GZippedFolder.", this);
		}

		/// <summary>
		/// Copies the properties from the source item to this item.
		/// </summary>
		/// <param name="session">
		/// The FileSystemEventsSession object that holds all the options for
		/// this operation.
		/// </param>
		/// <param name="sourceItem">
		/// The item to copy the properties from.
		/// </param>
		protected override void DoApplyPropertiesFrom(FileSystemEventsSession session, FileSystemItem sourceItem)
		{
			throw new FileSystemInternalException("Cannot update properties on a root folder.", this);
		}

		/// <summary>
		/// Copies all the data available from this item to the target.
		/// </summary>
		/// <param name="session">
		/// The FileSystemEventsSession object that holds all the options for
		/// this operation.
		/// </param>
		/// <param name="targetItem">
		/// The item to sync data to.
		/// </param>
		protected override void DoApplyPropertiesTo(FileSystemEventsSession session, FileSystemItem targetItem)
		{
			throw new FileSystemInternalException("Cannot update properties on a root folder.", this);
		}

		/// <summary>
		/// Checks whether the target is the same as this item.
		/// </summary>
		/// <param name="target">The item to compare to this one.</param>
		protected override bool IsSameAs(FileSystemItem target)
		{
			GZippedFolder folder = target as GZippedFolder;
			return folder != null && object.ReferenceEquals(folder.m_handler, m_handler) && folder.FullName == this.FullName;
		}

		/// <summary>
		/// Detects if the specified path is a rooted path or not.
		/// </summary>
		/// <param name="path">The path to examine.</param>
		/// <returns>True if the path was rooted, otherwise false.</returns>
		protected override bool IsPathRooted(string path)
		{
			return path.StartsWith("" + Path.DirectorySeparatorChar);
		}

		//=====================================================================
		//===  Internal properties and methods  ===============================
		//=====================================================================

		internal GZipStorageHandler GZipHandler
		{
			get { return m_handler; }
		}

		//=====================================================================
		//===  Private methods  ===============================================
		//=====================================================================

		private ArrayList InternalGetItems(bool onlyExisting)
		{
			// The root token lists the children. Any folder item found counts as corrupt state,
			// not as a supported case.
			using (GZipStorageItemHandlerToken token = m_handler.GetRootItemToken())
			{
				ArrayList itemList = new ArrayList();
				token.ItemHandler.GetChildItems(itemList, onlyExisting);

				ArrayList fileList = new ArrayList(itemList.Count);
				foreach (GZipStorageItemHandler item in itemList)
				{
					// A folder entry breaks the rule that a gzip archive holds only one file, so
					// it is reported as an internal error.
					if (item.IsFolder)
						throw new FileSystemInternalException("A GZip archive cannot contain subfolders.", this);
					else
						fileList.Add(new GZippedFile(m_handler, item.FullName));
				}

				return fileList;
			}
		}

		private Exception PrepareException(Exception except, AbstractFile gzipFile)
		{
			FileSystemException fse = except as FileSystemException;
			if (fse != null)
			{
				if (fse.Item == null)
					fse.Item = gzipFile;
				return fse;
			}

			if (except is NotSupportedException)
				return new FileSystemNotSupportedException(gzipFile, except);

			if (ExceptionFilter.IsPublicException(except))
				return except;

			return new FileSystemInternalException(gzipFile, except);
		}

		private Exception PrepareException(Exception except)
		{
			FileSystemException fse = except as FileSystemException;
			if (fse != null)
			{
				if (fse.Item == null)
					fse.Item = this;
				return fse;
			}

			if (except is NotSupportedException)
				return new FileSystemNotSupportedException(this, except);

			if (ExceptionFilter.IsPublicException(except))
				return except;

			return new FileSystemInternalException(this, except);
		}
	}
}
