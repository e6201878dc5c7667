using System;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// A reply received from the FTP server.
	/// </summary>
	public class ReplyReceivedEventArgs : EventArgs
	{
		private FtpReply m_reply;

		public ReplyReceivedEventArgs(FtpReply reply)
		{
			m_reply = reply;
		}

		public FtpReply Reply
		{
			get { return m_reply; }
		}
	}

	/// <summary>
	/// A file of a multiple-file transfer failed; the receiver chooses to abort, retry or skip it.
	/// </summary>
	public class MultipleFileTransferErrorEventArgs : EventArgs
	{
		private MultipleFileTransferErrorAction m_action = MultipleFileTransferErrorAction.Abort;

		public MultipleFileTransferErrorEventArgs(string localItemName, string remoteItemName, FtpItemType remoteItemType, Exception exception)
		{
			LocalItemName = localItemName;
			RemoteItemName = remoteItemName;
			RemoteItemType = remoteItemType;
			Exception = exception;
		}

		public string LocalItemName { get; private set; }

		public string RemoteItemName { get; private set; }

		public FtpItemType RemoteItemType { get; private set; }

		public Exception Exception { get; private set; }

		public MultipleFileTransferErrorAction Action
		{
			get { return m_action; }
			set
			{
				if (!Enum.IsDefined(typeof(MultipleFileTransferErrorAction), value))
					throw new ArgumentException("Unknown action.", "value");

				m_action = value;
			}
		}
	}

	/// <summary>
	/// The checks of a server certificate the client may skip.
	/// </summary>
	[Flags]
	public enum VerificationFlags
	{
		None = 0,
		IgnoreTimeNotValid = 0x1,
		IgnoreCtlTimeNotValid = 0x2,
		IgnoreTimeNotNested = 0x4,
		IgnoreInvalidBasicConstraints = 0x8,
		AllowUnknownCA = 0x10,
		IgnoreWrongUsage = 0x20,
		IgnoreInvalidName = 0x40,
		IgnoreInvalidPolicy = 0x80,
		IgnoreEndRevUnknown = 0x100,
		IgnoreCtlSignerRevUnknown = 0x200,
		IgnoreCARevUnknown = 0x400,
		IgnoreRootRevUnknown = 0x800,
		AllRevUnknown = 0xF00,
		IgnoreInvalid = 0xFFF
	}

	/// <summary>
	/// The result of the verification of a server certificate, as the chain verification gives it.
	/// </summary>
	public enum VerificationStatus
	{
		Success = 0,
		Expired,
		InvalidName,
		UntrustedRoot,
		InvalidChain,
		Revoked,
		OtherError
	}
}

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// The progress of a data transfer.
	/// </summary>
	internal class ProgressionEventArgs : EventArgs
	{
		private long m_total;
		private long m_transferred;
		private bool m_completed;

		/// <summary>
		/// A transfer of that many bytes (-1 when unknown).
		/// </summary>
		public ProgressionEventArgs(long total)
		{
			m_total = total;
		}

		public long Total
		{
			get { return m_total; }
		}

		public long Transferred
		{
			get { return m_transferred; }
		}

		public bool Completed
		{
			get { return m_completed; }
		}

		public void IncrementTransferred(int count)
		{
			m_transferred += count;
		}

		public void SetCompleted()
		{
			m_completed = true;
		}
	}

	/// <summary>
	/// A sequence is about to change the remote folder.
	/// </summary>
	internal class ChangingFolderEventArgs : EventArgs
	{
		public ChangingFolderEventArgs(string folder)
		{
			Folder = folder;
		}

		public string Folder { get; private set; }
	}
}
