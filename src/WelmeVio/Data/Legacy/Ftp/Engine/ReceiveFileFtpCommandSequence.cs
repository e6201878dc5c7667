using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>Represents an FTP command sequence responsible for receiving a file from a remote FTP server.</summary>
	/// <remarks>
	/// <para>The sequence consists of up to four commands: a type command, data command, restart command and retrieve
	/// command. The type command issues the TYPE command to change from ASCII mode to binary mode. The data command
	/// issues the PORT or PASV command to allow the FTP server to tell us where to transfer data to. The restart command
	/// issues the REST command to restart the transfer at an offset. The retrieve command issues the RETR command to
	/// receive the file by transferring a copy to the nominated data connection.</para>
	/// <para>The type and restart commands are optional.</para>
	/// </remarks>
	internal class ReceiveFileFtpCommandSequence : FtpCommandSequence
	{
		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="ReceiveFileFtpCommandSequence" /> class.</summary>
		/// <param name="typeCommand">The optional command to change the connection type.</param>
		/// <param name="dataCommand">The command to transfer a file.</param>
		/// <param name="restartCommand">The optional command to restart a transfer.</param>
		/// <param name="retrieveCommand">The command to receive a file.</param>
		public ReceiveFileFtpCommandSequence(TypeFtpCommand typeCommand, DataFtpCommand dataCommand, RestartFtpCommand restartCommand, RetrieveFileFtpCommand retrieveCommand) : base(new BaseFtpCommand[] {
			typeCommand,
			dataCommand,
			restartCommand,
			retrieveCommand
		})
		{
			// The type and restart commands may be null and are still handed to the base list.
			if (dataCommand == null) throw new ArgumentNullException("dataCommand");
			if (retrieveCommand == null) throw new ArgumentNullException("retrieveCommand");
			m_retrieveCommand = retrieveCommand;

			// Progress from RETR counts from the restart point, so this offset is added back. For
			// example, offset 1000 with 500 bytes received reports 1500.
			m_offset = restartCommand != null ? restartCommand.Offset : 0L;
		}

		/// <summary>Initializes a new instance of the <see cref="ReceiveFileFtpCommandSequence" /> class.</summary>
		/// <param name="template">The template used to create this instance.</param>
		protected ReceiveFileFtpCommandSequence(ReceiveFileFtpCommandSequence template) : base(template)
		{
			// The copy rebuilds its commands from the template, so the retrieve command is looked
			// up again rather than shared.
			m_retrieveCommand = FindCommand(typeof(RetrieveFileFtpCommand)) as RetrieveFileFtpCommand;
			if (m_retrieveCommand == null) throw new FtpInternalException("The ReceiveFileFtpCommandSequence could not be copied.");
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
			FileTransferStatusEventHandler fileTransferStatusEvent = m_fileTransferStatusStorage;
			if (fileTransferStatusEvent != null)
			{
				fileTransferStatusEvent(this, m_status);
			}
		}

		private FileTransferStatusEventHandler m_fileTransferStatusStorage;
		private RetrieveFileFtpCommand m_retrieveCommand;

		private long m_offset;

		private FileTransferStatusEventArgs m_status = new FileTransferStatusEventArgs();

		//Override event-raising methods
		/// <summary>Raises the <see cref="BaseFtpCommand.CommandStarting" /> event.</summary>
		/// <param name="command">The command that is about to be executed.</param>
		/// <returns><see langword="true" /> to continue; otherwise, <see langword="false" />.</returns>
		protected override bool OnCommandStarting(BaseFtpCommand command)
		{
			if (command is RetrieveFileFtpCommand)
			{
				m_status.SetLocalFilename((command as RetrieveFileFtpCommand).LocalFilename);
				m_status.SetRemoteFilename((command as RetrieveFileFtpCommand).RemoteFilename);
				// The file count goes up each time the retrieve command starts, and this instance
				// keeps it between runs.
				m_status.IncrementFilesTotal();
				m_status.SetStart();
				OnReceivingFile((command as RetrieveFileFtpCommand).LocalFilename, (command as RetrieveFileFtpCommand).RemoteFilename);
			}
			return(base.OnCommandStarting(command));
		}

		//Event-handlers
		private bool m_firstProgression = true;
		private void OnProgression(object sender, ProgressionEventArgs e)
		{
			if (m_fileTransferStatusStorage != null)
			{
				// Only the first progress event adds the total size to the running total, so later
				// events do not count it again.
				if (m_firstProgression)
				{
					//Only the retrieval command itself will actually report this information
					//We have to add it to the recursion count
					m_firstProgression = false;

					m_status.SetBytesTotal(e.Total);
					m_status.AddAllBytesTotal(e.Total);
				}

				m_status.SetBytesTransferred(e.Transferred + m_offset);
				if (e.Completed)
				{
					m_status.IncrementFilesTransferred();
				}
				OnFileTransferStatus();
				// Handlers get the status before bytes are applied, so they still see this file's
				// figures.
				if (e.Completed) m_status.ApplyBytes();
			}
		}

		#endregion

		#region Exposed

		/// <summary>Gets the underlying retrieve command.</summary>
		/// <value>The underlying <see cref="RetrieveFileFtpCommand" /> instance stored by this object.</value>
		public RetrieveFileFtpCommand RetrieveCommand
		{
			get
			{
				return(m_retrieveCommand);
			}
		}

		/// <summary>Returns an exact copy of this command sequence.</summary>
		/// <returns>An exact copy of this command sequence.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return(new ReceiveFileFtpCommandSequence(this));
		}

		/// <summary>Occurs when the file is being received from the FTP server.</summary>
		public event TransferringFileEventHandler ReceivingFile;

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
				if (m_fileTransferStatusStorage == null && value != null) m_retrieveCommand.Progression += new ProgressionEventHandler(OnProgression);
				m_fileTransferStatusStorage += value;
			}
			remove
			{
				m_fileTransferStatusStorage -= value;
				if (m_fileTransferStatusStorage == null) m_retrieveCommand.Progression -= new ProgressionEventHandler(OnProgression);
			}
		}

		#endregion
	}
}
