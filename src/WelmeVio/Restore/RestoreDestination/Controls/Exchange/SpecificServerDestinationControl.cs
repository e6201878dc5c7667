using System;
using System.Windows.Forms;

using WelmeVio.Custom;
using WelmeVio.BA.Controls.Exchange;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.SupportedApplications;
using WelmeVio.UserId;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Popups;

namespace WelmeVio.Restore.RestoreDestination.Controls.Exchange
{
    /// <summary>
    /// Defines a user control that can provide the RestoreDestination for a
    /// specific server.
    /// </summary>
    public partial class SpecificServerDestinationControl : UserControl, IRestoreDestinationControl
    {
        [TargetedLocalizedSetting( new string[] { "serverSelectButton", "Text" } )]
        static string lsServerSelectButtonText = "Select Server...";
        [TargetedLocalizedSetting( new string[] { "serverNameLabel", "Text" } )]
        static string lsServerNameLabelText = "No server selected";

        [LocalizedSetting, LocalizedSettingVerification( new string[] { "[U]", "[/U]" } )]
        static string lsConnectDirectly01 = @"Connect [U]directly[/U] to the server above";

        [LocalizedSetting, LocalizedSettingVerification( new string[] { "[CAS]" } )]
        static string lsConnectToCAS = "Connect to Client Access Server [CAS]";

        [LocalizedSetting, LocalizedSettingVerification( 1 )]
        static string lsUseRemoteUser01 = @"using remote user {0} ";
        [LocalizedSetting, LocalizedSettingVerification( 1 )]
        static string lsUseCurrentUser01 = @"using current user {0} ";

        static string lsExchange13NotSupported = "Restore of mailboxes to an Exchange 2013 or newer server is not supported";

        ServerInfo alternateServer;
        LogonUPD serverLogon;
        string currentUser;
        IUseClientAccessServerRole icas;

        /// <summary>
        /// Gets the specified server.
        /// </summary>
        public ServerInfo AlternateServer
        {
            get { return alternateServer; }
        }

        /// <summary>
        /// Gets the user id used to access the specified server.  
        /// Will be <c>null</c> if no user id has been stored.
        /// </summary>
        public LogonUPD ServerLogon
        {
            get { return serverLogon; }
        }

        /// <summary>
        /// Gets the user id used to access the CAS
        /// </summary>
        public Maybe<LogonUPD> RemoteLogon
        {
            get
            {
                if ( iCAS != null )
                {
                    return iCAS.RemoteLogon;
                }
                return Maybe<LogonUPD>.Nothing;
            }
        }

        /// <summary>
        /// Gets or sets the iCAS
        /// </summary>
        public IUseClientAccessServerRole iCAS
        {
            get { return icas; }
            set
            {
                icas = value;
                OnCASChanged();
                OnRemoteLogonChanged();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecificServerDestinationControl"/> class.
        /// </summary>
        public SpecificServerDestinationControl()
        {
            InitializeComponent();

            LocalizedSettings.LocalizeControl( this, typeof( SpecificServerDestinationControl ) ); 

            // The current Windows account name is captured once here and shown whenever no remote
            // logon is stored; it is not re-read later.
            System.Security.Principal.WindowsIdentity user = System.Security.Principal.WindowsIdentity.GetCurrent();
            currentUser = user.Name;
            // Both labels are filled at construction so they show text before iCAS is ever set;
            // with iCAS null they show the direct-connect and current-user forms.
            OnCASChanged();
            OnRemoteLogonChanged();
        }

        /// <summary>
        /// Gets the restore destination specified by this user control.
        /// </summary>
        /// <returns>A <see cref="IRestoreDestination"/> instance.</returns>
        public IRestoreDestination GetRestoreDestination()
        {
            return new SpecificServerRestoreDestination( AlternateServer, ServerLogon, iCAS );
        }

        #region Event Handlers

        /// <summary>
        /// Handles the Click event of the serverSelectButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void serverSelectButton_Click( object sender, EventArgs e )
        {
            bool exists = ( AlternateServer != null && ServerLogon != null );

            // iCAS is dereferenced without a null check, so iCAS must be assigned before the
            // button can be clicked.
            LogonUPD useThisLogon = iCAS.IsNetOnlyIDRequired
                ? new LogonUPD( iCAS.NetOnlyIDUserName, iCAS.NetOnlyIDPassword, iCAS.NetOnlyIDDomain )
                : new LogonUPD( /* usecurrent = */true );
            // When a server and logon are already stored, the finder opens on that server;
            // otherwise it starts with no preselection.
            using ( ExchangeServerFinderForRestore finder = exists ? new ExchangeServerFinderForRestore( AlternateServer, useThisLogon )
                                                                   : new ExchangeServerFinderForRestore( useThisLogon ) )
            {
                if ( finder.ShowDialog( this ) == DialogResult.OK && finder.SelectedServer != null )
                {
                    ICustomBuild mybuild = CustomBuild.Instance;
                    // The 2013/2016 refusal applies only to these three build names; other builds
                    // accept any server version.
                    if ( mybuild.Name == "PrineRex" || mybuild.Name == "Reseller" || mybuild.Name == "ZEN" )
                    {
                        if ( finder.SelectedServer.Is2013or2016 )
                        {
                            using ( ErrorPopup popup = new ErrorPopup( "PrineRex", lsExchange13NotSupported ) )
                                popup.ShowDialog( this.FindForm() );
                            // Returning here leaves the previous server, logon and labels
                            // untouched and raises no change event.
                            return;
                        }
                    }

                    // select service
                    alternateServer = finder.SelectedServer.ServerInfo;
                    serverNameLabel.Text = finder.SelectedServer.Name;
                    serverLogon = finder.SelectedServer.Logon;
                    // The destination is built from the fields just assigned, so these assignments
                    // must come before the event.
                    OnDestinationChanged( GetRestoreDestination() );

                    // update separate user for field
                    UpdateRemoteLogon( finder.Logon );
                    OnRemoteLogonChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the restore destination changes.
        /// </summary>
        public event EventHandler<RestoreDestinationChangedEventArgs> DestinationChanged;

        /// <summary>
        /// Raises the <see cref="SpecificServerDestinationControl.DestinationChanged"/> event.
        /// </summary>
        /// <param name="destination">The restore destination</param>
        void OnDestinationChanged( IRestoreDestination destination )
        {
            if ( DestinationChanged != null )
            {
                DestinationChanged( this, new RestoreDestinationChangedEventArgs( destination ) );
            }
        }

        /// <summary>
        /// Raised when the Remote Logon changes
        /// </summary>
        void OnRemoteLogonChanged()
        {
            // No role or an empty remote logon falls back to showing the current Windows user.
            if ( RemoteLogon.IsEmpty )
            {
                string username = currentUser;
                // The link starts where {0} sits in the format string, so the text before {0} must
                // not contain other format items or the offset would be wrong. For "using current
                // user {0} " and "DOMAIN\bob" the link covers characters 19 to 28.
                int argument = lsUseCurrentUser01.IndexOf( @"{0}" );
                linkRemoteUser.LinkArea = new LinkArea( argument, username.Length );
                linkRemoteUser.Text = string.Format( lsUseCurrentUser01, username );
                return;
            }

            // The Maybe is enumerated to unwrap its value; the body runs at most once when a logon
            // is present.
            foreach ( LogonUPD remote in RemoteLogon )
            {
                string username = remote.DomainSpecificUserName;
                int argument = lsUseRemoteUser01.IndexOf( @"{0}" );
                linkRemoteUser.LinkArea = new LinkArea( argument, username.Length );
                linkRemoteUser.Text = string.Format( lsUseRemoteUser01, username );
            }
        }

        /// <summary>
        /// Raised when the CAS changes
        /// </summary>
        void OnCASChanged()
        {
            bool iscasspecified = ( iCAS != null && !String.IsNullOrEmpty( iCAS.ClientAccessServerName ) );
            if ( iscasspecified )
            {
                string cas = iCAS.ClientAccessServerName;
                linkHowToConnect.Text = lsConnectToCAS.Replace( "[CAS]", cas );
                // The offset is taken from the template, which is correct only because the text
                // before [CAS] is unchanged by the replacement.
                int argument = lsConnectToCAS.IndexOf( "[CAS]" );
                linkHowToConnect.LinkArea = new LinkArea( argument, cas.Length );
            }
            else
            {
                // The [U] offset is taken before any tag is removed, and the [/U] offset after
                // removing [U], so end minus begin is the length of the underlined word. For
                // "Connect [U]directly[/U] to..." begin is 8, end is 16, linking "directly".
                int begin = lsConnectDirectly01.IndexOf( "[U]" );
                // Remove begin tag
                string connectDirectly = lsConnectDirectly01.Replace( "[U]", "" );
                int end = connectDirectly.IndexOf( "[/U]" );
                // Remove end tag
                linkHowToConnect.Text = connectDirectly.Replace( "[/U]", "" );
                linkHowToConnect.LinkArea = new LinkArea( begin, end - begin );
            }
        }

        /// <summary>
        /// Updates the remote username
        /// </summary>
        /// <param name="logon">The logon to store for the remote user</param>
        void UpdateRemoteLogon( LogonUPD logon )
        {
            // Choosing the current logon clears all three net-only fields so the role no longer
            // carries stale credentials.
            if ( logon.UseCurrentLogon )
            {
                // ICAS is not NetOnlyID so the options are removed
                iCAS.NetOnlyIDUserName = iCAS.NetOnlyIDPassword = iCAS.NetOnlyIDDomain = string.Empty;
            }
            else
            {
                iCAS.NetOnlyIDDomain = logon.Domain;
                iCAS.NetOnlyIDUserName = logon.Username;
                iCAS.NetOnlyIDPassword = logon.Password;
            }
        }

        /// <summary>
        /// Event handler when the separate user link is clicked.
        /// </summary>
        void linkRemoteUser_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            // The dialog opens prefilled with the stored net-only credentials, or set to the
            // current user when none are required.
            LogonUPD createRemoteLogon = iCAS.IsNetOnlyIDRequired
                ? new LogonUPD( iCAS.NetOnlyIDUserName, iCAS.NetOnlyIDPassword, iCAS.NetOnlyIDDomain )
                : new LogonUPD( /* usecurrent = */ true );

            ExchangeUserForm userForm = new ExchangeUserForm( createRemoteLogon, ExchangeUserForm.Style.Remote );
            // Cancelling the dialog leaves the stored credentials and the label unchanged.
            if ( DialogResult.OK == userForm.ShowDialog() )
            {
                // update logon and link
                UpdateRemoteLogon( userForm.Logon );
                OnRemoteLogonChanged();
            }
        }

        /// <summary>
        /// Event handler when the how to connect link is clicked.
        /// </summary>
        void linkHowToConnect_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            ExchangeCASForm cas = new ExchangeCASForm( iCAS.ClientAccessServerName );
            if ( DialogResult.OK == cas.ShowDialog() )
            {
                // Only the connection label is refreshed; the remote user label and destination
                // event are not affected by a server name change.
                iCAS.ClientAccessServerName = cas.ClientAccessServerName;
                OnCASChanged();
            }
        }

        #endregion
    }
}
