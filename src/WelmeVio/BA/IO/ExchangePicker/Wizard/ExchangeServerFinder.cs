/*
 * Finds Exchange servers through a local search and optional remote-logon searches, and lets the
 * user pick which ones to back up. The constructor runs an untyped search at once and passes the
 * results to RefreshDisplayWithNewServers. That method sorts each server by ConfirmAuth into
 * either the checkable list, mirrored in availableServers, or the inaccessible list. The search
 * button later runs a typed search and merges only new names through UpdatePopulate. ShowDialog
 * hosts the control in a BannerForm, and after the form closes it builds Result from the checked
 * rows matched back to availableServers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Web;
using WelmeVio.Functional;
using WelmeVio.UserId;
using WelmeVio.Windows;
using WelmeVio.SupportedApplications;
using WelmeVio.Software;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Settings;
using WelmeVio.BA.Help;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.IO.ExchangePicker.Wizard {
	/// <summary>
	/// User control shown in a dialog that lists Exchange servers found with the local and optional
	/// remote logon. Servers that pass the auth check go to a checkable list, the others to a
	/// read-only list. Result holds the checked ones once the dialog closes.
	/// </summary>
	[SettingContext("Wizard that automatically locates Exchange servers for selection with PrineRex", "")]
	public class ExchangeServerFinder : System.Windows.Forms.UserControl, LocalizedSettings.IDoPostLocalizeControlFixes {
		/// <summary>
		/// In each of these attributes, the first argument is a control Name as set in
		/// InitializeComponent, and the second is the property that the text is for.
		/// </summary>
		[TargetedLocalizedSetting("selectAllCheckBox", "Text")]
		protected static string lsSelectAllCheckBoxText = "Select all";
		[TargetedLocalizedSetting("exchangeServerAvailableLabel", "Text")]
		protected static string lsExchangeServerAvailableLabelText = "Select the Exchange servers you wish to back up:";
		[TargetedLocalizedSetting("exchangeServerCantAccessLabel", "Text")]
		protected static string lsExchangeServerCantAccessLabelText = "These Exchange servers cannot be accessed:";
		[TargetedLocalizedSetting("exchangeServerCantAccessDescriptionLabel", "Text")]
		protected static string lsExchangeServerCantAccessDescriptionLabelText = "To back up these servers, grant exchange administrator privileges to your Backup User Identity as outlined at http://support.microsoft.com/kb/823018";
		/// <summary>
		/// The [NEWLINE] markers are not expanded at load. PostLocalizeControlFixes turns them into
		/// real line breaks.
		/// </summary>
		[LocalizedSetting(), LocalizedSettingVerification("[NEWLINE]")]
		[TargetedLocalizedSetting("label1", "Text")]
		private static string lsLabel1Text = "&Search for an Exchange server on other domains. Enter one of the following:[NEWLINE]- a remote domain or a remote domain controller[NEWLINE]- a directory server[NEWLINE]- an Exchange server (if not a member server)";
		[TargetedLocalizedSetting("textBox1", "Tip")]
		private static string lsTextBox1Tip = "Search for an Exchange server";
		[TargetedLocalizedSetting("searchButton", "Text")]
		private static string lsSearchButtonText = "Search";
		[TargetedLocalizedSetting("noServersFoundLabel", "Text")]
		protected static string lsNoServersFoundLabelText = "No new servers detected in the current domain.  Make sure your backup user identity or remote user are set correctly.";

		/// <summary>
		/// This string is used both to find the link range inside the localized description text
		/// and as the address opened on click. It must therefore match the URL text inside that
		/// description.
		/// </summary>
		[LocalizedSetting]
		static string STR_Httpsupportmicrosoftcomkb823018 = "http://support.microsoft.com/kb/823018";
		[LocalizedSetting]
		static string STR_Add = "Add";
		[LocalizedSetting]
		static string lsSearchingInProgress = "Searching...";
		/// <summary>
		/// The bracketed token is replaced with the product name only when the warning is shown, in
		/// AutoDetectLocalAndRemoteExchangeServers.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification(0, "[PrineRex]")]
		public static string lsWarnAboutActiveDirectorySearchBugOnWin08R2withoutServicePack01 = "There is a bug in Windows Server 2008 R2, which may cause an application to crash when searching Active Directory. If [PrineRex] crashes when searching for an Exchange Server you may need to install Service Pack 1 for Windows Server 2008 R2 to fix the problem.";

		/// <summary>
		/// The {0} slot is filled with urlExchangeWhitepaper by PostLocalizeControlFixes. The [U]
		/// markers are left for SetupLinkArea, which reads them when the warning is displayed.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification(1, "[U]", "[/U]", "[NEWLINE]")]
		private static string lsExchange2013or2016Detected = "We detected that you are trying to back up an Exchange 2013 or newer server.[NEWLINE][NEWLINE]The correct method for backing up an Exchange 2013 or newer server is with either System Protection, File Protection or File Archiving. Mailbox Protection is used for older versions of Exchange.[NEWLINE][NEWLINE]You can view detailed information about backing up an Exchange 2013 or newer server at [U]{0}[/U]";
		/// <summary>
		/// Looked up from the help dictionary when the type is first initialized. It is not read
		/// again after that.
		/// </summary>
		public static string urlExchangeWhitepaper = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Backup.Main.exchangeBackups);

		private CheckBox selectAllCheckBox;
		private Button searchButton;
		private TextBoxWithPlaceholder textBox1;
		private Label label1;
		private TableLayoutPanel tableLayoutPanel1;
		private Label noServersFoundLabel;
		private ListView exchangeServerAvailableListView;
		private Label exchangeServerAvailableLabel;
		private Label exchangeServerCantAccessLabel;
		private ListView exchangeServerCantAccessListView;
		private LinkLabel exchangeServerCantAccessDescriptionLabel;
		private ImageList exchangeTreeImageList;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// This flag is static, so every finder instance and every static search call in the
		/// process share one warning flag.
		/// </summary>
		private static bool warningAboutBugInWin08R2Shown = false;

		/// <summary>
		/// Loads the localized strings into the static fields once, before any instance constructor
		/// runs.
		/// </summary>
		static ExchangeServerFinder() {
			LocalizedSettings.Load(typeof(ExchangeServerFinder));
		}

		/// <summary>
		/// Starts with no servers treated as already added.
		/// </summary>
		public ExchangeServerFinder(Maybe<LogonUPD> logon) : this(logon, new ArrayList()) { }

		/// <summary>
		/// Construction runs the first search synchronously, so creating the control blocks until
		/// both the local and remote detection finish. The names in currentServers are hidden from
		/// every result list.
		/// </summary>
		public ExchangeServerFinder(Maybe<LogonUPD> remoteLogon, ArrayList currentServers) {
			this.remoteLogon = remoteLogon;
			// InitializeComponent has to run before localization and the link-area lookup, because
			// both of them touch controls it creates.
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(ExchangeServerFinder));
			// The designer LinkArea only fits the English text, so the link is found again in the
			// localized text. If a translation drops the URL, the designer's link area stays.
			int linkStart = this.exchangeServerCantAccessDescriptionLabel.Text.IndexOf(STR_Httpsupportmicrosoftcomkb823018);
			if(linkStart >= 0)
				this.exchangeServerCantAccessDescriptionLabel.LinkArea = new LinkArea(linkStart, STR_Httpsupportmicrosoftcomkb823018.Length);
			// The names are copied into a fresh list before InitialPopulate reads them.
			this.alreadyAddedServers = new List<string>();
			foreach(string server in currentServers)
				this.alreadyAddedServers.Add(server);
			this.InitialPopulate(this.alreadyAddedServers);
			this.AutoScroll = true;
		}

		/// <summary>
		/// Result is null until ShowDialog returns. After that it holds the checked servers, and it
		/// is empty when nothing was checked.
		/// </summary>
		public ExchangeServer[] Result {
			get { return this.result; }
		}

		ExchangeServer[] result;

		/// <summary>
		/// This list runs parallel to the rows of exchangeServerAvailableListView. Each row added
		/// there adds its server here, and servers in the inaccessible list never appear here.
		/// </summary>
		List<ExchangeServer> availableServers = new List<ExchangeServer>();
		/// <summary>
		/// Holds the names the caller already has. Every refresh skips them.
		/// </summary>
		List<string> alreadyAddedServers = new List<string>();
		Maybe<LogonUPD> remoteLogon;
		public Maybe<LogonUPD> RemoteLogon {
			get { return this.remoteLogon; }
		}

		/// <summary>
		/// Returns true whenever the checkable list has any rows, even if every row is unchecked or
		/// is a 2013-or-newer server.
		/// </summary>
		bool ShouldAddButtonBeEnabled {
			get {
				return this.exchangeServerAvailableListView.Items.Count > 0;
			}
		}

		/// <summary>
		/// A new BannerForm is built on each call, and the using block disposes of it on return.
		/// </summary>
		public DialogResult ShowDialog(IWin32Window parent) {
			using (BannerForm form = new BannerForm(this, BannerFormType.OkCancel, "", "")) {
				form.TitlePanelVisible = false;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.OKButtonText = STR_Add;
				// OK starts disabled when the first search found nothing checkable.
				form.OKButtonEnabled = ShouldAddButtonBeEnabled;
				form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterParent;
				form.Text = Software.Software.Instance.ProductName;
				form.Height = 420;
				form.Width = 430;

				// Fill docking is set just before the form is shown, so the control takes up the
				// form's client area.
				this.Dock = DockStyle.Fill;
				DialogResult result = form.ShowDialog(parent);
				// This runs whatever button closed the form, so callers must check the returned
				// DialogResult before using Result.
				this.result = this.GetSelectedServers();
				return result;
			}
		}

		/// <summary>
		/// serversToSkip is matched through List.Contains, which compares names exactly and with
		/// case. A server named "srv1" is therefore not skipped by "SRV1".
		/// </summary>
		void RefreshDisplayWithNewServers(List<string> serversToSkip, ExchangeServer[] newServers) {
			// A null result still goes through AdjustViewAfterPopulate, so the labels and
			// checkboxes update.
			if(newServers == null)
				newServers = new ExchangeServer[0];
			foreach(ExchangeServer server in newServers) {
				if(serversToSkip.Contains(server.Name))
					continue;
				// ConfirmAuth decides which list a server lands in. Only reachable servers go into
				// availableServers, which GetSelectedServers draws from.
				if(server.ConfirmAuth(true)) {
					bool isExchange2013Server = server.ServerInfo.IsExchange2013OrHigher;
					// Image 2 is the normal server icon, and the same icon is used for rows in the
					// inaccessible list.
					ListViewItem item = new ListViewItem(server.ServerInfo.DisplayName, isExchange2013Server ? 4 : 2);
					// Servers of 2013 or newer start unchecked and get image 4, the error icon,
					// because this dialog's method does not back them up.
					item.Checked = !isExchange2013Server;
					item.Tag = server.ServerInfo;
					this.exchangeServerAvailableListView.Items.Add(item);
					this.availableServers.Add(server);
				} else {
					// The three inaccessible-server controls start hidden in the designer. They
					// are only ever made visible here and are never hidden again.
					this.exchangeServerCantAccessDescriptionLabel.Visible = true;
					this.exchangeServerCantAccessLabel.Visible = true;
					this.exchangeServerCantAccessListView.Visible = true;
					// Inaccessible rows carry only the name and no Tag. They are not added to
					// availableServers, so they can never be returned in Result.
					this.exchangeServerCantAccessListView.Items.Add(server.ServerInfo.Name, 2);
				}
			}
			this.AdjustViewAfterPopulate();
		}

		/// <summary>
		/// Example: a first search that gives one row leaves Select all hidden. A later search that
		/// raises the count to 3 shows the checkbox and moves the list 20 pixels down, once.
		/// </summary>
		void AdjustViewAfterPopulate() {
			// The Visible check keeps the list from being pushed down another 20 pixels on each
			// later search.
			if(this.exchangeServerAvailableListView.Items.Count > 1 && !this.selectAllCheckBox.Visible) {
				this.selectAllCheckBox.Visible = true;
				this.exchangeServerAvailableListView.Top += 20;
			}
			// The "no servers" label shows only when both lists are empty, so an inaccessible
			// server alone hides it.
			this.noServersFoundLabel.Visible = this.exchangeServerAvailableListView.Items.Count == 0 && this.exchangeServerCantAccessListView.Items.Count == 0;
			// Checkboxes are switched off while the list is empty and back on once it has any row.
			this.exchangeServerAvailableListView.CheckBoxes = this.exchangeServerAvailableListView.Items.Count > 0;
		}

		/// <summary>
		/// Each ServerInfo is wrapped together with the same logon that ran the query.
		/// </summary>
		static ExchangeServer[] GetExchangeServers(ServerInfo[] serverInfos, LogonUPD logon) {
			// A null array from the query counts as no servers.
			List<ServerInfo> serverInfoList = new List<ServerInfo>(serverInfos ?? new ServerInfo[0]);
			return serverInfoList.ConvertAll((serverInfo) => new ExchangeServer(serverInfo, logon)).ToArray();
		}

		/// <summary>
		/// Passing Nothing as the search string makes AutoDetectExchangeServers run the domain-wide
		/// detection instead of a named search.
		/// </summary>
		void InitialPopulate(List<string> alreadyAddedServers) {
			ExchangeServer[] servers = AutoDetectLocalAndRemoteExchangeServers(Maybe<string>.Nothing, this.RemoteLogon);
			this.RefreshDisplayWithNewServers(alreadyAddedServers, servers);
		}

		void UpdatePopulate(ExchangeServer[] newServers) {
			// Skips names the caller already has and names already listed, so a repeat search adds
			// no duplicate rows.
			List<string> serversToSkip = new List<string>(alreadyAddedServers);
			serversToSkip.AddRange(this.GetAvailableServerNames());
			this.RefreshDisplayWithNewServers(serversToSkip, newServers);

			// The OK button belongs to the hosting BannerForm. The cast fails when the control is
			// hosted elsewhere, and the button is then left alone.
			BannerForm bannerForm = this.TopLevelControl as BannerForm;
			if(bannerForm != null)
				bannerForm.OKButtonEnabled = ShouldAddButtonBeEnabled;
		}

		/// <summary>
		/// Rows are walked in display order, so Result follows the order of the list. Casting the
		/// Tag to ServerInfo works because RefreshDisplayWithNewServers is the only code that adds
		/// rows here, and it always sets the Tag.
		/// </summary>
		ExchangeServer[] GetSelectedServers() {
			ArrayList serversToAdd = new ArrayList();

			foreach(ListViewItem item in this.exchangeServerAvailableListView.Items) {
				if(item.Checked) {
					foreach(ExchangeServer server in this.availableServers) {
						ServerInfo serverInfo = (ServerInfo)item.Tag;
						// Items are matched back to servers by exact, case-sensitive name.
						if(string.Compare(server.Name, serverInfo.Name, false) == 0)
							serversToAdd.Add(server);
					}
				}
			}

			return (ExchangeServer[])serversToAdd.ToArray(typeof(ExchangeServer));
		}

		/// <summary>
		/// Names are read from the Tags rather than the row text, because the row text is the
		/// DisplayName.
		/// </summary>
		string[] GetAvailableServerNames() {
			List<string> result = new List<string>();

			foreach(ListViewItem item in this.exchangeServerAvailableListView.Items) {
				ServerInfo serverInfo = (ServerInfo)item.Tag;
				result.Add(serverInfo.Name);
			}
			return result.ToArray();
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(this.exchangeServerAvailableListView != null) {
					// The shared image list is detached from both lists before the container
					// disposes of it.
					this.exchangeServerAvailableListView.SmallImageList = null;
				}
				if(this.exchangeServerCantAccessListView != null) {
					this.exchangeServerCantAccessListView.SmallImageList = null;
				}
				// components owns exchangeTreeImageList, which was created with it in
				// InitializeComponent.
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchangeServerFinder));
			this.exchangeServerAvailableListView = new System.Windows.Forms.ListView();
			this.exchangeTreeImageList = new System.Windows.Forms.ImageList(this.components);
			this.exchangeServerAvailableLabel = new System.Windows.Forms.Label();
			this.exchangeServerCantAccessLabel = new System.Windows.Forms.Label();
			this.exchangeServerCantAccessListView = new System.Windows.Forms.ListView();
			this.exchangeServerCantAccessDescriptionLabel = new System.Windows.Forms.LinkLabel();
			this.noServersFoundLabel = new System.Windows.Forms.Label();
			this.selectAllCheckBox = new System.Windows.Forms.CheckBox();
			this.searchButton = new System.Windows.Forms.Button();
			this.textBox1 = new WelmeVio.Windows.Forms.Components.TextBoxWithPlaceholder();
			this.label1 = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// exchangeServerAvailableListView
			// 
			this.exchangeServerAvailableListView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
						| AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.exchangeServerAvailableListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.exchangeServerAvailableListView.CheckBoxes = true;
			this.tableLayoutPanel1.SetColumnSpan(this.exchangeServerAvailableListView, 2);
			this.exchangeServerAvailableListView.Location = new System.Drawing.Point(12, 83);
			this.exchangeServerAvailableListView.Margin = new System.Windows.Forms.Padding(12, 0, 3, 3);
			this.exchangeServerAvailableListView.Name = "exchangeServerAvailableListView";
			this.exchangeServerAvailableListView.Size = new System.Drawing.Size(421, 143);
			this.exchangeServerAvailableListView.SmallImageList = this.exchangeTreeImageList;
			this.exchangeServerAvailableListView.TabIndex = 150;
			this.exchangeServerAvailableListView.UseCompatibleStateImageBehavior = false;
			this.exchangeServerAvailableListView.View = System.Windows.Forms.View.List;
			this.exchangeServerAvailableListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.exchangeServerAvailableListView_ItemChecked);
			// 
			// exchangeTreeImageList
			// 
			this.exchangeTreeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("exchangeTreeImageList.ImageStream")));
			this.exchangeTreeImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.exchangeTreeImageList.Images.SetKeyName(0, "clients.png");
			this.exchangeTreeImageList.Images.SetKeyName(1, "ExchangeServerIcon.png");
			this.exchangeTreeImageList.Images.SetKeyName(2, "ExchangeServer16.png");
			this.exchangeTreeImageList.Images.SetKeyName(3, "folder_closed.png");
			this.exchangeTreeImageList.Images.SetKeyName(4, "ExchangeServerError16.png");
			// 
			// exchangeServerAvailableLabel
			// 
			this.exchangeServerAvailableLabel.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.exchangeServerAvailableLabel, 2);
			this.exchangeServerAvailableLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.exchangeServerAvailableLabel.ForeColor = System.Drawing.Color.DarkBlue;
			this.exchangeServerAvailableLabel.Location = new System.Drawing.Point(3, 10);
			this.exchangeServerAvailableLabel.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
			this.exchangeServerAvailableLabel.Name = "exchangeServerAvailableLabel";
			this.exchangeServerAvailableLabel.Size = new System.Drawing.Size(282, 14);
			this.exchangeServerAvailableLabel.TabIndex = 100;
			this.exchangeServerAvailableLabel.Text = "Select the Exchange servers you wish to back up:";
			// 
			// exchangeServerCantAccessLabel
			// 
			this.exchangeServerCantAccessLabel.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.exchangeServerCantAccessLabel, 2);
			this.exchangeServerCantAccessLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.exchangeServerCantAccessLabel.Location = new System.Drawing.Point(0, 235);
			this.exchangeServerCantAccessLabel.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);
			this.exchangeServerCantAccessLabel.Name = "exchangeServerCantAccessLabel";
			this.exchangeServerCantAccessLabel.Size = new System.Drawing.Size(257, 14);
			this.exchangeServerCantAccessLabel.TabIndex = 200;
			this.exchangeServerCantAccessLabel.Text = "These Exchange servers cannot be accessed:";
			this.exchangeServerCantAccessLabel.Visible = false;
			// 
			// exchangeServerCantAccessListView
			// 
			this.exchangeServerCantAccessListView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
						| AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.exchangeServerCantAccessListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tableLayoutPanel1.SetColumnSpan(this.exchangeServerCantAccessListView, 2);
			this.exchangeServerCantAccessListView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.exchangeServerCantAccessListView.Location = new System.Drawing.Point(12, 285);
			this.exchangeServerCantAccessListView.Margin = new System.Windows.Forms.Padding(12, 3, 3, 3);
			this.exchangeServerCantAccessListView.Name = "exchangeServerCantAccessListView";
			this.exchangeServerCantAccessListView.Size = new System.Drawing.Size(421, 91);
			this.exchangeServerCantAccessListView.SmallImageList = this.exchangeTreeImageList;
			this.exchangeServerCantAccessListView.TabIndex = 310;
			this.exchangeServerCantAccessListView.UseCompatibleStateImageBehavior = false;
			this.exchangeServerCantAccessListView.View = System.Windows.Forms.View.List;
			this.exchangeServerCantAccessListView.Visible = false;
			// 
			// exchangeServerCantAccessDescriptionLabel
			// 
			this.exchangeServerCantAccessDescriptionLabel.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.exchangeServerCantAccessDescriptionLabel, 2);
			this.exchangeServerCantAccessDescriptionLabel.ForeColor = System.Drawing.SystemColors.GrayText;
			this.exchangeServerCantAccessDescriptionLabel.LinkArea = new System.Windows.Forms.LinkArea(109, 38);
			this.exchangeServerCantAccessDescriptionLabel.Location = new System.Drawing.Point(3, 252);
			this.exchangeServerCantAccessDescriptionLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this.exchangeServerCantAccessDescriptionLabel.Name = "exchangeServerCantAccessDescriptionLabel";
			this.exchangeServerCantAccessDescriptionLabel.Size = new System.Drawing.Size(416, 30);
			this.exchangeServerCantAccessDescriptionLabel.TabIndex = 250;
			this.exchangeServerCantAccessDescriptionLabel.TabStop = true;
			this.exchangeServerCantAccessDescriptionLabel.Text = "To back up these servers, grant exchange administrator privileges to your Backup U" +
				"ser Identity as outlined at http://support.microsoft.com/kb/823018";
			this.exchangeServerCantAccessDescriptionLabel.UseCompatibleTextRendering = true;
			this.exchangeServerCantAccessDescriptionLabel.Visible = false;
			this.exchangeServerCantAccessDescriptionLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.exchangeServerCantAccessDescriptionLabel_LinkClicked);
			// 
			// noServersFoundLabel
			// 
			this.noServersFoundLabel.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.noServersFoundLabel, 2);
			this.noServersFoundLabel.Location = new System.Drawing.Point(3, 30);
			this.noServersFoundLabel.MaximumSize = new System.Drawing.Size(376, 0);
			this.noServersFoundLabel.Name = "noServersFoundLabel";
			this.noServersFoundLabel.Size = new System.Drawing.Size(375, 26);
			this.noServersFoundLabel.TabIndex = 105;
			this.noServersFoundLabel.Text = "No new servers detected in the current domain.  Make sure your backup user ident" +
				"ity or remote user are set correctly.";
			this.noServersFoundLabel.Visible = false;
			// 
			// selectAllCheckBox
			// 
			this.selectAllCheckBox.AutoSize = true;
			this.selectAllCheckBox.Checked = true;
			this.selectAllCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.selectAllCheckBox.Location = new System.Drawing.Point(12, 66);
			this.selectAllCheckBox.Margin = new System.Windows.Forms.Padding(12, 10, 3, 0);
			this.selectAllCheckBox.Name = "selectAllCheckBox";
			this.selectAllCheckBox.Size = new System.Drawing.Size(69, 17);
			this.selectAllCheckBox.TabIndex = 110;
			this.selectAllCheckBox.Text = "Select all";
			this.selectAllCheckBox.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.selectAllCheckBox.UseVisualStyleBackColor = true;
			this.selectAllCheckBox.Visible = false;
			this.selectAllCheckBox.CheckedChanged += new System.EventHandler(this.selectAllCheckBox_CheckedChanged);
			// 
			// searchButton
			// 
			this.searchButton.Location = new System.Drawing.Point(359, 418);
			this.searchButton.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.searchButton.Name = "searchButton";
			this.searchButton.Size = new System.Drawing.Size(74, 23);
			this.searchButton.TabIndex = 320;
			this.searchButton.Text = "Search";
			this.searchButton.UseVisualStyleBackColor = true;
			this.searchButton.Click += new System.EventHandler(this.searchButton_Click);
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.textBox1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBox1.Location = new System.Drawing.Point(6, 420);
			this.textBox1.Margin = new System.Windows.Forms.Padding(6, 2, 3, 3);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(347, 21);
			this.textBox1.TabIndex = 310;
			this.textBox1.PlaceholderText = "Search for an Exchange server";
			this.textBox1.Enter += new System.EventHandler(this.textBox1_Enter);
			this.textBox1.Leave += new System.EventHandler(this.textBox1_Leave);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.label1, 2);
			this.label1.Location = new System.Drawing.Point(3, 379);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(429, 39);
			this.label1.TabIndex = 300;
			this.label1.Text = resources.GetString("label1.Text");
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
						| AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
			this.tableLayoutPanel1.Controls.Add(this.exchangeServerCantAccessLabel, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 8);
			this.tableLayoutPanel1.Controls.Add(this.exchangeServerCantAccessDescriptionLabel, 0, 5);
			this.tableLayoutPanel1.Controls.Add(this.exchangeServerAvailableLabel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.exchangeServerCantAccessListView, 0, 6);
			this.tableLayoutPanel1.Controls.Add(this.noServersFoundLabel, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.exchangeServerAvailableListView, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.selectAllCheckBox, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.textBox1, 0, 9);
			this.tableLayoutPanel1.Controls.Add(this.searchButton, 1, 9);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(10, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 10;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(436, 445);
			this.tableLayoutPanel1.TabIndex = 10;
			// 
			// ExchangeServerFinder
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "ExchangeServerFinder";
			this.Size = new System.Drawing.Size(456, 446);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The click opens the fixed constant, not the text inside the label. A translation that
		/// changes the URL text therefore does not change where the click goes.
		/// </summary>
		private void exchangeServerCantAccessDescriptionLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			WebAddress webAddress = new WebAddress(STR_Httpsupportmicrosoftcomkb823018);
			webAddress.ShowInBrowser(this);
		}

		/// <summary>
		/// Setting Checked to true on a 2013-or-newer row raises ItemChecked, which shows the
		/// warning and unchecks the row again. Turning Select all on can therefore show one warning
		/// for each such row.
		/// </summary>
		private void selectAllCheckBox_CheckedChanged(object sender, System.EventArgs e) {
			foreach(ListViewItem item in this.exchangeServerAvailableListView.Items)
				item.Checked = this.selectAllCheckBox.Checked;
		}

		/// <summary>
		/// With no search string, this runs the domain-wide query. With a search string, it
		/// resolves the primary domain controller of the typed name and queries that instead. Only
		/// the three caught exception types are swallowed; any other exception from GetPDC reaches
		/// the caller.
		/// </summary>
		public static ExchangeServer[] AutoDetectExchangeServers(Maybe<string> searchString, LogonUPD logon) {
			ServerInfo[] serverInfos = new ServerInfo[0];
			if(searchString.IsEmpty) {
				serverInfos = ExchangeQuery.AutoDetectExchangeServers(logon);
			} else {
				foreach(string serverName in searchString) {
					string pdc = string.Empty;
					try {
						pdc = Winnt.GetPDC(serverName);
					} catch(NoDomainException) {
					} catch(InvalidDomainNameException) {
					} catch(Win32Exception) {
						// Do not rethrow since this call must necessarily throw since the domain could
						// be missing.
					}
					// When no PDC can be resolved, pdc stays empty and the typed name itself is
					// searched as the domain or server.
					serverInfos = ExchangeQuery.AutoDetectExchangeServers(string.IsNullOrEmpty(pdc) ? serverName : pdc, logon);
				}
			}

			return GetExchangeServers(serverInfos, logon);
		}

		/// <summary>
		/// Each add scans the whole list, so merging n servers one at a time makes up to n(n-1)/2
		/// name comparisons.
		/// </summary>
		static void AddUniqueEntry(List<ExchangeServer> serverList, ExchangeServer exchangeServer) {
			bool found = false;
			foreach(ExchangeServer server in serverList) {
				// The comparison ignores case, and the first entry kept wins. Because remote
				// logons are searched first, a server found by both keeps its remote-logon
				// instance.
				if(string.Compare(server.Name, exchangeServer.Name, true) == 0) {
					found = true;
					break;
				}
			}
			if(!found) {
				serverList.Add(exchangeServer);
			}
		}

		/// <summary>
		/// Example: a remote logon finds SRV1 and srv2, and the local logon finds SRV2 and SRV3.
		/// The result is SRV1, srv2, SRV3, in that order.
		/// </summary>
		public static ExchangeServer[] AutoDetectLocalAndRemoteExchangeServers(Maybe<string> searchString, Maybe<LogonUPD> remoteLogon) {
			#region warn about bug in win08r2 sp 0 if searching
			// Shown at most once per process, and only for a typed search made with a remote
			// logon.
			if(!warningAboutBugInWin08R2Shown) {
				if(!searchString.IsEmpty && !remoteLogon.IsEmpty) {
					// WindowsVersion is compared by its string form, ignoring case. Any service
					// pack of 1 or higher skips the warning.
					bool shouldWarn = (string.Compare("Windows2008r2", WindowsInfo.Instance.WindowsVersion.ToString(), true) == 0) && (WindowsInfo.Instance.OSVersionInfo.ServicePackMajor < 1);
					if(shouldWarn) {
						string warning = lsWarnAboutActiveDirectorySearchBugOnWin08R2withoutServicePack01.Replace("[PrineRex]", Software.Software.Instance.ProductName);
						MessageBox.Show(warning, Software.Software.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						// The flag is set only when the warning is actually shown. On other
						// systems the version check runs again on every typed remote search.
						warningAboutBugInWin08R2Shown = true;
					}
				}
			}
			#endregion

			List<ExchangeServer> serverList = new List<ExchangeServer>();
			// Runs once for each logon that the Maybe yields.
			foreach(LogonUPD add in remoteLogon) {
				ExchangeServer[] remoteExchangeServers = ExchangePicker.Wizard.ExchangeServerFinder.AutoDetectExchangeServers(searchString, add);
				foreach(ExchangeServer server in remoteExchangeServers) {
					AddUniqueEntry(serverList, server);
				}
			}

			// The local search always runs, even when remote logons were given. Its results fill
			// in only names not already found.
			ExchangeServer[] exservers = ExchangePicker.Wizard.ExchangeServerFinder.AutoDetectExchangeServers(searchString, new LogonUPD(true));
			foreach(ExchangeServer server in exservers) {
				AddUniqueEntry(serverList, server);
			}


			return serverList.ToArray();
		}

		/// <summary>
		/// This handler runs on the UI thread and blocks it for the whole search. Only the DoEvents
		/// call lets a repaint through beforehand.
		/// </summary>
		private void searchButton_Click(object sender, System.EventArgs e) {
			if(string.IsNullOrEmpty(this.textBox1.Text))
				return;
			ExchangeServer[] servers = null;
			this.noServersFoundLabel.Text = lsSearchingInProgress;
			bool wasVisible = noServersFoundLabel.Visible;
			this.noServersFoundLabel.Visible = true;
			// Lets the "Searching..." text paint before the search blocks the UI thread.
			Application.DoEvents();
			try {
				this.Cursor = Cursors.WaitCursor;
				// The text is passed where a Maybe<string> is expected, so this call relies on
				// Maybe's implicit conversion from string.
				servers = ExchangeServerFinder.AutoDetectLocalAndRemoteExchangeServers(this.textBox1.Text, this.RemoteLogon);
			} finally {
				// The finally block puts back the label's text and visibility even when the search
				// throws.
				this.noServersFoundLabel.Text = lsNoServersFoundLabelText;
				this.noServersFoundLabel.Visible = wasVisible;
				this.Cursor = Cursors.Default;
			}
			// An empty result leaves the lists and the OK button untouched.
			if(servers.Length == 0)
				return;

			this.UpdatePopulate(servers);
		}

		/// <summary>
		/// Holds the form's AcceptButton from before the search box first got focus. While the box
		/// has focus, pressing Enter runs Search instead of the form's own accept button.
		/// </summary>
		IButtonControl oldAcceptButton;
		private void textBox1_Enter(object sender, EventArgs e) {
			Form form = this.FindForm();
			if(form != null) {
				// Only the first original AcceptButton is stored, so repeated focus changes never
				// store the search button as the one to restore.
				if(this.oldAcceptButton == null)
					this.oldAcceptButton = form.AcceptButton;
				form.AcceptButton = this.searchButton;
			}
		}

		/// <summary>
		/// oldAcceptButton is never cleared, so each later Leave restores the same saved button.
		/// </summary>
		private void textBox1_Leave(object sender, EventArgs e) {
			Form form = this.FindForm();
			if(form != null && this.oldAcceptButton != null)
				form.AcceptButton = this.oldAcceptButton;
		}

		/// <summary>
		/// This fires for every change to a check, including the changes that
		/// selectAllCheckBox_CheckedChanged makes in a loop.
		/// </summary>
		private void exchangeServerAvailableListView_ItemChecked(object sender, ItemCheckedEventArgs e) {
			ListViewItem item = e.Item;
			if(item.Checked) {
				ServerInfo serverInfo = item.Tag as ServerInfo;
				if(serverInfo != null && serverInfo.IsExchange2013OrHigher) {
					using (ControlWithEmbeddedHyperLink control = new ControlWithEmbeddedHyperLink()) {
						// The text passed in is the static string as it stands at this moment. If
						// PostLocalizeControlFixes has already run, the URL is filled in.
						LocalizedSettings.SetupLinkArea(control.LabelLink, lsExchange2013or2016Detected);
						control.ShowModal(this);
					}
					// A 2013-or-newer server is never left checked. Unchecking here raises
					// ItemChecked again, but with Checked false, so the warning does not repeat.
					item.Checked = false;
				}
			}
		}

		/// <summary>
		/// Example for label1: "A[NEWLINE]- b" becomes "A", a line break, and then "  - b".
		/// </summary>
		public void PostLocalizeControlFixes() {
			// The static string is overwritten with the whitepaper URL filled in. After the first
			// call it has no {0} left, so later calls leave it as it is.
			lsExchange2013or2016Detected = string.Format(LocalizedSettings.SetNewLines(lsExchange2013or2016Detected), urlExchangeWhitepaper);
			// The two spaces indent the wrapped lines under the first line of the label.
			this.label1.Text = lsLabel1Text.Replace("[NEWLINE]", Environment.NewLine + "  ");
		}
	}
}
