/*
 * Holds the inputs and results of a connection check as public fields. The constructor taking
 * ConnectionParameters copies the identity and target values. The remaining flags and messages
 * start at false or null, ready for other code to fill.
 */
using System.DirectoryServices;
using System.Security.Principal;

namespace eswrapper
{
    public class DiagnosticsInfo
    {
		public string sMailboxGUID;
		public string sCurrentUser;
		public string sHost;
		public bool bADConnected;
		public bool bADMailboxFound;
		public bool bServerPinged;
		public bool bServerPingedWithPort;
		public string impersonationLevel;
		public bool bMailboxMatched;
		public string sMbUsername;
		public string sUsername;
		public string SMTP;
		public string sDomainController;
		public bool bUsingImpersonation;
		public string errMessage;
		
		/// <summary>
		/// Starts every field at null or false, so each check flag reads false until something sets
		/// it.
		/// </summary>
		public DiagnosticsInfo()
        {
            sMailboxGUID = null;
            sCurrentUser = null;
            sHost = null;
            bADConnected = false;
            bADMailboxFound = false;
            bServerPinged = false;
            bServerPingedWithPort = false;
            impersonationLevel = null;
            bMailboxMatched = false;
            sMbUsername = null;
            sUsername = null;
            SMTP = null;
            bUsingImpersonation = false;
            errMessage = null;
            sDomainController = null;
        }

        public DiagnosticsInfo(ConnectionParameters pars) : this()
        {
            sMailboxGUID = pars.guid;
            sUsername = pars.username;
            sMbUsername = pars.mbUsername;
            SMTP = pars.smtp;
            sHost = pars.domain;
            bUsingImpersonation = pars.bUseImpersonation;
            // With default credentials this records the name of the Windows account running the
            // process; otherwise it records the configured username again.
            sCurrentUser = pars.bUseDefaultCredentials ? WindowsIdentity.GetCurrent().Name : pars.username;
        }
    }
}
