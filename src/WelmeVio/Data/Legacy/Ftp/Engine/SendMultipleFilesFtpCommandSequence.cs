using System;
using System.Collections;
using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	///<summary>Sends multiple files to the FTP server using an DOS/Windows-style file mask (i.e. "c:\myfolder\*.*").</summary>
	///<remarks>Note that the commands provided for this command sequence must be functionally compatible with the target FTP server.</remarks>
	internal class SendMultipleFilesFtpCommandSequence: FtpCommandSequence
	{
		#region Events
		public event FileTransferStatusEventHandler FileTransferStatus;

		public event TransferringFileEventHandler SendingFile;

		public event MultipleFileTransferErrorEventHandler MultipleFileTransferError;

		#endregion

		#region Member Variables

		/// <summary>
		/// Negative values never collide with the ids from m_uniqueID, which start at 0.
		/// ChangeFolderMarker changes back to the folder on top of the stack. PopFolderMarker
		/// discards that entry.
		/// </summary>
		const int PopFolderMarker = -1;
		const int ChangeFolderMarker = -2;
		private bool m_firstCommand = true;
		/// <summary>
		/// Remote folders in order of entry. Each completed CurrentFolderFtpCommand pushes one.
		/// </summary>
		private Stack m_currentFolders = new Stack();
		private int m_uniqueID;
		private string m_localFileMask = String.Empty;
		private bool m_recursive;
		private bool m_recreateFolderStructure;
		private bool m_preAllocateStorage;
		private IProvideFtpCommands m_commandProvider;
		private FileTransferStatusEventArgs m_status = new FileTransferStatusEventArgs();
		private CreateFolderFtpCommand m_lastFailedCreateFolder;

		#endregion

		#region Constructors

		/// <summary>
		/// Only a CurrentFolderFtpCommand is queued here. Local files are matched once it
		/// completes.
		/// </summary>
		public SendMultipleFilesFtpCommandSequence(string localFileMask, bool recursive, bool recreateFolderStructure, bool preAllocateStorage, IProvideFtpCommands commandProvider)
		{
			if (localFileMask == null)
				throw new ArgumentNullException("localFileMask");

			if (commandProvider == null)
				throw new ArgumentNullException("commandProvider");

			AddCommand(new CurrentFolderFtpCommand());
			
			m_localFileMask = localFileMask;
			m_recursive = recursive;
			m_recreateFolderStructure = recreateFolderStructure;
			m_preAllocateStorage = preAllocateStorage;
			m_commandProvider = commandProvider;
		}

		/// <summary>
		/// A copy starts fresh: folder stack, status, first-command flag and ids are reset, and
		/// event subscribers are not carried over.
		/// </summary>
		protected SendMultipleFilesFtpCommandSequence(SendMultipleFilesFtpCommandSequence template) : base(new BaseFtpCommand[] { new CurrentFolderFtpCommand() })
		{
			m_commandProvider = template.m_commandProvider;
			m_localFileMask = template.m_localFileMask;
			m_preAllocateStorage = template.m_preAllocateStorage;
			m_recreateFolderStructure = template.m_recreateFolderStructure;
			m_recursive = template.m_recursive;
		}

		#endregion

		#region Methods

		public override BaseFtpCommand GetCopy()
		{
			return new SendMultipleFilesFtpCommandSequence(this);
		}

		#endregion

		#region Helper Methods

		private void OnSendingFile(string localFilename, string remoteFilename)
		{
			TransferringFileEventHandler h = SendingFile;
			if (h != null)
			{
				TransferringFileEventArgs args = new TransferringFileEventArgs(localFilename, remoteFilename);
				h(this, args);
			}
		}

		private void OnFileTransferStatus()
		{
			FileTransferStatusEventHandler h = this.FileTransferStatus;
			if (h != null)
			{
				h(this, this.m_status);
			}
		}

		private MultipleFileTransferErrorAction OnMultipleFileTransferError(string localItemName, string remoteItemName, FtpItemType remoteItemType, Exception exception)
		{
			MultipleFileTransferErrorEventHandler h = this.MultipleFileTransferError;
			if (h != null)
			{
				MultipleFileTransferErrorEventArgs args = new MultipleFileTransferErrorEventArgs(localItemName, remoteItemName, remoteItemType, exception);
				h(this, args);
				return args.Action;
			}

			// Without a subscriber, every error aborts.
			return MultipleFileTransferErrorAction.Abort;
		}

		#endregion

		#region Overridables

		/// <summary>
		/// Markers never reach the server. They only insert a folder change or pop the stack, and
		/// return false. Every other command returns true.
		/// </summary>
		protected override bool OnCommandStarting(BaseFtpCommand command)
		{
			SendFileFtpCommandSequence sendFileCommand = command as SendFileFtpCommandSequence;
			MarkerFtpCommand markerCommand = command as MarkerFtpCommand;

			if (sendFileCommand != null)
			{
				m_status.SetLocalFilename(sendFileCommand.StoreCommand.LocalFilename);
				m_status.SetRemoteFilename(sendFileCommand.StoreCommand.RemoteFilename);
				m_status.SetBytesTotal(sendFileCommand.StoreCommand.LocalFileSize);
				m_status.SetStart();
				OnSendingFile(sendFileCommand.StoreCommand.LocalFilename, sendFileCommand.StoreCommand.RemoteFilename);
			}
			else if (markerCommand != null)
			{
				if (markerCommand.UniqueID == ChangeFolderMarker)
				{
					if (m_currentFolders.Count == 0)
						throw new FtpInternalException("Unexpected empty folder list.");

					// Changes back to the parent folder that was recorded before the subfolders
					// were entered.
					InsertCommand(new ChangeFolderFtpCommand((string) m_currentFolders.Peek()));
				}
				else if (markerCommand.UniqueID == PopFolderMarker)
				{
					if (m_currentFolders.Count == 0)
						throw new FtpInternalException("Unexpected empty folder list.");

					m_currentFolders.Pop();
				}

				return false;
			}

			return true;
		}

		protected override bool OnCommandCompleted(BaseFtpCommand command, FtpReply reply)
		{
			CurrentFolderFtpCommand currentFolderCommand = command as CurrentFolderFtpCommand;

			// Cleared on every success, so Retry re-creates a folder only if its create failure
			// came directly before the change failure.
			m_lastFailedCreateFolder = null;

			if (currentFolderCommand != null)
			{
				m_currentFolders.Push(currentFolderCommand.CurrentFolder);
			    
				// Only the first current-folder reply starts matching. Later ones only push.
				if (m_firstCommand)
				{
					m_firstCommand = false;
					string localFolderPath = String.Empty;
					string localFileMask = String.Empty;
			
					try
					{
						// For example, "c:\data\*.txt" gives the folder "c:\data" and the mask
						// "*.txt".
						localFolderPath = System.IO.Path.GetDirectoryName(m_localFileMask);
						localFileMask = System.IO.Path.GetFileName(m_localFileMask);
					}
					catch (System.ArgumentException e)
					{
						throw new FtpIOException("The local folder path is invalid.", e);
					}
					catch (System.IO.PathTooLongException e)
					{
						throw new FileSystemIOException("The parent's full name is too long for local file mask : " + m_localFileMask, null, e);
					}

					DiskFolder localFolder = null;
					try
					{
						localFolder = new DiskFolder(localFolderPath);
					}
					catch (WelmeVio.Data.Legacy.FileSystem.FileSystemException e)
					{
						throw new FtpIOException("The local folder path is invalid.", e);
					}
					MatchLocalFiles(localFolder, localFileMask, m_recursive, m_recreateFolderStructure);
				}
			}

			return true;
		}

		protected override bool OnCommandCompleted(BaseFtpCommand command, Exception except)
		{
			// After an abort, every failure ends the sequence without asking the handler.
			if (this.Aborted) return true;

			CreateFolderFtpCommand createFolderCommand = command as CreateFolderFtpCommand;
			ChangeFolderFtpCommand changeFolderCommand = command as ChangeFolderFtpCommand;
			SendFileFtpCommandSequence sendFileCommand = command as SendFileFtpCommandSequence;
			CreateFolderFtpCommand lastFailedCreateFolderCommand = m_lastFailedCreateFolder;
			
			m_lastFailedCreateFolder = null;

			// A failed folder creation is not reported. It is remembered so that if the following
			// change fails, a Retry creates the folder again first.
			if (createFolderCommand != null)
			{
				m_lastFailedCreateFolder = createFolderCommand;
				return false;
			}

			if (changeFolderCommand != null)
			{
				switch (OnMultipleFileTransferError(String.Empty, 
					changeFolderCommand.Folder, 
					changeFolderCommand.Link?FtpItemType.Link:FtpItemType.Folder, except))
				{
					case MultipleFileTransferErrorAction.Abort:
						return true;
					case MultipleFileTransferErrorAction.Ignore:
						// Ignore drops everything up to this folder's close marker and counts its
						// files as skipped.
						RemoveMarkedCommands();
						return false;
					case MultipleFileTransferErrorAction.Retry:
						if (lastFailedCreateFolderCommand != null)
							InsertCommand(lastFailedCreateFolderCommand.GetCopy());
						InsertCommand(changeFolderCommand.GetCopy());
						return false;
				}
			}

			if (sendFileCommand != null)
			{
				switch (OnMultipleFileTransferError(sendFileCommand.StoreCommand.LocalFilename, 
					sendFileCommand.StoreCommand.RemoteFilename, 
					FtpItemType.File, except))
				{
					case MultipleFileTransferErrorAction.Abort:
						return true;
					case MultipleFileTransferErrorAction.Ignore:
						SkipFile();
						return false;
					case MultipleFileTransferErrorAction.Retry:
						sendFileCommand = (SendFileFtpCommandSequence) sendFileCommand.GetCopy();
						// Hooks progress on the copy's store command, as MatchLocalFiles does for
						// originals. OnDisposing unhooks it.
						sendFileCommand.StoreCommand.Progression += new ProgressionEventHandler(OnProgression);
						InsertCommand(sendFileCommand);
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Unhooks OnProgression from each file's store command, pairing the hooks added in
		/// MatchLocalFiles and on Retry.
		/// </summary>
		protected override void OnDisposing(BaseFtpCommand command)
		{
			SendFileFtpCommandSequence sendFileCommand = command as SendFileFtpCommandSequence;
			
			if (sendFileCommand != null)
				sendFileCommand.StoreCommand.Progression -= new ProgressionEventHandler(OnProgression);

			// Do not call base because fast loose command disposal is not needed in this case. 
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// With recreateFolderStructure the queue becomes: the folder's files, CurrentFolder, then
		/// for each subfolder Create, Change, OpenMarker(id), its contents, ChangeFolderMarker,
		/// CloseMarker(id), and finally PopFolderMarker.
		/// </summary>
		private void MatchLocalFiles(AbstractFolder localFolder, string localMask, bool recursive, bool recreateFolderStructure)
		{
			AbstractFile[] localFiles = localFolder.GetFiles(false, new object[] { localMask });

			foreach (AbstractFile file in localFiles)
			{
				TypeFtpCommand typeCommand = m_commandProvider.GetTypeCommand(false);
				DataFtpCommand dataCommand = m_commandProvider.GetDataCommand();
				AllocateFtpCommand allocCommand = null;
				StoreFileFtpCommand storeCommand = new StoreFileFtpCommand(file, file.Name);
				
				// Zero-byte files get no allocation command.
				if (m_preAllocateStorage && storeCommand.LocalFileSize > 0)
					allocCommand = new AllocateFtpCommand(storeCommand.LocalFileSize);
			
				storeCommand.Progression += new ProgressionEventHandler(OnProgression);
				AddCommand(new SendFileFtpCommandSequence(typeCommand, dataCommand, allocCommand, storeCommand));
				// Totals are counted while enumerating, so status reports every matched file
				// before the first upload.
				m_status.AddAllBytesTotal(storeCommand.LocalFileSize);
				m_status.IncrementFilesTotal();
			}

			if (recursive)
			{
				AbstractFolder[] localFolders = localFolder.GetFolders(false, new object[0]);

				if (localFolders.Length > 0)
				{
					// Records the current remote folder so that each subfolder can change back to
					// it.
					if (recreateFolderStructure)
						AddCommand(new CurrentFolderFtpCommand());

					foreach (AbstractFolder folder in localFolders)
					{
						// Without folder recreation no markers are added, and every file is stored
						// by name alone in the current remote folder.
						int uniqueID = 0;
						
						if (recreateFolderStructure)
						{
							AddCommand(new CreateFolderFtpCommand(folder.Name));
							AddCommand(new ChangeFolderFtpCommand(folder.Name));

							// Ids are unique within the sequence, so nested open and close markers
							// pair up correctly.
							uniqueID = m_uniqueID++;

							AddCommand(new OpenMarkerFtpCommand(uniqueID));
						}

						MatchLocalFiles(folder, localMask, true, recreateFolderStructure);

						if (recreateFolderStructure)
						{
							// The change-back lies inside the marked range, so when a folder
							// change fails and is ignored, the change-back is removed along with
							// the folder's contents.
							AddCommand(new MarkerFtpCommand(ChangeFolderMarker));
							AddCommand(new CloseMarkerFtpCommand(uniqueID));
						}
					}

					if (recreateFolderStructure)
						AddCommand(new MarkerFtpCommand(PopFolderMarker));
				}
			}
		}

		private void OnProgression(object sender, ProgressionEventArgs e)
		{
			m_status.SetBytesTransferred(e.Transferred);

			if (e.Completed)
				m_status.IncrementFilesTransferred();

			OnFileTransferStatus();
			
			if (e.Completed) 
				m_status.ApplyBytes();
		}

		private void SkipFile()
		{
			// Only the part not yet sent counts as skipped. For example, 1000 total with 400 sent
			// gives 600 skipped.
			if (m_status.BytesTotal > m_status.BytesTransferred)
				m_status.SetBytesSkipped(m_status.BytesTotal - m_status.BytesTransferred);
			
			m_status.IncrementFilesSkipped();
			OnFileTransferStatus();
			m_status.ApplyBytes();
		}

		/// <summary>
		/// Removes commands from the next OpenMarker through the CloseMarker with the same id.
		/// Nested pairs with other ids are removed whole, so the folder stack stays balanced.
		/// Throws if the next command is not an open marker.
		/// </summary>
		private void RemoveMarkedCommands()
		{
			OpenMarkerFtpCommand open = RemoveNextCommand(typeof(OpenMarkerFtpCommand)) as OpenMarkerFtpCommand;
			
			if (open == null)
				throw new FtpInternalException("Unexpected FTP command in chain.");
			
			CloseMarkerFtpCommand close = null;
			
			do
			{
				BaseFtpCommand command = RemoveNextCommand(null);

				close = command as CloseMarkerFtpCommand;

				if (close != null)
				{
					if (close.UniqueID != open.UniqueID)
						close = null;
				}
				else
				{
					SendFileFtpCommandSequence sendFile = command as SendFileFtpCommandSequence;

					if (sendFile != null)
					{
						m_status.SetLocalFilename(sendFile.StoreCommand.LocalFilename);
						m_status.SetRemoteFilename(sendFile.StoreCommand.RemoteFilename);
						m_status.SetBytesTotal(sendFile.StoreCommand.LocalFileSize);
						SkipFile();
					}
				}

				if (command != null)
				{
					OnDisposing(command);		// Must call explicitly since the sequence in being disposed is MARKED
					command.Dispose();			// And will not be disposed later on.
				}
			}
			while (close == null);

			OnDisposing(open);					// Must call explicitly since the sequence in being disposed is MARKED
			open.Dispose();						// And will not be disposed later on.
		}

		#endregion
	}
}
