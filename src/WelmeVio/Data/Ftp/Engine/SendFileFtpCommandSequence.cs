namespace WelmeVio.Data.Ftp.Engine
{
	///<summary>Sends a single file to the FTP server.</summary>
	///<remarks>Note that the commands provided for this command sequence must be functionally compatible with the target FTP server.</remarks>
	internal class SendFileFtpCommandSequence: FtpCommandSequence
	{
		#region Events

		///<summary>Occurs after the current file has been transferred successfully or unsuccessfully.</summary>
		///<remarks>
		///Use this event to keep track of the progress of the file transfer.
		///</remarks>
		public event FileTransferStatusEventHandler FileTransferStatus
		{
			add
			{
				// OnProgression is added only when the first subscriber arrives, so each progress
				// event is handled once.
				if (m_fileTransferStatusStorage == null && value != null) m_storeCommand.Progression += new ProgressionEventHandler(OnProgression);
				m_fileTransferStatusStorage += value;
			}
			remove
			{
				m_fileTransferStatusStorage -= value;
				if (m_fileTransferStatusStorage == null) m_storeCommand.Progression -= new ProgressionEventHandler(OnProgression);
			}
		}

		///<summary>Occurs right before the file upload begins.</summary>
		public event TransferringFileEventHandler SendingFile;

		#endregion

		#region Member Variables

		private FileTransferStatusEventHandler m_fileTransferStatusStorage;
		private FileTransferStatusEventArgs m_status = new FileTransferStatusEventArgs();
		private BaseStoreFileFtpCommand m_storeCommand;

		#endregion

		#region Constructors

		/// <summary>
		/// typeCommand and allocCommand may be null; allocCommand is null when storage is not
		/// pre-allocated. dataCommand and storeCommand are required.
		/// </summary>
		public SendFileFtpCommandSequence(TypeFtpCommand typeCommand, DataFtpCommand dataCommand,
			AllocateFtpCommand allocCommand,
			BaseStoreFileFtpCommand storeCommand) :
			base(new BaseFtpCommand[] { typeCommand, dataCommand, allocCommand, storeCommand })
		{
			if (dataCommand == null)
				throw new System.ArgumentNullException("dataCommand");

			if (storeCommand == null)
				throw new System.ArgumentNullException("storeCommand");

			m_storeCommand = storeCommand;
		}

		protected SendFileFtpCommandSequence(SendFileFtpCommandSequence template) : base(template)
		{
			// The store command is looked up among the copied child commands, so the field points
			// into the copy and not the template.
			m_storeCommand = FindCommand(typeof(BaseStoreFileFtpCommand)) as BaseStoreFileFtpCommand;

			if (m_storeCommand == null)
				throw new FtpInternalException("The SendFileFtpCommandSequence could not be copied.");
		}

		#endregion

		#region Properties

		public BaseStoreFileFtpCommand StoreCommand { get { return m_storeCommand; } }

		#endregion

		#region Methods

		///<summary>Creates a new SendFileFtpCommandSequence based on this instance.</summary>
		public override BaseFtpCommand GetCopy()
		{
			return new SendFileFtpCommandSequence(this);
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
			FileTransferStatusEventHandler h = m_fileTransferStatusStorage;
			if (h != null)
			{
				h(this, m_status);
			}
		}

		/// <summary>
		/// Totals grow each time a store command starts, so a status object reused across runs
		/// keeps accumulating.
		/// </summary>
		protected override bool OnCommandStarting(BaseFtpCommand command)
		{
			BaseStoreFileFtpCommand storeCommand = command as BaseStoreFileFtpCommand;
			if (storeCommand != null)
			{
				m_status.SetLocalFilename(storeCommand.LocalFilename);
				m_status.SetRemoteFilename(storeCommand.RemoteFilename);
				m_status.SetBytesTotal(storeCommand.LocalFileSize);
				m_status.AddAllBytesTotal(storeCommand.LocalFileSize);
				m_status.IncrementFilesTotal();
				m_status.SetStart();

				OnSendingFile(storeCommand.LocalFilename, storeCommand.RemoteFilename);
			}

			return base.OnCommandStarting(command);
		}

		/// <summary>
		/// Children are kept after execution so that StoreCommand stays readable for status, error
		/// reporting and GetCopy after a failure.
		/// </summary>
		protected override bool DisposeChildCommandsRightAfterExecution
		{
			get
			{
				return false;
			}
		}

		private void OnProgression(object sender, ProgressionEventArgs e)
		{
			if (m_fileTransferStatusStorage != null)
			{
				m_status.SetBytesTransferred(e.Transferred);

				// The file count goes up before the event and ApplyBytes runs after it, so
				// handlers see the finished file's bytes and count together.
				if (e.Completed)
					m_status.IncrementFilesTransferred();

				OnFileTransferStatus();

				if (e.Completed) 
					m_status.ApplyBytes();
			}
		}

		#endregion
	}
}
