using System;
using System.Linq;
using System.Windows.Forms;

using WelmeVio.SupportedApplications;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.BA.IO.ExchangePicker.Wizard;
using WelmeVio.Functional;
using WelmeVio.UserId;

namespace WelmeVio.Restore.RestoreDestination.Controls.Exchange
{
    /// <summary>
    /// Picks the one Exchange server mailboxes are restored to, through the backup's server
    /// finder searched with the given logon. The server already chosen stays the choice when
    /// nothing else is picked.
    /// </summary>
    public class ExchangeServerFinderForRestore : IDisposable
    {
        private readonly ExchangeServerFinder finder;
        private readonly ServerInfo currentServer;
        private readonly LogonUPD logon;

        public ExchangeServerFinderForRestore( LogonUPD logon )
            : this( null, logon )
        {
        }

        public ExchangeServerFinderForRestore( ServerInfo currentServer, LogonUPD logon )
        {
            this.currentServer = currentServer;
            this.logon = logon;
            finder = new ExchangeServerFinder( new Maybe<LogonUPD>( logon ) );
        }

        /// <summary>
        /// The first server checked in the finder; null until the dialog ends with one (or with a
        /// server already chosen).
        /// </summary>
        public ExchangeServer SelectedServer { get; private set; }

        /// <summary>
        /// The logon the search ended with.
        /// </summary>
        public LogonUPD Logon
        {
            get { return finder.RemoteLogon.FromMaybe( logon ); }
        }

        public DialogResult ShowDialog( IWin32Window parent )
        {
            DialogResult result = finder.ShowDialog( parent );
            if ( result == DialogResult.OK )
            {
                SelectedServer = ( finder.Result ?? new ExchangeServer[0] ).FirstOrDefault();
                if ( SelectedServer == null && currentServer != null )
                {
                    SelectedServer = new ExchangeServer( currentServer, Logon );
                }
            }
            return result;
        }

        public void Dispose()
        {
            finder.Dispose();
        }
    }
}
