namespace WelmeVio.Rsync {
    // Type of exit code from rsync/robocopy
    public enum RsyncExitCode {
        // Fundamental success
        Success = 0, // Success - rsyncs and robocopies

        // Stuff that stops processing with an exit (rsync & robocopy)
        SyntaxError = 1, // Syntax or usage error - rsync
        ProtocolIncompatibility = 2, // Protocol incompatibility - rsync
        FileSelectionError = 3, // Errors selecting input/output files, dirs - rsync
        ActionNotSupported = 4, // Requested action not supported - rsync
        ErrorStartingClientServerProtocol = 5, // Error starting client-server protocol - rsync
        UnableToAppendToLogFile = 6, // Can't append to log file - rsync
        SocketIOError = 10, // Error in socket I/O - rsync
        FileIOError = 11, // Error in file I/O - rsync
        RsyncProtocolDataStreamError = 12, // Error in rsync protocol data stream - rsync
        ProgramDiagnosticsError = 13, // Errors with program diagnostics - rsync
        IPCError = 14, // Error in IPC code - rsync
        SiblingCrashed = 15, // Sibling crashed - rsync
        SiblingTerminated = 16, // Sibling terminated abnormally - rsync
        ReceivedSiguser1 = 19, // Received SIGUSER1 - rsync
        ReceivedSigint = 20, // Received SIGINT - rsync
        WaitpidError = 21, // Error waitpid() - rsync
        ErrorAllocatingCoreMemoryBuffers = 22, // Error allocating core memory buffers - rsync
        PartialTransferDueToError = 23, // Partial transfer due to error - rsync
        PartialTransferDueToVanishedSourceFiles = 24, // Partial transfer due to vanished source files - rsync
        MaxDeleteLimitStoppedDeletions = 25, // Max delete limit, stopped deletions - rsync
        TimeoutInDataSendReceive = 30, // Timeout in data send/receive - rsync
        TimeoutWaitingForDaemonConnection = 35, // Timeout waiting for daemon connection - rsync
        /// <summary>
        /// Codes 124 to 127 are returned when a remotely run command fails, is killed, cannot run
        /// or is not found.
        /// </summary>
        RemoteCommandFailed = 124, // Remote command failed - wrapper injection
        RemoteCommandKilled = 125, // Remote command killed - wrapper injection
        RemoteCommandCouldNotRun = 126, // Remote command could not run - wrapper injection
        RemoteCommandNotFound = 127, // Remote command not found - wrapper injection
        /// <summary>
        /// 255 is what ssh returns on failure, and rsync passes it through.
        /// </summary>
        SshError = 255, // Ssh error - rsync

        // Invented numbers
        TpNumCBufsTooSmall = 9988, // this can be a bug in rsync
        NoSpaceLeftOnDevice = 9989,
        /// <summary>
        /// Transient codes like this one and LostConnection are suited to a retry.
        /// </summary>
        CouldNotEstablishConnection = 9990, // usually transient
        LostConnection = 9991, // usually transient
        MkdirFailed = 9992,
        HostnameResolutionFailed = 9993,
        HostKeyVerificationFailed = 9994,
        SshAuthFailed = 9995,
        UnknownModule = 9996,
        MaxDataTransferExceeded = 9997,
        /// <summary>
        /// Marks a run the wrapper ended itself, not a failure reported by rsync.
        /// </summary>
        Killed = 9998,
        CouldNotStartProgram = 9999,
    };
}
