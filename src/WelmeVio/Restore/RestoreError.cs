/*
 * Defines the exceptions a restore raises: an abstract base that reports Critical severity by
 * default, plus errors for a failed rsync run and a failed file move. Each concrete type builds
 * its Message from the data it stores, not from a string handed to the base constructor. The
 * reboot variant reuses the move error's fields and message unchanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupReporting;
using WelmeVio.Rsync;
using WelmeVio.Traverser;


namespace WelmeVio.Restore
{
	[Serializable]
	public abstract class RestoreError : Exception
	{
		public RestoreError()
            : base()
        {
        }

		public RestoreError(String message, Exception innerException)
            : base(message, innerException)
        {
        }
	
		public RestoreError(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }


		/// <summary>
		/// Subclasses may override this to report a lower severity, but none shown here does, so
		/// every error below reports Critical.
		/// </summary>
		public virtual BackupConditionSeverity Severity
		{
			get
			{
				return BackupConditionSeverity.Critical;
			}
		}
	}



	[Serializable]
	public class RsyncRestoreError : RestoreError
	{
		private RsyncExitCode exitCode;


		public RsyncRestoreError(RsyncExitCode exitCode)
			: base()
		{
			this.exitCode = exitCode;
		}

		protected RsyncRestoreError(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}


		public RsyncExitCode ExitCode
		{
			get
			{
				return exitCode;
			}
		}

		/// <summary>
		/// The message is computed on each read from the stored exit code, so the base exception's
		/// message is never used.
		/// </summary>
		public override String Message
		{
			get
			{
				return RsyncExitCodePrinter.Format(ExitCode);
			}
		}
	}



	[Serializable]
	public class MoveFileError : RestoreError
	{
		private Path sourcePath;
		private Path destinationPath;
		private int errorCode;


		public MoveFileError(Path sourcePath, Path destinationPath, int errorCode)
			: base()
		{
			this.sourcePath = sourcePath;
			this.destinationPath = destinationPath;
			this.errorCode = errorCode;
		}

		protected MoveFileError(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}


		public Path SourcePath
		{
			get
			{
				return sourcePath;
			}
		}

		public Path DestinationPath
		{
			get
			{
				return destinationPath;
			}
		}

		public int ErrorCode
		{
			get
			{
				return errorCode;
			}
		}

		public override String Message
		{
			get
			{
				// Win32Exception turns the numeric Windows error code into system text, and the
				// logical paths of both ends are appended, as in "<text> (a -> b)".
				return String.Format("{0} ({1} -> {2})", new Win32Exception(ErrorCode).Message, SourcePath.LogicalPath, DestinationPath.LogicalPath);
			}
		}
	}



	/// <summary>
	/// Same fields and message as MoveFileError; only the type lets a catcher tell the two apart.
	/// </summary>
	[Serializable]
	public class MoveFileAtRebootError : MoveFileError
	{
		public MoveFileAtRebootError(Path sourcePath, Path destinationPath, int errorCode)
			: base(sourcePath, destinationPath, errorCode)
		{
		}

		protected MoveFileAtRebootError(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
