using System.Collections.Generic;

namespace WelmeVio.Rsync
{
	/// <summary>
	/// The text of an rsync exit code for the user: what it means, and its number.
	/// </summary>
	public static class RsyncExitCodePrinter
	{
		static readonly Dictionary<RsyncExitCode, string> texts = new Dictionary<RsyncExitCode, string>
		{
			{ RsyncExitCode.Success, "Success" },
			{ RsyncExitCode.SyntaxError, "Syntax or usage error" },
			{ RsyncExitCode.ProtocolIncompatibility, "Protocol incompatibility" },
			{ RsyncExitCode.FileSelectionError, "Errors selecting input/output files, dirs" },
			{ RsyncExitCode.ActionNotSupported, "Requested action not supported" },
			{ RsyncExitCode.ErrorStartingClientServerProtocol, "Error starting client-server protocol" },
			{ RsyncExitCode.UnableToAppendToLogFile, "Daemon unable to append to log-file" },
			{ RsyncExitCode.SocketIOError, "Error in socket I/O" },
			{ RsyncExitCode.FileIOError, "Error in file I/O" },
			{ RsyncExitCode.RsyncProtocolDataStreamError, "Error in rsync protocol data stream" },
			{ RsyncExitCode.ProgramDiagnosticsError, "Errors with program diagnostics" },
			{ RsyncExitCode.IPCError, "Error in IPC code" },
			{ RsyncExitCode.SiblingCrashed, "Sibling process crashed" },
			{ RsyncExitCode.SiblingTerminated, "Sibling process terminated abnormally" },
			{ RsyncExitCode.ReceivedSiguser1, "Received SIGUSR1" },
			{ RsyncExitCode.ReceivedSigint, "Received SIGINT" },
			{ RsyncExitCode.WaitpidError, "Some error returned by waitpid()" },
			{ RsyncExitCode.ErrorAllocatingCoreMemoryBuffers, "Error allocating core memory buffers" },
			{ RsyncExitCode.PartialTransferDueToError, "Partial transfer due to error" },
			{ RsyncExitCode.PartialTransferDueToVanishedSourceFiles, "Partial transfer due to vanished source files" },
			{ RsyncExitCode.MaxDeleteLimitStoppedDeletions, "The --max-delete limit stopped deletions" },
			{ RsyncExitCode.TimeoutInDataSendReceive, "Timeout in data send/receive" },
			{ RsyncExitCode.TimeoutWaitingForDaemonConnection, "Timeout waiting for daemon connection" },
			{ RsyncExitCode.RemoteCommandFailed, "Remote command failed" },
			{ RsyncExitCode.RemoteCommandKilled, "Remote command killed" },
			{ RsyncExitCode.RemoteCommandCouldNotRun, "Remote command could not be run" },
			{ RsyncExitCode.RemoteCommandNotFound, "Remote command not found" },
			{ RsyncExitCode.SshError, "ssh error" },
			{ RsyncExitCode.TpNumCBufsTooSmall, "TP_NUM_C_BUFS too small" },
			{ RsyncExitCode.NoSpaceLeftOnDevice, "No space left on device" },
			{ RsyncExitCode.CouldNotEstablishConnection, "Could not establish connection" },
			{ RsyncExitCode.LostConnection, "Lost connection" },
			{ RsyncExitCode.MkdirFailed, "Could not create directory" },
			{ RsyncExitCode.HostnameResolutionFailed, "Could not resolve host name" },
			{ RsyncExitCode.HostKeyVerificationFailed, "Host key verification failed" },
			{ RsyncExitCode.SshAuthFailed, "ssh authentication failed" },
			{ RsyncExitCode.UnknownModule, "Unknown rsync module" },
			{ RsyncExitCode.MaxDataTransferExceeded, "Maximum data transfer exceeded" },
			{ RsyncExitCode.Killed, "Cancelled" },
			{ RsyncExitCode.CouldNotStartProgram, "Could not start program" },
		};

		public static string Format(RsyncExitCode code)
		{
			string text;
			if (!texts.TryGetValue(code, out text))
				text = "Unknown error";
			return string.Format("{0} ({1})", text, (int)code);
		}
	}
}
