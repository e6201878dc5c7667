/*
 * Prompts for SQL Server credentials and keeps the first set that passes a connection test.
 * ShowDialog reads the server's current auth to prefill the form, choosing integrated mode or a
 * user name and password. It then loops. Each OK from the credential form is turned into an auth
 * through the server's SqlDb and tested; a pass stores it in Auth and returns OK, a failure shows
 * an error popup and the form appears again. Cancelling the form returns Cancel and leaves Auth as
 * it was.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using WelmeVio.Globalization;
using WelmeVio.DB;
using WelmeVio.DB.MSSql;
using WelmeVio.UserId;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Software;

namespace WelmeVio.BA.IO.SQLPicker
{
    /// <summary>
    /// Summary description for MSSQLAuthentication.
    /// </summary>
    [Serializable]
    public class MSSQLAuthentication
    {
        [LocalizedSetting] static string lsAuthDescription = "SQL authentication required";
        [LocalizedSetting] static string lsAuthDescription2 = "Select 'Use backup identity' to use integrated authentication.  Deselect 'Use backup identity' and fill in the username and password fields to use standalone SQL Server authentication.";

        /// <summary>
        /// Starts as a basic auth with an empty name and password, so callers can pass Auth to
        /// GetServer before any dialog has run; it is replaced only after a passing test.
        /// </summary>
        private ISqlAuth auth = new MSSqlBasicAuth(string.Empty, string.Empty);

        public ISqlAuth Auth { get { return auth; } }

        static MSSQLAuthentication()
        {
            LocalizedSettings.Load(typeof(MSSQLAuthentication));
        }

        public MSSQLAuthentication()
        {
        }

        # region authenticate an Auth

        /// <summary>
        /// Authentication process for a MSSQLServer
        /// </summary>
        /// <param name="sqlServer"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public DialogResult ShowDialog(ISqlServer sqlServer, IWin32Window owner)
        {
            // A default authentication attempt was made
            if (sqlServer == null || sqlServer.Name == null || string.IsNullOrEmpty(sqlServer.Name.Name))
            {
                // Abort rather than Cancel tells the caller that no server name was given and no
                // form was shown.
                return DialogResult.Abort;
            }
            // The loop below reassigns Auth on this server object for each attempt and tests the
            // connection through it.
            ISqlServer newServer = sqlServer.SqlDb.GetServer(sqlServer.Name.Name, sqlServer.Auth);

            // So it doesn't choke on a na auth server
            LogonUPD lon;
            // A null auth is treated like integrated, so the form opens with integrated mode
            // selected instead of reaching the exception below.
            if(newServer.Auth is MSSqlIntegratedAuth || newServer.Auth == null)
                lon = new LogonUPD(null, null, null, true);
            else if(newServer.Auth is MSSqlBasicAuth)
                lon = new LogonUPD(((MSSqlBasicAuth)newServer.Auth).UserName, ((MSSqlBasicAuth)newServer.Auth).Password, null, false);
            else
                throw new ArgumentException ("Cannot retrieve authentication details for a non MSSqlServer using the MSSQLAuthentication class");

            bool ok = false;
            do
            {
                using (AuthenticationForm credential = this.GetAuthForm(lon))
                {
                    if (credential.ShowDialog(owner) != DialogResult.OK)
                        return DialogResult.Cancel;

                    // create a new sql server object using these details
                    newServer.Auth = newServer.SqlDb.GetAuth(credential.Logon);

                    Exception exp;
                    // Uses the shared SQLTimeoutInSeconds; on failure exp carries the message
                    // shown in the popup and the loop shows the form again.
                    if (newServer.TestConnection(MSSqlServer.SQLTimeoutInSeconds, out exp))
                    {
                        // The only place auth changes, so Auth never holds credentials that failed
                        // the test.
                        auth = newServer.Auth;
                        ok = true;
                    }
                    else
                    {
                        ErrorPopup.Show("SQL connection failed", exp.Message, false, false, owner);
                    }
                }
            } while (!ok);
            return DialogResult.OK;
        }

        private AuthenticationForm GetAuthForm(LogonUPD initialLogon)
        {
            // The domain field is hidden; the logons built above pass null for the domain.
            var credential  = new AuthenticationForm(Software.Software.Instance.ProductName, string.Empty, lsAuthDescription, lsAuthDescription2, initialLogon, false);
            credential.IsDomainVisible = false;
            return credential;
        }

        private AuthenticationForm GetAuthForm()
        {
            return GetAuthForm(new LogonUPD(true));
        }

        #endregion
    }
}
