using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Text;

using UiCommon.src;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using eswrapper;

namespace LordaRio.UI
{
  public partial class DbMainForm : Form, LordaRio.UI.UserControls.IContainer, IMessageFilter, IAutoUpdateMainForm
  {
    /// <summary>
    /// Builds the menus and layout while layout is suspended. splitMessages is added first so it
    /// docks last and fills only the space left by the menu, service buttons, banner and status
    /// bar.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbMainForm));
      this.OpenFile = new System.Windows.Forms.OpenFileDialog();
      this.mainMenu1 = new System.Windows.Forms.MenuStrip();
      this.mFile = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mOpenFile = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mReloadFile = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.menuRecent = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.menuRecentEmpty = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mReopenDatabaseLogs = new System.Windows.Forms.ToolStripMenuItem();
      this.mCloseFile = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mNewConnection = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mAttachToEs = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mAttachToO365 = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mAttachToSqlServer = new System.Windows.Forms.ToolStripMenuItem();
      this.mRecentConnections = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mRecentEs = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mRecentEsSeparator = new System.Windows.Forms.ToolStripSeparator();
      this.mRecentEsClear = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mRecentSql = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mRecentSqlSeparator = new System.Windows.Forms.ToolStripSeparator();
      this.mRecentSqlClear = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mRecentConnectionsSeparator = new System.Windows.Forms.ToolStripSeparator();
      this.mRecentConnectionsClear = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.openESSeparator = new System.Windows.Forms.ToolStripSeparator();
      this.DisconnectAll = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mSearchEDBs = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.menuSeparatorRecent = new System.Windows.Forms.ToolStripSeparator();
      this.mSaveFile = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.standardSaveToES = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.saveToES = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mCancelOperation = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.mOpenLogFolder = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mRemoveLogAndTempDatabase = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.mExit = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mOptions = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mShowMailboxMismatchWarning = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mShowRemoveFolderWarning = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mShowNotificationPanel = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mShowProgressDialog = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mAllowConnections = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mShowFilterPanel = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.Language = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.PSTEncoding = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.PSTUnicode = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.PSTAnsi = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mShowDeletedItems = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mShowOnlyNonDeleted = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mShowOnlyDeleted = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mShowBoth = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mTime = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mTimeLocal = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mTimeGmt = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mRestorePrefix = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mRestorePrefixNo = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mRestorePrefixInjection = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mRestorePrefixPst = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mRestorePrefixBoth = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mUpdateOptions = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mDisableAutoUpdates = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mUpdateAutomatically = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mUpdateOptionSeparator = new System.Windows.Forms.ToolStripSeparator();
      this.mCheckForUpdates = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mHelp = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mHelpContents = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.menuItem24 = new System.Windows.Forms.ToolStripSeparator();
      this.mHelpOrder = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mHelpSupport = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mHelpWebsite = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.menuItem27 = new System.Windows.Forms.ToolStripSeparator();
      this.mHelpLM = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.menuItem29 = new System.Windows.Forms.ToolStripSeparator();
      this.mHelpAbout = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.borderPanel = new System.Windows.Forms.Panel();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.splitMessages = new LordaRio.UI.Controls.UGSplitContainer(this.components);
      this.splitDBs = new System.Windows.Forms.SplitContainer();
      this.splitPanel = new System.Windows.Forms.Panel();
      this.MainTabControl = new LordaRio.UI.UserControls.UGTabControl();
      this.tabPageBrowse = new System.Windows.Forms.TabPage();
      this.workspaceMain = new LordaRio.UI.UserControls.UGWorkspace();
      this.cbShowConnectionItemList = new System.Windows.Forms.CheckBox();
      this.DestinationTabControl = new LordaRio.UI.UserControls.UGTabControl();
      this.tabPageDestination = new System.Windows.Forms.TabPage();
      this.workspaceDestination = new LordaRio.UI.UserControls.UGWorkspace();
      this.pMessages = new System.Windows.Forms.Panel();
      this.ugMessageControl1 = new LordaRio.UI.UserControls.UGMessageControl();
      this.serviceButtons1 = new LordaRio.UI.UserControls.ServiceButtons();
      this.demoBanner = new LordaRio.UI.UserControls.UGDemoBanner();
      this.ugStatusBar1 = new LordaRio.UI.UserControls.UGStatusBar();
      this.mIncompleteMessages = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mIncompleteMessagesShow = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mIncompleteMessagesHide = new LordaRio.UI.Controls.ToolStripMenuItemEx();
      this.mainMenu1.SuspendLayout();
      this.splitMessages.Panel1.SuspendLayout();
      this.splitMessages.Panel2.SuspendLayout();
      this.splitMessages.SuspendLayout();
      this.splitDBs.Panel1.SuspendLayout();
      this.splitDBs.Panel2.SuspendLayout();
      this.splitDBs.SuspendLayout();
      this.MainTabControl.SuspendLayout();
      this.tabPageBrowse.SuspendLayout();
      this.DestinationTabControl.SuspendLayout();
      this.tabPageDestination.SuspendLayout();
      this.pMessages.SuspendLayout();
      this.SuspendLayout();
            
      // 
      // mainMenu1
      // 
      this.mainMenu1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mFile,
      this.mOptions,
      this.mHelp});
      this.mainMenu1.Location = new System.Drawing.Point(0, 0);
      this.mainMenu1.Name = "mainMenu1";
      this.mainMenu1.Size = new System.Drawing.Size(995, 24);
      this.mainMenu1.TabIndex = 7;
      // 
      // borderPanel
      // 
      this.borderPanel.BackColor = System.Drawing.SystemColors.Control;
      this.borderPanel.Location = new System.Drawing.Point(464, 48);
      this.borderPanel.Name = "borderPanel";
      this.borderPanel.Size = new System.Drawing.Size(30, 4);
      this.borderPanel.TabIndex = 6;
      this.borderPanel.Visible = false;

      // 
      // splitMessages
      // 
      this.splitMessages.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitMessages.Location = new System.Drawing.Point(0, 78);
      this.splitMessages.Name = "splitMessages";
      this.splitMessages.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // splitMessages.Panel1
      // 
      this.splitMessages.Panel1.Controls.Add(this.splitDBs);
      this.splitMessages.Panel1.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
      // 
      // splitMessages.Panel2
      // 
      this.splitMessages.Panel2.Controls.Add(this.pMessages);
      this.splitMessages.Size = new System.Drawing.Size(995, 383);
      this.splitMessages.SplitterDistance = 314;
      this.splitMessages.SplitterWidth = 6;
      this.splitMessages.TabIndex = 2;
      this.splitMessages.TabStop = false;

      // 
      // splitDBs
      // 
      this.splitDBs.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitDBs.Location = new System.Drawing.Point(6, 0);
      this.splitDBs.Name = "splitDBs";
      // 
      // splitDBs.Panel1
      // 
      this.splitDBs.Panel1.BackColor = System.Drawing.SystemColors.Control;
      this.splitDBs.Panel1.Controls.Add(this.splitPanel);
      this.splitDBs.Panel1.Controls.Add(this.MainTabControl);
      this.splitDBs.Panel1MinSize = 140;
      // 
      // splitDBs.Panel2
      // 
      this.splitDBs.Panel2.Controls.Add(this.cbShowConnectionItemList);
      this.splitDBs.Panel2.Controls.Add(this.DestinationTabControl);
      this.splitDBs.Panel2MinSize = 100;
      this.splitDBs.Size = new System.Drawing.Size(983, 314);
      this.splitDBs.SplitterDistance = 486;
      this.splitDBs.TabIndex = 1;
      this.splitDBs.TabStop = false;
      this.splitDBs.SplitterMoving += new System.Windows.Forms.SplitterCancelEventHandler(this.splitDBs_SplitterMoving);
      this.splitDBs.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitDBs_SplitterMoved);
      this.splitDBs.SizeChanged += new System.EventHandler(this.splitDBs_SizeChanged);
      this.splitDBs.Enter += new System.EventHandler(this.splitDBs_Enter);
      this.splitDBs.MouseDown += new System.Windows.Forms.MouseEventHandler(this.splitDBs_MouseDown);
      this.splitDBs.MouseUp += new System.Windows.Forms.MouseEventHandler(this.splitDBs_MouseUp);

      // 
      // splitPanel
      // 
      this.splitPanel.BackColor = System.Drawing.SystemColors.Control;
      this.splitPanel.Dock = System.Windows.Forms.DockStyle.Right;
      this.splitPanel.Location = new System.Drawing.Point(460, 0);
      this.splitPanel.Name = "splitPanel";
      this.splitPanel.Size = new System.Drawing.Size(26, 314);
      this.splitPanel.TabIndex = 1;
      this.splitPanel.LocationChanged += new System.EventHandler(this.splitPanel_LocationChanged);
      this.splitPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.splitPanel_Paint);
      this.splitPanel.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.splitPanel_MouseDoubleClick);
      this.splitPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.splitPanel_MouseDown);
      this.splitPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.splitPanel_MouseMove);
      // 
      // MainTabControl
      // 
      this.MainTabControl.Alignment = System.Windows.Forms.TabAlignment.Top;
      this.MainTabControl.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.MainTabControl.Controls.Add(this.tabPageBrowse);
      this.MainTabControl.DisplayDisabled = false;
      this.MainTabControl.Location = new System.Drawing.Point(-3, 0);
      this.MainTabControl.Name = "MainTabControl";
      this.MainTabControl.SelectedIndex = 0;
      this.MainTabControl.Size = new System.Drawing.Size(461, 317);
      this.MainTabControl.TabIndex = 0;
      this.MainTabControl.TabStop = false;
      this.MainTabControl.SelectedIndexChanged += new System.EventHandler(this.MainTab_SelectedIndexChanged);
      // 
      // tabPageBrowse
      // 
      this.tabPageBrowse.BackColor = System.Drawing.SystemColors.Window;
      this.tabPageBrowse.Controls.Add(this.workspaceMain);
      this.tabPageBrowse.Location = new System.Drawing.Point(4, 23);
      this.tabPageBrowse.Name = "tabPageBrowse";
      this.tabPageBrowse.Size = new System.Drawing.Size(453, 290);
      this.tabPageBrowse.TabIndex = 2;
      this.tabPageBrowse.Text = "&Browse";

      // 
      // workspaceMain
      // 
      this.workspaceMain.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
        | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right);
      this.workspaceMain.BackColor = System.Drawing.SystemColors.Control;
      this.workspaceMain.ControlOwned = ControlOwned.Main;
      this.workspaceMain.Location = new System.Drawing.Point(-2, -1);
      this.workspaceMain.Name = "workspaceMain";
      this.workspaceMain.SearchQuery = null;
      this.workspaceMain.Size = new System.Drawing.Size(455, 291);
      this.workspaceMain.TabIndex = 11;
      this.workspaceMain.TotalItemsCount = -1;
      this.workspaceMain.ViewedItemsCount = 0;
      this.workspaceMain.SizeChanged += new System.EventHandler(this.workspaceMain_SizeChanged);
      // 
      // cbShowConnectionItemList
      // 
      this.cbShowConnectionItemList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.cbShowConnectionItemList.Appearance = System.Windows.Forms.Appearance.Button;
      this.cbShowConnectionItemList.AutoSize = true;
      this.cbShowConnectionItemList.FlatAppearance.BorderSize = 0;
      this.cbShowConnectionItemList.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.InactiveCaption;
      this.cbShowConnectionItemList.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.cbShowConnectionItemList.Image = LordaRio.Resources.Images.List;
      this.cbShowConnectionItemList.Location = new System.Drawing.Point(175, -1);
      this.cbShowConnectionItemList.Name = "cbShowConnectionItemList";
      this.cbShowConnectionItemList.Size = new System.Drawing.Size(38, 38);
      this.cbShowConnectionItemList.TabIndex = 11;
      this.cbShowConnectionItemList.TabStop = false;
      this.cbShowConnectionItemList.UseVisualStyleBackColor = true;
      this.cbShowConnectionItemList.Visible = false;
      this.cbShowConnectionItemList.CheckedChanged += new System.EventHandler(this.cbShowConnectionItemList_CheckedChanged);
      // 
      // DestinationTabControl
      // 
      this.DestinationTabControl.Alignment = System.Windows.Forms.TabAlignment.Top;
      this.DestinationTabControl.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            
      this.DestinationTabControl.Controls.Add(this.tabPageDestination);
      this.DestinationTabControl.DisplayDisabled = false;
      this.DestinationTabControl.Location = new System.Drawing.Point(-3, 0);
      this.DestinationTabControl.Name = "DestinationTabControl";
      this.DestinationTabControl.SelectedIndex = 0;
      this.DestinationTabControl.Size = new System.Drawing.Size(498, 317);
      this.DestinationTabControl.TabIndex = 0;
      this.DestinationTabControl.TabStop = false;
      // 
      // tabPageDestination
      // 
      this.tabPageDestination.BackColor = System.Drawing.SystemColors.Menu;
      this.tabPageDestination.Controls.Add(this.workspaceDestination);
      this.tabPageDestination.Location = new System.Drawing.Point(4, 23);
      this.tabPageDestination.Name = "tabPageDestination";
      this.tabPageDestination.Size = new System.Drawing.Size(490, 290);
      this.tabPageDestination.TabIndex = 2;
      this.tabPageDestination.Text = "Destination";

      // 
      // workspaceDestination
      // 
      this.workspaceDestination.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
        | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right);
      this.workspaceDestination.BackColor = System.Drawing.SystemColors.Control;
      this.workspaceDestination.ControlOwned = ControlOwned.Destination;
      this.workspaceDestination.Location = new System.Drawing.Point(-2, -1);
      this.workspaceDestination.Name = "workspaceDestination";
      this.workspaceDestination.SearchQuery = null;
      this.workspaceDestination.Size = new System.Drawing.Size(492, 291);
      this.workspaceDestination.TabIndex = 12;
      this.workspaceDestination.TotalItemsCount = -1;
      this.workspaceDestination.ViewedItemsCount = 0;
      // 
      // pMessages
      // 
      this.pMessages.Controls.Add(this.ugMessageControl1);
      this.pMessages.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pMessages.Location = new System.Drawing.Point(0, 0);
      this.pMessages.Name = "pMessages";
      this.pMessages.Padding = new System.Windows.Forms.Padding(6, 0, 7, 0);
      this.pMessages.Size = new System.Drawing.Size(995, 63);
      this.pMessages.TabIndex = 1;
      // 
      // ugMessageControl1
      // 
      this.ugMessageControl1.BackColor = System.Drawing.SystemColors.Window;
      this.ugMessageControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.ugMessageControl1.ControlOwned = ControlOwned.Main;
      this.ugMessageControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ugMessageControl1.Location = new System.Drawing.Point(6, 0);
      this.ugMessageControl1.Name = "ugMessageControl1";
      this.ugMessageControl1.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
      this.ugMessageControl1.Size = new System.Drawing.Size(982, 63);
      this.ugMessageControl1.TabIndex = 32;
      this.ugMessageControl1.TabStop = false;

      // 
      // serviceButtons1
      // 
      this.serviceButtons1.BackColor = System.Drawing.SystemColors.Control;
      this.serviceButtons1.ControlOwned = ControlOwned.Main;
      this.serviceButtons1.Dock = System.Windows.Forms.DockStyle.Top;
      this.serviceButtons1.Location = new System.Drawing.Point(0, 24);
      this.serviceButtons1.Name = "serviceButtons1";
      this.serviceButtons1.Size = new System.Drawing.Size(995, 54);
      this.serviceButtons1.TabIndex = 4;
      this.serviceButtons1.TabStop = false;
      // 
      // mFile
      // 
      this.mFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mOpenFile,
      this.mReloadFile,
      this.menuRecent,
      this.mReopenDatabaseLogs,
      this.mCloseFile,
      this.mNewConnection,
      this.mSearchEDBs,
      this.menuSeparatorRecent,
      this.mSaveFile,
      this.standardSaveToES,
      this.saveToES,
      this.mCancelOperation,
      this.mSeparator1,
      this.mOpenLogFolder,
      this.mRemoveLogAndTempDatabase,
      this.mSeparator2,
      this.mExit});
      this.mFile.Name = "mFile";
      this.mFile.Size = new System.Drawing.Size(37, 20);
      this.mFile.Text = "&File";
      // 
      // mOpenFile
      // 
      this.mOpenFile.Name = "mOpenFile";
      this.mOpenFile.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
      this.mOpenFile.Size = new System.Drawing.Size(210, 22);
      this.mOpenFile.Text = "openFile";
      this.mOpenFile.Click += new System.EventHandler(this.mOpenFile_Click);
      // 
      // mReloadFile
      // 
      this.mReloadFile.Name = "mReloadFile";
      this.mReloadFile.Size = new System.Drawing.Size(210, 22);
      this.mReloadFile.Text = "reloadFile";
      this.mReloadFile.Click += new System.EventHandler(this.mReloadFile_Click);
      // 
      // menuRecent
      // 
      this.menuRecent.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.menuRecentEmpty});
      this.menuRecent.Name = "menuRecent";
      this.menuRecent.Size = new System.Drawing.Size(210, 22);
      this.menuRecent.Text = "&Recent";
      // 
      // menuRecentEmpty
      // 
      this.menuRecentEmpty.Enabled = false;
      this.menuRecentEmpty.Name = "menuRecentEmpty";
      this.menuRecentEmpty.Size = new System.Drawing.Size(124, 22);
      this.menuRecentEmpty.Text = "<Empty>";
      // 
      // mReopenDatabaseLogs
      // 
      this.mReopenDatabaseLogs.Name = "mReopenDatabaseLogs";
      this.mReopenDatabaseLogs.Size = new System.Drawing.Size(267, 22);
      this.mReopenDatabaseLogs.Text = "Reopen database";
      this.mReopenDatabaseLogs.Click += new System.EventHandler(this.mReopenDatabaseLogs_Click);
      // 
      // mCloseFile
      // 
      this.mCloseFile.Name = "mCloseFile";
      this.mCloseFile.Size = new System.Drawing.Size(210, 22);
      this.mCloseFile.Text = "closeFile";
      this.mCloseFile.Click += new System.EventHandler(this.mCloseFile_Click);
      // 
      // mNewConnection
      // 
      this.mNewConnection.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mAttachToEs,
      this.mAttachToO365,
      this.mAttachToSqlServer,
      this.mRecentConnections,
      this.openESSeparator,
      this.DisconnectAll});
      this.mNewConnection.Name = "mNewConnection";
      this.mNewConnection.Size = new System.Drawing.Size(210, 22);
      this.mNewConnection.Text = "openES";
      // 
      // mAttachToEs
      // 
      this.mAttachToEs.Name = "mAttachToEs";
      this.mAttachToEs.Size = new System.Drawing.Size(148, 22);
      this.mAttachToEs.Text = "openES";
      this.mAttachToEs.Click += new System.EventHandler(this.mAttachToEs_Click);
      // 
      // mAttachToO365
      // 
      this.mAttachToO365.Name = "mAttachToO365";
      this.mAttachToO365.Size = new System.Drawing.Size(148, 22);
      this.mAttachToO365.Text = "openO365";
      this.mAttachToO365.Click += new System.EventHandler(this.mAttachToO365_Click);
      // 
      // mAttachToSqlServer
      // 
      this.mAttachToSqlServer.Name = "mAttachToSqlServer";
      this.mAttachToSqlServer.Size = new System.Drawing.Size(152, 22);
      this.mAttachToSqlServer.Text = "Attach to S&QL Server";
      this.mAttachToSqlServer.Click += new System.EventHandler(this.mAttachToSqlServer_Click);
      // 
      // mRecentConnections
      // 
      this.mRecentConnections.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mRecentEs,
      this.mRecentSql,
      this.mRecentConnectionsSeparator,
      this.mRecentConnectionsClear});
      this.mRecentConnections.Name = "mRecentConnections";
      this.mRecentConnections.Size = new System.Drawing.Size(148, 22);
      this.mRecentConnections.Text = "Recent";
      // 
      // mRecentEs
      // 
      this.mRecentEs.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mRecentEsSeparator,
      this.mRecentEsClear});
      this.mRecentEs.Name = "mRecentEs";
      this.mRecentEs.Size = new System.Drawing.Size(101, 22);
      this.mRecentEs.Text = "Exchange Server";
      // 
      // mRecentEsSeparator
      // 
      this.mRecentEsSeparator.Name = "mRecentEsSeparator";
      this.mRecentEsSeparator.Size = new System.Drawing.Size(98, 6);
      // 
      // mRecentEsClear
      // 
      this.mRecentEsClear.Name = "mRecentEsClear";
      this.mRecentEsClear.Size = new System.Drawing.Size(101, 22);
      this.mRecentEsClear.Text = "Clear";
      this.mRecentEsClear.Click += new System.EventHandler(this.mRecentConnectionsClear_Click);
      // 
      // mRecentSql
      // 
      this.mRecentSql.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mRecentSqlSeparator,
      this.mRecentSqlClear});
      this.mRecentSql.Name = "mRecentSql";
      this.mRecentSql.Size = new System.Drawing.Size(101, 22);
      this.mRecentSql.Text = "SQL Server";
      // 
      // mRecentSqlSeparator
      // 
      this.mRecentSqlSeparator.Name = "mRecentSqlSeparator";
      this.mRecentSqlSeparator.Size = new System.Drawing.Size(98, 6);
      // 
      // mRecentSqlClear
      // 
      this.mRecentSqlClear.Name = "mRecentSqlClear";
      this.mRecentSqlClear.Size = new System.Drawing.Size(101, 22);
      this.mRecentSqlClear.Text = "Clear";
      this.mRecentSqlClear.Click += new System.EventHandler(this.mRecentConnectionsClear_Click);
      // 
      // mRecentConnectionsSeparator
      // 
      this.mRecentConnectionsSeparator.Name = "mRecentConnectionsSeparator";
      this.mRecentConnectionsSeparator.Size = new System.Drawing.Size(156, 6);
      // 
      // mRecentConnectionsClear
      // 
      this.mRecentConnectionsClear.Name = "mRecentConnectionsClear";
      this.mRecentConnectionsClear.Size = new System.Drawing.Size(159, 22);
      this.mRecentConnectionsClear.Text = "Clear";
      this.mRecentConnectionsClear.Click += new System.EventHandler(this.mRecentConnectionsClear_Click);
      // 
      // openESSeparator
      // 
      this.openESSeparator.Name = "openESSeparator";
      this.openESSeparator.Size = new System.Drawing.Size(179, 6);
      // 
      // DisconnectAll
      // 
      this.DisconnectAll.Name = "DisconnectAll";
      this.DisconnectAll.Size = new System.Drawing.Size(182, 22);
      this.DisconnectAll.Text = "Disconnect all";
      this.DisconnectAll.Click += new System.EventHandler(this.DisconnectAll_Click);
      // 
      // mSearchEDBs
      // 
      this.mSearchEDBs.Name = "mSearchEDBs";
      this.mSearchEDBs.Size = new System.Drawing.Size(267, 22);
      this.mSearchEDBs.Text = "Search for EDBs";
      this.mSearchEDBs.Click += new System.EventHandler(this.mSearchEDBs_Click);
      // 
      // menuSeparatorRecent
      // 
      this.menuSeparatorRecent.Name = "menuSeparatorRecent";
      this.menuSeparatorRecent.Size = new System.Drawing.Size(264, 6);
      // 
      // mSaveFile
      // 
      this.mSaveFile.Name = "mSaveFile";
      this.mSaveFile.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
      this.mSaveFile.Size = new System.Drawing.Size(267, 22);
      this.mSaveFile.Text = "saveSelectedItems";
      this.mSaveFile.Click += new System.EventHandler(this.mSaveFile_Click);
      // 
      // standardSaveToES
      // 
      this.standardSaveToES.Enabled = false;
      this.standardSaveToES.Name = "standardSaveToES";
      this.standardSaveToES.Size = new System.Drawing.Size(267, 22);
      this.standardSaveToES.Text = "standardSaveToES";
      this.standardSaveToES.Click += new System.EventHandler(this.standardSaveToES_Click);
      // 
      // saveToES
      // 
      this.saveToES.Enabled = false;
      this.saveToES.Name = "saveToES";
      this.saveToES.Size = new System.Drawing.Size(267, 22);
      this.saveToES.Text = "saveToES";
      this.saveToES.Click += new System.EventHandler(this.saveToES_Click);
      // 
      // mCancelOperation
      // 
      this.mCancelOperation.Name = "mCancelOperation";
      this.mCancelOperation.Size = new System.Drawing.Size(267, 22);
      this.mCancelOperation.Text = "Cancel current operation";
      this.mCancelOperation.Click += new System.EventHandler(this.mCancelOperation_Click);
      // 
      // mSeparator1
      // 
      this.mSeparator1.Name = "mSeparator1";
      this.mSeparator1.Size = new System.Drawing.Size(264, 6);
      // 
      // mOpenLogFolder
      // 
      this.mOpenLogFolder.Name = "mOpenLogFolder";
      this.mOpenLogFolder.Size = new System.Drawing.Size(267, 22);
      this.mOpenLogFolder.Text = "openLogFolder";
      this.mOpenLogFolder.Click += new System.EventHandler(this.mOpenLogFolder_Click);
      // 
      // mRemoveLogAndTempDatabase
      // 
      this.mRemoveLogAndTempDatabase.Name = "mRemoveLogAndTempDatabase";
      this.mRemoveLogAndTempDatabase.Size = new System.Drawing.Size(267, 22);
      this.mRemoveLogAndTempDatabase.Text = "Delete saved search indexes and logs";
      this.mRemoveLogAndTempDatabase.Click += new System.EventHandler(this.mRemoveLogAndTempDatabase_Click);
      // 
      // mSeparator2
      // 
      this.mSeparator2.Name = "mSeparator2";
      this.mSeparator2.Size = new System.Drawing.Size(264, 6);
      // 
      // mExit
      // 
      this.mExit.Name = "mExit";
      this.mExit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.X)));
      this.mExit.Size = new System.Drawing.Size(267, 22);
      this.mExit.Text = "Exit";
      this.mExit.Click += new System.EventHandler(this.mExit_Click);
      // 
      // mOptions
      // 
      this.mOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mShowMailboxMismatchWarning,
      this.mShowRemoveFolderWarning,
      this.mShowNotificationPanel,
      this.mShowProgressDialog,
      this.mAllowConnections,
      this.mShowFilterPanel,
      this.mSeparator3,
      this.Language,
      this.PSTEncoding,
      this.mIncompleteMessages,
      this.mShowDeletedItems,
      this.mTime,
      this.mRestorePrefix,
      this.mUpdateOptions});
      this.mOptions.Name = "mOptions";
      this.mOptions.Size = new System.Drawing.Size(61, 20);
      this.mOptions.Text = "&Options";
      // 
      // mShowMailboxMismatchWarning
      // 
      this.mShowMailboxMismatchWarning.Checked = true;
      this.mShowMailboxMismatchWarning.CheckState = System.Windows.Forms.CheckState.Checked;
      this.mShowMailboxMismatchWarning.Name = "mShowMailboxMismatchWarning";
      this.mShowMailboxMismatchWarning.Size = new System.Drawing.Size(334, 22);
      this.mShowMailboxMismatchWarning.Text = "Show Mailbox Mismatch Wa&rning in Expert Mode";
      this.mShowMailboxMismatchWarning.Click += new System.EventHandler(this.mShowMailboxMismatchWarning_Click);
      // 
      // mShowRemoveFolderWarning
      // 
      this.mShowRemoveFolderWarning.Checked = true;
      this.mShowRemoveFolderWarning.CheckState = System.Windows.Forms.CheckState.Checked;
      this.mShowRemoveFolderWarning.Name = "mShowRemoveFolderWarning";
      this.mShowRemoveFolderWarning.Size = new System.Drawing.Size(334, 22);
      this.mShowRemoveFolderWarning.Text = "Show Delete Folder warning in Expert Mode";
      this.mShowRemoveFolderWarning.Click += new System.EventHandler(this.mShowRemoveFolderWarning_Click);
      // 
      // mShowNotificationPanel
      // 
      this.mShowNotificationPanel.Checked = true;
      this.mShowNotificationPanel.CheckState = System.Windows.Forms.CheckState.Checked;
      this.mShowNotificationPanel.Name = "mShowNotificationPanel";
      this.mShowNotificationPanel.Size = new System.Drawing.Size(334, 22);
      this.mShowNotificationPanel.Text = "showNotificationPanel";
      this.mShowNotificationPanel.Click += new System.EventHandler(this.mShowNotificationPanel_Click);
      // 
      // mShowProgressDialog
      // 
      this.mShowProgressDialog.Checked = true;
      this.mShowProgressDialog.CheckState = System.Windows.Forms.CheckState.Checked;
      this.mShowProgressDialog.Name = "mShowProgressDialog";
      this.mShowProgressDialog.Size = new System.Drawing.Size(334, 22);
      this.mShowProgressDialog.Text = "showProgressDialog";
      this.mShowProgressDialog.Click += new System.EventHandler(this.mShowProgressDialog_Click);
      // 
      // mAllowConnections
      // 
      this.mAllowConnections.Name = "mAllowConnections";
      this.mAllowConnections.Size = new System.Drawing.Size(334, 22);
      this.mAllowConnections.Text = "Export into live Exchange Mode";
      this.mAllowConnections.Click += new System.EventHandler(this.mAllowConnections_Click);
      // 
      // mShowFilterPanel
      // 
      this.mShowFilterPanel.Name = "mShowFilterPanel";
      this.mShowFilterPanel.Size = new System.Drawing.Size(334, 22);
      this.mShowFilterPanel.Text = "Show items filtering panel";
      this.mShowFilterPanel.Click += new System.EventHandler(this.mShowFilterPanel_Click);
      // 
      // mSeparator3
      // 
      this.mSeparator3.Name = "mSeparator3";
      this.mSeparator3.Size = new System.Drawing.Size(331, 6);
      // 
      // Language
      // 
      this.Language.Name = "Language";
      this.Language.Size = new System.Drawing.Size(334, 22);
      this.Language.Text = "Language";
      // 
      // PSTEncoding
      // 
      this.PSTEncoding.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.PSTUnicode,
      this.PSTAnsi});
      this.PSTEncoding.Name = "PSTEncoding";
      this.PSTEncoding.Size = new System.Drawing.Size(334, 22);
      this.PSTEncoding.Text = "PST &Encoding";
      // 
      // PSTUnicode
      // 
      this.PSTUnicode.Checked = true;
      this.PSTUnicode.CheckState = System.Windows.Forms.CheckState.Checked;
      this.PSTUnicode.Name = "PSTUnicode";
      this.PSTUnicode.Size = new System.Drawing.Size(118, 22);
      this.PSTUnicode.Text = "Uni&code";
      this.PSTUnicode.Click += new System.EventHandler(this.PSTUnicode_Click);
      // 
      // PSTAnsi
      // 
      this.PSTAnsi.Name = "PSTAnsi";
      this.PSTAnsi.Size = new System.Drawing.Size(118, 22);
      this.PSTAnsi.Text = "&ANSI";
      this.PSTAnsi.Click += new System.EventHandler(this.PSTAnsi_Click);
      // 
      // mShowDeletedItems
      // 
      this.mShowDeletedItems.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mShowOnlyNonDeleted,
      this.mShowOnlyDeleted,
      this.mShowBoth});
      this.mShowDeletedItems.Name = "mShowDeletedItems";
      this.mShowDeletedItems.Size = new System.Drawing.Size(334, 22);
      this.mShowDeletedItems.Text = "Show &Deleted Items";
      // 
      // mShowOnlyNonDeleted
      // 
      this.mShowOnlyNonDeleted.Checked = true;
      this.mShowOnlyNonDeleted.CheckState = System.Windows.Forms.CheckState.Checked;
      this.mShowOnlyNonDeleted.Name = "mShowOnlyNonDeleted";
      this.mShowOnlyNonDeleted.Size = new System.Drawing.Size(202, 22);
      this.mShowOnlyNonDeleted.Text = "Only &Non-Deleted Items";
      this.mShowOnlyNonDeleted.Click += new System.EventHandler(this.mShowOnlyNonDeleted_Click);
      // 
      // mShowOnlyDeleted
      // 
      this.mShowOnlyDeleted.Name = "mShowOnlyDeleted";
      this.mShowOnlyDeleted.Size = new System.Drawing.Size(202, 22);
      this.mShowOnlyDeleted.Text = "Only &Deleted Items";
      this.mShowOnlyDeleted.Click += new System.EventHandler(this.mShowOnlyDeleted_Click);
      // 
      // mShowBoth
      // 
      this.mShowBoth.Name = "mShowBoth";
      this.mShowBoth.Size = new System.Drawing.Size(202, 22);
      this.mShowBoth.Text = "&Both";
      this.mShowBoth.Click += new System.EventHandler(this.mShowBoth_Click);
      // 
      // mTime
      // 
      this.mTime.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mTimeLocal,
      this.mTimeGmt});
      this.mTime.Name = "mTime";
      this.mTime.Size = new System.Drawing.Size(334, 22);
      this.mTime.Text = "&Time";
      // 
      // mTimeLocal
      // 
      this.mTimeLocal.Checked = true;
      this.mTimeLocal.CheckState = System.Windows.Forms.CheckState.Checked;
      this.mTimeLocal.Name = "mTimeLocal";
      this.mTimeLocal.Size = new System.Drawing.Size(102, 22);
      this.mTimeLocal.Text = "&Local";
      this.mTimeLocal.Click += new System.EventHandler(this.mTimeLocal_Click);
      // 
      // mTimeGmt
      // 
      this.mTimeGmt.Name = "mTimeGmt";
      this.mTimeGmt.Size = new System.Drawing.Size(102, 22);
      this.mTimeGmt.Text = "&GMT";
      this.mTimeGmt.Click += new System.EventHandler(this.mTimeGmt_Click);
      // 
      // mRestorePrefix
      // 
      this.mRestorePrefix.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mRestorePrefixNo,
      this.mRestorePrefixInjection,
      this.mRestorePrefixPst,
      this.mRestorePrefixBoth});
      this.mRestorePrefix.Name = "mRestorePrefix";
      this.mRestorePrefix.Size = new System.Drawing.Size(334, 22);
      this.mRestorePrefix.Text = "RestorePrefixText";
      // 
      // mRestorePrefixNo
      // 
      this.mRestorePrefixNo.Checked = true;
      this.mRestorePrefixNo.CheckState = System.Windows.Forms.CheckState.Checked;
      this.mRestorePrefixNo.Name = "mRestorePrefixNo";
      this.mRestorePrefixNo.Size = new System.Drawing.Size(218, 22);
      this.mRestorePrefixNo.Text = "No";
      this.mRestorePrefixNo.Click += new System.EventHandler(this.mRestorePrefixNo_Click);
      // 
      // mRestorePrefixInjection
      // 
      this.mRestorePrefixInjection.Name = "mRestorePrefixInjection";
      this.mRestorePrefixInjection.Size = new System.Drawing.Size(218, 22);
      this.mRestorePrefixInjection.Text = "Injection into live Exchange";
      this.mRestorePrefixInjection.Click += new System.EventHandler(this.mRestorePrefixInjection_Click);
      // 
      // mRestorePrefixPst
      // 
      this.mRestorePrefixPst.Name = "mRestorePrefixPst";
      this.mRestorePrefixPst.Size = new System.Drawing.Size(218, 22);
      this.mRestorePrefixPst.Text = "PST";
      this.mRestorePrefixPst.Click += new System.EventHandler(this.mRestorePrefixPst_Click);
      // 
      // mRestorePrefixBoth
      // 
      this.mRestorePrefixBoth.Name = "mRestorePrefixBoth";
      this.mRestorePrefixBoth.Size = new System.Drawing.Size(218, 22);
      this.mRestorePrefixBoth.Text = "Both";
      this.mRestorePrefixBoth.Click += new System.EventHandler(this.mRestorePrefixBoth_Click);

      //
      // mIncompleteMessages
      //
      this.mIncompleteMessages.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.mIncompleteMessagesShow,
        this.mIncompleteMessagesHide});
      this.mIncompleteMessages.Name = "mIncompleteMessages";
      this.mIncompleteMessages.Size = new System.Drawing.Size(334, 22);
      this.mIncompleteMessages.Text = "Incomplete messages";

      //
      // mIncompleteMessagesShow
      //
      this.mIncompleteMessagesShow.Name = "mIncompleteMessagesShow";
      this.mIncompleteMessagesShow.Size = new System.Drawing.Size(152, 22);
      this.mIncompleteMessagesShow.Text = "Show";
      //
      // mIncompleteMessagesHide
      //
      this.mIncompleteMessagesHide.Name = "mIncompleteMessagesHide";
      this.mIncompleteMessagesHide.Size = new System.Drawing.Size(152, 22);
      this.mIncompleteMessagesHide.Text = "Hide";

      // 
      // mUpdateOptions
      // 
      this.mUpdateOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mDisableAutoUpdates,
      this.mUpdateAutomatically,
      this.mUpdateOptionSeparator,
      this.mCheckForUpdates});
      this.mUpdateOptions.Name = "mUpdateOptions";
      this.mUpdateOptions.Size = new System.Drawing.Size(334, 22);
      this.mUpdateOptions.Text = "Update options";
      // 
      // mDisableAutoUpdates
      // 
      this.mDisableAutoUpdates.Name = "mDisableAutoUpdates";
      this.mDisableAutoUpdates.Size = new System.Drawing.Size(187, 22);
      this.mDisableAutoUpdates.Text = "Disable auto updates";
      this.mDisableAutoUpdates.Click += new System.EventHandler(this.mDisableAutoUpdates_Click);
      // 
      // mUpdateAutomatically
      // 
      this.mUpdateAutomatically.Name = "mUpdateAutomatically";
      this.mUpdateAutomatically.Size = new System.Drawing.Size(187, 22);
      this.mUpdateAutomatically.Text = "Update automatically";
      this.mUpdateAutomatically.Click += new System.EventHandler(this.mUpdateAutomatically_Click);
      // 
      // mUpdateOptionSeparator
      // 
      this.mUpdateOptionSeparator.Name = "mUpdateOptionSeparator";
      this.mUpdateOptionSeparator.Size = new System.Drawing.Size(184, 6);
      // 
      // mCheckForUpdates
      // 
      this.mCheckForUpdates.Name = "mCheckForUpdates";
      this.mCheckForUpdates.Size = new System.Drawing.Size(187, 22);
      this.mCheckForUpdates.Text = "Check for updates";
      this.mCheckForUpdates.Click += new System.EventHandler(this.mCheckForUpdates_Click);

      // 
      // mHelp
      // 
      this.mHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mHelpContents,
      this.menuItem24,
      this.mHelpOrder,
      this.mHelpSupport,
      this.mHelpWebsite,
      this.menuItem27,
      this.mHelpLM,
      this.menuItem29,
      this.mHelpAbout});
      this.mHelp.Name = "mHelp";
      this.mHelp.Size = new System.Drawing.Size(44, 20);
      this.mHelp.Text = "&Help";
      // 
      // mHelpContents
      // 
      this.mHelpContents.Name = "mHelpContents";
      this.mHelpContents.ShortcutKeys = System.Windows.Forms.Keys.F1;
      this.mHelpContents.Size = new System.Drawing.Size(157, 22);
      this.mHelpContents.Text = "contents";
      this.mHelpContents.Click += new System.EventHandler(this.mHelpContents_Click);
      // 
      // menuItem24
      // 
      this.menuItem24.Name = "menuItem24";
      this.menuItem24.Size = new System.Drawing.Size(154, 6);
      // 
      // mHelpOrder
      // 
      this.mHelpOrder.Name = "mHelpOrder";
      this.mHelpOrder.Size = new System.Drawing.Size(157, 22);
      this.mHelpOrder.Text = "order";
      this.mHelpOrder.Click += new System.EventHandler(this.mHelpOrder_Click);
      // 
      // mHelpSupport
      // 
      this.mHelpSupport.Name = "mHelpSupport";
      this.mHelpSupport.Size = new System.Drawing.Size(157, 22);
      this.mHelpSupport.Text = "support";
      this.mHelpSupport.Click += new System.EventHandler(this.mHelpSupport_Click);
      // 
      // mHelpWebsite
      // 
      this.mHelpWebsite.Name = "mHelpWebsite";
      this.mHelpWebsite.Size = new System.Drawing.Size(157, 22);
      this.mHelpWebsite.Text = "website";
      this.mHelpWebsite.Click += new System.EventHandler(this.mHelpWebsite_Click);
      // 
      // menuItem27
      // 
      this.menuItem27.Name = "menuItem27";
      this.menuItem27.Size = new System.Drawing.Size(154, 6);
      // 
      // mHelpLM
      // 
      this.mHelpLM.Name = "mHelpLM";
      this.mHelpLM.Size = new System.Drawing.Size(157, 22);
      this.mHelpLM.Text = "licenseManager";
      this.mHelpLM.Click += new System.EventHandler(this.mHelpLM_Click);
      // 
      // menuItem29
      // 
      this.menuItem29.Name = "menuItem29";
      this.menuItem29.Size = new System.Drawing.Size(154, 6);
      // 
      // mHelpAbout
      // 
      this.mHelpAbout.Name = "mHelpAbout";
      this.mHelpAbout.Size = new System.Drawing.Size(157, 22);
      this.mHelpAbout.Text = "about";
      this.mHelpAbout.Click += new System.EventHandler(this.mHelpAbout_Click);
      // 
      // demoBanner
      // 
      this.demoBanner.BackColor = System.Drawing.SystemColors.Control;
      this.demoBanner.ControlOwned = ControlOwned.Main;
      this.demoBanner.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.demoBanner.Location = new System.Drawing.Point(0, 461);
      this.demoBanner.Name = "demoBanner";
      this.demoBanner.Padding = new System.Windows.Forms.Padding(6, 7, 7, 1);
      this.demoBanner.Size = new System.Drawing.Size(995, 120);
      this.demoBanner.TabIndex = 8;
      this.demoBanner.Visible = false;
      // 
      // ugStatusBar1
      // 
      this.ugStatusBar1.BackColor = System.Drawing.SystemColors.Control;
      this.ugStatusBar1.ControlOwned = ControlOwned.Main;
      this.ugStatusBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.ugStatusBar1.Location = new System.Drawing.Point(0, 581);
      this.ugStatusBar1.Name = "ugStatusBar1";
      this.ugStatusBar1.Size = new System.Drawing.Size(995, 19);
      this.ugStatusBar1.TabIndex = 5;
      this.ugStatusBar1.TabStop = false;
      // 
      // DbMainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.BackColor = System.Drawing.SystemColors.Control;
      this.ClientSize = new System.Drawing.Size(995, 600);
      this.Controls.Add(this.splitMessages);
      this.Controls.Add(this.borderPanel);
      this.Controls.Add(this.serviceButtons1);
      this.Controls.Add(this.mainMenu1);
      this.Controls.Add(this.demoBanner);
      this.Controls.Add(this.ugStatusBar1);
      this.DoubleBuffered = true;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MinimumSize = new System.Drawing.Size(914, 600);
      this.Name = "DbMainForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "User interface";
      this.Activated += new System.EventHandler(this.MainFrame_Activated);
      this.Deactivate += new System.EventHandler(this.MainFrame_Deactivate);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFrame_FormClosing);
      this.Load += new System.EventHandler(this.MainFrame_Load);
      this.Shown += new System.EventHandler(this.MainFrame_Shown);
      this.Resize += new System.EventHandler(this.MainFrame_Resize);
      this.mainMenu1.ResumeLayout(false);
      this.mainMenu1.PerformLayout();
      this.splitMessages.Panel1.ResumeLayout(false);
      this.splitMessages.Panel2.ResumeLayout(false);
      this.splitMessages.ResumeLayout(false);
      this.splitDBs.Panel1.ResumeLayout(false);
      this.splitDBs.Panel2.ResumeLayout(false);
      this.splitDBs.Panel2.PerformLayout();
      this.splitDBs.ResumeLayout(false);
      this.MainTabControl.ResumeLayout(false);
      this.tabPageBrowse.ResumeLayout(false);
      this.DestinationTabControl.ResumeLayout(false);
      this.tabPageDestination.ResumeLayout(false);
      this.pMessages.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
                
    }
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.OpenFileDialog OpenFile;
    private System.Windows.Forms.MenuStrip mainMenu1;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mFile;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mOpenFile;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mReloadFile;
    private LordaRio.UI.Controls.ToolStripMenuItemEx menuRecent;
    private LordaRio.UI.Controls.ToolStripMenuItemEx menuRecentEmpty;
    private System.Windows.Forms.ToolStripMenuItem mReopenDatabaseLogs;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mCloseFile;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mNewConnection;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mAttachToEs;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mAttachToO365;
    private System.Windows.Forms.ToolStripMenuItem mAttachToSqlServer;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mRecentConnections;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mRecentEs;
    private System.Windows.Forms.ToolStripSeparator mRecentEsSeparator;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mRecentEsClear;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mRecentSql;
    private System.Windows.Forms.ToolStripSeparator mRecentSqlSeparator;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mRecentSqlClear;
    private System.Windows.Forms.ToolStripSeparator mRecentConnectionsSeparator;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mRecentConnectionsClear;
    private System.Windows.Forms.ToolStripSeparator openESSeparator;
    private LordaRio.UI.Controls.ToolStripMenuItemEx DisconnectAll;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mSearchEDBs;
    private System.Windows.Forms.ToolStripSeparator menuSeparatorRecent;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mSaveFile;
    private LordaRio.UI.Controls.ToolStripMenuItemEx standardSaveToES;
    private LordaRio.UI.Controls.ToolStripMenuItemEx saveToES;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mCancelOperation;
    private System.Windows.Forms.ToolStripSeparator mSeparator1;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mOpenLogFolder;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mRemoveLogAndTempDatabase;
    private System.Windows.Forms.ToolStripSeparator mSeparator2;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mExit;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mOptions;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mShowMailboxMismatchWarning;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mShowRemoveFolderWarning;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mShowNotificationPanel;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mShowProgressDialog;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mAllowConnections;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mShowFilterPanel;
    private System.Windows.Forms.ToolStripSeparator mSeparator3;
    private LordaRio.UI.Controls.ToolStripMenuItemEx Language;
    private LordaRio.UI.Controls.ToolStripMenuItemEx PSTEncoding;
    private LordaRio.UI.Controls.ToolStripMenuItemEx PSTUnicode;
    private LordaRio.UI.Controls.ToolStripMenuItemEx PSTAnsi;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mShowDeletedItems;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mShowOnlyNonDeleted;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mShowOnlyDeleted;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mShowBoth;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mTime;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mTimeLocal;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mTimeGmt;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mRestorePrefix;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mRestorePrefixNo;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mRestorePrefixInjection;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mRestorePrefixPst;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mRestorePrefixBoth;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mUpdateOptions;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mDisableAutoUpdates;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mUpdateAutomatically;
    private System.Windows.Forms.ToolStripSeparator mUpdateOptionSeparator;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mCheckForUpdates;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mHelp;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mHelpContents;
    private System.Windows.Forms.ToolStripSeparator menuItem24;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mHelpOrder;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mHelpSupport;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mHelpWebsite;
    private System.Windows.Forms.ToolStripSeparator menuItem27;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mHelpLM;
    private System.Windows.Forms.ToolStripSeparator menuItem29;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mHelpAbout;
    private System.Windows.Forms.Panel borderPanel;
    private System.Windows.Forms.ToolTip toolTip;
    private LordaRio.UI.Controls.UGSplitContainer splitMessages;
    private System.Windows.Forms.SplitContainer splitDBs;
    private System.Windows.Forms.Panel splitPanel;
    private LordaRio.UI.UserControls.UGTabControl MainTabControl;
    private System.Windows.Forms.TabPage tabPageBrowse;
    private LordaRio.UI.UserControls.UGWorkspace workspaceMain;
    private System.Windows.Forms.CheckBox cbShowConnectionItemList;
    private LordaRio.UI.UserControls.UGTabControl DestinationTabControl;
    private System.Windows.Forms.TabPage tabPageDestination;
    private LordaRio.UI.UserControls.UGWorkspace workspaceDestination;
    private System.Windows.Forms.Panel pMessages;
    private LordaRio.UI.UserControls.UGMessageControl ugMessageControl1;
    private LordaRio.UI.UserControls.ServiceButtons serviceButtons1;
    private LordaRio.UI.UserControls.UGDemoBanner demoBanner;
    private LordaRio.UI.UserControls.UGStatusBar ugStatusBar1;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mIncompleteMessages;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mIncompleteMessagesShow;
    private LordaRio.UI.Controls.ToolStripMenuItemEx mIncompleteMessagesHide;
  }
}
