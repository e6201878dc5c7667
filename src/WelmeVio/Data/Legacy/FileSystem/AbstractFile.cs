using System;
using System.IO;

namespace WelmeVio.Data.Legacy.FileSystem
{
	/// <summary>
	/// Base of the files of every file system: it opens, sizes and copies the file through the
	/// Do members its file system overrides.
	/// </summary>
	public abstract class AbstractFile : FileSystemItem
	{
		private const int CopyBufferSize = 65536;

		protected AbstractFile()
		{
		}

		#region Do members

		protected abstract long DoSize { get; }

		protected abstract Stream DoOpenRead(FileSystemEventsSession session, FileShare share);

		protected abstract Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share);

		/// <summary>
		/// Creates the file and opens it for writing.
		/// </summary>
		protected virtual Stream DoCreateWrite(FileSystemEventsSession session, FileShare share)
		{
			DoCreate(session);
			return DoOpenWrite(session, true, share);
		}

		#endregion

		public long Size
		{
			get { return DoSize; }
		}

		/// <summary>
		/// Gets the file's extension, with its dot.
		/// </summary>
		public string Extension
		{
			get { return Path.GetExtension(this.Name); }
		}

		#region OpenRead

		public Stream OpenRead()
		{
			return OpenRead(null, null, FileShare.Read);
		}

		public virtual Stream OpenRead(FileShare share)
		{
			return OpenRead(null, null, share);
		}

		public Stream OpenRead(FileSystemEvents events, object userData)
		{
			return OpenRead(events, userData, FileShare.Read);
		}

		public virtual Stream OpenRead(FileSystemEvents events, object userData, FileShare share)
		{
			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				return DoOpenRead(session, share);
			}
		}

		#endregion

		#region OpenWrite

		public Stream OpenWrite(bool overwrite)
		{
			return OpenWrite(null, null, overwrite, FileShare.None);
		}

		public virtual Stream OpenWrite(bool overwrite, FileShare share)
		{
			return OpenWrite(null, null, overwrite, share);
		}

		public Stream OpenWrite(FileSystemEvents events, object userData, bool overwrite)
		{
			return OpenWrite(events, userData, overwrite, FileShare.None);
		}

		/// <summary>
		/// Opens the file for writing, creating it (and its folders) when it does not exist.
		/// </summary>
		public virtual Stream OpenWrite(FileSystemEvents events, object userData, bool overwrite, FileShare share)
		{
			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				if (DoExists)
					return DoOpenWrite(session, overwrite, share);

				AbstractFolder parent = this.ParentFolder;
				if (parent != null && !parent.Exists)
					parent.Create(events, userData);

				return DoCreateWrite(session, share);
			}
		}

		#endregion

		#region CreateWrite

		/// <summary>
		/// Creates the file (and its folders) and opens it for writing.
		/// </summary>
		public Stream CreateWrite()
		{
			return CreateWrite(FileShare.None);
		}

		public Stream CreateWrite(FileShare share)
		{
			return CreateWrite(null, null, share);
		}

		public Stream CreateWrite(FileSystemEvents events, object userData, FileShare share)
		{
			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				if (DoExists)
					throw new ItemAlreadyExistsException(this);

				AbstractFolder parent = this.ParentFolder;
				if (parent != null && !parent.Exists)
					parent.Create(events, userData);

				return DoCreateWrite(session, share);
			}
		}

		#endregion

		#region Copy

		/// <summary>
		/// Moves this file over the target file: copied, then deleted here.
		/// </summary>
		public AbstractFile MoveTo(AbstractFile destinationFile, bool replaceExistingFile)
		{
			AbstractFile copy = CopyTo(destinationFile, replaceExistingFile);
			Delete();
			return copy;
		}

		/// <summary>
		/// Copies the file into the target file, replacing it only when asked.
		/// </summary>
		public AbstractFile CopyTo(AbstractFile destinationFile, bool replaceExistingFile)
		{
			return CopyTo(null, null, destinationFile, replaceExistingFile);
		}

		public AbstractFile CopyTo(FileSystemEvents events, object userData, AbstractFile destinationFile, bool replaceExistingFile)
		{
			if (destinationFile == null)
				throw new ArgumentNullException("destinationFile");

			using (FileSystemEventsSession session = CreateSession(events, userData))
			{
				session.InitializeProgression(1, DoSize);
				session.OnItemProgression(this, destinationFile);
				CopyFileTo(session, destinationFile, replaceExistingFile);
				return destinationFile;
			}
		}

		/// <summary>
		/// Copies this file to the target file. An existing target is replaced only when
		/// replaceExistingFile is true. The properties are applied once before the data, for file
		/// systems that store the size ahead of the data (tar), and again after it, since writing
		/// changes the dates.
		/// </summary>
		internal void CopyFileTo(FileSystemEventsSession session, AbstractFile targetFile, bool replaceExistingFile)
		{
			if (targetFile.Exists)
			{
				if (!replaceExistingFile)
					throw new ItemAlreadyExistsException(targetFile);
			}
			else
			{
				AbstractFolder parent = targetFile.ParentFolder;
				if (parent != null && !parent.Exists)
					parent.Create(session.Events, session.UserData);

				targetFile.DoCreate(session);
			}

			long size = DoSize;
			session.BeginFile(size);

			session.ApplyingBeforeData = true;
			try
			{
				DoApplyPropertiesTo(session, targetFile);
			}
			finally
			{
				session.ApplyingBeforeData = false;
			}

			using (Stream source = DoOpenRead(session, FileShare.Read))
			using (Stream target = targetFile.DoOpenWrite(session, true, FileShare.None))
			{
				byte[] buffer = new byte[CopyBufferSize];
				int read;

				if (size == 0)
					session.OnByteProgression(this, targetFile, 0);

				while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
				{
					session.CheckAbort();
					target.Write(buffer, 0, read);
					session.OnByteProgression(this, targetFile, read);
				}
			}

			DoApplyPropertiesTo(session, targetFile);
		}

		#endregion
	}
}
