using WelmeVio.SupportedApplications;
using WelmeVio.Traverser;
using WelmeVio.UserId;
using WelmeVio.BA.BackupSelections.MailboxRestore;

namespace WelmeVio.Restore.RestoreDestination
{
    /// <summary>
    /// Restore destination for a specific server
    /// </summary>
    public class SpecificServerRestoreDestination : IRestoreDestination
    {
        /// <summary>
        /// All three values are stored as given by the constructor and are never changed
        /// afterwards.
        /// </summary>
        private ServerInfo alternateServer;
        private LogonUPD serverLogon;
        private IUseClientAccessServerRole icas;

        /// <summary>
        /// Alternate server to restore to.
        /// </summary>
        public ServerInfo AlternateServer
        {
            get { return alternateServer; }
        }

        /// <summary>
        /// Profile credentials to use while accessing the server
        /// </summary>
        public LogonUPD ServerLogon
        {
            get { return serverLogon; }
        }

        /// <summary>
        /// Client Access Role restore mode for newer Exchange Versions (2007+)
        /// </summary>
        public IUseClientAccessServerRole iCAS
        {
            get { return icas; }
        }

        /// <summary>
        /// Gets a value indicating whether [actually restoring].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [actually restoring]; otherwise, <c>false</c>.
        /// </value>
        public bool ActuallyRestoring
        {
            // Always false for a server destination, while OriginalRestoreDestination reports
            // true.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecificServerRestoreDestination"/> class.
        /// </summary>
        /// <param name="alternateServer">The alternate server.</param>
        /// <param name="serverLogon">The server logon.</param>
        /// <param name="icas">The iCAS.</param>
        public SpecificServerRestoreDestination(ServerInfo alternateServer, LogonUPD serverLogon, IUseClientAccessServerRole icas)
        {
            this.alternateServer = alternateServer;
            this.serverLogon = serverLogon;
            this.icas = icas;
        }
    }
}
