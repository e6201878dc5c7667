using System;
using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>Represents an FTP command sequence that searches for remote files in a folder which match a given wildcard filter.</summary>
	internal class MatchRemoteFilesFtpCommandSequence : FtpCommandSequence
	{
		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="MatchRemoteFilesFtpCommandSequence" /> class.</summary>
		/// <param name="remoteFileMask">The wildcard filter to match remote files against.</param>
		/// <param name="localFolder">The local folder to create and store entries in.</param>
		/// <param name="recursive"><see langword="true" /> to recurse into sub-folders; otherwise, <see langword="false" />.</param>
		/// <param name="recreateFolderStructure"><see langword="true" /> to create local folders to mirror remote structure; otherwise, <see langword="false" />.</param>
		/// <param name="commandProvider">Provides factory services for commands.</param>
		/// <param name="parsers">The parsers used to recognise remote listings.</param>
		public MatchRemoteFilesFtpCommandSequence(string remoteFileMask, AbstractFolder localFolder, bool recursive, bool recreateFolderStructure, IProvideFtpCommands commandProvider, FtpListingParserList parsers) : this(remoteFileMask, localFolder, recursive, recreateFolderStructure, commandProvider, parsers, new System.Collections.Hashtable())
		{
		}

		/// <summary>Initializes a new instance of the <see cref="MatchRemoteFilesFtpCommandSequence" /> class.</summary>
		/// <param name="remoteFileMask">The wildcard filter to match remote files against.</param>
		/// <param name="localFolder">The local folder to create and store entries in.</param>
		/// <param name="recursive"><see langword="true" /> to recurse into sub-folders; otherwise, <see langword="false" />.</param>
		/// <param name="recreateFolderStructure"><see langword="true" /> to create local folders to mirror remote structure; otherwise, <see langword="false" />.</param>
		/// <param name="commandProvider">Provides factory services for commands.</param>
		/// <param name="parsers">The parsers used to recognise remote listings.</param>
		/// <param name="eventList">The event-handler storage collection.</param>
		private MatchRemoteFilesFtpCommandSequence(string remoteFileMask, AbstractFolder localFolder, bool recursive, bool recreateFolderStructure, IProvideFtpCommands commandProvider, FtpListingParserList parsers, System.Collections.Hashtable eventList) : base(new BaseFtpCommand[] {
			new CurrentFolderFtpCommand()
		})
		{
			// Every instance created for a sub-folder shares the one event table, so handlers
			// attached to the root also fire for files matched at any depth.
			if (remoteFileMask == null) throw new ArgumentNullException("remoteFileMask");
			if (localFolder == null) throw new ArgumentNullException("localFolder");
			if (commandProvider == null) throw new ArgumentNullException("commandProvider");
			if (parsers == null) throw new ArgumentNullException("parsers");
			if (eventList == null) throw new ArgumentNullException("eventList");

			m_remoteFileMask = remoteFileMask;
			m_localFolder = localFolder;
			m_recursive = recursive;
			m_recreateFolderStructure = recreateFolderStructure;
			m_commandProvider = commandProvider;
			m_parsers = parsers;
			m_eventList = eventList;
		}
		/// <summary>Initializes a new instance of the <see cref="MatchRemoteFilesFtpCommandSequence" /> class.</summary>
		/// <param name="template">The template used to create this instance.</param>
		protected MatchRemoteFilesFtpCommandSequence(MatchRemoteFilesFtpCommandSequence template) : base(new BaseFtpCommand[] {
			new CurrentFolderFtpCommand()
		})
		{
			m_commandProvider = template.m_commandProvider;
			m_localFolder = template.m_localFolder;
			m_parsers = template.m_parsers;
			m_recreateFolderStructure = template.m_recreateFolderStructure;
			m_recursive = template.m_recursive;
			m_remoteFileMask = template.m_remoteFileMask;
			m_eventList = template.m_eventList;
		}

		#endregion

		#region Implementation

		//Static event-key references
		private static object ChangingFolderEventKey = new object();
		/// <summary>
		/// These keys are static, so the same key finds the same handler slot in every instance
		/// that shares an event table.
		/// </summary>
		private static object RemoteFileMatchedEventKey = new object();
		private static object MultipleFileTransferErrorEventKey = new object();

		//Instance event-raising methods
		/// <summary>Raises the <see cref="ChangingFolder" /> event.</summary>
		/// <param name="folder">The folder the sequence intends to enter.</param>
		private void OnChangingFolder(string folder)
		{
			// The table holds null until a handler is added, and the type test treats that as
			// having no subscribers.
			if (m_eventList[ChangingFolderEventKey] is ChangingFolderEventHandler)
			{
				ChangingFolderEventArgs e = new ChangingFolderEventArgs(folder);
				(m_eventList[ChangingFolderEventKey] as ChangingFolderEventHandler)(this, e);
			}
		}

		/// <summary>Raises the <see cref="RemoteFileMatched" /> event.</summary>
		/// <param name="remoteFile">The remote file that has been matched.</param>
		/// <param name="localFile">An object that represents the created local counterpart.</param>
		private void OnRemoteFileMatched(FtpItemInfo remoteFile, AbstractFile localFile)
		{
			if (m_eventList[RemoteFileMatchedEventKey] is RemoteFileMatchedEventHandler)
			{
				RemoteFileMatchedEventArgs e = new RemoteFileMatchedEventArgs(remoteFile, localFile);
				(m_eventList[RemoteFileMatchedEventKey] as RemoteFileMatchedEventHandler)(this, e);
			}
		}

		/// <summary>Raises the <see cref="MultipleFileTransferError" /> event.</summary>
		/// <param name="localItemName">The name of the local file.</param>
		/// <param name="remoteItemName">The name of the remote item.</param>
		/// <param name="remoteItemType">The file-system type of the remote item.</param>
		/// <param name="exception">The cause of the transfer error.</param>
		/// <returns>The action to take to resolve the transfer error.</returns>
		private MultipleFileTransferErrorAction OnMultipleFileTransferError(string localItemName, string remoteItemName, FtpItemType remoteItemType, Exception exception)
		{
			// With no handler attached, a failed folder change always resolves to Abort.
			if (m_eventList[MultipleFileTransferErrorEventKey] is MultipleFileTransferErrorEventHandler)
			{
				MultipleFileTransferErrorEventArgs e = new MultipleFileTransferErrorEventArgs(localItemName, remoteItemName, remoteItemType, exception);
				(m_eventList[MultipleFileTransferErrorEventKey] as MultipleFileTransferErrorEventHandler)(this, e);
				return(e.Action);
			}
			else
			{
				return(MultipleFileTransferErrorAction.Abort);
			}
		}

		/// <summary>
		/// Neither the copy constructor nor GetCopy carries m_currentFolder or m_recursing; a copy
		/// starts over and learns its folder again from its own current-folder command.
		/// </summary>
		private string m_remoteFileMask = string.Empty;
		private AbstractFolder m_localFolder;
		private bool m_recursive;
		private bool m_recreateFolderStructure;
		private IProvideFtpCommands m_commandProvider;
		private string m_currentFolder = string.Empty;
		private FtpListingParserList m_parsers;

		private System.Collections.Hashtable m_eventList;

		/// <summary>
		/// False while the masked file listing is pending; true once the unmasked listing used to
		/// find sub-folders has been queued.
		/// </summary>
		private bool m_recursing = false;

		/// <summary>Determines whether a listed name denotes a single entry within the listed folder.</summary>
		/// <param name="name">The name reported by the remote listing.</param>
		/// <returns><see langword="true" /> if the name is a single entry name; otherwise, <see langword="false" />.</returns>
		private static bool IsPlainItemName(string name)
		{
			// Only names that stay inside the listed folder pass: "." and "..", any name with a
			// slash or backslash, and rooted paths are rejected. For example "a.txt" passes, while
			// "../a.txt" and "C:x" fail. This keeps local files and folders under m_localFolder.
			return (name != null && name.Length > 0 && name != "." && name != ".." && name.IndexOfAny(new char[] { '/', '\\' }) < 0 && !System.IO.Path.IsPathRooted(name));
		}

		//Override instance event-raising methods
		/// <summary>Raises the <see cref="FtpCommandSequence.CommandStarting" /> event.</summary>
		/// <param name="command">The command that is about to be executed.</param>
		/// <returns><see langword="true" /> to continue; otherwise, <see langword="false" />.</returns>
		protected override bool OnCommandStarting(BaseFtpCommand command)
		{
			// Lets the parent see each folder change before it happens.
			if (command is ChangeFolderFtpCommand)
			{
				OnChangingFolder((command as ChangeFolderFtpCommand).Folder);
			}
			return(true);
		}

		/// <summary>Raises the <see cref="FtpCommandSequence.CommandCompleted" /> event.</summary>
		/// <param name="command">The command that was executed.</param>
		/// <param name="reply">The reply recieved from executing the command.</param>
		/// <returns><see langword="true" /> to continue; otherwise, <see langword="false" />.</returns>
		protected override bool OnCommandCompleted(BaseFtpCommand command, FtpReply reply)
		{
			// The folder is recorded first so that each child can return here after visiting a
			// sub-folder. The masked listing goes in next, ahead of anything already queued.
			if (command is CurrentFolderFtpCommand)
			{
				m_currentFolder = (command as CurrentFolderFtpCommand).CurrentFolder;
				InsertCommand(new ListFtpCommandSequence(new ListFtpCommand(m_remoteFileMask, false), m_commandProvider, m_parsers));
				m_recursing = false;
			}
			else if (command is ListFtpCommandSequence)
			{
				ListFtpCommandSequence sequence = (ListFtpCommandSequence)command;

				if (!m_recursing)
				{
					foreach (FtpItemInfo item in sequence.Items)
					{
						// Links are taken as files here and as folders in the recursive pass, so a
						// link can be both downloaded and entered.
						if ((item.Type == FtpItemType.File || item.Type == FtpItemType.Link) && IsPlainItemName(item.Name))
						{
							//Create local file
							AbstractFile localFile = m_localFolder.GetFile(item.Name);

							//Signal match
							OnRemoteFileMatched(item, localFile);
						}
					}

					// The mask only filters files, so a second, unmasked listing is needed to find
					// every sub-folder.
					if (m_recursive)
					{
						AddCommand(new ListFtpCommandSequence(new ListFtpCommand(string.Empty, false), m_commandProvider, m_parsers));
						m_recursing = true;
					}
				}
				else
				{
					foreach (FtpItemInfo item in sequence.Items)
					{
						if (IsPlainItemName(item.Name))
						{
							// For each sub-folder three commands are queued in order: enter it,
							// run a child sequence with the same settings and event table, then
							// change back to m_currentFolder. The Ignore branch of the error
							// handler relies on this order.
							if (item.Type == FtpItemType.Folder || item.Type == FtpItemType.Link)
							{
								//Create local folder if neccessary
								AbstractFolder localFolder = m_localFolder;
								// When this is off, every matched file goes into the same local
								// folder, so files with the same name from different sub-folders
								// map to the same local file.
								if (m_recreateFolderStructure)
								{
									localFolder = localFolder.GetFolder(item.Name);
								}

								//Move into sub-folder
								AddCommand(new ChangeFolderFtpCommand(item.Name, item.Type == FtpItemType.Link));

								//Recurse
								MatchRemoteFilesFtpCommandSequence match = new MatchRemoteFilesFtpCommandSequence(m_remoteFileMask, localFolder, m_recursive, m_recreateFolderStructure, m_commandProvider, m_parsers, m_eventList);
								AddCommand(match);

								//Move back out of sub-folder
								AddCommand(new ChangeFolderFtpCommand(m_currentFolder));
							}
						}
					}
				}
			}
			return(true);
		}

		/// <summary>Raises the <see cref="FtpCommandSequence.CommandCompleted" /> event.</summary>
		/// <param name="command">The command that was executed.</param>
		/// <param name="except">The exception thrown by the execution of the command.</param>
		/// <returns><see langword="true" /> to continue; otherwise, <see langword="false" />.</returns>
		protected override bool OnCommandCompleted(BaseFtpCommand command, Exception except)
		{
			// Returning true once Aborted is set ends the sequence without asking the caller.
			if (Aborted)
			{
				//The failure is the result of user interaction, so don't report it
				return(true);
			}

			// Only folder changes are reported. Any other failure returns false and the sequence
			// keeps going.
			if (command is ChangeFolderFtpCommand)
			{
				//Decide what to do now
				switch (OnMultipleFileTransferError(string.Empty, (command as ChangeFolderFtpCommand).Folder, ((command as ChangeFolderFtpCommand).Link ? FtpItemType.Link : FtpItemType.Folder), except))
				{
					// Returning true stops this sequence.
					case MultipleFileTransferErrorAction.Abort:		//The user wants to quit
						return(true);

					case MultipleFileTransferErrorAction.Ignore:	//The user wants to ignore/continue
						// The child sequence and the change back out are dropped, and the folder
						// is skipped. This depends on both still being next in the queue.
						if ((command as ChangeFolderFtpCommand).Folder != m_currentFolder)
						{
							RemoveNextCommand(typeof(MatchRemoteFilesFtpCommandSequence)).Dispose();	//Destroy child sequence
							RemoveNextCommand(typeof(ChangeFolderFtpCommand)).Dispose();	//Destroy folder changing command
						}
						return(false);

					// A fresh copy goes in front, and the child and the change back stay queued
					// behind it.
					case MultipleFileTransferErrorAction.Retry:	//The user wants us to try again
						InsertCommand(((command as ChangeFolderFtpCommand)).GetCopy());
						return(false);
				}
			}
			return(false);
		}

		#endregion

		#region Exposed

		/// <summary>Returns an exact copy of this command sequence.</summary>
		/// <returns>An exact copy of this command sequence.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return(new MatchRemoteFilesFtpCommandSequence(this));
		}

		/// <summary>Occurs when the sequence changes folder.</summary>
		public event ChangingFolderEventHandler ChangingFolder
		{
			// Every instance shares the table, so a handler added to any one of them is seen by
			// all, and removing it from one removes it for all.
			add
			{
				m_eventList[ChangingFolderEventKey] = System.Delegate.Combine(m_eventList[ChangingFolderEventKey] as System.Delegate, value);
			}
			remove
			{
				m_eventList[ChangingFolderEventKey] = System.Delegate.Remove(m_eventList[ChangingFolderEventKey] as System.Delegate, value);
			}
		}

		/// <summary>Occurs when a remote file is matched.</summary>
		public event RemoteFileMatchedEventHandler RemoteFileMatched
		{
			add
			{
				m_eventList[RemoteFileMatchedEventKey] = System.Delegate.Combine(m_eventList[RemoteFileMatchedEventKey] as System.Delegate, value);
			}
			remove
			{
				m_eventList[RemoteFileMatchedEventKey] = System.Delegate.Remove(m_eventList[RemoteFileMatchedEventKey] as System.Delegate, value);
			}
		}

		/// <summary>Occurs when an FTP error happens during a multiple transfer and we need to know what to do about it.</summary>
		public event MultipleFileTransferErrorEventHandler MultipleFileTransferError
		{
			add
			{
				m_eventList[MultipleFileTransferErrorEventKey] = System.Delegate.Combine(m_eventList[MultipleFileTransferErrorEventKey] as System.Delegate, value);
			}
			remove
			{
				m_eventList[MultipleFileTransferErrorEventKey] = System.Delegate.Remove(m_eventList[MultipleFileTransferErrorEventKey] as System.Delegate, value);
			}
		}

		#endregion
	}
}
