/*
 * Wraps an existing archive file so that new content can be written while the current file stays
 * readable. Attributes, timestamps, name, size, existence, refresh, create, delete and reads are
 * all forwarded to the wrapped file, and the forwarded operations run inside a sub-operation on
 * the session's events. A write goes to a separate file: either a new file created under the
 * original name after the wrapped file is renamed with a ".original" suffix, or a temporary file
 * in the alternate working folder. Closing the write stream commits that file over the wrapped
 * one, and a failed open reverts the rename. The write state is shared between the open and
 * release paths under m_lock.
 */
using System;
using System.IO;
using WelmeVio.Data;
using WelmeVio.Data.FileSystem;
using System.Reflection;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Utils.Storage
{
	/// <summary>
	/// A file within an IArchive that provides temporary editable and appendable access to a path within that archive.
	/// </summary>

	/// <remarks>
	/// <para>The rational behind this class is that while making changes to an archive we probably still want to be able to refer to items added
	/// by these changes. Making those changes in a way that doesn't destroy the utility of the existing archive is the job of the ArchiveCommitCreator.
	/// This class facilitates that, by allowed an archive to act as if it has its current state, but also managing the currently pending changes.</para>
	/// </remarks>
	class CommitFile : AbstractFile
	{
		/// <summary>
		/// The file whose current state this wrapper exposes and that a committed write finally
		/// replaces.
		/// </summary>
		private AbstractFile m_matchingFile;
		/// <summary>
		/// Supplies the temporary file when the write cannot be placed beside the wrapped file.
		/// </summary>
		private AbstractFolder m_alternateWorkingFolder;
		/// <summary>
		/// The file currently receiving written data, or null while no write is open.
		/// </summary>
		private AbstractFile m_writingFile;
		/// <summary>
		/// Count of open write references; the write is committed or discarded when it falls back
		/// to zero.
		/// </summary>
		private int m_writingRef;
		/// <summary>
		/// True when m_writingFile sits in the wrapped file's folder under its original name, which
		/// changes how a commit or discard finishes.
		/// </summary>
		private bool m_sameParent;
		private IBatchUpdateable m_batchUpdateable;

		public CommitFile(AbstractFile matchingFile)
			: this(matchingFile, null)
		{
		}

		public CommitFile(AbstractFile matchingFile, AbstractFolder alternateWorkingFolder)
		{
			if (matchingFile == null)
			{
				throw new ArgumentNullException("matchingFile");
			}

			m_matchingFile = matchingFile;
			m_alternateWorkingFolder = alternateWorkingFolder;

			try
			{
				// Reads the non-public BatchUpdateable property of the wrapped file's runtime
				// type; if that type has no such property, GetProperty yields null and the
				// resulting exception is swallowed below.
				MethodInfo getBatchUpdateable = matchingFile.GetType().GetProperty("BatchUpdateable", BindingFlags.NonPublic | BindingFlags.Instance).GetGetMethod(true);

				if (getBatchUpdateable != null)
				{
					m_batchUpdateable = getBatchUpdateable.Invoke(matchingFile, null) as IBatchUpdateable;
				}
			}
			catch
			{
				// Skip reflection errors.
			}

			if (m_batchUpdateable == null)
			{
				// Falls back to the archive's root folder when reflection found nothing usable.
				m_batchUpdateable = matchingFile.RootFolder as IBatchUpdateable;
			}
		}

		protected override IBatchUpdateable BatchUpdateable
		{
			get
			{
				return m_batchUpdateable;
			}
		}

		protected override bool DoHasAttributes
		{
			get
			{
				return m_matchingFile.HasAttributes;
			}
		}

		protected override FileAttributes DoAttributes
		{
			get
			{
				return m_matchingFile.Attributes;
			}

			set
			{
				m_matchingFile.Attributes = value;
			}
		}

		protected override bool DoHasLastWriteDateTime
		{
			get
			{
				return m_matchingFile.HasLastWriteDateTime;
			}
		}

		protected override DateTime DoLastWriteDateTime
		{
			get
			{
				return m_matchingFile.LastWriteDateTime;
			}

			set
			{
				m_matchingFile.LastWriteDateTime = value;
			}
		}

		protected override bool DoHasLastAccessDateTime
		{
			get
			{
				return m_matchingFile.HasLastAccessDateTime;
			}
		}

		protected override DateTime DoLastAccessDateTime
		{
			get
			{
				return m_matchingFile.LastAccessDateTime;
			}

			set
			{
				m_matchingFile.LastAccessDateTime = value;
			}
		}

		protected override bool DoHasCreationDateTime
		{
			get
			{
				return m_matchingFile.HasCreationDateTime;
			}
		}

		protected override DateTime DoCreationDateTime
		{
			get
			{
				return m_matchingFile.CreationDateTime;
			}

			set
			{
				m_matchingFile.CreationDateTime = value;
			}
		}

		protected override bool DoExists
		{
			get
			{
				return m_matchingFile.Exists;
			}
		}

		protected override string DoFullName
		{
			get
			{
				return m_matchingFile.FullName;
			}
		}

		protected override string DoName
		{
			get
			{
				return m_matchingFile.Name;
			}

			set
			{
				m_matchingFile.Name = value;
			}
		}

		protected override AbstractFolder DoParentFolder
		{
			get
			{
				return m_matchingFile.ParentFolder;
			}
		}

		protected override AbstractFolder DoRootFolder
		{
			get
			{
				return m_matchingFile.RootFolder;
			}
		}

		protected override long DoSize
		{
			get
			{
				return m_matchingFile.Size;
			}
		}

		protected override void DoRefresh(FileSystemEventsSession session)
		{
			session.Events.BeginSubOperation();
			try
			{
				m_matchingFile.Refresh(session.Events, session.UserData);
			}
			finally
			{
				session.Events.EndSubOperation();
			}
		}

		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			session.Events.BeginSubOperation();
			try
			{
				m_matchingFile.Create(session.Events, session.UserData);
			}
			finally
			{
				session.Events.EndSubOperation();
			}
		}

		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			session.Events.BeginSubOperation();
			try
			{
				m_matchingFile.Delete(session.Events, session.UserData);
			}
			finally
			{
				session.Events.EndSubOperation();
			}
		}

		public override bool IsSameAs(FileSystemItem target)
		{
			// Delegates the comparison to the target, asking it whether it matches the wrapped
			// file rather than this wrapper.
			MethodInfo isSameAs = target.GetType().GetMethod("IsSameAs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

			if (isSameAs == null)
			{
				return false;
			}

			return (bool)isSameAs.Invoke(target, new Object[] { m_matchingFile });
		}

		protected override bool IsPathRooted(string path)
		{
			// Forwards to the wrapped type's non-public IsPathRooted, and treats the path as not
			// rooted when that type has none.
			MethodInfo isPathRooted = m_matchingFile.GetType().GetMethod("IsPathRooted", BindingFlags.NonPublic | BindingFlags.Instance);

			if (isPathRooted == null)
			{
				return false;
			}

			return (bool)isPathRooted.Invoke(m_matchingFile, new Object[] { path });
		}

		protected override Stream DoOpenRead(FileSystemEventsSession session, FileShare share)
		{
			try
			{
				session.Events.BeginSubOperation();
				return m_matchingFile.OpenRead(session.Events, session.UserData, share);
			}
			finally
			{
				session.Events.EndSubOperation();
			}
		}

		protected override Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share)
		{
			// Only a full overwrite is supported, because the new content is built in a separate
			// file that then replaces the original.
			if (!overwrite)
			{
				throw new FileSystemNotSupportedException("Cannot open a CommitFile for appending.", null);
			}

			if ((share & FileShare.Write) == FileShare.Write)
			{
				throw new FileSystemNotSupportedException("Cannot open a CommitFile more than once for writing.", null);
			}

			// Takes the write reference first so that a failure while wrapping the stream can
			// release it again.
			Stream rawStream = AddWriteReference();

			try
			{
				NotifyStream stream = new NotifyStream(rawStream, null);

				// Closing the returned stream is what commits the written data.
				stream.ClosingStream += this.NotifyStream_ClosingWriteStream;

				return stream;
			}
			catch
			{
				rawStream.Close();
				// Releases without committing, so the partial file is discarded and any rename is
				// undone.
				ReleaseWriteReference(false);

				throw;
			}
		}

		private object m_lock = new object();
		private string m_originalName = String.Empty;

		private Stream AddWriteReference()
		{
			lock (m_lock)
			{
				// Incremented before any work so that the catch below can always balance it by
				// releasing.
				m_writingRef++;

				try
				{
					// Open the file for write ...
					if (m_writingFile == null)
					{
						// The beside-the-original path is tried only when the wrapped file has no
						// host file.
						if (m_matchingFile.HostFile == null)
						{
							m_originalName = m_matchingFile.Name;

							// For example "data.bin" becomes "data.bin.original", which frees the
							// name "data.bin" for the new file while the old content stays
							// readable.
							m_matchingFile.Name += ".original";

							m_writingFile = m_matchingFile.ParentFolder.GetFile(m_originalName);
							m_sameParent = true;

							if (m_writingFile.Exists)
							{
								AbstractFile existingFile = m_writingFile;
								m_writingFile = null;
								m_sameParent = false;
								m_matchingFile.Name = m_originalName;
								m_originalName = String.Empty;
								// Undoes the rename before throwing, so an existing file under the
								// original name is left untouched.
								throw new ItemAlreadyExistsException("The output file already exists.", existingFile);
							}

							try
							{
								return m_writingFile.CreateWrite(FileShare.None);
							}
							catch
							{
								if (m_writingFile.Exists)
								{
									m_writingFile.Delete();
								}

								// Creation failed, so the rename is undone and control falls
								// through to the temporary-file path.
								m_matchingFile.Name = m_originalName;
								m_originalName = String.Empty;

								m_writingFile = null;
								m_sameParent = false;
							}
						}

						if (m_writingFile == null)
						{
							m_writingFile = m_alternateWorkingFolder.CreateTempFile();
							return m_writingFile.OpenWrite(true, FileShare.None);
						}
					}

					// Reached only when m_writingFile was already set, meaning a second concurrent
					// writer.
					throw new FileSystemInternalException("A CommitFile cannot be open for writing more than once.", this);
				}
				catch
				{
					ReleaseWriteReference(false);
					throw;
				}
			}
		}

		private void ReleaseWriteReference(bool commit)
		{
			lock (m_lock)
			{
				// Only the last reference to be released finishes the write.
				if (--m_writingRef == 0)
				{
					try
					{
						if (m_writingFile != null)
						{
							if (commit)
							{
								if (m_sameParent)
								{
									// We can't just rename the file; we'll need to delete it first ...
									try
									{
										if (m_matchingFile.Exists)
										{
											m_matchingFile.Delete();
										}

										// Gives the wrapped file object the new file's name, so it
										// now refers to the committed content; for example
										// "data.bin.original" is deleted and the object is renamed
										// to "data.bin".
										m_matchingFile.Name = m_writingFile.Name;

										return;
									}
									catch (Exception e)
									{
										// The counter and m_writingFile are still reset by the
										// finally block.
										throw new FileSystemIOException("The changes could not be committed over the original file.", m_writingFile, e);
									}
								}

								try {
									// Temporary-file case: the written file is moved over the
									// wrapped file, replacing it.
									m_writingFile.MoveTo(m_matchingFile, true);
									return;
								}
								catch(Exception e) {
									FileSystemException fsex = e as FileSystemException;

									try {
										m_writingFile.Delete();
									}
									catch {
										// We're already throwing, This is more detail about the original throw.
										if((fsex != null) && (fsex.Item == m_writingFile)) {
											throw new FileSystemIOException("Though the changes may have been committed, the temporary file could not be deleted.", m_writingFile, e);
										}
									}

									throw new FileSystemIOException("The temporary file could not be copied over its destination file.", m_writingFile, e);
								}
							}

							try
							{
								// Discard path: the written file is removed, and a same-folder
								// write also restores the original name.
								m_writingFile.Delete();

								if (m_sameParent)
								{
									m_matchingFile.Name = m_originalName;
									m_originalName = String.Empty;
								}

								return;
							}
							catch (Exception e)
							{
								// For a temporary file there is no rename to undo, so the plain
								// message applies; for a same-folder write it becomes true only if
								// both renames below succeed.
								bool throwRevertException = !m_sameParent;

								try
								{
									if (m_sameParent)
									{
										// The undeletable new file is moved aside with
										// ".discarded" so the original name is free again.
										m_writingFile.Name = m_writingFile.Name + ".discarded";
										m_matchingFile.Name = m_originalName;
										throwRevertException = true;
									}
								}
								catch
								{
									// Skip secondary exceptions. The primary exception has already been captured.
								}

								if (throwRevertException) // If we failed to do this, make sure we report it clearly.
								{
									throw new FileSystemIOException("Could not delete the temporary file while reverting changes.", m_writingFile, e);
								}
								else
								{
									throw new FileSystemIOException("Could not delete the temporary file while reverting changes. The original file could not be renamed to its original name.", m_writingFile, e);
								}
							}
						}
					}
					finally
					{
						// Runs on every exit path, including returns and throws, so the next write
						// starts fresh.
						m_writingFile = null;
					}
				}
			}
		}

		private void NotifyStream_ClosingWriteStream(object sender, NotifyStreamArgs args)
		{
			// Closing the write stream commits the written data.
			ReleaseWriteReference(true);
		}
	}
}
