/*
 * Runs rsync (and ssh, for remote commands and port tunnels) as child processes and turns their
 * output into typed log events, progress messages and richer exit codes. Each public entry point
 * builds a command line from the options, sets Cygwin and password environment variables, opens an
 * SshTunnel for the path and then waits on the process while polling for cancellation. Every line
 * of output flows through OutputHandler, which either raises LogEvent for transfer lines or passes
 * text on to OutputEvent. CheckForSupplementaryErrorMessage listens on that same event and records
 * an error code that can replace rsync's own exit code. Filter rules come from wildcard lists,
 * path selections and NT-stream settings, are expanded to simulate case-insensitive matching and
 * are passed either inline or through a temporary filter file.
 */
using WelmeVio.Activities;
using WelmeVio.Config;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Replicator;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Path = WelmeVio.Traverser.Path;
using Process = System.Diagnostics.Process;

namespace WelmeVio.Rsync
{
    /// <summary>
    /// Wraps one configured rsync/ssh setup; holds per-run state (current process, tunnel,
    /// supplementary exit code) in fields, so one instance is meant to run one process at a time.
    /// </summary>
    [Serializable]
    public class RsyncWrapper : ICancelManager
    {
        /// <summary>
        /// The delegate invoked when a new activity occurs, like sending a file, receiving a file or deleting a file.
        /// </summary>
        /// <param name="eventType">The type of the event.</param>
        /// <param name="path">The source file path</param>
        /// <param name="fileSize">The size of the file</param>
        /// <param name="bytesTransferred">
        /// The number of bytes of source file transferred so far in the current transfer.
        /// Will be zero for LogEventType.Delete.
        /// This value is cumulative relative if the previous call for the same file has the same path.
        /// </param>
        /// <param name="message">Only for LogEventType.FileProgress</param>
        public delegate void LogEventHandler(LogEventType eventType, Path path, ulong fileSize, ulong bytesTransferred, Maybe<string> message);
        /// <summary>
        /// Kinds of activity reported through LogEvent; Send, Receive and Delete come from parsed
        /// transfer lines, the others are raised by retry, progress and file-start detection.
        /// </summary>
        public enum LogEventType
        {
            Send,
            Receive,
            Delete,
            Retrying,
            StartingNewFile,
            FileProgress,
        }

        /// <summary>
        /// Receives raw or echoed text; detailed is true only for lines shown because DetailedLogs
        /// is on.
        /// </summary>
        public delegate void OutputTextHandler(Maybe<string> text, bool detailed);

        /// <summary>
        /// Upper bound on compare/copy/link-dest arguments, applied even when the configured count
        /// is higher.
        /// </summary>
        private const int HARD_LIMIT_ON_LINK_DEST_ARG_COUNT = 20;

        readonly Options options;
        readonly RsyncArgs rsyncArgs;

        /// <summary>
        /// Local source path of the latest getArgs call with the marker component removed;
        /// HandleOutput resolves relative file names against it.
        /// </summary>
        Path source = Path.Empty;
        /// <summary>
        /// Original source volume, used only to pick the file-size cache subdirectory by drive
        /// letter or volume GUID.
        /// </summary>
        Path origSourcePath = Path.Empty;
        /// <summary>
        /// Name of the directory that holds NT stream data next to the files it belongs to.
        /// </summary>
        static Path.Component NtStreamsDir = new Path.Component(".nt_streams");

        /// <summary>
        /// Combines all registered cancellers; Cancelled is true when any of them requests it.
        /// </summary>
        CancelManager cancelManager = new CancelManager();
        /// <summary>
        /// Guards maybeCancel against re-entry: killing the process starts another process, whose
        /// startup output calls maybeCancel again.
        /// </summary>
        int maybeCancelNesting = 0;
        /// <summary>
        /// The rsync or ssh process currently being waited on; cleared once a cancellation has
        /// terminated it.
        /// </summary>
        Process proc;
        /// <summary>
        /// Tunnel of the running rsync process, kept here so cancellation can dispose it.
        /// </summary>
        SshTunnel tunnel;
        /// <summary>
        /// Error recognised from output text during the current run; reset to Success before each
        /// rsync start.
        /// </summary>
        RsyncExitCode supplementaryExitCode;
        /// <summary>
        /// Set once the first send/recv/del line arrives, so a dropped connection can be told apart
        /// from one that never worked.
        /// </summary>
        bool transferStarted;

        /// <summary>
        /// Serialises output callbacks with the polling in TryEvent so handlers never run
        /// concurrently.
        /// </summary>
        object callbackLock = new object();
        /// <summary>
        /// Poll period for the process wait loop and for the retry sleep; cancellation is noticed
        /// within roughly this time.
        /// </summary>
        TimeSpan waitInterval = TimeSpan.FromSeconds(2);

        public static readonly Path.Component ObfuscationMarker = new Path.Component("!!!");

        /// <summary>
        /// Format string with two placeholders: the retries remaining and the sleep length in
        /// minutes.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsRetryMessage = "\nRetries remaining: {0}.  Sleeping for {1} minutes.\n";

        /// <summary>
        /// Each regex below recognises one known failure in rsync or ssh output; they feed both the
        /// error classification and the filter that keeps error lines from being mistaken for file
        /// names.
        /// </summary>
        static Regex rxHostname = new Regex("ssh: Could not resolve hostname|rsync: getaddrinfo", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        static Regex rxMkdir = new Regex("rsync: recv_generator: mkdir.*(2)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        static Regex rxHostKey = new Regex("Host key verification failed", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        static Regex rxSshAuth = new Regex("Permission denied.*publickey", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        static Regex rxRemoteRsyncNotFound = new Regex("sh:.*No such file or directory", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        static Regex rxUnknownModule = new Regex("@ERROR: Unknown module", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        static Regex rxConnectionRefused = new Regex("rsync: failed to connect.*(111)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        static Regex rxLostConnection = new Regex("connection abort.*(113)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        static Regex rxNoSpaceLeft = new Regex("No space left on device.*(28)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        static Regex rxTpNumCBufsTooSmall = new Regex("TP_NUM_C_BUFS too small", RegexOptions.CultureInvariant);
        /// <summary>
        /// All error patterns, checked by matchesAnyErrorRegex so HandleOutput does not treat an
        /// error line containing "/" as a file name.
        /// </summary>
        static Regex[] errorRegexes = new Regex[] {
            rxHostname, rxMkdir, rxHostKey, rxSshAuth, rxRemoteRsyncNotFound, rxUnknownModule, rxConnectionRefused,
            rxLostConnection, rxNoSpaceLeft, rxTpNumCBufsTooSmall,
        };

        /// <summary>
        /// Subscribes the error classifier before any caller can subscribe, so it sees every output
        /// line first.
        /// </summary>
        public RsyncWrapper(Options options)
        {
            this.options = options;
            this.rsyncArgs = this.options.RsyncArgs;
            this.OutputEvent += CheckForSupplementaryErrorMessage;

            // A MaxDataTransfer of zero disables the byte limit; registering the monitor makes an
            // exceeded limit count as a cancellation.
            this.dataTransferMonitor = new DataTransferMonitor(options.MaxDataTransfer);
            this.RegisterCanceller(dataTransferMonitor);
        }

        public RsyncExitCode Synchronise(Path source, Path destination)
        {
            // All Synchronise overloads funnel into doSynchronise with isFile false, so filters
            // are applied and the source is passed as a directory.
            return doSynchronise(source, destination, Maybe<Path>.Nothing, false);
        }

        public RsyncExitCode Synchronise(Path source, ICygwinPath destination)
        {
            return doSynchronise(source, destination, Maybe<Path>.Nothing, false);
        }

        public RsyncExitCode Synchronise(ICygwinPath source, Path destination)
        {
            return doSynchronise(source, destination, Maybe<Path>.Nothing, false);
        }

        public RsyncExitCode Synchronise(Path source, Path destination, IEnumerable<Path> compareDest)
        {
            return doSynchronise(source, destination, compareDest, false);
        }

        public RsyncExitCode Synchronise(Path source, ICygwinPath destination, IEnumerable<Path> compareDest)
        {
            return doSynchronise(source, destination, compareDest, false);
        }

        public RsyncExitCode Synchronise(ICygwinPath source, Path destination, IEnumerable<Path> compareDest)
        {
            return doSynchronise(source, destination, compareDest, false);
        }

        /// <summary>
        /// CopyFile overloads set isFile true: no filters are written, the source is passed as a
        /// file path and compare-dest entries use their parent directories.
        /// </summary>
        public RsyncExitCode CopyFile(Path source, Path destination)
        {
            return CopyFile(source, destination, Maybe<Path>.Nothing);
        }

        public RsyncExitCode CopyFile(Path source, ICygwinPath destination)
        {
            return CopyFile(source, destination, Maybe<Path>.Nothing);
        }

        public RsyncExitCode CopyFile(ICygwinPath source, Path destination)
        {
            return CopyFile(source, destination, Maybe<Path>.Nothing);
        }

        public RsyncExitCode CopyFile(Path source, Path destination, Maybe<Path> compareDest)
        {
            return doSynchronise(source, destination, compareDest, true);
        }

        public RsyncExitCode CopyFile(Path source, ICygwinPath destination, Maybe<Path> compareDest)
        {
            return doSynchronise(source, destination, compareDest, true);
        }

        public RsyncExitCode CopyFile(ICygwinPath source, Path destination, Maybe<Path> compareDest)
        {
            return doSynchronise(source, destination, compareDest, true);
        }

        /// <summary>
        /// Runs rsync with retries: each attempt gets a fresh temporary filter file that is deleted
        /// in the finally block even when the retry wait is cancelled. With MaxRetries 3, the first
        /// attempt runs at once; after a retryable failure the post-decrement leaves 2 and
        /// waitForRetry reports 3, and so on until the counter is exhausted or needsRetry returns
        /// false.
        /// </summary>
        RsyncExitCode doSynchronise(ICygwinPath source, ICygwinPath destination, IEnumerable<Path> compareDest, bool isFile)
        {
            // When the destination is a local Path the source is the remote side, otherwise the
            // destination is; that side supplies the password and the tunnel.
            var remotePath = destination is Path ? source : destination;
            setEnvironmentVariables(remotePath);

            // An empty configured path falls back to rsync.exe found through the normal executable
            // search.
            string cmd = options.LocalRsyncPath.IsEmpty ? "rsync.exe" : options.LocalRsyncPath.LogicalPath;

            // Created before the first run so ssh can write to the known-hosts file in a fresh
            // directory.
            createKnownHostsDirectory();

            RsyncExitCode code = RsyncExitCode.Success;

            int retriesRemaining = options.MaxRetries;
            do
            {
                Path filterFilePath = Path.GetRandomTempFilePath("RW01");
                try
                {
                    // No wait happens before the first attempt; a cancel during the wait ends the
                    // whole operation as Killed.
                    if ((retriesRemaining < options.MaxRetries) && waitForRetry(retriesRemaining))
                        return RsyncExitCode.Killed;
                    string[] args = getArgs(source, Maybe.Create(destination), compareDest, Maybe.Create(filterFilePath), isFile).ToArray();

                    code = runRsyncProcess(remotePath, cmd, args);
                }
                finally
                {
                    if (File.Exists(filterFilePath.LogicalPath))
                        File.Delete(filterFilePath.LogicalPath);
                }
            } while (retriesRemaining-- > 0 && needsRetry(code));

            return code;
        }

        /// <summary>
        /// Lists a path without a destination: getArgs then adds only output, remote-path and ssh
        /// options plus the source, and no retry loop is used.
        /// </summary>
        public RsyncExitCode ListOnly(ICygwinPath path)
        {
            setEnvironmentVariables(path);
            string cmd = options.LocalRsyncPath.IsEmpty ? "rsync.exe" : options.LocalRsyncPath.LogicalPath;
            string[] args = getArgs(path, Maybe<ICygwinPath>.Nothing, Maybe<Path>.Nothing, Maybe<Path>.Nothing, false).ToArray();
            return runRsyncProcess(path, cmd, args);
        }

        public RsyncTraverser GetTraverser(ICygwinPath path)
        {
            return new RsyncTraverser(path, this);
        }

        /// <summary>
        /// Only rsh-style remote paths can run commands; anything else returns ActionNotSupported
        /// without starting a process.
        /// </summary>
        public RsyncExitCode RunRemoteCommand(ICygwinPath path, string command, Maybe<string> mInput)
        {
            if (!(path is IRemotePath))
                return RsyncExitCode.ActionNotSupported;
            var remotePath = (IRemotePath)path;
            if (remotePath.Kind != RemotePath.PathKind.Rsh)
                return RsyncExitCode.ActionNotSupported;

            setEnvironmentVariables(remotePath);

            List<string> sshArgs = new List<string>();
            // Plain quoting is used here because the options go straight to ssh rather than inside
            // an rsync --rsh argument.
            sshArgs.Add(getSshOpts(false, false, remotePath, Maybe<ICygwinPath>.Nothing));
            sshArgs.Add(remotePath.UserAtHost);
            // The whole command is quoted as one ssh argument so the remote shell runs it as
            // typed.
            sshArgs.Add(quote(command));

            // The tunnel is disposed when the command ends; when it is not up, the ssh process is
            // never started.
            using (var tunnel = new SshTunnel(remotePath, this))
            {
                if (!tunnel.IsUp)
                    return RsyncExitCode.CouldNotEstablishConnection;
                return runProcess(sshCommand, mInput, sshArgs.ToArray());
            }
        }

        /// <summary>
        /// Sends the script on standard input to a remote shell that saves it in a randomly named
        /// file, runs it with bash and deletes it. Carriage returns are stripped so Windows line
        /// endings do not reach bash.
        /// </summary>
        public RsyncExitCode RunScriptRemotely(ICygwinPath path, string tmpPath, string script, string args)
        {
            if (string.IsNullOrEmpty(tmpPath))
                tmpPath = "/tmp";
            string tmpScriptPath = tmpPath + "/" + System.IO.Path.GetRandomFileName();
            string command = string.Format("cat > {0} && bash {0} {1} ; rm -f {0}", tmpScriptPath, args);
            script = script.Replace("\r", "");
            return RunRemoteCommand(path, command, script);
        }

        /// <summary>
        /// Starts a long-lived ssh port forward and returns the running process; the caller owns it
        /// and must stop it. setupTunnel true makes the port come from the tunnel's ssh port, and
        /// ExitOnForwardFailure makes ssh exit instead of idling when the forward cannot be bound.
        /// </summary>
        public Process StartSshTunnel(TunnelPath tunnelPath)
        {
            List<string> sshArgs = new List<string>();
            sshArgs.Add(getSshOpts(false, true, tunnelPath, Maybe<ICygwinPath>.Nothing));
            sshArgs.Add("-o ExitOnForwardFailure=yes");
            sshArgs.Add("-L " + tunnelPath.PortRedirect);
            sshArgs.Add("-n -N -T");
            sshArgs.Add(tunnelPath.TunnelUserAtHost);
            return startProcess(sshCommand, sshArgs.ToArray());
        }

        /// <summary>
        /// Windows-side path to ssh for processes started directly; getArgs builds its own
        /// Cygwin-style ssh path because there rsync launches ssh.
        /// </summary>
        string sshCommand
        {
            get
            {
                return options.SshPath.IsEmpty ? "ssh.exe" : options.SshPath.LogicalPath;
            }
        }

        /// <summary>
        /// Sets variables for the whole current process, which child processes inherit.
        /// RSYNC_PASSWORD is cleared first so a password from an earlier path is not passed on when
        /// the current path has none.
        /// </summary>
        void setEnvironmentVariables(ICygwinPath destination)
        {
            Environment.SetEnvironmentVariable("CYGWIN", "nontsec nodosfilewarning codepage:utf8");
            Environment.SetEnvironmentVariable("RSYNC_PASSWORD", null);

            if (destination is IHasPassword)
            {
                var h = (IHasPassword)destination;
                if (!string.IsNullOrEmpty(h.Password))
                {
                    Environment.SetEnvironmentVariable("RSYNC_PASSWORD", h.Password);
                }
            }
        }

        public Path OrigSourcePath { set { this.origSourcePath = value; } }

        public event LogEventHandler LogEvent;
        public event OutputTextHandler OutputEvent;

        /// <summary>
        /// True for a stream-directory entry or a file directly inside one, and only when NT stream
        /// backup is enabled; used to hide such files from LogEvent.
        /// </summary>
        bool isNtStreamsFile(Path path)
        {
            if (!options.EncryptionOptions.BackupNtStreams)
                return false;
            if (path.IsEmpty)
                return false;
            if (path.FileName == NtStreamsDir)
                return true;
            var p = path.Parent;
            if (p.IsEmpty)
                return false;
            if (p.FileName == NtStreamsDir)
                return true;
            return false;
        }

        Path getNtStreamsDirPath(Path path)
        {
            return path.Construct(NtStreamsDir);
        }

        /// <summary>
        /// Passes the file's parent and that parent's stream directory to Reparent, giving the
        /// location where the file's stream data is kept.
        /// </summary>
        Path getNtStreamsFilePath(Path path)
        {
            return path.Reparent(path.Parent, getNtStreamsDirPath(path.Parent));
        }

        bool OnRetryEvent()
        {
            return OnLogEvent(LogEventType.Retrying, Path.Empty, 0UL, 0UL, Maybe<string>.Nothing);
        }

        /// <summary>
        /// Bytes are counted toward the transfer limit even for hidden stream files, then
        /// cancellation is checked; the return value tells the caller whether to stop.
        /// </summary>
        bool OnLogEvent(LogEventType eventType, Path path, ulong fileSize, ulong bytesTransferred, Maybe<string> message)
        {
            if (LogEvent != null)
                if (!isNtStreamsFile(path))
                    LogEvent(eventType, path, fileSize, bytesTransferred, message);

            dataTransferMonitor.AddBytesTransferred(bytesTransferred);
            maybeCancel();

            return Cancelled;
        }

        void OnProgressEvent(string message)
        {
            OnLogEvent(LogEventType.FileProgress, Path.Empty, 0UL, 0UL, Maybe.Create(message));
        }

        void OnStartFileEvent(Path filePath)
        {
            OnLogEvent(LogEventType.StartingNewFile, filePath, 0UL, 0UL, Maybe<string>.Nothing);
        }

        /// <summary>
        /// Non-blocking variant of OnOutputEvent used by polling loops; when an output callback
        /// holds the lock it returns false rather than waiting, and that callback will check
        /// cancellation itself.
        /// </summary>
        bool TryEvent()
        {
            if (Monitor.TryEnter(callbackLock))
            {
                try
                {
                    return OnOutputEvent(Maybe<string>.Nothing, false);
                }
                finally
                {
                    Monitor.Exit(callbackLock);
                }
            }
            return false;
        }

        bool OnOutputEvent(Maybe<string> message, bool detailed)
        {
            if (OutputEvent != null)
                OutputEvent(message, detailed);
            maybeCancel();
            return Cancelled;
        }

        /// <summary>
        /// On the first cancel check after Cancelled becomes true, terminates the process, tunnel
        /// and any rsyncrypto processes, then acknowledges the cancel. The nesting counter makes
        /// recursive calls from the output raised by TerminateProc return at once.
        /// </summary>
        void maybeCancel()
        {
            if (Cancelled && maybeCancelNesting <= 0)
            {
                maybeCancelNesting++;
                try
                {
                    if (proc != null)
                    {
                        try
                        {
                            // A TERM signal is sent first so rsync can shut down; Kill is used
                            // after 60 seconds or if anything here throws.
                            TerminateProc(proc.Id);
                            proc.StartInfo.RedirectStandardInput = true;
                            proc.StartInfo.RedirectStandardError = true;
                            proc.StartInfo.RedirectStandardOutput = true;
                            proc.StartInfo.StandardErrorEncoding = Encoding.UTF8;
                            proc.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                            proc.OutputDataReceived += OutputHandler;
                            proc.ErrorDataReceived += OutputHandler;
                            // Reading was normally started already by startProcess, in which case
                            // these calls throw and the exceptions are ignored.
                            try
                            {
                                proc.BeginOutputReadLine();
                            }
                            catch
                            {
                            }
                            try
                            {
                                proc.BeginErrorReadLine();
                            }
                            catch
                            {
                            }
                            if (!proc.WaitForExit(60000))
                                proc.Kill();
                        }
                        catch
                        {
                            try
                            {
                                proc.Kill();
                            }
                            catch
                            {
                            }
                        }
                        // Cleared so later cancel checks skip the kill; the waiting loop in
                        // runProcess then ends through its exception handler as Killed.
                        proc = null;
                    }

                    if (tunnel != null)
                    {
                        try
                        {
                            tunnel.Dispose();
                        }
                        catch
                        {
                        }
                    }

                    // With encryption enabled rsync runs rsyncrypto as a filter, so those
                    // processes are stopped by name as well; this affects every process of that
                    // name on the machine.
                    if (options.EncryptionOptions.Mode != EncryptionOptions.ModeType.None)
                        killRsynCrypto();

                    CancelAcknowledged = true;
                }
                finally
                {
                    maybeCancelNesting--;
                }
            }
        }

        void killRsynCrypto()
        {
            foreach (var p in System.Diagnostics.Process.GetProcessesByName("rsyncrypto"))
            {
                try
                {
                    TerminateProc(p.Id);
                    if (!p.WaitForExit(60000))
                        p.Kill();
                }
                catch
                {
                    try
                    {
                        p.Kill();
                    }
                    catch
                    {
                    }
                }
            }
        }

        bool Cancelled{get {
            return cancelManager.Cancelled;
        }}

        bool CancelAcknowledged{set {
            cancelManager.CancelAcknowledged = value;
        }}

        /// <summary>
        /// Cancels once the summed byte counts from log events exceed the limit; for example with a
        /// limit of 1000, counts of 600 and 500 reach 1100 and cancel, while a limit of 0 never
        /// cancels.
        /// </summary>
        class DataTransferMonitor : IGetCancelProperty
        {
            ulong bytesTransferred;
            ulong maxBytesTransferred;

            public DataTransferMonitor(ulong maxBytesTransferred)
            {
                this.maxBytesTransferred = maxBytesTransferred;
            }

            public void AddBytesTransferred(ulong bytes)
            {
                this.bytesTransferred += bytes;
            }

            public bool CancelEnabled { set { } }
            public bool Cancelled { get { return (maxBytesTransferred > 0) && (bytesTransferred > maxBytesTransferred); } }
            public bool CancelAcknowledged { set { } }
        }

        DataTransferMonitor dataTransferMonitor;

        public void RegisterCanceller(IGetCancelProperty canceller)
        {
            cancelManager.RegisterCanceller(canceller);
        }

        public void UnregisterCanceller(IGetCancelProperty canceller)
        {
            cancelManager.UnregisterCanceller(canceller);
        }

        /// <summary>
        /// Returns the format string for the configured compare mode; it holds a {0} placeholder
        /// for the quoted directory, and other modes give Nothing so no compare arguments are
        /// added.
        /// </summary>
        Maybe<string> getCompareDestOption(CompareDestType compareDestType)
        {
            switch (compareDestType)
            {
            case CompareDestType.Compare:
                return Maybe.Create(rsyncArgs[RsyncArgsNames.CompareDest]);
            case CompareDestType.Copy:
                return Maybe.Create(rsyncArgs[RsyncArgsNames.CopyDest]);
            case CompareDestType.Link:
                return Maybe.Create(rsyncArgs[RsyncArgsNames.LinkDest]);
            default:
                return Maybe<string>.Nothing;
            }
        }

        /// <summary>
        /// Removes the marker component so the local path matches the real source directory used
        /// for filters and for resolving output names.
        /// </summary>
        ICygwinPath cleanSourcePath(ICygwinPath source)
        {
            return source.WithLocalPath(source.LocalPath.RemoveComponent(ObfuscationMarker));
        }

        /// <summary>
        /// Builds the rsync argument list in a fixed order: transfer options, then output and ssh
        /// options, then source and destination. Transfer options, filters and compare-dest entries
        /// are added only when a destination exists, because the first loop runs at most once over
        /// the Maybe. It also stores the cleaned source path that HandleOutput later uses.
        /// </summary>
        List<string> getArgs(ICygwinPath source, Maybe<ICygwinPath> destination, IEnumerable<Path> compareDest, Maybe<Path> filterFile, bool isFile)
        {
            var c_source = cleanSourcePath(source);
            this.source = c_source.LocalPath;
            List<string> args = new List<string>();
            foreach (var bp in destination)
            {
                args.Add(rsyncArgs[RsyncArgsNames.RsyncMode]);
                // Compression is skipped when encrypting, as rsyncrypto output would gain little
                // from it.
                if (options.Compress && (options.EncryptionOptions.Mode == EncryptionOptions.ModeType.None))
                    args.Add(rsyncArgs[RsyncArgsNames.Compress]);
                if (options.WholeFile)
                    args.Add(rsyncArgs[RsyncArgsNames.WholeFile]);
                if (options.DeleteFiles)
                    args.Add(rsyncArgs[RsyncArgsNames.DeleteFiles]);
                if (!options.OverWrite)
                    args.Add(rsyncArgs[RsyncArgsNames.IgnoreExisting]);
                if (options.UpdateOnly)
                    args.Add(rsyncArgs[RsyncArgsNames.Update]);
                if (options.AlwaysCopy)
                    args.Add(rsyncArgs[RsyncArgsNames.AlwaysCopy]);
                if (!options.Perms)
                    args.Add(rsyncArgs[RsyncArgsNames.NoPerms]);
                if (!options.Owner)
                    args.Add(rsyncArgs[RsyncArgsNames.NoOwner]);
                if (!options.Group)
                    args.Add(rsyncArgs[RsyncArgsNames.NoGroup]);
                if (options.PreserveHardLinks)
                    args.Add(rsyncArgs[RsyncArgsNames.PreserveHardLinks]);
                if (!options.IncrementalRecursion)
                    args.Add(rsyncArgs[RsyncArgsNames.NoIncRecursive]);
                // Exactly one of the four chmod variants is always added, chosen by the readable
                // and writable flags.
                if (options.ChmodAllReadable)
                    if (options.ChmodAllWriteable)
                        args.Add(rsyncArgs[RsyncArgsNames.ChmodReadableWriteable]);
                    else
                        args.Add(rsyncArgs[RsyncArgsNames.ChmodReadableNoWriteable]);
                else
                    if (options.ChmodAllWriteable)
                        args.Add(rsyncArgs[RsyncArgsNames.ChmodNoReadableWriteable]);
                    else
                        args.Add(rsyncArgs[RsyncArgsNames.ChmodNoReadableNoWriteable]);
                args.Add(rsyncArgs[RsyncArgsNames.OutFormat]);
                // Fractions are truncated: a window of 2.9 seconds becomes 2 and one under a
                // second adds no option.
                long seconds = (long)options.DateTimeWindow.TotalSeconds;
                if (seconds != 0)
                    args.Add(string.Format(rsyncArgs[RsyncArgsNames.ModifyWindow], seconds.ToString()));
                if (options.BandwidthLimit > 0)
                    args.Add(string.Format(rsyncArgs[RsyncArgsNames.BandwidthLimit], options.BandwidthLimit.ToString()));
                var timeout = (uint)options.Timeout.TotalSeconds;
                if (timeout > 0)
                    args.Add(string.Format(rsyncArgs[RsyncArgsNames.Timeout], timeout.ToString()));
                // KeepPartial takes precedence; InPlace is used only when partial files are not
                // kept.
                if (options.KeepPartial)
                    args.Add(rsyncArgs[RsyncArgsNames.KeepPartial]);
                else if (options.InPlace)
                    args.Add(rsyncArgs[RsyncArgsNames.InPlace]);
                if (options.DryRun)
                    args.Add(rsyncArgs[RsyncArgsNames.DryRun]);
                addEncryptionOptions(options.EncryptionOptions, source, bp, args);
                if (!isFile)
                    addFilters(filterFile, args, c_source);

                // The count is capped at the smaller of the user limit and 20; with a user limit
                // of 30 and 25 entries only the first 20 become arguments. The break leaves only
                // the inner loop, which is enough because the outer Maybe yields at most one
                // format.
                int hit = 0;
                int hitMax = Math.Min(options.UserMaxLinkDestArgCount, HARD_LIMIT_ON_LINK_DEST_ARG_COUNT);
                foreach (string arg in getCompareDestOption(options.CompareDestType))
                    foreach (var dest in compareDest)
                    {
                        // For single-file copies the compare directory is the file's parent
                        // folder.
                        var cDest = (isFile ? dest.Parent : dest).CygwinPath;
                        // Paths on a remote shell get spaces and shell characters escaped because
                        // the remote shell parses them again.
                        if (isRshPath(bp))
                            cDest = escapeSpaces(cDest);
                        args.Add(string.Format(arg, quote(cDest)));
                        hit++;
                        if (hit >= hitMax)
                            break;
                    }

                if (options.ShowStats)
                    args.Add(rsyncArgs[RsyncArgsNames.Stats]);
            }
            if (options.Verbose)
                args.Add(rsyncArgs[RsyncArgsNames.Verbose]);
            if (options.Allow8BitOutput)
                args.Add(rsyncArgs[RsyncArgsNames.HighBitOutput]);
            else
                args.Add(rsyncArgs[RsyncArgsNames.NoHighBitOutput]);
            if (options.Progress)
                args.Add(rsyncArgs[RsyncArgsNames.Progress]);
            if (!options.RemoteRsyncPath.IsEmpty)
                args.Add(string.Format(rsyncArgs[RsyncArgsNames.RemoteRsyncPath], quote(escapeSpaces(options.RemoteRsyncPath.CygwinPath))));
            // ssh is needed when either end is an rsh path; its options are embedded in one quoted
            // --rsh argument.
            bool sshRequired = false;
            if (isRshPath(source))
                sshRequired = true;
            foreach (var bp in destination)
                if (isRshPath(bp))
                    sshRequired = true;
            if (sshRequired)
            {
                // Cygwin-style path because rsync, not this code, starts ssh.
                string sshCommand = singleQuote(options.SshPath.IsEmpty ? "ssh" : options.SshPath.CygwinPath);
                string sshOpts = getSshOpts(true, false, source, destination);
                args.Add(string.Format(rsyncArgs[RsyncArgsNames.RemoteShell], quote(sshCommand + sshOpts)));
            }
            if (!string.IsNullOrEmpty(options.RsyncExtraOptions))
                args.Add(options.RsyncExtraOptions);
            // A directory source uses the Cygwin directory form so rsync copies its contents,
            // while a file source uses the plain path.
            string cygSource = isFile ? source.CygwinPath : source.CygwinDirPath;
            if (isRshPath(source))
                cygSource = escapeSpaces(cygSource, !options.EncryptionOptions.ObfuscationFilePath.IsEmpty);

            args.Add(quote(cygSource));
            foreach (var a in destination)
            {
                var clearDestination = a.CygwinPath;
                if (isRshPath(a))
                    clearDestination = escapeSpaces(clearDestination);
                
                args.Add(quote(clearDestination));
            }
            return args;
        }

        /// <summary>
        /// Builds ssh options that turn off interactive authentication so a missing key fails
        /// rather than waiting for input. escapeForRsyncCommandLine escapes the known-hosts quotes
        /// because the result sits inside the quoted --rsh argument. The port comes from the second
        /// path, then the first, then 22; for tunnels setupTunnel picks the ssh port, otherwise the
        /// local forwarded port.
        /// </summary>
        string getSshOpts(bool escapeForRsyncCommandLine, bool setupTunnel, ICygwinPath path1, Maybe<ICygwinPath> mPath2)
        {
            string sshOpts = " -o PasswordAuthentication=no -o KbdInteractiveAuthentication=no";
            sshOpts += " -o StrictHostKeyChecking=" + (options.SshStrictHostKeyChecking ? "yes" : "no");
            if (!options.SshKnownHostsPath.IsEmpty)
            {
                var p = options.SshKnownHostsPath.CygwinPath;
                p = escapeForRsyncCommandLine ? escapedQuote(p) : quote(p);
                sshOpts += " -o UserKnownHostsFile=" + singleQuote(p);
            }
            if (!options.SshPrivateKeyPath.IsEmpty)
            {
                sshOpts += " -i " + singleQuote(options.SshPrivateKeyPath.CygwinPath);
            }
            var secs = (uint)options.SshServerAliveInterval.TotalSeconds;
            if (secs > 0)
                sshOpts += " -o ServerAliveInterval=" + secs.ToString();
            if (!string.IsNullOrEmpty(options.SshExtraOptions))
                sshOpts += " " + options.SshExtraOptions;
            sshOpts += " -p " + (getPort(mPath2, setupTunnel) ?? getPort(path1, setupTunnel) ?? 22).ToString();
            return sshOpts;
        }

        static bool isRshPath(ICygwinPath path)
        {
            return path is IRemotePath && ((IRemotePath)path).Kind == RemotePath.PathKind.Rsh;
        }

        /// <summary>
        /// Returns null for paths that carry no port, which lets the caller fall through to the
        /// next candidate.
        /// </summary>
        static uint? getPort(ICygwinPath path, bool setupTunnel)
        {
            if (path is TunnelPath)
            {
                var tunnelPath = (TunnelPath)path;
                return setupTunnel ? tunnelPath.SshPort : tunnelPath.LocalPort;
            }
            else if (path is RemotePath && isRshPath(path))
            {
                return ((RemotePath)path).Port;
            }
            return null;
        }

        static uint? getPort(Maybe<ICygwinPath> mPath, bool setupTunnel)
        {
            foreach (var path in mPath)
                return getPort(path, setupTunnel);
            return null;
        }

        /// <summary>
        /// Builds one rsyncrypto command line used as an rsync filter: optional decrypt flag, risky
        /// writes, extra configured arguments, key-deletion option when deleting files and gzip
        /// path, then the literal %s and %d tokens and the two key paths. The delete option can be
        /// turned off by setting its configured value to an empty string.
        /// </summary>
        List<string> getRsyncryptoArgs(bool decrypt, EncryptionOptions encryptionOptions)
        {
            List<string> args = new List<string>();
            var rsyncryptoPath = encryptionOptions.RsyncryptoPath.IsEmpty ? "rsyncrypto" : encryptionOptions.RsyncryptoPath.CygwinPath;
            args.Add(quote(rsyncryptoPath));
            if (decrypt)
                args.Add("-d");
            if (encryptionOptions.RsyncryptoRiskyWrites)
                args.Add("--risky-writes");
            string extraOptions = ConfigHelper.Default.GetProperty("", "RSyncryptoExtraArgs", "");
            if (!extraOptions.IsNullOrEmpty())
                args.Add(extraOptions);
            if (options.DeleteFiles)
            {
                string option = ConfigHelper.Default.GetProperty("", "RSyncryptoDeleteDestFiles", "--delete-keys");
                if (!option.IsNullOrEmpty())
                    args.Add(option);
            }
            if (!encryptionOptions.GzipPath.IsEmpty)
                args.Add(quote("--gzip=" + encryptionOptions.GzipPath.CygwinPath));
            args.Add("%s");
            args.Add("%d");
            args.Add(quote(encryptionOptions.FileKeyPath.CygwinPath));
            args.Add(quote(encryptionOptions.PrivateKeyPath.CygwinPath));
            return args;
        }

        /// <summary>
        /// Only local paths qualify; the capability check asks for write-directory support for a
        /// destination and read support for a source.
        /// </summary>
        static bool pathSupportsNtfsStreams(ICygwinPath cygPath, bool testWrite)
        {
            if (!(cygPath is Path))
                return false;
            var path = (Path)cygPath;
            var caps = WelmeVio.BA.BackupEngines.FileCopy.DestinationCapabilities.GetCapabilities(path, false);
            return testWrite ? caps.BackupWriteDirectory : caps.BackupRead;
        }

        void addEncryptionOptions(EncryptionOptions encryptionOptions, ICygwinPath source, ICygwinPath dest, List<string> args)
        {
            if (encryptionOptions.Mode == EncryptionOptions.ModeType.Encrypt)
            {
                var sourceFilterString = string.Join(" ", getRsyncryptoArgs(false, encryptionOptions).ToArray());
                if (!string.IsNullOrEmpty(sourceFilterString))
                    args.Add("--source-filter=" + singleQuote(sourceFilterString));
            }
            if (encryptionOptions.Mode == EncryptionOptions.ModeType.Decrypt)
            {
                var basisFilterString = string.Join(" ", getRsyncryptoArgs(false, encryptionOptions).ToArray());
                if (!string.IsNullOrEmpty(basisFilterString))
                    args.Add("--basis-filter=" + singleQuote(basisFilterString));
                var destFilterString = string.Join(" ", getRsyncryptoArgs(true, encryptionOptions).ToArray());
                if (!string.IsNullOrEmpty(destFilterString))
                    args.Add("--dest-filter=" + singleQuote(destFilterString));
            }
            if (encryptionOptions.BackupNtStreams && pathSupportsNtfsStreams(source, false))
                args.Add("--backup-nt-streams");
            if (encryptionOptions.RestoreNtStreams && pathSupportsNtfsStreams(dest, true))
                args.Add("--restore-nt-streams");
            if (encryptionOptions.TimesOnly)
                args.Add("--times-only");
            if (!encryptionOptions.SourceFilterTmpPath.IsEmpty)
                args.Add("--source-filter-tmp=" + quote(encryptionOptions.SourceFilterTmpPath.CygwinPath));
            if (!encryptionOptions.ObfuscationFilePath.IsEmpty)
                args.Add("--obfuscation-file=" + quote(encryptionOptions.ObfuscationFilePath.CygwinPath));
            if (encryptionOptions.Deobfuscate && source is Path && dest is Path)
                args.Add("--local-deobfuscate");
            if (!encryptionOptions.FileSizeCacheDirectory.IsEmpty)
            {
                var volumeComponent = origSourcePath.DriveLetter.Match(
                    () => origSourcePath.VolumeGuid.Match("fscache", guid => guid.ToString()),
                    driveLetter => driveLetter.ToString());
                var fscachePath = encryptionOptions.FileSizeCacheDirectory.Construct((Path.Component)volumeComponent);
                args.Add("--file-size-cache=" + quote(fscachePath.CygwinPath));
            }
        }

        /// <summary>
        /// Without a filter file every rule becomes a separate command-line filter argument. With
        /// one, a single merge rule points rsync at the file, and the rules are written to it in
        /// UTF-8 without a byte-order mark; each rule is also echoed to the output before its case
        /// variants are written.
        /// </summary>
        void addFilters(Maybe<Path> filterFile, List<string> args, ICygwinPath sourcePath)
        {
            bool sourceIsRemote = !(sourcePath is Path);

            filterFile.Match(() =>
            {
                foreach (string filter in getFilters(sourcePath))
                    foreach (string filter1 in makeCaseInsensitive(filter, sourceIsRemote))
                        args.Add(string.Format(rsyncArgs[RsyncArgsNames.Filter], quote(filter1)));
            }, filterFilePath =>
            {
                args.Add(string.Format(rsyncArgs[RsyncArgsNames.Filter], quote(". " + filterFilePath.CygwinPath)));
                using (var sw = new StreamWriter(filterFilePath.LogicalPath, false, new UTF8Encoding(false)))
                {
                    foreach (string filter in getFilters(sourcePath))
                    {
                        OnOutputEvent(filter, false);
                        foreach (string filter1 in makeCaseInsensitive(filter, sourceIsRemote))
                            sw.WriteLine(filter1);
                    }
                }
            });
        }

        IEnumerable<WildcardSelection> expandWildcardForNtStreams(WildcardSelection selection)
        {
            yield return selection;
            if (options.EncryptionOptions.UseNtStreams)
                if (!selection.ApplyToSubFolders)
                    yield return selection.TranslatePath(getNtStreamsDirPath);
        }

        /// <summary>
        /// Each selection is followed by a translated one for its stream-data file, so stream data
        /// is selected or excluded together with the file.
        /// </summary>
        IEnumerable<IPathSelection> expandPathSelectionsForNtStreams(IEnumerable<IPathSelection> selections)
        {
            foreach (var selection in selections)
            {
                yield return selection;
                if (options.EncryptionOptions.UseNtStreams)
                    yield return new TranslatedSelection(getNtStreamsFilePath, selection, false);
            }
        }

        /// <summary>
        /// Produces rules in priority order, since rsync applies the first matching rule:
        /// stream-directory exclusion, VSS exclusions and inclusions, user exclusions and
        /// inclusions, then path selections.
        /// </summary>
        IEnumerable<string> getFilters0(ICygwinPath sourcePath)
        {
            if (options.EncryptionOptions.ExcludeNtStreamsDirs)
                yield return "- " + NtStreamsDir.Name + "/";
            foreach (var exclusion in options.VssExclusions)
                foreach (var exclusion1 in expandWildcardForNtStreams(exclusion))
                    foreach (var exclusionRule in getExclusionRules(exclusion1, sourcePath))
                        yield return exclusionRule;
            foreach (var inclusion in options.VssInclusions)
                foreach (var inclusion1 in expandWildcardForNtStreams(inclusion))
                    foreach (var inclusionRule in getInclusionRules(inclusion1, sourcePath))
                        yield return inclusionRule;
            foreach (var exclusion in options.Exclusions)
                foreach (var exclusion1 in expandWildcardForNtStreams(exclusion))
                    foreach (var exclusionRule in getExclusionRules(exclusion1, sourcePath))
                        yield return exclusionRule;
            foreach (var inclusion in options.Inclusions)
                foreach (var inclusion1 in expandWildcardForNtStreams(inclusion))
                    foreach (var inclusionRule in getInclusionRules(inclusion1, sourcePath))
                        yield return inclusionRule;
            foreach (var selections in options.MaybeSelections)
                foreach (var selectionsRule in getSelectionsRules(selections, sourcePath.LocalPath))
                    yield return selectionsRule;
        }

        /// <summary>
        /// Removes duplicate rules while keeping each first occurrence in place, so the priority
        /// order survives.
        /// </summary>
        IEnumerable<string> getFilters(ICygwinPath sourcePath)
        {
            List<string> filters = new List<string>();
            foreach (var p in getFilters0(sourcePath))
            {
                if (!filters.Contains(p))
                    filters.Add(p);
            }
            return filters;
        }

        /// <summary>
        /// Rules from explicit path selections, closed with "- *" so anything not included is
        /// excluded.
        /// </summary>
        IEnumerable<string> getSelectionsRules(IPathSelections selections, Path sourcePath)
        {
            // Reverse the order because the order is significant, and the selections are not added in reverse order.
            var reversedSelections = new List<IPathSelection>(selections);
            reversedSelections.Reverse();

            foreach (var selection in expandPathSelectionsForNtStreams(reversedSelections))
            {
                if (selection.IsInclude)
                {
                    foreach (var rule in getIncludeSelectionRules(selection.Path, selection.IsDirectory, sourcePath))
                        yield return rule;
                }
                else
                {
                    foreach (var rule in getExcludeSelectionRules(selection.Path, selection.IsDirectory, sourcePath))
                        yield return rule;
                }
            }

            yield return "- *";
        }

        /// <summary>
        /// Anchors a relative filter path at the transfer root: "docs/a.txt" becomes "/docs/a.txt",
        /// "." becomes empty, and paths starting with "/" or "~" are kept.
        /// </summary>
        string formatFilterPath(string p)
        {
            if (p.StartsWith("/") || p.StartsWith("~"))
                return p;

            if (p == ".")
                return "";

            return "/" + p;
        }

        /// <summary>
        /// Adds the "/" modifier only for absolute paths.
        /// </summary>
        string filterModifier(Path p)
        {
            if (p.IsRelativePath)
                return "";

            return "/";
        }

        /// <summary>
        /// Emits an include rule for the path and each of its parents so rsync descends into every
        /// directory on the way. For source C:\data and path C:\data\docs\a.txt the rules are "+
        /// /docs/a.txt" and "+ /docs"; paths outside the source that are not relative produce
        /// nothing.
        /// </summary>
        IEnumerable<string> getPathIncludeRules(Path path, Path sourcePath)
        {
            if ((path != sourcePath) && !path.IsSubPath(sourcePath) && !path.IsRelativePath)
                yield break;
            path = path.RelativeTo(sourcePath);

            bool protectDestFiles = this.RSyncryptoProtectDestinationFiles;

            while (!path.IsEmpty)
            {
                string filter = path.CygwinPath;
                if (string.IsNullOrEmpty(filter) || filter == ".")
                    break;

                string selectionText = "+" + filterModifier(path) + " " + formatFilterPath(filter);
                yield return selectionText;

                if (!options.EncryptionOptions.ObfuscationFilePath.IsEmpty & protectDestFiles)
                    yield return "P" + selectionText.Substring(1);

                path = path.Parent;
            }
        }

        IEnumerable<string> getIncludeSelectionRules(Path path, bool isDirectory, Path sourcePath)
        {
            if ((path != sourcePath) && !path.IsSubPath(sourcePath) && !path.IsRelativePath)
                yield break;
            path = path.RelativeTo(sourcePath);

            string selectionText = "+" + filterModifier(path) + " " + formatFilterPath(path.CygwinPath);
            if (isDirectory)
                selectionText += "/**";
            yield return selectionText;

            if (!options.EncryptionOptions.ObfuscationFilePath.IsEmpty && this.RSyncryptoProtectDestinationFiles)
                yield return "P" + selectionText.Substring(1);

            foreach (var rule in getPathIncludeRules(path, sourcePath))
                yield return rule;
        }

        IEnumerable<string> getExcludeSelectionRules(Path path, bool isDirectory, Path sourcePath)
        {
            if ((path != sourcePath) && !path.IsSubPath(sourcePath) && !path.IsRelativePath)
                yield break;
            path = path.RelativeTo(sourcePath);

            string selectionText = "-" + filterModifier(path) + " " + formatFilterPath(path.CygwinPath);
            yield return selectionText;

            if (isDirectory)
                yield return selectionText + "/**";
        }

        static bool isAsciiLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        /// <summary>
        /// Gives the pattern text for one character: ASCII letters become a bracket class such as
        /// "[aA]", caseless characters stay as they are, and other cased characters give several
        /// alternatives, for example "é" and "É", which become separate rules.
        /// </summary>
        static IEnumerable<string> makeCaseInsensitiveChar(char c)
        {
            string s = c.ToString();
            string lower = s.ToLowerInvariant();
            string upper = s.ToUpperInvariant();
            if (isAsciiLetter(c))
                yield return string.Format("[{0}{1}]", lower, upper);
            else if (s == upper && s == lower)
                yield return s;
            else if (s == lower)
            {
                yield return s;
                yield return upper;
            }
            else if (s == upper || upper == lower)
            {
                yield return s;
                yield return lower;
            }
            else
            {
                yield return s;
                yield return lower;
                yield return upper;
            }
        }

        // Since rsync's '-I' option (which enables case-insensitive matching) only works for Windows 
        // a simulation of such an option is done here instread.
        IEnumerable<string> makeCaseInsensitive(string rule, bool sourceIsRemote)
        {
            if (!options.EncryptionOptions.ObfuscationFilePath.IsEmpty && rule.StartsWith("P") | sourceIsRemote)
            { // Protect filters are inverted on the receiving side of rsync
                yield return rule;
                yield break;
            }

            int n = rule.IndexOf(' ');
            string prefix;
            string subrule;
            if (n < 0)
            {
                prefix = "";
                subrule = rule;
            }
            else
            {
                prefix = rule.Substring(0, n);
                subrule = rule.Substring(n);
            }
            var reps = from _ in subrule select makeCaseInsensitiveChar(_);
            var crosses = Enumerable<string>.CrossProduct(reps).Take(100);
            foreach (var liststr in crosses)
            {
                var sb = new StringBuilder();
                sb.Append(prefix);
                foreach (var str in liststr)
                    sb.Append(str);
                yield return sb.ToString();
            }
        }

        IEnumerable<string> getWildcardSelectionRules(WildcardSelection selection, bool isInclude, ICygwinPath sourcePath)
        {
            var baseFolder = selection.BaseFolder;

            // A relative base folder is resolved against the source volume root.
            if (baseFolder.IsRelativePath && sourcePath is Path)
                baseFolder = sourcePath.LocalPath.VolumeRoot.ApplyRelative(baseFolder);

            string path;
            if (baseFolder.IsEmpty || baseFolder == sourcePath.LocalPath)
                path = selection.ApplyToSubFolders ? "" : "/";
            else if (sourcePath.LocalPath.IsSubPath(baseFolder) && selection.ApplyToSubFolders)
                path = "";
            else
            {
                if ((baseFolder != sourcePath.LocalPath) && !baseFolder.IsSubPath(sourcePath.LocalPath) &&
                        !baseFolder.IsRelativePath)
                    yield break;
                path = "/" + baseFolder.RelativeTo(sourcePath.LocalPath).CygwinPath + "/";
            }
            var action = (isInclude ? "+ " : "- ") + path;
            var pattern = selection.Mask;
            yield return action + pattern;
            if (isInclude && !options.EncryptionOptions.ObfuscationFilePath.IsEmpty && this.RSyncryptoProtectDestinationFiles)
                yield return "P " + path + pattern;
            if (selection.ApplyToSubFolders && path != "" && path != "/")
            {
                yield return action + "**/" + pattern;
                if (isInclude && !options.EncryptionOptions.ObfuscationFilePath.IsEmpty && this.RSyncryptoProtectDestinationFiles)
                    yield return "P " + path + "**/" + pattern;
            }
        }

        IEnumerable<string> getExclusionRules(WildcardSelection exclusion, ICygwinPath sourcePath)
        {
            return getWildcardSelectionRules(exclusion, false, sourcePath);
        }

        /// <summary>
        /// Inclusions also include their base folder and its parents so rsync can reach the matched
        /// files.
        /// </summary>
        IEnumerable<string> getInclusionRules(WildcardSelection inclusion, ICygwinPath sourcePath)
        {
            foreach (var rule in getWildcardSelectionRules(inclusion, true, sourcePath))
                yield return rule;
            foreach (var rule in getPathIncludeRules(inclusion.BaseFolder, sourcePath.LocalPath))
                yield return rule;
        }

        /// <summary>
        /// Runs rsync inside an SshTunnel and refines the exit code: a kill caused by the byte
        /// limit becomes MaxDataTransferExceeded, and any other failure is replaced by the error
        /// recognised from output when there is one. The tunnel field is cleared in the finally
        /// block so cancellation never disposes a finished tunnel.
        /// </summary>
        RsyncExitCode runRsyncProcess(ICygwinPath path, string cmd, params string[] args)
        {
            try
            {
                using (var tunnel = new SshTunnel(path, this))
                {
                    this.tunnel = tunnel;
                    if (!tunnel.IsUp)
                        return RsyncExitCode.CouldNotEstablishConnection;

                    this.supplementaryExitCode = RsyncExitCode.Success;
                    this.transferStarted = false;
                    RsyncExitCode exitCode = runProcess(cmd, args);
                    if (exitCode == RsyncExitCode.Killed && dataTransferMonitor.Cancelled)
                        return RsyncExitCode.MaxDataTransferExceeded;
                    
                    switch (exitCode)
                    {
                    case RsyncExitCode.Success:
                    case RsyncExitCode.Killed:
                        break;

                    default:
                        if (this.supplementaryExitCode != RsyncExitCode.Success)
                            return this.supplementaryExitCode;
                        break;
                    }
                    // Failure to preserve meta data will be considered success
                    if (exitCode == RsyncExitCode.PartialTransferDueToVanishedSourceFiles)
                        return RsyncExitCode.Success;
                    return exitCode;
                }
            }
            finally
            {
                this.tunnel = null;
            }
        }

        Process startProcess(string cmd, params string[] args)
        {
            return startProcess(cmd, Maybe<string>.Nothing, args);
        }

        /// <summary>
        /// Starts the process with both output streams read asynchronously as UTF-8 through
        /// OutputHandler, echoing the full command line first. Optional input is written and
        /// standard input closed, so the child sees end of input.
        /// </summary>
        Process startProcess(string cmd, Maybe<string> mInput, params string[] args)
        {
            string allargs = string.Join(" ", args);
            var proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = cmd;
            proc.StartInfo.Arguments = allargs;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardInput = true;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.StandardErrorEncoding = Encoding.UTF8;
            proc.StartInfo.StandardOutputEncoding = Encoding.UTF8;
            proc.OutputDataReceived += OutputHandler;
            proc.ErrorDataReceived += OutputHandler;
            OnOutputEvent(cmd + " " + allargs + "\n", false);
            proc.Start();
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();
            foreach (var input in mInput)
            {
                var sw = proc.StandardInput;
                sw.Write(input);
                sw.Close();
            }
            return proc;
        }


        RsyncExitCode runProcess(string cmd, params string[] args)
        {
            return runProcess(cmd, Maybe<string>.Nothing, args);
        }

        /// <summary>
        /// Enables cancellation, then waits in slices of waitInterval, polling TryEvent so a cancel
        /// is noticed even when the process prints nothing. A start failure raises Win32Exception
        /// and maps to CouldNotStartProgram; any other exception, including one after cancellation
        /// has cleared proc, maps to Killed. Exit code -1 also means Killed; any other code is cast
        /// to RsyncExitCode.
        /// </summary>
        RsyncExitCode runProcess(string cmd, Maybe<string> mInput, params string[] args)
        {
            try
            {
                cancelManager.CancelEnabled = true;
                proc = startProcess(cmd, mInput, args);
                while (!proc.WaitForExit((int)waitInterval.TotalMilliseconds))
                    TryEvent();
                // The untimed wait makes sure the asynchronous output handlers have finished
                // before the exit code is read.
                proc.WaitForExit();
                cancelManager.CancelEnabled = false;
            }
            catch (Win32Exception)
            {
                return RsyncExitCode.CouldNotStartProgram;
            }
            catch (Exception)
            {
                return RsyncExitCode.Killed;
            }
            if (proc == null)
                return RsyncExitCode.CouldNotStartProgram;
            if (proc.ExitCode == -1)
                return RsyncExitCode.Killed;

            return (RsyncExitCode)proc.ExitCode;
        }

        /// <summary>
        /// Sends TERM through the configured kill program and waits up to 10 seconds for it; errors
        /// are reported as output rather than thrown.
        /// </summary>
        void TerminateProc(int procId)
        {
            try
            {
                Process killProc = startProcess(options.KillPath.LogicalPath, "-TERM", procId.ToString());
                if (!killProc.WaitForExit(10000))
                    killProc.Kill();
            }
            catch (Exception ex)
            {
                OnOutputEvent(ex.Message, false);
            }
        }

        /// <summary>
        /// Splits a line into at most five colon-separated fields; the first field selects send,
        /// recv or del. For "recv:2048:512:docs/a.txt:x" it raises Receive for "/docs/a.txt" with
        /// size 2048 and 512 bytes. Unparsable numbers stay zero, and other lines go to
        /// HandleOutput.
        /// </summary>
        void OutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            lock (callbackLock)
            {
                if (!string.IsNullOrEmpty(outLine.Data))
                {
                    string[] parts = outLine.Data.Split(new char[] { ':' }, 5);
                    if (parts.Length != 5)
                    {
                        HandleOutput(outLine.Data);
                        return;
                    }

                    LogEventType t;
                    switch (parts[0])
                    {
                    case "send":
                        t = LogEventType.Send;
                        break;
                    case "recv":
                        t = LogEventType.Receive;
                        break;
                    case "del.":
                        t = LogEventType.Delete;
                        break;
                    default:
                        HandleOutput(outLine.Data);
                        return;
                    }

                    if (options.DetailedLogs)
                        OnOutputEvent(outLine.Data, true);
                    Path path = Path.FromCygwinPath("/" + parts[3]);
                    ulong fileSize = 0;
                    ulong bytesTransferred = 0;
                    try
                    {
                        fileSize = ulong.Parse(parts[1]);
                    }
                    catch
                    {
                    }
                    try
                    {
                        bytesTransferred = ulong.Parse(parts[2]);
                    }
                    catch
                    {
                    }
                    OnLogEvent(t, path, fileSize, bytesTransferred, Maybe<string>.Nothing);
                    transferStarted = true;
                }
            }
        }

        /// <summary>
        /// With progress on, recognises percentage/time progress lines and lines that look like a
        /// relative file name, while excluding summary, header and known error lines. Relative
        /// names are resolved against the current source before OnStartFileEvent.
        /// </summary>
        void HandleOutput(string message)
        {
            if (options.Progress)
            {
                if (rxProgress.IsMatch(message))
                {
                    OnProgressEvent(message);
                    return;
                }
                if (message.Contains("/") && !message.StartsWith("/") && !message.Contains(":") &&
                    !message.StartsWith("sent ") &&
                    !message.StartsWith("total ") && !message.StartsWith("sending ") &&
                    !message.StartsWith("created directory ") &&
                    !message.StartsWith("receiving ") && !message.Contains("files to consider ") &&
                    !matchesAnyErrorRegex(message))
                {
                    Path filePath = Path.FromCygwinPath(message);
                    if (filePath.IsRelativePath && !this.source.IsEmpty)
                        filePath = this.source.ApplyRelative(filePath);
                    OnStartFileEvent(filePath);
                    if (options.DetailedLogs)
                        OnOutputEvent(message, true);
                    return;
                }
            }
            OnOutputEvent(message, false);
        }

        static string quote(params object[] args)
        {
            return "\"" + concat(args) + "\"";
        }

        static string singleQuote(params object[] args)
        {
            return "'" + concat(args) + "'";
        }

        static string escapedQuote(params object[] args)
        {
            return "\\\"" + concat(args) + "\\\"";
        }

        /// <summary>
        /// Escapes the spaces in a text for use as an rsync command, e.g. in an --rsh option.
        /// </summary>
        /// <param name="s">The text to escape.</param>
        static string escapeSpaces(string s, bool stopAtObfuscationMarker)
        {
            var marker = ObfuscationMarker.Name;
            var index = s.IndexOf(marker);
            string s1, s2;
            if (index < 0)
            {
                s1 = s;
                s2 = "";
            }
            else
            {
                s1 = s.Substring(0, index);
                s2 = s.Substring(index);
            }
            s1 = s1.Replace(" ", "\\ ").Replace("&", "\\&").Replace(";", "\\;").Replace("'", "\\'").Replace("(", "\\(").Replace(")", "\\)");
            return s1 + s2;
        }

        static string escapeSpaces(string s)
        {
            return escapeSpaces(s, false);
        }

        static string escapeBackslashes(string s)
        {
            return s.Replace("\\", "\\\\");

        }

        static string concat(params object[] objs)
        {
            StringBuilder sb = new StringBuilder();
            foreach (object o in objs)
                sb.Append(o.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Lists exit codes treated as transient network or process failures; all others, including
        /// success, end the retry loop.
        /// </summary>
        static bool needsRetry(RsyncExitCode code)
        {
            switch (code)
            {
            case RsyncExitCode.SocketIOError:
            case RsyncExitCode.FileIOError:
            case RsyncExitCode.IPCError:
            case RsyncExitCode.ErrorStartingClientServerProtocol:
            case RsyncExitCode.SiblingCrashed:
            case RsyncExitCode.SiblingTerminated:
            case RsyncExitCode.PartialTransferDueToError:
            case RsyncExitCode.TimeoutInDataSendReceive:
            case RsyncExitCode.TimeoutWaitingForDaemonConnection:
            case RsyncExitCode.RemoteCommandFailed:
            case RsyncExitCode.SshError:
            case RsyncExitCode.CouldNotEstablishConnection:
            case RsyncExitCode.LostConnection:
                return true;
            default:
                return false;
            }
        }

        /// <summary>
        /// Returns true when the run should stop: when the announcement or retry event reports a
        /// cancel, or when TryEvent does during the wait. The wait lasts RetryInterval and checks
        /// for cancellation every waitInterval.
        /// </summary>
        bool waitForRetry(int retriesRemaining)
        {
            string s = string.Format(lsRetryMessage, retriesRemaining + 1, options.RetryInterval.TotalMinutes);
            if (OnOutputEvent(s, false) | OnRetryEvent())
                return true;
            var start = DateTime.UtcNow;
            cancelManager.CancelEnabled = true;
            while ((DateTime.UtcNow - start) < options.RetryInterval)
            {
                if (TryEvent())
                    return true;
                Thread.Sleep(waitInterval);
            }
            cancelManager.CancelEnabled = false;
            return false;
        }

        /// <summary>
        /// Failures are ignored; ssh will then report its own error when it cannot write the file.
        /// </summary>
        void createKnownHostsDirectory()
        {
            if (!options.SshKnownHostsPath.IsEmpty)
            {
                var dirPath = options.SshKnownHostsPath.Parent;
                try
                {
                    if (!Directory.Exists(dirPath.LogicalPath))
                        Directory.CreateDirectory(dirPath.LogicalPath);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Classifies non-detailed output lines into a specific error code. Once one of the listed
        /// specific codes is set it is kept; connection-type codes can still be replaced by later
        /// lines. A timeout or closed connection counts as LostConnection after a transfer line was
        /// seen, and as CouldNotEstablishConnection before.
        /// </summary>
        void CheckForSupplementaryErrorMessage(Maybe<string> text, bool detailed)
        {
            if (detailed)
                return;
            if (this.supplementaryExitCode == RsyncExitCode.NoSpaceLeftOnDevice ||
                    this.supplementaryExitCode == RsyncExitCode.HostnameResolutionFailed ||
                    this.supplementaryExitCode == RsyncExitCode.MkdirFailed || 
                    this.supplementaryExitCode == RsyncExitCode.HostKeyVerificationFailed ||
                    this.supplementaryExitCode == RsyncExitCode.SshAuthFailed ||
                    this.supplementaryExitCode == RsyncExitCode.RemoteCommandNotFound ||
                    this.supplementaryExitCode == RsyncExitCode.UnknownModule)
                return;

            foreach (var s in text)
            {
                if (rxNoSpaceLeft.IsMatch(s))
                    this.supplementaryExitCode = RsyncExitCode.NoSpaceLeftOnDevice;
                else if (s.Contains("timed out") || s.Contains("unexpectedly closed") || s.Contains("reset by peer"))
                    this.supplementaryExitCode = transferStarted ? RsyncExitCode.LostConnection : RsyncExitCode.CouldNotEstablishConnection;
                else if (rxHostname.IsMatch(s))
                    this.supplementaryExitCode = RsyncExitCode.HostnameResolutionFailed;
                else if (rxMkdir.IsMatch(s))
                    this.supplementaryExitCode = RsyncExitCode.MkdirFailed;
                else if (rxHostKey.IsMatch(s))
                    this.supplementaryExitCode = RsyncExitCode.HostKeyVerificationFailed;
                else if (rxSshAuth.IsMatch(s))
                    this.supplementaryExitCode = RsyncExitCode.SshAuthFailed;
                else if (rxRemoteRsyncNotFound.IsMatch(s))
                    this.supplementaryExitCode = RsyncExitCode.RemoteCommandNotFound;
                else if (rxUnknownModule.IsMatch(s))
                    this.supplementaryExitCode = RsyncExitCode.UnknownModule;
                else if (rxConnectionRefused.IsMatch(s))
                    this.supplementaryExitCode = RsyncExitCode.CouldNotEstablishConnection;
                else if (rxLostConnection.IsMatch(s))
                    this.supplementaryExitCode = RsyncExitCode.LostConnection;
                else if (rxTpNumCBufsTooSmall.IsMatch(s))
                    this.supplementaryExitCode = RsyncExitCode.TpNumCBufsTooSmall;
            }
        }

        static bool matchesAnyErrorRegex(string s)
        {
            foreach (Regex r in errorRegexes)
                if (r.IsMatch(s))
                    return true;
            return false;
        }

        /// <summary>
        /// Matches rsync progress lines: a byte count, a percentage and an h:mm:ss time later in
        /// the line.
        /// </summary>
        static Regex rxProgress = new Regex(" *[0-9][0-9]* *[0-9][0-9]*%.*[0-9][0-9]*:[0-9][0-9]:[0-9][0-9]",
            RegexOptions.ECMAScript);

        bool RSyncryptoProtectDestinationFiles
        {
            get
            { // This is to work around a regression bug in RSyncrypto found in version 2.3.0.
              // Avoid using the --protect-destination-files option.
              return ConfigHelper.Default.GetPropertyAsBool("", "RSyncryptoProtectDestFiles", false);
            }
        }

        /// <summary>
        /// Bash script run remotely by GetMediaUsage. It lists the entries of the first argument
        /// newest first and skips names starting with a dot. For each directory it pipes numeric ls
        /// lines, with block counts in bytes, into count, which totals files, directories and size,
        /// counting hard-linked inodes once in the actual size. Except for the newest entry, and
        /// unless the second argument is mirror, a cached .ba file is read instead of a rescan and
        /// written after a scan; each output line has four totals and the name.
        /// </summary>
        static readonly string mediaUsageScript = @"
#!/bin/bash

function count()
{
	declare -i totalFiles=0 totalDirs=0 totalSize=0 actualSize=0 blocks size links
	declare -ai seen
	directory=
	while read inode blocks perms links user group size filename; do
		# echo inode: $inode
		case ""$inode"" in
			('newdir')
                # $filename contains the name of the new directory
				directory=$filename
				totalFiles=0
				totalDirs=0
				totalSize=0
				actualSize=0
				;;
            ('finishdir')
                # Write the counts out.
                echo $totalFiles $totalDirs $totalSize $actualSize $directory
                ;;
            ('writecache')
                # Write the counts out the the directory cache.  $filename contains the name of the cache file.
                echo $totalFiles $totalDirs $totalSize $actualSize $directory > ""$filename""
                ;;
            ('readcache')
                # Read cached counts.  $filename contains the name of the cache file.
                cat ""$filename""
                ;;
			(*)
                # Anything else is a line of ls output
				[ ""$links"" -gt 0 ] || continue
                case ""$perms"" in
                    (d*)
                        totalDirs=$totalDirs+1
                        ;;
                    (*)
        				totalFiles=$totalFiles+1
                        ;;
                esac
				totalSize=$totalSize+$blocks
				if [ ""$links"" -gt 1 ] ; then
					seen[$inode]=${seen[$inode]}+1
					if [ ${seen[$inode]} -le 1 ]; then
						actualSize=$actualSize+$blocks
					fi
				else
					actualSize=$actualSize+$blocks
				fi
				;;
		esac
	done
}

# ls -liRA $1 | count

declare -i first=1
ls -1tA ""$1"" | while read name; do
    case ""$name"" in
        (.*) ;; # skip .catalogues and .vss directories
        (*)
        	fullname=""$1/$name""
            if [ $first -ne 1 -a -f ""$fullname.ba"" -a ""$2"" != mirror ]; then
                echo 'readcache' 0 0 0 0 0 0 ""$fullname.ba""
        	elif [ -d ""$fullname"" ]; then
        		echo 'newdir' 0 0 0 0 0 0 ""$name""
        		ls -niRAs --block-size=1 --time-style=+ ""$fullname"" | grep '^ *[0-9][0-9]*  *[0-9][0-9]*  *[^ ][^ ]*  *[0-9][0-9]*'
                [ $first -eq 1 ] || [ ""$2"" = mirror ] || echo 'writecache' 0 0 0 0 0 0 ""$fullname.ba""
                echo 'finishdir' 0 0 0 0 0 0 ""$name""
                [ $first -ne 1 ] || rm -f ""$fullname.ba""
                first=0
        	fi
            ;;
    esac
done | count

        ";

        /// <summary>
        /// The escaped directory is both the scan target and the place where the temporary script
        /// is written; " mirror" turns off the per-directory cache.
        /// </summary>
        public RsyncExitCode GetMediaUsage(ICygwinPath path, bool isMirror)
        {
            var dir = escapeSpaces(((IPath)path).LocalPath.CygwinPath);
            var args = dir;
            if (isMirror)
                args += " mirror";
            return RunScriptRemotely(path, dir, mediaUsageScript, args);
        }
    }
}
