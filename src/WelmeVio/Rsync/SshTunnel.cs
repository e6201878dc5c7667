using System.Diagnostics;
using WelmeVio.Functional;
using WelmeVio.HelperApplications;
using WelmeVio.Traverser;

namespace WelmeVio.Rsync {
    /// <summary>
    /// Represents an ssh tunnel.
    /// </summary>
    [System.Serializable]
    public class SshTunnel : System.IDisposable {
        private object tunnelLock = new object();
        /// <summary>
        /// Holds zero or one started process, and foreach over it runs once or not at all, so with
        /// Nothing Dispose does nothing.
        /// </summary>
        private Maybe<Process> mProc = Maybe<Process>.Nothing;
        
        public SshTunnel(ICygwinPath path, RsyncWrapper wrapper) {
            if (path is TunnelPath) {
                mProc = (Maybe<Process>)wrapper.StartSshTunnel((TunnelPath)path);
                // This is a fixed wait with no readiness check, so the constructor blocks the
                // caller for five seconds for each tunnel.
                System.Threading.Thread.Sleep(5 * 1000);
            }
        }

        public void Dispose() { 
            lock(tunnelLock) { //kill ssh tunnel process
                foreach(Process proc in mProc) {
                    try { 
                        // Kills only a still-running process, together with its children; a
                        // failure is logged at debug level and the handle is still disposed.
                        if (!proc.HasExited) KillProcessTree.KillProcessAndChildren(proc.Id);
                    }
                    catch(System.Exception e) { WelmeVio.Logging.EventLog.LogDebug("SshTunnel",
                            string.Format("Error killing process {0}. Reason: {1}",
                                          proc.Id, e.Message));
                    }
                    proc.Dispose();
                }
            }
        }

        public bool IsUp {
            // With no process, as for a non-tunnel path, this reports true.
            get { lock(tunnelLock) { foreach(Process proc in mProc) return !proc.HasExited; return true; } }
        }
    }

    /// <summary>
    /// Represents a path through a tunnnel.
    /// </summary>
    [System.Serializable]
    public class TunnelPath : IHasPassword, IRemotePath {
        private RemotePath remotePath;
        private uint localPort;
        private string sshHostName;
        private uint sshPort;
        private string sshUserName;

        private const string localhost = "127.0.0.1";

        public TunnelPath(RemotePath remotePath, uint localPort, uint sshPort, string sshUserName) :
            this(remotePath, localPort, remotePath.HostName, sshPort, sshUserName) { }
        public TunnelPath(RemotePath remotePath, uint localPort, string sshHostName, uint sshPort, string sshUserName) {
            this.remotePath = remotePath;
            this.localPort = localPort;
            this.sshHostName = sshHostName;
            this.sshPort = sshPort;
            this.sshUserName = sshUserName;
        }

        public RemotePath.PathKind Kind { get { return remotePath.Kind; } }
        public Path.Component FileName { get { return remotePath.FileName; } }

        /// <summary>
        /// The port on the local machine.
        /// </summary>
        public uint LocalPort { get { return localPort; } }

        public TunnelPath Parent {
            get { return new TunnelPath(remotePath.Parent, localPort, sshHostName, sshPort, sshUserName); }
        }
        ICygwinPath IPath<ICygwinPath>.Parent { get { return Parent; } }
        public TunnelPath Construct(Path.Component component) {
            return new TunnelPath(remotePath.Construct(component), localPort, sshHostName, sshPort, sshUserName);
        }
        ICygwinPath IPath<ICygwinPath>.Construct(Path.Component component) { return Construct(component); }
        Path IPath.LocalPath { get { return ((IPath)remotePath).LocalPath; } }
        string IPath.NativePath { get { return remotePath.CygwinPath; } }
        ICygwinPath IPath<ICygwinPath>.WithLocalPath(Path localPath) {
            return new TunnelPath(remotePath.WithLocalPath(localPath), localPort, sshHostName, sshPort, sshUserName);
        }

        private RemotePath localisedRemotePath {
            get { return remotePath.WithHostName(localhost).WithPort(localPort); }
        }
        public string CygwinPath { get { return localisedRemotePath.CygwinPath; } }
        public string CygwinDirPath { get { return localisedRemotePath.CygwinDirPath; } }
        public string UserAtHost { get { return localisedRemotePath.UserAtHost; } }

        public string TunnelUserAtHost {
            get {
                var sb = new System.Text.StringBuilder();
                // An empty user name leaves out the user@ prefix.
                if (sshUserName != "") sb.Append(sshUserName).Append("@");
                sb.Append(sshHostName);
                return sb.ToString();
            }
        }
        public string PortRedirect {
            get {
                var sb = new System.Text.StringBuilder();
                sb.Append(localPort).Append(":");
                sb.Append(sshHostName == remotePath.HostName ? localhost : remotePath.HostName).Append(":");
                sb.Append(remotePath.Port ?? (remotePath.Kind == RemotePath.PathKind.Ssh ? 22u : 873u));
                return sb.ToString();
            }
        }
        public string Password { get { return remotePath.Password; } }
        public uint SshPort { get { return sshPort; } }
    }
}
