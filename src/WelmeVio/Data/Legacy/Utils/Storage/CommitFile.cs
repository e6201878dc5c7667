/*
 * Wraps a file so that writes go to a separate working file and replace the wrapped file only when
 * the write stream is closed. Attributes, dates, names, reads, creation and deletion are forwarded
 * straight to the wrapped file. Opening for write calls AddWriteReference, which picks the working
 * file under a lock and counts references. The returned stream raises a closing event that calls
 * ReleaseWriteReference(true) to commit, while failures call it with false to discard. The working
 * file is either created beside the wrapped one under its original name after the wrapped one is
 * renamed aside, or it is a temp file in the alternate working folder.
 */
using System;
using System.IO;
using System.Reflection;


using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Streams;

namespace WelmeVio.Data.Legacy.Utils.Storage
{
	internal class CommitFile : AbstractFile
	{
		// Fields
		private AbstractFile m_matchingFile;			// Matching file to commit to
		/// <summary>
		/// Used only when the working file cannot be created beside the wrapped file. The
		/// one-argument constructor leaves it null.
		/// </summary>
		private AbstractFolder m_alternateWorkingFolder;	// Folder to do the writing if not in the matching file folder
		private object m_lock = new Object();			// Writing lock

		private AbstractFile m_writingFile;				// Writing file
		/// <summary>
		/// The working file is committed or discarded only when this count drops back to zero.
		/// </summary>
		private int m_writingRef;						// Reference count for simultaneous write requests
		/// <summary>
		/// While writing beside the wrapped file, the wrapped file carries this name plus
		/// ".original".
		/// </summary>
		private string m_originalName = String.Empty;	// Original name (when writing in same folder as matching file)
		private bool m_sameParent;						// Whether the packed file is inside the same parent

		private IBatchUpdateable m_batchUpdateable;		// IBatchUpdateable

		// Ctor
		public CommitFile(AbstractFile matchingFile) : this(matchingFile, null) { }
		public CommitFile(AbstractFile matchingFile, AbstractFolder alternateWorkingFolder)
		{
			if (matchingFile == null) throw new ArgumentNullException("matchingFile");

			m_matchingFile = matchingFile;
			m_alternateWorkingFolder = alternateWorkingFolder;

			// Get batch updates from somewhere
			try
			{
				// Looks for a non-public BatchUpdateable property on the wrapped file's runtime
				// type. If the property is missing or reading it throws, the empty catch swallows
				// the error and the root folder is tried instead.
				MethodInfo bu = matchingFile.GetType().GetProperty("BatchUpdateable", BindingFlags.Instance | BindingFlags.NonPublic).GetGetMethod(true);
				if (bu != null)
				{
					m_batchUpdateable = bu.Invoke(matchingFile, null) as IBatchUpdateable;
				}
			}
			catch {}

			if (m_batchUpdateable == null)
			{
				m_batchUpdateable = matchingFile.RootFolder as IBatchUpdateable;
			}
		}

		// Implementation
		protected override IBatchUpdateable BatchUpdateable
		{
			get { return m_batchUpdateable; }
		}

		protected override bool DoHasAttributes
		{
			get { return m_matchingFile.HasAttributes; }
		}

		protected override FileAttributes DoAttributes
		{
			get { return m_matchingFile.Attributes; }
			set { m_matchingFile.Attributes = value; }
		}

		protected override bool DoHasLastWriteDateTime
		{
			get { return m_matchingFile.HasLastWriteDateTime; }
		}

		protected override DateTime DoLastWriteDateTime
		{
			get { return m_matchingFile.LastWriteDateTime; }
			set { m_matchingFile.LastWriteDateTime = value; }
		}

		protected override bool DoHasLastAccessDateTime
		{
			get { return m_matchingFile.HasLastAccessDateTime; }
		}

		protected override DateTime DoLastAccessDateTime
		{
			get { return m_matchingFile.LastAccessDateTime; }
			set { m_matchingFile.LastAccessDateTime = value; }
		}

		protected override bool DoHasCreationDateTime
		{
			get { return m_matchingFile.HasCreationDateTime; }
		}

		protected override DateTime DoCreationDateTime
		{
			get { return m_matchingFile.CreationDateTime; }
			set { m_matchingFile.CreationDateTime = value; }
		}

		protected override bool DoExists
		{
			get { return m_matchingFile.Exists; }
		}

		protected override string DoFullName
		{
			get { return m_matchingFile.FullName; }
		}

		protected override string DoName
		{
			get { return m_matchingFile.Name; }
			set { m_matchingFile.Name = value; }
		}

		protected override AbstractFolder DoParentFolder
		{
			get { return m_matchingFile.ParentFolder; }
		}

		protected override AbstractFolder DoRootFolder
		{
			get { return m_matchingFile.RootFolder; }
		}

		protected override long DoSize
		{
			get { return m_matchingFile.Size; }
		}

		protected override void DoRefresh(FileSystemEventsSession session)
		{
			// The forwarded call runs between BeginSubOperation and EndSubOperation, and the end
			// sits in finally so the two stay paired even when the call throws.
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

		protected override bool IsSameAs(FileSystemItem target)
		{
			// Calls the target's own non-public IsSameAs with the wrapped file, so the comparison
			// is made against the wrapped file rather than this wrapper. Returns false if the
			// target type has no such method.
			MethodInfo isf = target.GetType().GetMethod("IsSameAs", BindingFlags.Instance | BindingFlags.NonPublic);
			if (isf == null) return false;

			return (bool)isf.Invoke(target, new object[] { m_matchingFile });
		}

		protected override bool IsPathRooted(string path)
		{
			MethodInfo isf = m_matchingFile.GetType().GetMethod("IsPathRooted", BindingFlags.Instance | BindingFlags.NonPublic);
			if (isf == null) return false;

			return (bool)isf.Invoke(m_matchingFile, new object[] { path });
		}

		protected override Stream DoOpenRead(FileSystemEventsSession session, FileShare share)
		{
			try
			{
				// Reads come from the wrapped file, so content written but not yet committed is
				// not visible here.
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
			// Only overwriting opens that do not share write access are allowed, because one
			// working file holds a single complete new content.
			if (!overwrite)
			{
				// Cannot write multiple times if appending
				throw new FileSystemNotSupportedException("Cannot open a CommitFile for appending.", (FileSystemItem)null);
			}

			if ((share & FileShare.Write) == FileShare.Write)
			{
				// Cannot write multiple times
				throw new FileSystemNotSupportedException("Cannot open a CommitFile more than once for writing.", (FileSystemItem)null);
			}

			Stream strm = AddWriteReference();
			try
			{
				// Closing this stream is what triggers the commit. If wrapping fails, the raw
				// stream is closed and the reference is released without committing.
				NotifyStream nstrm = new NotifyStream(strm, null);
				nstrm.ClosingStream += new ClosingStreamEventHandler(NotifyStream_ClosingWriteStream);
				return nstrm;
			}
			catch
			{
				strm.Close();
				ReleaseWriteReference(false);
				throw;
			}
		}

		// Write
		private Stream AddWriteReference()
		{
			lock (m_lock)
			{
				// The count is raised before the checks so the catch below can always balance it
				// with ReleaseWriteReference(false).
				m_writingRef++;

				try
				{
					// When a working file already exists, meaning a second writer while the first
					// stream is still open, this block is skipped and the internal exception below
					// is thrown.
					if (m_writingFile == null)
					{
						// For "data.bin", the wrapped file becomes "data.bin.original" and a new
						// "data.bin" is created in the same folder to receive the new content.
						if (m_matchingFile.HostFile == null)
						{
							// Create a new temp file for writing (by creating an .original file inside the same folder)
							m_originalName = m_matchingFile.Name;
							m_matchingFile.Name += ".original";

							m_writingFile = m_matchingFile.ParentFolder.GetFile(m_originalName);
							m_sameParent = true;

							// If a file already holds the original name, the rename is undone and
							// that existing file is reported.
							if (m_writingFile.Exists)
							{
								AbstractFile existingFile = m_writingFile;
								m_writingFile = null;
								m_sameParent = false;
								m_matchingFile.Name = m_originalName;
								m_originalName = String.Empty;
								throw new ItemAlreadyExistsException("The output file already exists.", existingFile);
							}

							try
							{
								return m_writingFile.CreateWrite(FileShare.None);
							}
							catch
							{
								// If creating beside the wrapped file fails, the rename is undone
								// and the state cleared, so the code below falls back to a temp
								// file in the alternate working folder.
								if (m_writingFile.Exists) m_writingFile.Delete();
								m_matchingFile.Name = m_originalName;
								m_originalName = String.Empty;
								m_writingFile = null;
								m_sameParent = false;
							}
						}

						if (m_writingFile == null)
						{
							// Create a new temp file for writing, elsewhere
							m_writingFile = m_alternateWorkingFolder.CreateTempFile();

							return m_writingFile.OpenWrite(true, FileShare.None);
						}
					}
					
					// m_writingFile is already open
					throw new FileSystemInternalException("A CommitFile cannot be open for writing more than once.", this);
				}
				catch
				{
					// Undoes this call's increment. If an earlier writer is still open, the count
					// stays above zero and that writer's working file is left alone.
					ReleaseWriteReference(false);
					throw;
				}
			}
		}

		private void ReleaseWriteReference(bool commit)
		{
			lock (m_lock)
			{
				// Only the release that brings the count to zero acts on the working file.
				if (--m_writingRef == 0)
				{
					try
					{
						if (m_writingFile != null)
						{
							if (commit)
							{
								// Commit changes
								if (m_sameParent)
								{
									try
									{
										// In the same-folder case, the renamed-aside old content
										// is deleted and the wrapped file then takes the working
										// file's name, which is the original one. For example,
										// "data.bin.original" is removed and the wrapped file is
										// "data.bin" again.
										if (m_matchingFile.Exists)
										{
											// Delete matching file
											m_matchingFile.Delete();
										}

										// Rename the temp file back to our matching file's name
										m_matchingFile.Name = m_writingFile.Name;
									}
									catch (Exception e) { throw new FileSystemIOException("The changes could not be committed over the original file.", m_writingFile, e); }
								}
								else
								{
									// Otherwise the temp file is moved over the wrapped file,
									// overwriting it.
									try
									{
										// Move to a brand new file
										m_writingFile.MoveTo(m_matchingFile, true);
									}
									catch (Exception e)
									{
										FileSystemException fe = e as FileSystemException;

										try
										{
											// Try to delete the leftover temporary file on the working directory
											m_writingFile.Delete();
										}
										catch
										{
											// If deleting the leftover temp file also fails and
											// the move failure was reported against the temp file
											// itself, the error says the changes may already be
											// committed. Otherwise the copy failure is reported.
											if (fe != null && fe.Item == m_writingFile)
											{
												// Failing, warn that we couldn't
												throw new FileSystemIOException("Though the changes may have been committed, the temporary file could not be deleted.", m_writingFile, e);
											}
										}

										throw new FileSystemIOException("The temporary file could not be copied over its destination file.", m_writingFile, e);
									}
								}
							}
							else
							{
								// Discard changes
								try
								{
									m_writingFile.Delete();

									// After this, since no other files were modified, the original name can still remain.
									// This is the same idea behind "revert changes with no backup".
									if (m_sameParent)
									{
										m_matchingFile.Name = m_originalName;
										m_originalName = String.Empty;
									}
								}
								catch (Exception e)
								{
									// Outside the same folder there is no rename to undo, so a
									// failed deletion gets the simpler message.
									bool giveUp = !m_sameParent;
									
									try
									{
										// Renames the undeletable working file aside so the
										// wrapped file can get its original name back. If either
										// rename throws, giveUp stays false and the second message
										// reports that the name was not restored.
										if (m_sameParent)
										{
											// Rename the temp file to .discarded
											m_writingFile.Name = m_writingFile.Name + ".discarded";

											// At least give the file its name back
											m_matchingFile.Name = m_originalName;
											giveUp = true;
										}
									}
									catch {}

									if (giveUp)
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
					}
					finally
					{
						// Cleared even when committing or discarding throws, so a later
						// AddWriteReference starts with a new working file.
						m_writingFile = null;
					}
				}
			}
		}

		private void NotifyStream_ClosingWriteStream(object sender, NotifyStreamArgs args)
		{
			// Raised when the stream returned by DoOpenWrite closes, and commits the written
			// content.
			ReleaseWriteReference(true);
		}
	}
}
