/*
 * Provides a wizard and job-editing panel that lists the Exchange servers chosen for backup, with
 * one child row per server, and lets the user add or remove servers and set how they are reached.
 * The constructors store the caller's server selections and mailbox selections, and each
 * collection is enabled only if the caller passed a non-empty one. LoadMe and every add or remove
 * go through RefreshServerControls. It rebuilds the rows from those collections, or does so when
 * they and the rows disagree. Each rebuild is followed by OnCASChanged and OnRemoteLogonChanged,
 * which rewrite the two connection links, the no-CAS warning and every row's accessibility check.
 * The collections are shared with the caller and edited in place, and each user edit sets
 * HasChanged.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.BA.Controls;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.BA.IO.ExchangePicker.Wizard;
using WelmeVio.Custom;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.SupportedApplications;
using WelmeVio.UserId;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines.Exmerge;
using WelmeVio.Software;
using WelmeVio.HelperApplications;
using WelmeVio.BA.Controls.Exchange;
using WelmeVio.BA.Help;
using WelmeVio.Help;

#endregion

namespace WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
{
    /// <summary>
    /// A single-column table stacks six rows in this order: the connection links, the server rows,
    /// the add button, and three Exchange Granular Restore hints. The hints are shown only while no
    /// server is listed.
    /// </summary>
    [SettingContext( "Content for selecting exchange servers for backup, used in the wizard and when editing a job", "JS_exch_srvset.jpg" )]
    public class ExchangeServerSelectionControl : WelmeVio.Windows.Forms.Components.ExpandableSettingControl, ILoggable, LocalizedSettings.IDoPostLocalizeControlFixes
    {
        #region LocalizedSettings

        [TargetedLocalizedSetting( "labelInfoAboutEGR", "Text" )]
        static string lsLabelInfoAboutEGRText = "Exchange Granular Restore supports Exchange 2007, 2010, 2013 and 2016. It is the recommended method for protecting Exchange mailboxes";

        [TargetedLocalizedSetting( "linkLearnAboutEGR", "Text" )]
        static string lsLinkLearnAboutEGRText = "Learn more about Exchange Granular Protection >";

        [TargetedLocalizedSetting( "linkLearnAboutExchange", "Text" )]
        static string lsLinkLearnAboutExchangeText = "Learn more about Exchange permissions >";

        /// <summary>
        /// Design-time placeholder only, because OnCASChanged overwrites HowConnectLink's text at
        /// runtime from the lsHowConnectLink_* strings.
        /// </summary>
        [IgnoreTargetedLocalizedSetting( "HowConnectLink", "Text" )]
        static string lsHowConnectLinkText = "PrineRex will connect [CAS] to the following servers";              

        /// <summary>
        /// Design-time placeholder as well, because OnRemoteLogonChanged replaces it with one of
        /// the lsRemoteUserLink_* strings.
        /// </summary>
        [IgnoreTargetedLocalizedSetting( "RemoteUserLink", "Text" )]
        static string lsLinkRemoteUserText = "using [REMOTEUSER].";

        [IgnoreTargetedLocalizedSetting( "HelpLink" )]
        protected static string lsHelpLink = "/content/html/basics/modifyjobs/exchange/basics_modify_nt_exchange_1adding.html";

        [TargetedLocalizedSetting( "exchangeServerSelectionLabel", "Text" )]
        static string lsExchangeServerSelectionLabelText = "Exchange Mailbox Protection supports Exchange 2007 and 2010 only.";

        [TargetedLocalizedSetting( "addExchangeServerButton", "Text" )]
        new static string lsAddExchangeServerButtonText = "Add Exchange Server...";

        [TargetedLocalizedSetting( "TitleText" )]
        static string lsTitleText = "Exchange Server selection";

        [LocalizedSetting]
        [LocalizedSettingVerification( 1 )]
        static string RemoveServerText = "Do you really want to remove {0} from your backup list?";

        [LocalizedSetting]
        [LocalizedSettingVerification( 1 )]
        static string ServerRemovedText = "{0} Server removed from backup list.";

        /// <summary>
        /// Shown when a Client Access Server name is configured. OnCASChanged replaces [PRINEREX]
        /// with the product name and [CAS] with the server name, and the link area then spans only
        /// the server name.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification("[CAS]")]
        static string lsHowConnectLink_CAS = "[PRINEREX] will connect to the Client Access Server [CAS]";

        /// <summary>
        /// Fallback when no Client Access Server name is set. [DIRECTLY] is replaced by
        /// lsHowConnectLink_DIRECTLY_ValueForDIRECTLY, and that word alone becomes the clickable
        /// part.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification( "[DIRECTLY]" )]
        static string lsHowConnectLink_DIRECTLY = "[PRINEREX] will connect [DIRECTLY] to the following servers";

        [LocalizedSetting]
        static string lsHowConnectLink_DIRECTLY_ValueForDIRECTLY = "directly";


        /// <summary>
        /// Used when a remote logon exists. [REMOTEUSER] becomes the logon's domain-specific user
        /// name, which is also the clickable span.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification( "[REMOTEUSER]" )]
        static string lsRemoteUserLink_REMOTEUSER = "using the remote user [REMOTEUSER]";

        /// <summary>
        /// Used when RemoteLogon is empty. For example, "using [BACKUP_USER_IDENTITY]" has the
        /// token at index 6 and becomes "using Backup User Identity" with a link area of (6, 20).
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification( "[BACKUP_USER_IDENTITY]" )]
        static string lsRemoteUserLink_BUI = "using [BACKUP_USER_IDENTITY]";

        [LocalizedSetting]
        static string lsRemoteUserLink_BUI_ValueForBUI = "Backup User Identity";


        /// <summary>
        /// PostLocalizeControlFixes passes this text to SetupLinkArea, so the [U]...[/U] span
        /// becomes the clickable part of the warning link.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification( "[U]", "[/U]" )]
        static string lsLinkWarnServeHasNoCasText = "One or more Exchange 2010 Servers below do not have a CAS role. You may need to [U]specify the Client Access Server[/U] explicitly for the backup to work.";

        /// <summary>
        /// Parsed with bool.TryParse in the private constructor. A value that parses to true puts
        /// the remote-user link before the connect link; anything else, including text that does
        /// not parse, keeps the designer order.
        /// </summary>
        [LocalizedSetting]
        static string lsSwapConnectRemote_TrueFalse = "False";

        [LocalizedSetting]
        [LocalizedSettingVerification( 1 )]
        static string lsUnableToNavigateToWebPage = "Unable to navigate to web page {0}";

        /// <summary>
        /// Holds a {0} slot and [NEWLINE] markers. PostLocalizeControlFixes converts the markers
        /// and fills the slot, and the add-server handler then shows the result for each 2007 or
        /// 2010 server picked.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification( 1, "[U]", "[/U]", "[NEWLINE]" )]
        static string lsExchange07_10 =
            "We detected that you are using Exchange 2010 / 2007.[NEWLINE][NEWLINE]Best practice is to create your exchange backup via either System Protection, File Protection or File Archiving.[NEWLINE][NEWLINE]You can view detailed documentation on backing up your exchange server at [U]{0}[/U]";

        [LocalizedSetting]
        static string urlEGRHelp = "https://www.docs.example/education/v9/guide/exchange-protection-guide.html";

        /// <summary>
        /// Looked up once when the type initialises; static field initialisers run before the
        /// static constructor body, so this happens before LocalizedSettings.Load.
        /// </summary>
        static string urlExchangeHelp = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Backup.Main.exchangeBackups);

        /// <summary>
        /// Loads the localized values into the static string fields once per type, before any
        /// instance localizes its controls.
        /// </summary>
        static ExchangeServerSelectionControl()
        {
            LocalizedSettings.Load( typeof( ExchangeServerSelectionControl ) );
        }
        #endregion

        #region Members & Properties
        /// <summary>
        /// Server names of the rows built by the last rebuild of RefreshServerControls. The add
        /// dialog receives this list, and the list stays unchanged on refreshes that do not
        /// rebuild.
        /// </summary>
        readonly ArrayList servers = new ArrayList();

        /// <summary>
        /// Empty whenever no Client Access Server role holder was supplied, as with the Exchange
        /// 2003 style constructor. Otherwise it reflects the role holder's logon.
        /// </summary>
        public Functional.Maybe<LogonUPD> RemoteLogon
        {
            get
            {
                if( iCAS != null )
                    return iCAS.RemoteLogon;
                else
                    return Functional.Maybe<LogonUPD>.Nothing;
            }
        }

        #region bool storageGroupSelectionEnabled

        /// <summary>
        /// Set only by the main constructor, when a non-null server selection collection other than
        /// the shared Empty value is supplied. It gates creating storage-group rows and adding to
        /// or removing from serverSelections.
        /// </summary>
        bool storageGroupSelectionEnabled = false;
        #endregion

        #region bool mailboxSelectionEnabled

        /// <summary>
        /// Same rule as storageGroupSelectionEnabled, applied to the mailbox selection collection,
        /// and it gates every mailbox-side edit.
        /// </summary>
        bool mailboxSelectionEnabled = false;
        #endregion

        #region LinkLabel linkWarnServeHasNoCas

        LinkLabel linkWarnServeHasNoCas;
        #endregion
        #region Label exchangeServerSelectionLabel

        Label exchangeServerSelectionLabel;
        #endregion
        #region CortexButton addExchangeServerButton

        CortexButton addExchangeServerButton;
        #endregion

        TableLayoutPanel tableLayoutPanel1;
        LinkLabel linkLearnAboutExchange;
        LinkLabel linkLearnAboutEGR;
        Label labelInfoAboutEGR;
        IContainer components = null;

        #region ExchangeSGSelections sgSelections

        /// <summary>
        /// Starts as the shared Empty value, is replaced by a fresh instance in the private
        /// constructor, and is finally set to whatever the public constructor receives.
        /// </summary>
        ExchangeServerSelections serverSelections = ExchangeServerSelections.Empty;
        /// <summary>
        /// The current list of storage groups included in an exchange backup
        /// </summary>
        public ExchangeServerSelections ServerSelections
        {
            get
            {
                return serverSelections;
            }
        }
        #endregion

        #region ExchangeMailBoxSelections mailboxSelections

        ExchangeMailboxSelections mailboxSelections = ExchangeMailboxSelections.Empty;
        /// <summary>
        /// The current list of items to backup
        /// </summary>
        public ExchangeMailboxSelections MailboxSelections
        {
            get
            {
                return mailboxSelections;
            }
        }

        /// <summary>
        /// Computed on each read by scanning the current rows; true as soon as one row reports an
        /// active mailbox selection, false when there are no rows.
        /// </summary>
        public bool MailboxSelectionActive
        {
            get
            {
                foreach( Control control in serversContainer.Controls )
                {
                    ExchangeSingleServerControl c = control as ExchangeSingleServerControl;
                    if( c != null && c.MailboxSelectionActive )
                        return true;
                }
                return false;
            }
        }

        public event EventHandler MailboxSelectionActiveChanged;

        /// <summary>
        /// Raised when any row's mailbox activation changes, forwarded through
        /// essc_MailboxBackupActivationChanged. The null check covers the case with no subscribers.
        /// </summary>
        public void OnMailboxSelectionActiveChanged()
        {
            if( MailboxSelectionActiveChanged != null )
                MailboxSelectionActiveChanged( this, new EventArgs() );
        }
        #endregion

        #region IUsesClientAccessServerRole iCAS

        /// <summary>
        /// Holder of the Client Access Server name and the net-only credentials. It stays null when
        /// the Exchange 2003 constructor is used, which disables both link dialogs.
        /// </summary>
        IUseClientAccessServerRole iCAS;
        #endregion

        #region LinkLabel HowConnect2Link

        LinkLabel HowConnectLink;
        #endregion

        #region LinkLabel RemoteUser2Link

        LinkLabel RemoteUserLink;
        #endregion

        #region FlowLayout panelUser

        FlowLayoutPanel panelUser;
        #endregion

        #region FlowSettingLayoutContainer serversContainer

        FlowSettingContainer serversContainer;
        #endregion

        #region WrapperImplementation wrapperImplementation

        WrapperImplementation wrapperImplementation;
        #endregion

        #endregion

        /// <summary>
        /// Shared setup: designer layout, localization, the help link and the optional link swap.
        /// At this point iCAS is still null, so the two OnXChanged calls show the "directly" and
        /// Backup User Identity texts. They are rewritten once RefreshServerControls runs after the
        /// public constructor sets iCAS.
        /// </summary>
        private ExchangeServerSelectionControl()
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl( this, typeof( ExchangeServerSelectionControl ) );

            HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Backup.Main.exchangeBackups);

            bool swapConnectRemote;
            if( bool.TryParse( lsSwapConnectRemote_TrueFalse, out swapConnectRemote ) && swapConnectRemote )
            {
                // Moves RemoteUserLink to the index HowConnectLink currently holds, which pushes
                // the connect link one place later in the flow panel.
                panelUser.Controls.SetChildIndex( RemoteUserLink, panelUser.Controls.IndexOf( HowConnectLink ) );
            }


            this.serverSelections = new ExchangeServerSelections();
            OnCASChanged();
            OnRemoteLogonChanged();
        }

        /// <summary>
        /// Enables each side only if its collection is non-null and not the shared Empty value.
        /// Callers pass Empty for the side they do not need, and both wrapper constructors below do
        /// exactly that.
        /// </summary>
        public ExchangeServerSelectionControl( ExchangeServerSelections serverSelections, IUseClientAccessServerRole icas, ExchangeMailboxSelections mailboxSelections, WrapperImplementation wrapperImplementation )
            : this()
        {
            this.iCAS = icas;

            this.wrapperImplementation = wrapperImplementation;

            if( ( serverSelections != null ) && ( serverSelections != ExchangeServerSelections.Empty ) )
            {
                storageGroupSelectionEnabled = true;
            }
            this.serverSelections = serverSelections;

            if( ( mailboxSelections != null ) && ( mailboxSelections != ExchangeMailboxSelections.Empty ) )
            {
                mailboxSelectionEnabled = true;
            }
            this.mailboxSelections = mailboxSelections;
        }

        /// <summary>
        /// Constructor for those cases where mailbox selection is not required (This constructor can be only used with Exchange 2003)
        /// </summary>
        /// <param name="serverSelections"></param>
        /// <param name="wrapperImplementation"></param>
        public ExchangeServerSelectionControl( ExchangeServerSelections serverSelections, WrapperImplementation wrapperImplementation )
            : this( serverSelections, null, ExchangeMailboxSelections.Empty, wrapperImplementation )
        { }

        /// <summary>
        /// Constructor for those cases where storage group selection is not required (This constructor can be only used with Exchange 2007/2010)
        /// </summary>
        /// <param name="icas"></param>
        /// <param name="mailboxSelections"></param>
        /// <param name="wrapperImplementation"></param>
        public ExchangeServerSelectionControl( IUseClientAccessServerRole icas, ExchangeMailboxSelections mailboxSelections, WrapperImplementation wrapperImplementation )
            : this( ExchangeServerSelections.Empty, icas, mailboxSelections, wrapperImplementation )
        { }


        #region Load

        /// <summary>
        /// Loading defers to RefreshServerControls without forcing, so rows are rebuilt only when
        /// they no longer match the selections.
        /// </summary>
        public override void LoadMe()
        {
            RefreshServerControls( false );
        }

        #endregion

        #region Refresh Server Controls
        /// <summary>
        /// Adds the controls to the flowSettingLayoutControl
        /// </summary>
        void RefreshServerControls( bool forceRefresh )
        {
            // Stays null when no rebuild happens. That null is what skips updating the server name
            // list and the hint visibility further down.
            ExchangeSingleServerControl[] selControls = null;

            if( forceRefresh || RequiresRefresh( serversContainer.Controls ) )
            {
                // Storage-group rows come first, and mailbox selections are then merged into them
                // by server name. The whole set then replaces the container contents in one step.
                selControls = GetStorageGroupSelectionControls( this.serverSelections );

                selControls = AddMailboxSelectionControls( selControls, this.mailboxSelections );

                // Rows created in GetStorageGroupSelectionControls do not receive the wrapper
                // there, so it is assigned to every row here.
                foreach( ExchangeSingleServerControl essc in selControls )
                    essc.WrapperImplementation = this.wrapperImplementation;

                serversContainer.Clear();
                serversContainer.Add( selControls );
            }

            // Called on every refresh, whether or not the rows were rebuilt.
            base.LoadMe();

            if( selControls != null )
            {
                servers.Clear();
                servers.AddRange( new List<ExchangeSingleServerControl>( selControls ).ConvertAll( essc => essc.ServerName ) );

                // Example: after removing the last server, selControls is an empty array,
                // servers.Count is 0, and the three Granular Restore hints become visible again.
                bool showEGRInformation = ( servers.Count == 0 );

                this.linkLearnAboutExchange.Visible = showEGRInformation;
                this.labelInfoAboutEGR.Visible = showEGRInformation;
                this.linkLearnAboutEGR.Visible = showEGRInformation;
            }

            // Re-run after each refresh because new rows need their accessibility check against
            // the current logon. The no-CAS warning also depends on which rows are present.
            OnCASChanged();
            OnRemoteLogonChanged();
        }

        /// <summary>
        /// The warning shows only when three things hold: no Client Access Server name is
        /// configured, at least one row has an Exchange 2010 server, and at least one such 2010
        /// server lacks the CAS role. A row can count twice, once through its mailbox selection and
        /// once through its server selection.
        /// </summary>
        void UpdateExchange2010CasWarning()
        {
            bool hasCas = ( iCAS != null ) && !String.IsNullOrEmpty( iCAS.ClientAccessServerName );

            bool showNoCasWarning = false;
            if( !hasCas )
            {
                bool gotExchange2010 = false;
                // Starts true so that a list without any Exchange 2010 server never shows the
                // warning; only a 2010 server without the role clears it.
                bool gotCas = true;
                foreach( ExpandableSettingControl clientControl in serversContainer.Controls )
                {
                    ExchangeSingleServerControl item = clientControl as ExchangeSingleServerControl;

                    if( item != null )
                    {
                        if( item.MailboxSelection != null )
                        {
                            ServerInfo serverInfo = item.MailboxSelection.ServerInfo;
                            if( serverInfo.IsExchange2010 )
                            {
                                gotExchange2010 = true;
                                if( !serverInfo.Has2010CASRole )
                                {
                                    gotCas = false;
                                }
                            }
                        }

                        if( item.ServerSelection != null )
                        {
                            ServerInfo serverInfo = item.ServerSelection.ServerInfo;
                            if( serverInfo.IsExchange2010 )
                            {
                                gotExchange2010 = true;
                                if( !serverInfo.Has2010CASRole )
                                {
                                    gotCas = false;
                                }
                            }
                        }
                    }
                }
                showNoCasWarning = gotExchange2010 && !gotCas;
            }

            this.linkWarnServeHasNoCas.Visible = showNoCasWarning;
        }
        #endregion
        #region RequiresRefresh
        /// <summary>
        /// Decides whether the rows are out of date with serverSelections and mailboxSelections.
        /// Example: two server selections but only one row gives 1 &lt; 2, so the method returns
        /// true before looking at any row.
        /// </summary>
        bool RequiresRefresh( Control.ControlCollection currentControls )
        {
            if( currentControls.Count < serverSelections.NumSelections || currentControls.Count < this.mailboxSelections.NumSelections )
                return true;

            List<ExchangeServerSelection> gotServerSelections = new List<ExchangeServerSelection>();
            List<ExchangeMailboxSelection> gotMailboxSelections = new List<ExchangeMailboxSelection>();

            //Ensure that all are present in the currentControls.
            foreach( ExchangeSingleServerControl clientControl in currentControls )
            {
                // A row whose selection is in neither collection is stale, for instance because it
                // came from a selection removed since the last rebuild.
                if( !serverSelections.Contains( clientControl.ServerSelection ) && !mailboxSelections.Contains( clientControl.MailboxSelection ) )
                {
                    return true;
                }

                if( clientControl.ServerSelection != null )
                {
                    gotServerSelections.Add( clientControl.ServerSelection );
                }
                if( clientControl.MailboxSelection != null )
                {
                    gotMailboxSelections.Add( clientControl.MailboxSelection );
                }
            }
            //check if we need to remove any.
            if( gotServerSelections.Count != this.serverSelections.NumSelections || gotServerSelections.Count != this.mailboxSelections.NumSelections )
            {
                return true;
            }

            return false;
        }
        #endregion

        #region GetStorageGroupSelectionControls
        /// <summary>
        /// Makes one row per server selection, each with storage-group selection switched on and
        /// its remove request routed to RemoveEventHandler. When the feature is disabled it returns
        /// an empty array, so the mailbox merge still has a valid starting list.
        /// </summary>
        ExchangeSingleServerControl[] GetStorageGroupSelectionControls( ExchangeServerSelections exchangeServerSelections )
        {
            if( !storageGroupSelectionEnabled )
                return new ExchangeSingleServerControl[ 0 ];

            //Find all the exchange selections.
            ArrayList selControls = new ArrayList( exchangeServerSelections.Selections.Count );

            foreach( ExchangeServerSelection es in exchangeServerSelections.Selections )
            {
                ExchangeSingleServerControl essc = new ExchangeSingleServerControl();
                essc.StorageGroupSelectionEnabled = true;
                essc.ServerSelection = es;
                essc.RemoveMe += new EventHandler( this.RemoveEventHandler );
                selControls.Add( essc );
            }
            return selControls.ToArray( typeof( ExchangeSingleServerControl ) ) as ExchangeSingleServerControl[];
        }
        #endregion
        #region AddMailboxSelectionControls
        /// <summary>
        /// Merges mailbox selections into the rows by exact server-name match. Example: server
        /// selections A and B with mailbox selections B and C give three rows, where row B carries
        /// both selections and C is a new mailbox-only row.
        /// </summary>
        ExchangeSingleServerControl[] AddMailboxSelectionControls( ExchangeSingleServerControl[] storageGroupSelectionControls, ExchangeMailboxSelections exchangeMailboxSelections )
        {
            if( !mailboxSelectionEnabled )
                return storageGroupSelectionControls;

            ArrayList allControls = new ArrayList( storageGroupSelectionControls );

            //Find all the exchange selections.
            foreach( ExchangeMailboxSelection ems in exchangeMailboxSelections.Selections )
            {
                bool found = false;
                foreach( ExchangeSingleServerControl essc in storageGroupSelectionControls )
                {
                    // Every row in the incoming array came from GetStorageGroupSelectionControls,
                    // so each has a ServerSelection to compare.
                    if( essc.ServerSelection.ServerName == ems.ServerName )
                    {
                        // A matched row already has its remove handler from
                        // GetStorageGroupSelectionControls. Only the activation handler and the
                        // mailbox side are added here.
                        essc.MailboxSelectionActiveChanged += new EventHandler( this.essc_MailboxBackupActivationChanged );
                        essc.MailboxSelectionEnabled = true;
                        essc.MailboxSelection = ems;
                        found = true;
                        break;
                    }
                }
                if( !found )
                {
                    ExchangeSingleServerControl essc = new ExchangeSingleServerControl();
                    essc.MailboxSelectionActiveChanged += new EventHandler( this.essc_MailboxBackupActivationChanged );
                    essc.MailboxSelectionEnabled = true;
                    essc.MailboxSelection = ems;
                    essc.RemoveMe += new EventHandler( this.RemoveEventHandler );
                    essc.WrapperImplementation = wrapperImplementation;
                    allControls.Add( essc );
                }
            }
            return allControls.ToArray( typeof( ExchangeSingleServerControl ) ) as ExchangeSingleServerControl[];
        }
        #endregion

        #region RemoveServer
        /// <summary>
        /// Removes the row's selections from whichever collections are enabled. The caller must
        /// follow with a forced refresh so the row disappears.
        /// </summary>
        void RemoveServer( ExchangeSingleServerControl control )
        {
            if( storageGroupSelectionEnabled )
                this.serverSelections.RemoveSelection( control.ServerSelection );
            if( mailboxSelectionEnabled )
                this.mailboxSelections.RemoveSelection( control.MailboxSelection );
        }
        #endregion

        #region Components

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }


        #region Initialisation

        /// <summary>
        /// Creates the child controls and builds the table rows in the layout order. It also wires
        /// every click, link and resize handler used below, and gives HowConnectLink and
        /// RemoteUserLink link areas that the OnXChanged methods later replace.
        /// </summary>
        private void InitializeComponent()
        {
            this.exchangeServerSelectionLabel = new System.Windows.Forms.Label();
            this.addExchangeServerButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.panelUser = new System.Windows.Forms.FlowLayoutPanel();
            this.HowConnectLink = new System.Windows.Forms.LinkLabel();
            this.RemoteUserLink = new System.Windows.Forms.LinkLabel();
            this.linkWarnServeHasNoCas = new System.Windows.Forms.LinkLabel();
            this.serversContainer = new WelmeVio.Windows.Forms.Components.FlowSettingContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.linkLearnAboutExchange = new System.Windows.Forms.LinkLabel();
            this.labelInfoAboutEGR = new System.Windows.Forms.Label();
            this.linkLearnAboutEGR = new System.Windows.Forms.LinkLabel();
            this.titlePanel.SuspendLayout();
            this.panelUser.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.BackColor = System.Drawing.Color.White;
            this.titlePanel.Size = new System.Drawing.Size(639, 31);
            // 
            // separator1
            // 
            this.separator1.Size = new System.Drawing.Size(639, 2);
            this.separator1.SWidth = 639;
            // 
            // exchangeServerSelectionLabel
            // 
            this.exchangeServerSelectionLabel.AutoSize = true;
            this.exchangeServerSelectionLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.exchangeServerSelectionLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this.exchangeServerSelectionLabel.Location = new System.Drawing.Point(34, 45);
            this.exchangeServerSelectionLabel.Name = "exchangeServerSelectionLabel";
            this.exchangeServerSelectionLabel.Size = new System.Drawing.Size(390, 14);
            this.exchangeServerSelectionLabel.TabIndex = 1;
            this.exchangeServerSelectionLabel.Text = "Exchange Mailbox Protection supports Exchange 2007 and 2010 only.";
            // 
            // addExchangeServerButton
            // 
            this.addExchangeServerButton.AutoSize = true;
            this.addExchangeServerButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.addExchangeServerButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.addExchangeServerButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.addExchangeServerButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addExchangeServerButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.addExchangeServerButton.Location = new System.Drawing.Point(8, 26);
            this.addExchangeServerButton.Margin = new System.Windows.Forms.Padding(8, 6, 3, 3);
            this.addExchangeServerButton.Name = "addExchangeServerButton";
            this.addExchangeServerButton.Size = new System.Drawing.Size(145, 23);
            this.addExchangeServerButton.TabIndex = 30;
            this.addExchangeServerButton.Text = "Add Exchange Server...";
            this.addExchangeServerButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.addExchangeServerButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.addExchangeServerButton.UseVisualStyleBackColor = true;
            this.addExchangeServerButton.Click += new System.EventHandler(this.addExchangeServerButton_Click);
            // 
            // panelUser
            // 
            this.panelUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelUser.AutoSize = true;
            this.panelUser.Controls.Add(this.HowConnectLink);
            this.panelUser.Controls.Add(this.RemoteUserLink);
            this.panelUser.Controls.Add(this.linkWarnServeHasNoCas);
            this.panelUser.Location = new System.Drawing.Point(0, 0);
            this.panelUser.Margin = new System.Windows.Forms.Padding(0);
            this.panelUser.Name = "panelUser";
            this.panelUser.Size = new System.Drawing.Size(601, 18);
            this.panelUser.TabIndex = 10;
            // 
            // HowConnectLink
            // 
            this.HowConnectLink.AutoSize = true;
            this.HowConnectLink.LinkArea = new System.Windows.Forms.LinkArea(26, 5);
            this.HowConnectLink.Location = new System.Drawing.Point(0, 0);
            this.HowConnectLink.Margin = new System.Windows.Forms.Padding(0);
            this.HowConnectLink.Name = "HowConnectLink";
            this.HowConnectLink.Size = new System.Drawing.Size(284, 18);
            this.HowConnectLink.TabIndex = 10;
            this.HowConnectLink.TabStop = true;
            this.HowConnectLink.Text = "PrineRex will connect [CAS] to the following servers";
            this.HowConnectLink.UseCompatibleTextRendering = true;
            this.HowConnectLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HowConnect2Link_LinkClicked);
            // 
            // RemoteUserLink
            // 
            this.RemoteUserLink.AutoSize = true;
            this.RemoteUserLink.LinkArea = new System.Windows.Forms.LinkArea(6, 12);
            this.RemoteUserLink.Location = new System.Drawing.Point(284, 0);
            this.RemoteUserLink.Margin = new System.Windows.Forms.Padding(0);
            this.RemoteUserLink.Name = "RemoteUserLink";
            this.RemoteUserLink.Size = new System.Drawing.Size(117, 18);
            this.RemoteUserLink.TabIndex = 20;
            this.RemoteUserLink.TabStop = true;
            this.RemoteUserLink.Text = "using [REMOTEUSER].";
            this.RemoteUserLink.UseCompatibleTextRendering = true;
            this.RemoteUserLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.RemoteUser2Link_LinkClicked);
            // 
            // linkWarnServeHasNoCas
            // 
            this.linkWarnServeHasNoCas.AutoSize = true;
            this.linkWarnServeHasNoCas.ForeColor = System.Drawing.Color.IndianRed;
            this.linkWarnServeHasNoCas.Location = new System.Drawing.Point(404, 0);
            this.linkWarnServeHasNoCas.Name = "linkWarnServeHasNoCas";
            this.linkWarnServeHasNoCas.Size = new System.Drawing.Size(0, 13);
            this.linkWarnServeHasNoCas.TabIndex = 30;
            this.linkWarnServeHasNoCas.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkWarnServeHasNoCas_LinkClicked);
            // 
            // serversContainer
            // 
            this.serversContainer.AllowAutoResize = true;
            this.serversContainer.AlternateBackColor = System.Drawing.Color.Lavender;
            this.serversContainer.AlternateBackColorActive = false;
            this.serversContainer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.serversContainer.BackColor = System.Drawing.Color.White;
            this.serversContainer.Comparer = null;
            this.serversContainer.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.serversContainer.Location = new System.Drawing.Point(0, 18);
            this.serversContainer.Margin = new System.Windows.Forms.Padding(0);
            this.serversContainer.MinSize = 2;
            this.serversContainer.Name = "serversContainer";
            this.serversContainer.NormalBackColor = System.Drawing.Color.White;
            this.serversContainer.ResizeMargin = 0;
            this.serversContainer.ScrollLocked = false;
            this.serversContainer.Size = new System.Drawing.Size(601, 2);
            this.serversContainer.TabIndex = 20;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.panelUser, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.serversContainer, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.addExchangeServerButton, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.linkLearnAboutExchange, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.labelInfoAboutEGR, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.linkLearnAboutEGR, 0, 5);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(35, 68);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(601, 165);
            this.tableLayoutPanel1.TabIndex = 10;
            // 
            // linkLearnAboutExchange
            // 
            this.linkLearnAboutExchange.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkLearnAboutExchange.AutoSize = true;
            this.linkLearnAboutExchange.Font = new System.Drawing.Font("Arial", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLearnAboutExchange.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLearnAboutExchange.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(82)))), ((int)(((byte)(83)))), ((int)(((byte)(127)))));
            this.linkLearnAboutExchange.Location = new System.Drawing.Point(0, 61);
            this.linkLearnAboutExchange.Margin = new System.Windows.Forms.Padding(0, 9, 3, 0);
            this.linkLearnAboutExchange.Name = "linkLearnAboutExchange";
            this.linkLearnAboutExchange.Size = new System.Drawing.Size(273, 16);
            this.linkLearnAboutExchange.TabIndex = 40;
            this.linkLearnAboutExchange.TabStop = true;
            this.linkLearnAboutExchange.Text = "Learn more about Exchange permissions >";
            this.linkLearnAboutExchange.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.linkLearnAboutExchange.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLearnAboutExchange_LinkClicked);
            // 
            // labelInfoAboutEGR
            // 
            this.labelInfoAboutEGR.AutoSize = true;
            this.labelInfoAboutEGR.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelInfoAboutEGR.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelInfoAboutEGR.Location = new System.Drawing.Point(0, 97);
            this.labelInfoAboutEGR.Margin = new System.Windows.Forms.Padding(0, 20, 3, 3);
            this.labelInfoAboutEGR.MaximumSize = new System.Drawing.Size(600, 0);
            this.labelInfoAboutEGR.Name = "labelInfoAboutEGR";
            this.labelInfoAboutEGR.Size = new System.Drawing.Size(560, 28);
            this.labelInfoAboutEGR.TabIndex = 50;
            this.labelInfoAboutEGR.Text = "Exchange Granular Restore supports Exchange 2007, 2010, 2013 and 2016. It is the" +
    " recommended method for protecting Exchange mailboxes";
            // 
            // linkLearnAboutEGR
            // 
            this.linkLearnAboutEGR.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkLearnAboutEGR.AutoSize = true;
            this.linkLearnAboutEGR.Font = new System.Drawing.Font("Arial", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLearnAboutEGR.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLearnAboutEGR.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(82)))), ((int)(((byte)(83)))), ((int)(((byte)(127)))));
            this.linkLearnAboutEGR.Location = new System.Drawing.Point(0, 134);
            this.linkLearnAboutEGR.Margin = new System.Windows.Forms.Padding(0, 6, 3, 15);
            this.linkLearnAboutEGR.Name = "linkLearnAboutEGR";
            this.linkLearnAboutEGR.Size = new System.Drawing.Size(320, 16);
            this.linkLearnAboutEGR.TabIndex = 60;
            this.linkLearnAboutEGR.TabStop = true;
            this.linkLearnAboutEGR.Text = "Learn more about Exchange Granular Protection >";
            this.linkLearnAboutEGR.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.linkLearnAboutEGR.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLearnAboutEGR_LinkClicked);
            // 
            // ExchangeServerSelectionControl
            // 
            this.AutoSize = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.exchangeServerSelectionLabel);
            this.HelpLink = "/content/html/basics/modifyjobs/exchange/basics_modify_nt_exchange_1adding.html";
            this.HelpVisible = true;
            this.Name = "ExchangeServerSelectionControl";
            this.ResizeMargin = 0;
            this.SeparatorVisible = true;
            this.Size = new System.Drawing.Size(639, 249);
            this.TitleText = "Exchange Server selection";
            this.Resize += new System.EventHandler(this.ExchangeServerSelectionControl_Resize);
            this.Controls.SetChildIndex(this.exchangeServerSelectionLabel, 0);
            this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.titlePanel.ResumeLayout(false);
            this.panelUser.ResumeLayout(false);
            this.panelUser.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Explicit interface implementation that exposes the inherited LogCategory to the logging
        /// system.
        /// </summary>
        ILogCategory ILoggable.LogCategory
        {
            get { return LogCategory; }
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Ignores senders that are not server rows. Otherwise it asks for confirmation and, on OK,
        /// removes the selections, rebuilds the rows, logs a debug event and marks the control
        /// changed. Cancel leaves everything untouched.
        /// </summary>
        void RemoveEventHandler( object sender, EventArgs e )
        {
            ExchangeSingleServerControl essc = sender as ExchangeSingleServerControl;
            if( essc == null )
                return;

            using( WarningPopup form = new WarningPopup( String.Format( RemoveServerText, essc.ServerNameForUI ) ) )
            {
                if( form.ShowDialog( this ) == DialogResult.OK )
                {
                    RemoveServer(essc);
                    RefreshServerControls( true );
                    WelmeVio.Logging.EventLog.LogEvent( EventLevel.Debug, LogCategory.Category, String.Format( ServerRemovedText, essc.ServerNameForUI ) );
                    this.HasChanged = true;
                }
            }
        }

        /// <summary>
        /// Opens the server finder with the current remote logon and the names already listed. Each
        /// picked server is added to the enabled collections, subject to the advisory below.
        /// </summary>
        void addExchangeServerButton_Click( object sender, EventArgs e )
        {
            using( ExchangeServerFinder exchangeServerFinder = new ExchangeServerFinder( this.RemoteLogon, servers ) )
            {
                if( exchangeServerFinder.ShowDialog( this ) == DialogResult.OK )
                {
                    ExchangeServer[] exchangeServers = exchangeServerFinder.Result;

                    foreach( ExchangeServer exchangeServer in exchangeServers )
                    {
                        switch( CustomBuild.Instance )
                        {
                                default:
                                    break;  // Do nothing.
                        }

                        // For Exchange 2007 or 2010 servers an advisory dialog appears. Cancel
                        // skips only that server, and the remaining picked servers are still
                        // processed.
                        if( exchangeServer.Is2007 || exchangeServer.Is2010 )
                        {
                            using( ControlWithEmbeddedHyperLink form = new ControlWithEmbeddedHyperLink() )
                            {
                                LocalizedSettings.SetupLinkArea(form.LabelLink, lsExchange07_10);
                                form.DialogButtons = WelmeVio.Windows.Forms.Components.BannerFormType.OkCancel;
                                if (form.ShowModal(this.FindForm()) == DialogResult.Cancel)
                                    continue;
                            }
                        }

                        if( storageGroupSelectionEnabled )
                            this.serverSelections.AddSelection( new ExchangeServerSelection( exchangeServer ) );

                        if( mailboxSelectionEnabled )
                        {
                            ExchangeMailboxSelection s = new ExchangeMailboxSelection( exchangeServer );
                            this.mailboxSelections.AddSelection( (IBackupSelection)s );
                        }
                    }
                    // Set after the dialog returns OK even if every picked server was skipped. The
                    // forced rebuild makes new rows appear at once.
                    this.HasChanged = true;
                    RefreshServerControls( true );
                }
            }
        }

        #region OnRemoteLogonChanged
        /// <summary>
        /// Rewrites RemoteUserLink and re-checks every row against the logon. With no logon it
        /// names Backup User Identity; otherwise the loop body runs for the contained logon and
        /// marks its user name as the link.
        /// </summary>
        void OnRemoteLogonChanged()
        {
            if( RemoteLogon.IsEmpty )
            {
                string textToMark = lsRemoteUserLink_BUI_ValueForBUI;
                string textTotal = lsRemoteUserLink_BUI.Replace("[PRINEREX]", WelmeVio.Software.Software.Instance.ProductName);
                RemoteUserLink.Text = textTotal.Replace( "[BACKUP_USER_IDENTITY]", textToMark );

                int pos = textTotal.IndexOf( "[BACKUP_USER_IDENTITY]" );
                RemoteUserLink.LinkArea = new LinkArea( pos, textToMark.Length );
            }
            else
            {
                foreach( LogonUPD logon in RemoteLogon )
                {
                    string textToMark = logon.DomainSpecificUserName;
                    string textTotal = lsRemoteUserLink_REMOTEUSER.Replace("[PRINEREX]", WelmeVio.Software.Software.Instance.ProductName);
                    RemoteUserLink.Text = textTotal.Replace( "[REMOTEUSER]", textToMark );

                    // The index is taken before the user name is substituted, so the link starts
                    // where the token stood and spans exactly the name's length.
                    int linkStart = textTotal.IndexOf( "[REMOTEUSER]" );
                    RemoteUserLink.LinkArea = new LinkArea( linkStart, textToMark.Length );
                }
            }

            // Each row first clears its previous accessibility result and then checks again with
            // the current logon, even when RemoteLogon is empty.
            foreach( ExchangeSingleServerControl control in serversContainer.Controls )
            {
                control.ClearAccessibility();
                control.CheckAccessibility( RemoteLogon );
            }
        }

        #endregion

        #region OnCASChanged
        /// <summary>
        /// Chooses the connect text by whether a non-empty Client Access Server name exists. For a
        /// server named mail01, the link starts where [CAS] was and covers 6 characters.
        /// </summary>
        void OnCASChanged()
        {
            if( ( iCAS != null ) && !string.IsNullOrEmpty( iCAS.ClientAccessServerName ) )
            {
                string cas = iCAS.ClientAccessServerName;
                // The [PRINEREX] token is replaced before the index is taken, so the position
                // counts the real product name length and the link covers exactly the server name.
                string textTotal = lsHowConnectLink_CAS.Replace("[PRINEREX]", WelmeVio.Software.Software.Instance.ProductName);
                HowConnectLink.Text = textTotal.Replace( "[CAS]", cas );

                int linkStart = textTotal.IndexOf( "[CAS]" );
                HowConnectLink.LinkArea = new LinkArea( linkStart, cas.Length );
            }
            else
            {
                string textToMark = lsHowConnectLink_DIRECTLY_ValueForDIRECTLY;
                string textTotal = lsHowConnectLink_DIRECTLY.Replace("[PRINEREX]", WelmeVio.Software.Software.Instance.ProductName);
                HowConnectLink.Text = textTotal.Replace( "[DIRECTLY]", textToMark );

                int linkStart = textTotal.IndexOf( "[DIRECTLY]" );
                HowConnectLink.LinkArea = new LinkArea( linkStart, textToMark.Length );
            }

            // The warning depends on the CAS name, so it is recomputed whenever the name or the
            // rows change.
            UpdateExchange2010CasWarning();
        }
        #endregion
        #region essc_MailboxBackupActivationChanged
        /// <summary>
        /// Forwards a row's activation change as this control's own MailboxSelectionActiveChanged.
        /// </summary>
        void essc_MailboxBackupActivationChanged( object sender, EventArgs e )
        {
            OnMailboxSelectionActiveChanged();
        }
        #endregion

        #region HowConnect2Link_LinkClicked
        void HowConnect2Link_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            // Without a Client Access Server role holder there is nothing to edit. The connect
            // link and the warning link both lead here.
            if( iCAS == null )
                return;
            // Prefills the dialog with the current name. Only OK writes the new name back,
            // refreshes the link text and warning, and marks the control changed.
            ExchangeCASForm form = new ExchangeCASForm( iCAS.ClientAccessServerName );
            if( DialogResult.OK == form.ShowDialog() )
            {
                iCAS.ClientAccessServerName = form.ClientAccessServerName;
                OnCASChanged();
                this.HasChanged = true;
            }
        }
        #endregion
        #region RemoteUser2Link_LinkClicked
        /// <summary>
        /// Does nothing without a role holder. Otherwise it opens the user dialog prefilled from
        /// the stored net-only credentials when IsNetOnlyIDRequired is set, and with LogonUPD(true)
        /// when it is not.
        /// </summary>
        void RemoteUser2Link_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            if( iCAS == null )
                return;
            LogonUPD logon = iCAS.IsNetOnlyIDRequired ? new LogonUPD( iCAS.NetOnlyIDUserName, iCAS.NetOnlyIDPassword, iCAS.NetOnlyIDDomain ) : new LogonUPD( true );

            ExchangeUserForm form = new ExchangeUserForm( logon, ExchangeUserForm.Style.CASWithDefaultButton );
            if( DialogResult.OK == form.ShowDialog() )
            {
                logon = form.Logon;
                // Choosing Backup User Identity blanks all three stored credential fields; any
                // other logon copies domain, user name and password into the role holder.
                if( logon.UseBackupUserIdentity )
                {
                    iCAS.NetOnlyIDUserName = iCAS.NetOnlyIDPassword = iCAS.NetOnlyIDDomain = String.Empty;
                }
                else
                {
                    iCAS.NetOnlyIDDomain = logon.Domain;
                    iCAS.NetOnlyIDUserName = logon.Username;
                    iCAS.NetOnlyIDPassword = logon.Password;
                }
                OnRemoteLogonChanged();
                this.HasChanged = true;
            }
        }
        #endregion
        #region linkWarnServeHasNoCas_LinkClicked
        /// <summary>
        /// The warning offers the same fix as the connect link, so it reuses that handler.
        /// </summary>
        void linkWarnServeHasNoCas_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            HowConnect2Link_LinkClicked( sender, e );
        }
        #endregion
        #region ExchangeServerSelectionControl_Resize
        /// <summary>
        /// Limits the table's width to the space right of its left offset; a height of 0 leaves
        /// height unconstrained. Example: a 639-wide control with the table at X 35 gives a
        /// 604-pixel cap, so long labels wrap instead of overflowing.
        /// </summary>
        private void ExchangeServerSelectionControl_Resize( object sender, EventArgs e )
        {
            tableLayoutPanel1.MaximumSize = new System.Drawing.Size( this.Size.Width - tableLayoutPanel1.Location.X, 0 );
        }
        #endregion
        #region PostLocalizeControlFixes
        /// <summary>
        /// Runs after localization. It turns [NEWLINE] markers into line breaks, puts the
        /// whitepaper address into the 2007/2010 advisory, and makes the [U] span of the warning
        /// text clickable.
        /// </summary>
        public void PostLocalizeControlFixes()
        {
            lsExchange07_10 = string.Format( LocalizedSettings.SetNewLines( lsExchange07_10 ), ExchangeServerFinder.urlExchangeWhitepaper );
            LocalizedSettings.SetupLinkArea(linkWarnServeHasNoCas, lsLinkWarnServeHasNoCasText);
        }
        #endregion
        #region linkLearnAboutExchange_LinkClicked
        /// <summary>
        /// Opens the help address through the shell. Any exception from Process.Start is caught and
        /// reported in an error popup that shows the address.
        /// </summary>
        private void linkLearnAboutExchange_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            try
            {
                Process.Start( urlExchangeHelp );
            }
            catch
            {
                using( ErrorPopup wind = new ErrorPopup( string.Format( lsUnableToNavigateToWebPage, urlExchangeHelp ) ) )
                    wind.ShowDialog();
            }
        }
        #endregion
        #region linkLearnAboutEGR_LinkClicked
        /// <summary>
        /// Records the click for usage statistics first, so the click is counted even when remote
        /// mode blocks opening the page.
        /// </summary>
        private void linkLearnAboutEGR_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            UsageClicksLogger.Instance.LogEvent( new UsageClickLink( "ExchangeServerSelections", "LearnAboutEGR" ) );

            if( RemoteControlHelper.IsInRemoteModeAndPopUpError( false ) )
                return;

            try
            {
                Process.Start( urlEGRHelp );
            }
            catch
            {
                using( ErrorPopup wind = new ErrorPopup( string.Format( lsUnableToNavigateToWebPage, urlEGRHelp ) ) )
                    wind.ShowDialog();
            }
        }
        #endregion

        #endregion
    }

}
