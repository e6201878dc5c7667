/*
 * Exposes a folder inside a tar archive as an AbstractFolder. Each instance holds the shared
 * TarStorageHandler and a full name that starts and ends with the directory separator; the root is
 * the lone separator. Every item property opens a token for that name from the handler, reads or
 * writes the item handler, and disposes the token. Child, parent and sibling items are new
 * TarredFolder, TarredFile or TarArchive objects built from the same handler and derived names.
 * Errors leave through PrepareException. TarredItemComparer orders listed items by their byte
 * offset in the archive.
 */
using System;
using System.Collections;
using System.IO;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Strings;
using WelmeVio.Data.Utils.Storage;

namespace WelmeVio.Data.Tar {

	#region Public classes.

	public class TarredFolder : AbstractFolder {
		
		private TarStorageHandler m_handler;
		
		#region Constructors.

		public TarredFolder (AbstractFile tarFile, string folderName) 
				: this (FileSystemEvents.Empty, null, tarFile, folderName) {
		}
		
		private string m_fullName = string.Empty;
		
		/// <summary>
		/// The name is normalised before use. With '\' as the separator, "docs/sub" becomes
		/// "\docs\sub\", and "/" becomes "\", which marks the root.
		/// </summary>
		public TarredFolder (FileSystemEvents events, object userData, AbstractFile tarFile, string folderName) {

			if(events == null) {
				throw new ArgumentNullException("events");
			}
 
			if(tarFile == null) {
				throw new ArgumentNullException("tarFile");
			}

 			if(folderName == null) {
				throw new ArgumentNullException("folderName");
			}
			
			// An empty trim-character array makes TrimEnd strip trailing whitespace, so a
			// whitespace-only name ends up empty and is rejected below.
			folderName = folderName.TrimEnd(new Char[0]);
			if(folderName.Length == 0) {
				throw new ArgumentException("The folder name is empty or contains " +
				                            "only whitespace.", "folderName");
			}
			
 			// The invalid-character check runs on the name as given, before '/' is turned into the
 			// platform separator.
 			if(folderName.IndexOfAny(InvalidChars) != -1) {
				throw new ArgumentException("The folder name contains invalid " +
				                            "characters.", "folderName");
			}

			folderName = folderName.Replace('/', Path.DirectorySeparatorChar);
			
			if(!folderName.StartsWith(Path.DirectorySeparatorChar.ToString())) {
				folderName = Path.DirectorySeparatorChar + folderName;
			}
			
			if(!folderName.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				folderName = folderName + Path.DirectorySeparatorChar;
			}

			// The session exists only to fetch and refresh the handler here; it is not stored.
			FileSystemEventsSession session = events.CreateSession(this, userData);
			
			try {	
				m_handler = TarStorageHandler.GetStorageHandler(session, tarFile);
				m_fullName = folderName;
				m_isRoot = (folderName.Length == 1);
			} catch(Exception except) {
				throw PrepareException(except, tarFile);
			}
		}
 		
		/// <summary>
		/// Used for items derived from an existing folder or archive. The name is taken as already
		/// normalised, and the handler is refreshed without a session.
		/// </summary>
		internal TarredFolder (TarStorageHandler handler, string folderName) {
			if(handler == null) {
				throw new ArgumentNullException("handler");
			}
 			if(folderName == null) {
				throw new ArgumentNullException("folderName");
			}

			try {	
				handler.Refresh(null);
			} catch(Exception except) {
				throw PrepareException(except, handler.MainFile);
			}
			
			m_handler = handler;
			m_fullName = folderName;
			m_isRoot = (folderName.Length == 1);
		}
		
		#endregion
		
		#region Public properties.
		
		public int GroupID {
			get {
				try {
					// The token lives only for this one read. Each property access repeats the
					// lookup by m_fullName, so it sees the handler's current state.
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						return token.TarItemHandler.GroupID;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			} 
			set {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						token.TarItemHandler.GroupID = value;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			} 
		}
		
		public string GroupName {
			get {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						return token.TarItemHandler.GroupName;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			} 
			set {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						token.TarItemHandler.GroupName = value;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			} 
		}
		
		/// <summary>
		/// Read-only: the header type has no setter here.
		/// </summary>
		public HeaderType HeaderType {
			get {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						return token.TarItemHandler.HeaderType;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			}
		}

		public override AbstractFile HostFile {
			get {
				try {
					return m_handler.MainFile;
				} catch(Exception except) {
					throw PrepareException(except);
				}
			}
		}

		public Permission Permissions {
			get {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						return token.TarItemHandler.Permissions;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			} 
			set {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						token.TarItemHandler.Permissions = value;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			} 
		}
		
		public int UserID {
			get {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						return token.TarItemHandler.UserID;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			} 
			set {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						token.TarItemHandler.UserID = value;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			} 
		}
		
		public string UserName {
			get {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						return token.TarItemHandler.UserName;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			} 
			set {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						token.TarItemHandler.UserName = value;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			} 
		}
		
		#endregion
		
		#region Private/protected methods.
		
		/// <summary>
		/// The folder reports no attributes, no creation time and no last-access time. It reports
		/// the Directory attribute and DateTime.MinValue for the unsupported values, and setting
		/// any of them throws FileSystemNotSupportedException.
		/// </summary>
		protected override bool DoHasAttributes {
			get {
				return false;
			}
		}
		
		protected override FileAttributes DoAttributes {
			get {
				return FileAttributes.Directory;
			}
			set {
				throw new FileSystemNotSupportedException("A TarredFolder does not " +
				                           "support attributes.", this);
			}
		}

		protected override bool DoHasCreationDateTime {
			get {
				return false;
			}
		}
		
		protected override DateTime DoCreationDateTime {
			get {
				return DateTime.MinValue;
			}
			set {
				throw new FileSystemNotSupportedException("A TarredFolder does not " +
				                           "support a CreationDateTime.", this);
			}
		}

		protected override bool DoExists {
			get {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						return token.TarItemHandler.Exists;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			}
		}
		
		protected override string DoFullName {
			get {
				try {
					return m_fullName;
				} catch(Exception except) {
					throw PrepareException(except);
				}
			}
		}

		protected override bool DoHasLastAccessDateTime {
			get {
				return false;
			}
		}

		protected override DateTime DoLastAccessDateTime {
			get {
				return DateTime.MinValue;
			}
			set {
				throw new FileSystemNotSupportedException("A TarredFolder does not " +
				                           "support a LastAccessDateTime.", this);
			}
		}

		protected override DateTime DoLastWriteDateTime {
			get {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						return token.TarItemHandler.LastModifiedDateTime;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			} 
			set {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						token.TarItemHandler.LastModifiedDateTime = value;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			} 
		}

		/// <summary>
		/// The trailing separator is trimmed first so GetFileName returns the last segment:
		/// "\docs\sub\" gives "sub".
		/// </summary>
		protected override string DoName {
			get {
				try {
					return StringCheck.ReplaceNull(
							Path.GetFileName(m_fullName.TrimEnd(Path.DirectorySeparatorChar)));
				} catch(Exception except) {
					throw PrepareException(except);
				}
			}
			set {
				try {
					using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
						// With parent "\docs\" and value "new" the target is "\docs\new\".
						// m_fullName changes only after RenameTo returns, so a failed rename keeps
						// the old name.
						string dest = token.ItemHandler.ParentFullName + value + 
						              Path.DirectorySeparatorChar;
						token.ItemHandler.RenameTo(dest);
						m_fullName = dest;
					}
				} catch(Exception except) {
					throw PrepareException(except);
				}
			}
		}

		protected override AbstractFolder DoParentFolder {
			get {
				try {
					string folderName = StorageItemHandler.GetParentFullName(m_fullName);
					// A one-character parent name is the root, which is represented by TarArchive
					// rather than TarredFolder.
					if(folderName.Length == 1) {
						return new TarArchive(m_handler);
					}
					return new TarredFolder(m_handler, folderName);
				} catch(Exception except) {
					throw PrepareException(except);
				}
			}
		}

		protected override AbstractFolder DoRootFolder {
			get {
				try {
					return new TarArchive(m_handler);
				} catch(Exception except) {
					throw PrepareException(except);
				}
			}
		}
		
		/// <summary>
		/// Unlike the public properties, this does not route errors through PrepareException. It
		/// supplies the sort key for TarredItemComparer.
		/// </summary>
		internal long StorageOffset {
			get {
				using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
					return token.TarItemHandler.StorageOffset;
				}
			}
		}
		
		protected override internal void BuildList (
				FileSystemEventsSession session, 
				FileSystemItem destination, 
				bool forward, 
				bool recursive, 
				bool includeFolders,
				Filter[] filters) {
			// Forward listings are sorted by archive offset, so items come out in the order they
			// are stored in the tar.
			if(forward) {
				session.AssignComparer(TarredItemComparer.DefaultComparer);
			}
			base.BuildList(session, destination, forward, recursive, includeFolders, filters);
		}

		protected override void DoApplyPropertiesFrom (
				FileSystemEventsSession session, 
				FileSystemItem sourceItem) {

			// Only the last-write time is copied, and only when the source has a real value. A
			// not-supported error is ignored so the rest of the copy can go on.
			if(sourceItem.HasLastWriteDateTime &&
		       sourceItem.LastWriteDateTime != DateTime.MinValue) {
				try {
					this.LastWriteDateTime = sourceItem.LastWriteDateTime;
				} catch(FileSystemNotSupportedException) {
				}
			}
		}

		protected override void DoApplyPropertiesTo (
				FileSystemEventsSession session, 
				FileSystemItem targetItem) {
		}

		/// <summary>
		/// Refuses to create an item that already exists, and treats a missing parent as an
		/// internal error rather than creating it.
		/// </summary>
		protected override internal void DoCreate (FileSystemEventsSession session) {
			try {
				using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
					if(token.ItemHandler.Exists) {
						throw new ItemAlreadyExistsException(this);
					}
				
					if(!this.ParentFolder.Exists) {
						throw new FileSystemInternalException("An unexpected " +
						                                      "attempt was made to create " +
				        	                              "an item in a folder that does not " +
				        	                              "exist.", this);
					}

					token.ItemHandler.Create();
				}
			} catch(Exception except) {
				throw PrepareException(except);
			}
		}

		protected override internal void DoDelete (FileSystemEventsSession session) {
			try {
				using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
					if(!token.ItemHandler.Exists) {
						throw new ItemDoesNotExistException(this);
					}

					token.TarItemHandler.Delete();
				}
			} catch(Exception except) {
				throw PrepareException(except);
			}
		}

		/// <summary>
		/// Each child handler is wrapped by kind: folders become TarredFolder and everything else
		/// becomes TarredFile, all sharing this folder's handler.
		/// </summary>
		protected override FileSystemItem[] DoGetChildItems (FileSystemEventsSession session) {
			try {
				using(TarStorageItemHandlerToken token = m_handler.GetItemToken(m_fullName)) {
					ArrayList handlers = new ArrayList();
					token.TarItemHandler.GetChildItems(handlers, true);

					ArrayList items = new ArrayList(handlers.Count);
					foreach(TarStorageItemHandler handler in handlers) {
						if(handler.IsFolder) {
							items.Add(new TarredFolder(m_handler, handler.FullName));
						} else {
							items.Add(new TarredFile(m_handler, handler.FullName));
						}
					}
					return (FileSystemItem[])(items.ToArray(typeof(FileSystemItem)));
				}
			} catch(Exception except) {
				throw PrepareException(except);
			}
		}

		protected override AbstractFile DoGetFile (
					FileSystemEventsSession session, 
					string fileName) {
			try {
				// m_fullName already ends with a separator, so "\docs\" + "a.txt" gives
				// "\docs\a.txt".
				return new TarredFile(m_handler, m_fullName + fileName);
			} catch(Exception except) {
				throw PrepareException(except);
			}
		}

		protected override AbstractFolder DoGetFolder (
					FileSystemEventsSession session, 
					string folderName) {
			try {
				string fullName;
				// An empty folder name returns a folder for this same path.
				if(folderName.Length == 0) {
					fullName = m_fullName;
				} else {
					fullName = m_fullName + folderName + Path.DirectorySeparatorChar;
				}
				return new TarredFolder(m_handler, fullName);
			} catch(Exception except) {
				throw PrepareException(except);
			}
		}

		protected override void DoRefresh (FileSystemEventsSession session) {
			try {
				m_handler.Refresh(session);
			} catch(Exception except) {
				throw PrepareException(except);
			}
		}

		protected override bool IsPathRooted (string path) {
			return false;
		}

		/// <summary>
		/// Equal only when both use the same handler instance and the full names match exactly,
		/// character for character.
		/// </summary>
		public override bool IsSameAs (FileSystemItem target) {
			if(target == null) {
				return false;
			}
			TarredFolder otherAsFolder = target as TarredFolder;
			if(otherAsFolder == null) {
				return false;
			}
			return (m_handler == otherAsFolder.m_handler && 
			        m_fullName == otherAsFolder.m_fullName);
		}

		protected override FileSystemItem ListCopyTo (
				FileSystemEventsSession session, 
				bool replaceExistingFiles) {
			// Holds a reference on the handler for the whole copy. The finally block releases it
			// even if the copy throws.
			m_handler.AddReference();
			try {
				return base.ListCopyTo(session, replaceExistingFiles);
			} finally {
				m_handler.ReleaseReference();
			}
		}
		
		/// <summary>
		/// Used in the constructors, where the error concerns the archive file rather than this
		/// folder. Existing file-system exceptions keep their item if they have one; otherwise it
		/// is set to the archive. NotSupportedException is wrapped as not-supported, public
		/// exceptions pass through unchanged, and anything else becomes an internal exception.
		/// </summary>
		private Exception PrepareException (Exception except, AbstractFile tarFile) {
			
			FileSystemException fsException = except as FileSystemException;
			if(fsException != null) {
				if(fsException.Item == null) {
					fsException.Item = tarFile;
				}
				return fsException;
			}

			if(except is NotSupportedException) {
				return new FileSystemNotSupportedException(tarFile, except);
			}

			if(ExceptionFilter.IsPublicException(except)) {
				return except;
			}

			return new FileSystemInternalException(tarFile, except);
		}

		/// <summary>
		/// Same rules as the overload above, but the folder itself is the item attached to the
		/// error.
		/// </summary>
		private Exception PrepareException (Exception except) {
			
			FileSystemException fsException = except as FileSystemException;
			if(fsException != null) {
				if(fsException.Item == null) {
					fsException.Item = this;
				}
				return fsException;
			}
			
			if(except is NotSupportedException) {
				return new FileSystemNotSupportedException(this, except);
			}

			if(ExceptionFilter.IsPublicException(except)) {
				return except;
			}

			return new FileSystemInternalException(this, except);
		}

		#endregion
		
		#region Internal properties.

		internal TarStorageHandler TarHandler {
			get {
				return m_handler;
			}
		}
		
		#endregion
	}

	#endregion
	
	#region Private classes.
	
	/// <summary>
	/// Orders ItemPair entries by the StorageOffset of their current item, which must be a
	/// TarredFile or TarredFolder. Any other type throws.
	/// </summary>
	internal class TarredItemComparer : IComparer {
		
		private TarredItemComparer () {
		}
		
		public static IComparer DefaultComparer = new TarredItemComparer();

		public int Compare (object x, object y) {
			
			ItemPair pair1 = x as ItemPair;
			ItemPair pair2 = y as ItemPair;
			
			if(pair1 == null || pair2 == null) {
				throw new FileSystemInternalException("Invalid parameter types for " +
				                                      "IComparer implementation.");
			}
			
			long pos1 = 0; ;
			if(pair1.current as TarredFile != null) {
				pos1 = ((TarredFile)(pair1.current)).StorageOffset;
			} else {
				TarredFolder tarFolder = pair1.current as TarredFolder;
				if(tarFolder == null) {
					throw new FileSystemInternalException("Invalid parameter types for " +
					                                      "IComparer implementation.");
				}
				pos1 = tarFolder.StorageOffset;
			}
				
			long pos2 = 0; ;
			if(pair2.current as TarredFile != null) {
				pos2 = ((TarredFile)(pair2.current)).StorageOffset;
			} else {
				TarredFolder tarFolder = pair2.current as TarredFolder;
				if(tarFolder == null) {
					throw new FileSystemInternalException("Invalid parameter types for " +
					                                      "IComparer implementation.");
				}
				pos2 = tarFolder.StorageOffset;
			}

			// Offsets 512 and 1024 give a negative result, so the item stored earlier sorts first.
			return pos1.CompareTo(pos2);
		}
	}
	
	#endregion
}
