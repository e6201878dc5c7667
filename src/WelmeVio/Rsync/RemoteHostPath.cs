using WelmeVio.Traverser;

namespace WelmeVio.Rsync {
    /// <summary>
    /// A path on another host as rsync names it: "user@host:/cygdrive/c/foo" through a remote
    /// shell (ssh), "rsync://user@host:port/module/foo" on an rsync daemon, the same with the
    /// bucket, id and key of an S3 gateway, or a plain local path.
    /// </summary>
    public sealed class RemotePath : IRemotePath, IHasPassword {
        public enum PathKind {
            Local,
            Rsh,
            Ssh = Rsh,
            Daemon,
            S3
        }

        private readonly PathKind kind;
        private readonly string userName;
        private readonly string hostName;
        private readonly uint? port;
        private readonly string password;
        private readonly Path path;
        private readonly S3Info s3Info;

        private RemotePath(PathKind kind, string userName, string hostName, uint? port, string password, Path path, S3Info s3Info) {
            this.kind = kind;
            this.userName = userName ?? "";
            this.hostName = hostName ?? "";
            this.port = port;
            this.password = password ?? "";
            this.path = path;
            this.s3Info = s3Info;
        }

        /// <summary>
        /// A path reached through a remote shell (ssh); a port of 0 keeps the shell's own.
        /// </summary>
        public static RemotePath Rsh(string userName, string hostName, uint port, Path path) {
            return new RemotePath(PathKind.Rsh, userName, hostName, PortOrNull(port), null, path, null);
        }

        /// <summary>
        /// A path on an rsync daemon; a port of 0 keeps the daemon's 873.
        /// </summary>
        public static RemotePath Daemon(string userName, string hostName, uint port, string password, Path path) {
            return new RemotePath(PathKind.Daemon, userName, hostName, PortOrNull(port), password, path, null);
        }

        /// <summary>
        /// A path on an rsync daemon in front of S3 storage: the daemon path carries the bucket,
        /// id and key.
        /// </summary>
        public static RemotePath S3(string userName, string hostName, uint port, Path path, S3Info s3Info) {
            return new RemotePath(PathKind.S3, userName, hostName, PortOrNull(port), null, path, s3Info);
        }

        private static uint? PortOrNull(uint port) {
            return port == 0 ? (uint?)null : port;
        }

        public PathKind Kind { get { return kind; } }

        public string HostName { get { return hostName; } }

        public uint? Port { get { return port; } }

        public string Password { get { return password; } }

        /// <summary>
        /// "user@host", or the host alone without a user name.
        /// </summary>
        public string UserAtHost {
            get { return userName.Length == 0 ? hostName : userName + "@" + hostName; }
        }

        public string CygwinPath { get { return Format(path.CygwinPath); } }

        public string CygwinDirPath { get { return Format(path.CygwinDirPath); } }

        private string Format(string localCygwinPath) {
            switch (kind) {
                case PathKind.Rsh:
                    return UserAtHost + ":" + localCygwinPath;
                case PathKind.Daemon:
                    return DaemonPrefix + localCygwinPath;
                case PathKind.S3:
                    return DaemonPrefix + localCygwinPath + s3Info.S3RsyncPathSuffix;
                default:
                    return localCygwinPath;
            }
        }

        private string DaemonPrefix {
            get { return "rsync://" + UserAtHost + (port.HasValue ? ":" + port.Value : "") + (path.CygwinPath.StartsWith("/") ? "" : "/"); }
        }

        public Path.Component FileName { get { return path.FileName; } }

        public Path LocalPath { get { return path; } }

        public string NativePath { get { return CygwinPath; } }

        public RemotePath Parent { get { return With(path.Parent); } }

        public RemotePath Construct(Path.Component component) { return With(path.Construct(component)); }

        public RemotePath WithLocalPath(Path localPath) { return With(localPath); }

        public RemotePath WithHostName(string newHostName) {
            return new RemotePath(kind, userName, newHostName, port, password, path, s3Info);
        }

        public RemotePath WithPort(uint newPort) {
            return new RemotePath(kind, userName, hostName, newPort, password, path, s3Info);
        }

        private RemotePath With(Path newPath) {
            return new RemotePath(kind, userName, hostName, port, password, newPath, s3Info);
        }

        ICygwinPath IPath<ICygwinPath>.Parent { get { return Parent; } }

        ICygwinPath IPath<ICygwinPath>.Construct(Path.Component component) { return Construct(component); }

        ICygwinPath IPath<ICygwinPath>.WithLocalPath(Path localPath) { return WithLocalPath(localPath); }

        public override string ToString() { return CygwinPath; }
    }
}
