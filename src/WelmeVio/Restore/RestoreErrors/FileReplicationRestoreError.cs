/*
 * Records a critical restore failure raised during file replication, holding an event type
 * together with either a Win32 error code or a text message. When no text is stored, Message
 * builds it from the error code through Win32ExceptionEx.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupReporting;
using static WelmeVio.Replicator.TreeReplicator;
using WelmeVio.Win32;

namespace WelmeVio.Restore.RestoreErrors
{
	[Serializable]
	public class FileReplicationRestoreError
		: RestoreError
	{
		private readonly ErrorEventType errorType;
		private readonly int errorCode;
		private readonly string message;

		public FileReplicationRestoreError(ErrorEventType errorType, int errorCode)
		{
			this.errorType = errorType;
			this.errorCode = errorCode;
			this.message = string.Empty;
		}

		/// <summary>
		/// errorCode keeps its default of 0 here, because the message text is used instead.
		/// </summary>
		public FileReplicationRestoreError(ErrorEventType errorType, string message)
		{
			this.errorType = errorType;
			this.message = message;
		}

		/// <summary>
		/// innerException is dereferenced for its Message, so it must not be null.
		/// </summary>
		public FileReplicationRestoreError(ErrorEventType errorType, Exception innerException)
			: base(innerException.Message, innerException)
		{
			this.errorType = errorType;
			this.message = innerException.Message;
		}


		protected FileReplicationRestoreError(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ErrorEventType ErrorType
		{
			get
			{
				return this.errorType;
			}
		}

		public int ErrorCode
		{
			get
			{
				return this.errorCode;
			}
		}

		public override string Message
		{
			get
			{
				// An empty message, as the code-only constructor always sets, switches to the
				// system text for ErrorCode.
				if (string.IsNullOrEmpty(this.message))
				{
					var ex = new Win32ExceptionEx(this.ErrorCode);
					return ex.Message;
				}

				return this.message;
			}
		}

		public override BackupConditionSeverity Severity
		{
			get
			{
				return BackupConditionSeverity.Critical;
			}
		}
	}
}
