using System;
using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>Represents an FTP command sequence responsible for receiving one or more files from a remote FTP server.</summary>
	internal class ReceiveMultipleFilesFtpCommandSequence : FtpCommandSequence
	{
		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="ReceiveMultipleFilesFtpCommandSequence" /> class.</summary>
		/// <param name="remotePath">Remote path to match files in.</param>
		/// <param name="remoteMask">Remote wildcard filter to match files against.</param>
		/// <param name="localFolder">The local folder to create and store entries in.</param>
		/// <param name="recursive"><see langword="true" /> to recurse into sub-folders; otherwise, <see langword="false" />.</param>
		/// <param name="recreateFolderStructure"><see langword="true" /> to create local folders to mirror remote structure; otherwise, <see langword="false" />.</param>
		/// <param name="commandProvider">Provides factory services for commands.</param>
		/// <param name="parsers">The parsers used to recognise remote listings.</param>
		public ReceiveMultipleFilesFtpCommandSequence(string remotePath, string remoteMask, AbstractFolder localFolder, bool recursive, bool recreateFolderStructure, IProvideFtpCommands commandProvider, FtpListingParserList parsers)
		{
			if (remotePath == null) throw new ArgumentNullException("remotePath");
			if (localFolder == null) throw new ArgumentNullException("localFolder");

			// An empty path means the current remote folder is used. Otherwise the current folder
			// is recorded, then the sequence changes into the path, and the local target becomes a
			// sub-folder with the same name.
			if (remotePath.Length > 0)
			{
				m_currentFolder = new CurrentFolderFtpCommand();
				m_changeFolder = new ChangeFolderFtpCommand(remotePath);
				AddCommand(m_currentFolder);
				AddCommand(m_changeFolder);

				localFolder = localFolder.GetFolder(remotePath);
			}

			m_matchSequence = new MatchRemoteFilesFtpCommandSequence(remoteMask, localFolder, recursive, recreateFolderStructure, commandProvider, parsers);
			AddCommand(m_matchSequence);

			m_commandProvider = commandProvider;
		}

		/// <summary>Initializes a new instance of the <see cref="ReceiveMultipleFilesFtpCommandSequence" /> class.</summary>
		/// <param name="template">The template used to create this instance.</param>
		protected ReceiveMultipleFilesFtpCommandSequence(ReceiveMultipleFilesFtpCommandSequence template)
		{
			if (template.m_currentFolder != null)
			{
				m_currentFolder = (CurrentFolderFtpCommand)template.m_currentFolder.GetCopy();
				AddCommand(m_currentFolder);
			}

			if (template.m_changeFolder != null)
			{
				m_changeFolder = (ChangeFolderFtpCommand)template.m_changeFolder.GetCopy();
				AddCommand(m_changeFolder);
			}

			m_matchSequence = (MatchRemoteFilesFtpCommandSequence)template.m_matchSequence.GetCopy();
			AddCommand(m_matchSequence);

			m_commandProvider = template.m_commandProvider;
		}

		#endregion

		#region Implementation

		//Instance event-raising methods
		private void OnReceivingFile(string localFilename, string remoteFilename)
		{
			TransferringFileEventHandler receivingEvent = ReceivingFile;
			if (receivingEvent != null)
			{
				TransferringFileEventArgs e = new TransferringFileEventArgs(localFilename, remoteFilename);
				receivingEvent(this, e);
			}
		}

		private void OnFileTransferStatus()
		{
			FileTransferStatusEventHandler fileTransferStatusEvent = FileTransferStatus;
			if (fileTransferStatusEvent != null)
			{
				fileTransferStatusEvent(this, m_status);
			}
		}

		private void OnChangingFolder(object sender, ChangingFolderEventArgs e)
		{
			// Queues the same folder change on this sequence as well.
			AddCommand(new ChangeFolderFtpCommand(e.Folder));
		}

		private void OnRemoteFileMatched(object sender, RemoteFileMatchedEventArgs e)
		{
			//Create commands
			TypeFtpCommand typeCommand = m_commandProvider.GetTypeCommand(false);
			DataFtpCommand dataCommand = m_commandProvider.GetDataCommand();
			// The last argument is passed as true for every matched file.
			RetrieveFileFtpCommand retrieveCommand = new RetrieveFileFtpCommand(e.RemoteFile.Name, e.RemoteFile.Type, e.LocalFile, true);
			// A size of zero or less is not set, so the retrieve command keeps its default size.
			if (e.RemoteFile.Size > 0L)
			{
				retrieveCommand.RemoteFileSize = e.RemoteFile.Size;
			}
			retrieveCommand.Progression += new ProgressionEventHandler(OnProgression);

			//Create sub-sequence
			ReceiveFileFtpCommandSequence command = new ReceiveFileFtpCommandSequence(typeCommand, dataCommand, null, retrieveCommand);
			AddCommand(command);

			//Add to sequence total
			m_status.AddAllBytesTotal(e.RemoteFile.Size);
			m_status.IncrementFilesTotal();
		}

		private MultipleFileTransferErrorEventHandler m_multipleFileTransferErrorStorage;

		/// <summary>Raises the <see cref="MultipleFileTransferError" /> event.</summary>
		/// <param name="localItemName">The name of the local file.</param>
		/// <param name="remoteItemName">The name of the remote file.</param>
		/// <param name="remoteItemType">The file-system type of the remote item.</param>
		/// <param name="exception">The cause of the transfer error.</param>
		/// <returns>The action to take to resolve the transfer error.</returns>
		private MultipleFileTransferErrorAction OnMultipleFileTransferError(string localItemName, string remoteItemName, FtpItemType remoteItemType, Exception exception)
		{
			if (m_multipleFileTransferErrorStorage != null)
			{
				MultipleFileTransferErrorEventArgs e = new MultipleFileTransferErrorEventArgs(localItemName, remoteItemName, remoteItemType, exception);
				m_multipleFileTransferErrorStorage(this, e);
				return(e.Action);
			}
			else
			{
				return(MultipleFileTransferErrorAction.Abort);
			}
		}

		//Helper methods
		private void SkipFile()
		{
			// Bytes not yet received count as skipped. For example, a total of 800 with 300
			// received skips 500.
			if (m_status.BytesTotal > m_status.BytesTransferred) m_status.SetBytesSkipped(m_status.BytesTotal - m_status.BytesTransferred);
			m_status.IncrementFilesSkipped();
			OnFileTransferStatus();
			m_status.ApplyBytes();
		}

		private CurrentFolderFtpCommand m_currentFolder;
		private ChangeFolderFtpCommand m_changeFolder;
		private MatchRemoteFilesFtpCommandSequence m_matchSequence;

		private IProvideFtpCommands m_commandProvider;

		private string m_initialFolder;

		private FileTransferStatusEventArgs m_status = new FileTransferStatusEventArgs();

		//Event-handlers
		private void OnProgression(object sender, ProgressionEventArgs e)
		{
			m_status.SetBytesTransferred(e.Transferred);
			if (e.Completed)
			{
				m_status.IncrementFilesTransferred();
			}
			OnFileTransferStatus();
			if (e.Completed) m_status.ApplyBytes();
		}

		//Override event-raising methods
		/// <summary>Raises the <see cref="FtpCommandSequence.CommandStarting" /> event.</summary>
		/// <param name="command">The command that is about to be executed.</param>
		/// <returns><see langword="true" /> to continue; otherwise, <see langword="false" />.</returns>
		protected override bool OnCommandStarting(BaseFtpCommand command)
		{
			if (command is ReceiveFileFtpCommandSequence)
			{
				//File progress status
				m_status.SetLocalFilename((command as ReceiveFileFtpCommandSequence).RetrieveCommand.LocalFilename);
				m_status.SetRemoteFilename((command as ReceiveFileFtpCommandSequence).RetrieveCommand.RemoteFilename);
				m_status.SetBytesTotal((command as ReceiveFileFtpCommandSequence).RetrieveCommand.RemoteFileSize);
				m_status.SetStart();

				//Any other status has already been filled in by the event handlers at this stage
				OnReceivingFile((command as ReceiveFileFtpCommandSequence).RetrieveCommand.LocalFilename, (command as ReceiveFileFtpCommandSequence).RetrieveCommand.RemoteFilename);
			}
			else if (command is MatchRemoteFilesFtpCommandSequence)
			{
				//Handle events for folder changing and file matching
				(command as MatchRemoteFilesFtpCommandSequence).ChangingFolder += new ChangingFolderEventHandler(OnChangingFolder);
				(command as MatchRemoteFilesFtpCommandSequence).RemoteFileMatched += new RemoteFileMatchedEventHandler(OnRemoteFileMatched);
				// Handlers are attached when the match sequence starts, so one subscribed
				// afterwards never reaches it.
				if (m_multipleFileTransferErrorStorage != null)
				{
					(command as MatchRemoteFilesFtpCommandSequence).MultipleFileTransferError += (MultipleFileTransferErrorEventHandler)m_multipleFileTransferErrorStorage.Clone();
				}
			}
			return(true);
		}

		/// <summary>Raises the <see cref="FtpCommandSequence.CommandCompleted" /> event.</summary>
		/// <param name="command">The command that was executed.</param>
		/// <param name="reply">The reply recieved from executing the command.</param>
		/// <returns><see langword="true" /> to continue; otherwise, <see langword="false" />.</returns>
		protected override bool OnCommandCompleted(BaseFtpCommand command, FtpReply reply)
		{
			if (command is CurrentFolderFtpCommand)
			{
				//Remember current folder for when we return from the ChangeFolderFtpCommands from the MatchRemoteFilesFtpCommandSequence command
				m_initialFolder = (command as CurrentFolderFtpCommand).CurrentFolder;
			}

			// Once the last command finishes, the sequence goes back to the starting folder. It is
			// cleared to null so this happens only once.
			if (LastCommand && m_initialFolder != null)
			{
				//After we've checked all files, return to the remote folder we came from
				AddCommand(new ChangeFolderFtpCommand(m_initialFolder));
				m_initialFolder = null;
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

			if (command is ReceiveFileFtpCommandSequence)
			{
				//Some command in that sequence failed, so abort the sequence AND the multiple transfer
				switch (OnMultipleFileTransferError((command as ReceiveFileFtpCommandSequence).RetrieveCommand.LocalFilename, (command as ReceiveFileFtpCommandSequence).RetrieveCommand.RemoteFilename, (command as ReceiveFileFtpCommandSequence).RetrieveCommand.RemoteFileType, except))
				{
					case MultipleFileTransferErrorAction.Abort:		//The user wants to quit
						return(true);

					case MultipleFileTransferErrorAction.Ignore:	//The user wants to ignore the file and continue
						//Skip to next
						SkipFile();
						return(false);

					case MultipleFileTransferErrorAction.Retry:		//The user wants to retry the transfer
						//Take copy
						ReceiveFileFtpCommandSequence cmd = (ReceiveFileFtpCommandSequence)command.GetCopy();
						// The copy gets a new retrieve command, so this handler has to be attached
						// again.
						cmd.RetrieveCommand.Progression += new ProgressionEventHandler(OnProgression);
						InsertCommand(cmd);
						return(false);
				}
			}
			// Any failure other than a file download stops the whole transfer.
			return(true);
		}

		/// <summary>Raised when a command is being disposed by an <see cref="FtpCommandSequence" />.</summary>
		/// <param name="command">The instance of <see cref="BaseFtpCommand" /> being disposed.</param>
		protected override void OnDisposing(BaseFtpCommand command)
		{
			//We need to remove any event handlers we may have set in OnRemoteFileMatched() or OnCommandStarting()
			if (command is ReceiveFileFtpCommandSequence)
			{
				(command as ReceiveFileFtpCommandSequence).RetrieveCommand.Progression -= new ProgressionEventHandler(OnProgression);
			}
			else if (command is MatchRemoteFilesFtpCommandSequence)
			{
				(command as MatchRemoteFilesFtpCommandSequence).ChangingFolder -= new ChangingFolderEventHandler(OnChangingFolder);
				(command as MatchRemoteFilesFtpCommandSequence).RemoteFileMatched -= new RemoteFileMatchedEventHandler(OnRemoteFileMatched);
				// A clone is equal to the delegate added earlier, so Delegate.Remove finds it and
				// takes it off.
				if (m_multipleFileTransferErrorStorage != null)
				{
					(command as MatchRemoteFilesFtpCommandSequence).MultipleFileTransferError -= (MultipleFileTransferErrorEventHandler)m_multipleFileTransferErrorStorage.Clone();
				}
			}
		}

		#endregion

		#region Exposed

		/// <summary>Returns an exact copy of this command sequence.</summary>
		/// <returns>An exact copy of this command sequence.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return(new ReceiveMultipleFilesFtpCommandSequence(this));
		}

		/// <summary>Occurs when a file is being received from the FTP server.</summary>
		public event TransferringFileEventHandler ReceivingFile;

		/// <summary>Occurs when progress in the transfer is reported.</summary>
		/// <remarks>
		/// <para>This event is raised from a background thread, so you must interact with a GUI through
		/// <see>Control.Invoke</see>.</para>
		/// </remarks>
		public event FileTransferStatusEventHandler FileTransferStatus;

		/// <summary>Occurs when an FTP error happens during a multiple transfer and we need to know what to do about it.</summary>
		public event MultipleFileTransferErrorEventHandler MultipleFileTransferError
		{
			add
			{
				m_multipleFileTransferErrorStorage += value;
			}
			remove
			{
				m_multipleFileTransferErrorStorage -= value;
			}
		}

		#endregion
	}
}
