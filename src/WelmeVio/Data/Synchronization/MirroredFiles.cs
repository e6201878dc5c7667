/*
 * Presents a list of files as one writable file, so a single create, delete, write or property
 * change reaches each AbstractFile in the list. Each write-side member walks Files from last to
 * first, skips entries of other types, and forwards the call with the events and user data taken
 * from the session. DoOpenWrite gathers one stream per file into a MirroredStreams built from the
 * Session field. Read-side members give empty answers: no read stream, size zero, null names and
 * default dates, with a shared inert folder as parent and root.
 */
using System;
using System.IO;
using System.Collections;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	internal class MirroredFiles: AbstractFile
	{
		/// <summary>
		/// DoOpenWrite passes this field to MirroredStreams instead of its session argument, so set
		/// it before opening for write.
		/// </summary>
		public SynchronizationEventsSession Session;
		/// <summary>
		/// Entries may be any objects; the members below cast each one and skip nulls and entries
		/// of the wrong type.
		/// </summary>
		public IList Files;
		public Int32 Checksum;

		public MirroredFiles()
		{
			this.Files = new ArrayList();
		}

		/// <summary>
		/// The array itself becomes the IList, and arrays are fixed-size, so Files.Add on such an
		/// instance throws NotSupportedException.
		/// </summary>
		public MirroredFiles(FileSystemItem[] files)
		{
			this.Files = files;
		}

		public MirroredFiles(IList files)
		{
			this.Files = files;
		}

		/// <summary>
		/// One instance is shared by every MirroredFiles as both parent and root; it reports that
		/// it exists but returns null for its name, path, children and own parent.
		/// </summary>
		private static DummyFolder FakeFolder = new DummyFolder();
		private class DummyFolder: AbstractFolder
		{
			protected override bool DoExists { get { return true; } }
			
			protected override void DoApplyPropertiesFrom(FileSystemEventsSession session, FileSystemItem sourceItem) {}
			protected override AbstractFile DoGetFile(FileSystemEventsSession session, string fileName) { return null; }
			protected override AbstractFolder DoGetFolder(FileSystemEventsSession session, string folderName) { return null; }
			protected override FileSystemItem[] DoGetChildItems (FileSystemEventsSession session) { return null; }

			protected internal override void DoCreate(FileSystemEventsSession session) {}

			protected internal override void DoDelete(FileSystemEventsSession session) {}

			public override Boolean IsSameAs(FileSystemItem target) { return false; }

			protected override void DoRefresh(FileSystemEventsSession session) {}

			protected override Boolean IsPathRooted(String path) { return false; }

			protected override String DoName { get { return null; } set {} }
			protected override String DoFullName { get { return null; } }
			protected override FileAttributes DoAttributes { get { return 0; } set {} }
			protected override DateTime DoCreationDateTime { get { return new DateTime(); } set {} }
			protected override DateTime DoLastWriteDateTime { get { return new DateTime(); } set {} }
			protected override DateTime DoLastAccessDateTime { get { return new DateTime(); } set {} }

			protected override AbstractFolder DoParentFolder { get { return null; } }
			protected override AbstractFolder DoRootFolder { get { return null; } }
		}

		protected override AbstractFolder DoParentFolder { get { return FakeFolder; } }
		protected override AbstractFolder DoRootFolder { get { return FakeFolder; } }
		/// <summary>
		/// True when at least one FileSystemItem in Files exists, so a list holding one missing
		/// file and one existing file gives true, and an empty list gives false.
		/// </summary>
		protected override Boolean DoExists { get {
			for (Int32 i = Files.Count - 1; i >= 0; i--)
			{
				FileSystemItem file = Files[i] as FileSystemItem;
				if (file != null && file.Exists)
					// This must return true even if the destination folder doesn't exist
					return true;
			}
			return false; } }

		protected override void DoApplyPropertiesFrom(FileSystemEventsSession session, FileSystemItem sourceItem) {}

		protected override Stream DoOpenWrite(FileSystemEventsSession session, Boolean overwrite, FileShare share)
		{
			FileSystemEvents events = session.Events;
			Object userData = session.UserData;
			// Streams are added in reverse list order, so for Files [A, B] the mirror holds B's
			// stream first and then A's.
			MirroredStreams mirror = new MirroredStreams(Session);
			for (int i = Files.Count - 1; i >= 0; i--)
			{
				AbstractFile file = Files[i] as AbstractFile;
				if (file != null)
				{
					Stream stream;
					// Existing files are opened with the given overwrite flag, and missing ones
					// are created, so a partly present set still gets one stream per file.
					if (file.Exists)
						// OPEN the stream
						stream = file.OpenWrite(events, userData, overwrite, share);
					else
						// CREATE the stream
						stream = file.CreateWrite(events, userData, share);
					mirror.Streams.Add(stream);
				}
			}
			return mirror;
		}

		/// <summary>
		/// Reads are not mirrored, so callers get null instead of a stream.
		/// </summary>
		protected override Stream DoOpenRead(FileSystemEventsSession session, FileShare share)
		{
			return null;
		}

		protected override long DoSize { get { return 0; } }
		protected override void DoRefresh(FileSystemEventsSession session) {}
		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			FileSystemEvents events = session.Events;
			Object userData = session.UserData;
			for (int i = Files.Count - 1; i >= 0; i--)
			{
				AbstractFile file = Files[i] as AbstractFile;
				if (file != null)
					file.Create(events, userData);
			}
		}
		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			FileSystemEvents events = session.Events;
			Object userData = session.UserData;
			for (int i = Files.Count - 1; i >= 0; i--)
			{
				AbstractFile file = Files[i] as AbstractFile;
				if (file != null)
					file.Delete(events, userData);
			}
		}
		/// <summary>
		/// Always false, so this group is never treated as the same item as any other.
		/// </summary>
		public override bool IsSameAs(FileSystemItem target) { return false; }

		protected override Boolean IsPathRooted(String path) { return false; }

		/// <summary>
		/// Unlike the other setters, this one throws NotSupportedException instead of forwarding
		/// the value to the files.
		/// </summary>
		protected override String DoName { get { return null; } set { throw new NotSupportedException(); } }
		protected override String DoFullName { get { return null; } }
		/// <summary>
		/// Getters return 0 or a default DateTime, while setters push the value to each
		/// AbstractFile, so reading a property right after setting it does not return what was
		/// written.
		/// </summary>
		protected override FileAttributes DoAttributes { get { return 0; } set
			{
				for (int i = Files.Count - 1; i >= 0; i--)
				{
					AbstractFile file = Files[i] as AbstractFile;
					if (file != null)
						file.Attributes = value;
				}
			} }
		protected override DateTime DoCreationDateTime { get { return new DateTime(); } set
			{
				for (int i = Files.Count - 1; i >= 0; i--)
				{
					AbstractFile file = Files[i] as AbstractFile;
					if (file != null)
						file.CreationDateTime = value;
				}
			} }
		protected override DateTime DoLastWriteDateTime { get { return new DateTime(); } set
			{
				for (int i = Files.Count - 1; i >= 0; i--)
				{
					AbstractFile file = Files[i] as AbstractFile;
					if (file != null)
						file.LastWriteDateTime = value;
				}
			} }
		protected override DateTime DoLastAccessDateTime { get { return new DateTime(); } set
			{
				for (int i = Files.Count - 1; i >= 0; i--)
				{
					AbstractFile file = Files[i] as AbstractFile;
					if (file != null)
						file.LastAccessDateTime = value;
				}
			} }
	}
}
