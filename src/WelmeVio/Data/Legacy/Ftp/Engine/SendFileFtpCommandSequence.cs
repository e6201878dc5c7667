using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>Represents an FTP command sequence responsible for sending a file to a remote FTP server.</summary>
	/// <remarks>
	/// <para>The sequence consists of up to four commands: a type command, data command, allocate command and store
	/// command. The type command issues the TYPE command to change from ASCII mode to binary mode. The data command
	/// issues the PORT or PASV command to allow the FTP server to tell us where to transfer data to. The allocate
	/// command issues the ALLO command to ensure the FTP server has enough room to complete the transfer (although many
	/// FTP servers ignore this command). The store command issues the STOR or APPE command to send the file from the
	/// nominated data connection.</para>
	/// <para>The type and allocate commands are optional.</para>
	/// </remarks>
	internal class SendFileFtpCommandSequence : FtpCommandSequence
	{
		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="SendFileFtpCommandSequence" /> class.</summary>
		/// <param name="typeCommand">The optional command to change the connection type.</param>
		/// <param name="dataCommand">The command to transfer a file.</param>
		/// <param name="allocCommand">The optional command to allocate storage for a transfer.</param>
		/// <param name="storeCommand">The command to send a file.</param>
		public SendFileFtpCommandSequence(TypeFtpCommand typeCommand, DataFtpCommand dataCommand, AllocateFtpCommand allocCommand, BaseStoreFileFtpCommand storeCommand) : base(new BaseFtpCommand[] {
			typeCommand,
			dataCommand,
			allocCommand,
			storeCommand
		}
		)
		{
			// The type and allocate commands may be null, and the base class receives them as they
			// are.
			if (dataCommand == null) throw new ArgumentNullException("dataCommand");
			if (storeCommand == null) throw new ArgumentNullException("storeCommand");
			m_storeCommand = storeCommand;
		}

		/// <summary>Initializes a new instance of the <see cref="SendFileFtpCommandSequence" /> class.</summary>
		/// <param name="template">The template used to create this instance.</param>
		protected SendFileFtpCommandSequence(SendFileFtpCommandSequence template) : base(template)
		{
			// The copy rebuilds its commands from the template, so the store command is looked up
			// again rather than shared.
			m_storeCommand = FindCommand(typeof(BaseStoreFileFtpCommand)) as BaseStoreFileFtpCommand;
			if (m_storeCommand == null) throw new FtpInternalException("The SendFileFtpCommandSequence could not be copied.");
		}

		#endregion

		#region Implementation

		//Instance event-raising methods
		private void OnSendingFile(string localFilename, string remoteFilename)
		{
			TransferringFileEventHandler sendingEvent = SendingFile;
			if (sendingEvent != null)
			{
				TransferringFileEventArgs e = new TransferringFileEventArgs(localFilename, remoteFilename);
				sendingEvent(this, e);
			}
		}

		private void OnFileTransferStatus()
		{
			FileTransferStatusEventHandler fileTransferStatusEvent = m_fileTransferStatusStorage;
			if (fileTransferStatusEvent != null)
			{
				fileTransferStatusEvent(this, m_status);
			}
		}

		private FileTransferStatusEventHandler m_fileTransferStatusStorage;
		private BaseStoreFileFtpCommand m_storeCommand;

		private FileTransferStatusEventArgs m_status = new FileTransferStatusEventArgs();

		//Override event-raising methods
		/// <summary>Raises the <see cref="BaseFtpCommand.CommandStarting" /> event.</summary>
		/// <param name="command">The command that is about to be executed.</param>
		/// <returns><see langword="true" /> to continue; otherwise, <see langword="false" />.</returns>
		protected override bool OnCommandStarting(BaseFtpCommand command)
		{
			if (command is BaseStoreFileFtpCommand)
			{
				m_status.SetLocalFilename((command as BaseStoreFileFtpCommand).LocalFilename);
				m_status.SetRemoteFilename((command as BaseStoreFileFtpCommand).RemoteFilename);
				m_status.SetBytesTotal((command as BaseStoreFileFtpCommand).LocalFileSize);
				// The running total grows each time a store starts, and that includes retried runs
				// of this instance.
				m_status.AddAllBytesTotal((command as BaseStoreFileFtpCommand).LocalFileSize);
				m_status.IncrementFilesTotal();
				m_status.SetStart();
				OnSendingFile((command as BaseStoreFileFtpCommand).LocalFilename, (command as BaseStoreFileFtpCommand).RemoteFilename);
			}
			return(base.OnCommandStarting(command));
		}

		//Event-handlers
		private void OnProgression(object sender, ProgressionEventArgs e)
		{
			if (m_fileTransferStatusStorage != null)
			{
				m_status.SetBytesTransferred(e.Transferred);
				if (e.Completed)
				{
					m_status.IncrementFilesTransferred();
				}
				OnFileTransferStatus();
				if (e.Completed) m_status.ApplyBytes();
			}
		}

		#endregion

		#region Exposed

		/// <summary>Gets the underlying store command.</summary>
		/// <value>The underlying <see cref="StoreFileFtpCommand" /> or <see cref="AppendFileFtpCommand" /> instance stored by this object.</value>
		public BaseStoreFileFtpCommand StoreCommand
		{
			get
			{
				return(m_storeCommand);
			}
		}

		/// <summary>Returns an exact copy of this command sequence.</summary>
		/// <returns>An exact copy of this command sequence.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return(new SendFileFtpCommandSequence(this));
		}

		/// <summary>Occurs when the file is being sent to the FTP server.</summary>
		public event TransferringFileEventHandler SendingFile;

		/// <summary>Occurs when progress in the transfer is reported.</summary>
		/// <remarks>
		/// <para>This event is raised from a background thread, so you must interact with a GUI through
		/// <see>Control.Invoke</see>.</para>
		/// </remarks>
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

		#endregion
	}
}
