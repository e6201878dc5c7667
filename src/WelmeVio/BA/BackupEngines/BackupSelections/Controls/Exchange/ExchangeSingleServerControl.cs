/*
 * Shows one Exchange server as an expandable setting with a storage group part, a mailbox part, a
 * public folders tick box and an accessibility icon and label in the title bar. Callers must turn
 * on the matching Enabled flag before assigning a server or mailbox selection, because the
 * selection setters throw otherwise. LoadMe takes the server name and title from whichever
 * selection is set, and SaveMe copies the public folders tick back into the mailbox selection.
 * CheckAccessibility queries the server on a background worker, and the completion handler moves
 * back to the UI thread to set the icon and text and, when needed, store the logon that worked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.UserId;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Images;
using WelmeVio.BA.BackupEngines.Exmerge;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.SupportedApplications;
using IDesign.Threading;
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
{	
	/// <summary>
	/// Uses TitleText, HasChanged, LoadMe, SaveMe, titlePanel and flowLayoutTitlePanel from
	/// ExpandableSettingControl.
	/// </summary>
	public sealed class ExchangeSingleServerControl : ExpandableSettingControl
	{
		/// <summary>
		/// Both flags start false, so ServerSelection and MailboxSelection cannot be assigned until
		/// the matching Enabled setter has been given true.
		/// </summary>
		private bool									mailboxSelectionEnabled;
		private bool									storageGroupSelectionEnabled;
		private WrapperImplementation					wrapperImplementation;
		private ExchangeServerSelection					serverSelection;
		private ExchangeMailboxSelection				mailboxSelection;
        /// <summary>
        /// Stays empty until LoadMe finds a server or mailbox selection to read the name from.
        /// </summary>
        private String                                  serverName = String.Empty;
        private ExchangeStorageGroupControl exchangeStorageGroupControl1;
        private ExchangeMailboxControl exchangeMailboxControl1;
        private Panel leftSpacerPanel;
        private FlowLayoutPanel publicFoldersPanel;
        private CheckBox publicFoldersCheckBox;
        private Label publicFoldersWarningLabel;
        private PictureBox deletePictureBox1;
        private PictureBox pictureAccessability;
        private Label labelAccessability;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// These three texts are the only values UpdateServerAccessibility puts into
        /// labelAccessability.
        /// </summary>
        [LocalizedSetting]
        private static string lsServerAccessibleAsUser = "accessible";
        [LocalizedSetting]
        private static string lsServerNotAccessible = "not accessible";
        [LocalizedSetting]
        private static string lsNotSupported = "not supported";
        /// <summary>
        /// The attribute names the publicFoldersCheckBox field and its Text property, the same text
        /// InitializeComponent sets.
        /// </summary>
        [TargetedLocalizedSetting("publicFoldersCheckBox", "Text")]
        private static string lsPublicFoldersCheckBoxText = "Back up public folders";
        [TargetedLocalizedSetting("publicFoldersWarningLabel", "Text")]
        private static string lsPublicFoldersWarningLabelText = "Not available for 'ANSI PST using Exmerge'";

        public ExchangeSingleServerControl()
		{
			this.InitializeComponent();
            // Runs after InitializeComponent, because the child controls that the targeted
            // settings name must already exist.
            LocalizedSettings.LocalizeControl(this, typeof(ExchangeSingleServerControl));
		}

        public WrapperImplementation WrapperImplementation
		{
			get { return this.wrapperImplementation; }
			set 
			{ 
				this.wrapperImplementation = value;
				// The inner mailbox control receives the same wrapper value, so both parts work
				// with one setting.
				this.exchangeMailboxControl1.WrapperImplementation = this.wrapperImplementation; 
				// Public folders can only be chosen with the ExbackupWrapper; any other wrapper
				// shows the warning and clears the tick so a stale choice is not saved.
				this.publicFoldersWarningLabel.Visible = this.wrapperImplementation != WrapperImplementation.ExbackupWrapper;
				publicFoldersCheckBox.Enabled = this.wrapperImplementation == WrapperImplementation.ExbackupWrapper;
				if (!publicFoldersCheckBox.Enabled)
				{
					publicFoldersCheckBox.Checked = false;
				}
			}
		}

		/// <summary>
		/// Write-only. It also shows or hides the mailbox part, which InitializeComponent starts
		/// hidden.
		/// </summary>
		public bool MailboxSelectionEnabled
		{
			set
			{
				this.mailboxSelectionEnabled = value;
				this.exchangeMailboxControl1.Visible = value;
			}
		}

		/// <summary>
		/// Write-only. It also shows or hides the storage group part, which starts hidden.
		/// </summary>
		public bool StorageGroupSelectionEnabled
		{
			set
			{
				this.storageGroupSelectionEnabled = value;
				this.exchangeStorageGroupControl1.Visible = value;
			}
		}

		public ExchangeServerSelection ServerSelection
		{
			get {return this.serverSelection;}
			set 
			{ 
				// Setting a selection while the matching part is disabled throws rather than
				// holding a selection the user cannot see.
				if(!this.storageGroupSelectionEnabled)
				{
					throw new ApplicationException("storage group selection is disabled for this control");
				}

				// Only the storage group flag guards this setter. The child control receives the
				// value before the field stores it.
				this.exchangeStorageGroupControl1.ServerSelection = value; 
				this.serverSelection = value;
			}
		}

		public ExchangeMailboxSelection MailboxSelection
		{
			get {return this.mailboxSelection;}
			set 
			{ 
				// The value must not be null, because the last step reads its BackupPublicFolders.
				if(!this.mailboxSelectionEnabled)
				{
					throw new ApplicationException("mailbox selection is disabled for this control");
				}

				this.exchangeMailboxControl1.MailboxSelection = value; 
				this.mailboxSelection = value;
				// Setting Checked raises CheckedChanged, which marks the control as changed.
				this.publicFoldersCheckBox.Checked = value.BackupPublicFolders;
			}
		}

        public String ServerName
        {
            get { return this.serverName; }
            // Only LoadMe assigns this.
            private set { this.serverName = value; }
        }

        public String ServerNameForUI
        {
            // Returns the title, so it reads the server's display name when LoadMe found server
            // info, and the plain server name otherwise.
            get { return this.TitleText; }
        }

		public bool MailboxSelectionActive
		{
			get 
            {
                // Counts as active when mailboxes are chosen or public folders are ticked.
                return this.exchangeMailboxControl1.MailboxSelectionActive || publicFoldersCheckBox.Checked;
			}
		}
        /// <summary>
        /// A server selection wins over a mailbox selection for the name and title; the title falls
        /// back to the server name when there is no server info.
        /// </summary>
        public override void LoadMe()
        {
            if (serverSelection != null)
            {
                this.ServerName = this.serverSelection.ServerName;
                this.TitleText = this.serverSelection.ServerInfo != null ?
                    this.serverSelection.ServerInfo.DisplayName : this.ServerName;
            }
            else if (mailboxSelection != null)
            {
                this.ServerName = this.mailboxSelection.ServerName;
                this.TitleText = this.mailboxSelection.ServerInfo != null ?
                    this.mailboxSelection.ServerInfo.DisplayName : this.ServerName;
            }

            // The base load runs after ServerName and TitleText are set.
            base.LoadMe();
        }
        /// <summary>
        /// Hides the indicator until the next UpdateServerAccessibility shows it again.
        /// </summary>
        public void ClearAccessibility()
        {
            // Clear
            this.pictureAccessability.Visible = false;
            this.labelAccessability.Visible = false;
        }

        /// <summary>
        /// Returns at once. Each call creates its own worker, so calls made close together run side
        /// by side, and each completion rewrites the indicator.
        /// </summary>
        public void CheckAccessibility(Maybe<LogonUPD> remoteLogon)
        {
            // Background worker
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            // Init & execute accessibility check
            backgroundWorker.DoWork += new DoWorkEventHandler(this.bgw_CheckServerAccessibility);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgw_RunWorkerCompleted);
            LogonUPD remoteLogonUPD = null;
            // Takes the remote logon out of the Maybe; an empty Maybe leaves it null, and the
            // worker then tries only the default logon.
            foreach (LogonUPD logonUPD in remoteLogon)
            {
                remoteLogonUPD = logonUPD;
            }
           
            // With no mailbox selection the server is null, and the worker then returns no logon.
            object[] data = new object[]
            {
                this.MailboxSelection == null ? null : this.MailboxSelection.Server,
                remoteLogonUPD
            };

            // Run thread
            backgroundWorker.RunWorkerAsync(data);
        }

        /// <summary>
        /// Runs on the UI thread through bgw_RunWorkerCompleted. An empty logon gives the Failure
        /// image with "not accessible". A logon with a supported server gives the Success image
        /// with "accessible".
        /// </summary>
        private void UpdateServerAccessibility(Maybe<LogonUPD> logon)
        {
            if (logon.IsEmpty)
            {
                this.pictureAccessability.BackgroundImage = ResultImages.GetImage(ResultImagesType.Failure);
                this.labelAccessability.Text = lsServerNotAccessible;
            }
            else
            {
                foreach (LogonUPD logonUPD in logon)
                {
                    // Reads MailboxSelection, so this path needs a mailbox selection; a server of
                    // this kind is shown as not supported even when a logon reached it.
                    if (this.MailboxSelection.Server.Is2013or2016)
                    {
                        this.pictureAccessability.BackgroundImage = ResultImages.GetImage(ResultImagesType.Failure);
                        this.labelAccessability.Text = lsNotSupported;
                    }
                    else
                    {
                        this.pictureAccessability.BackgroundImage = ResultImages.GetImage(ResultImagesType.Success);
                        this.labelAccessability.Text = lsServerAccessibleAsUser;

                        //fallback
                        if (!this.MailboxSelection.Server.Logon.IsEqual(logonUPD))
                        {
                            // Only runs when the working logon differs from the stored server
                            // logon.
                            this.MailboxSelection.UpdateServerLogon(logonUPD);
                        }
                    }
                }
            }

            // Every branch ends here, which undoes ClearAccessibility.
            this.pictureAccessability.Visible = true;
            this.labelAccessability.Visible = true;
        }

		#region Component Designer generated code
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit Dispose, not from a finalizer.
			if( disposing )
			{
				if(this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchangeSingleServerControl));
            this.deletePictureBox1 = new System.Windows.Forms.PictureBox();
            this.leftSpacerPanel = new System.Windows.Forms.Panel();
            this.publicFoldersPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.publicFoldersCheckBox = new System.Windows.Forms.CheckBox();
            this.publicFoldersWarningLabel = new System.Windows.Forms.Label();
            this.exchangeMailboxControl1 = new WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange.ExchangeMailboxControl();
            this.exchangeStorageGroupControl1 = new WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange.ExchangeStorageGroupControl();
            this.pictureAccessability = new System.Windows.Forms.PictureBox();
            this.labelAccessability = new System.Windows.Forms.Label();
            this.titlePanel.SuspendLayout();
            this.flowLayoutTitlePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.deletePictureBox1)).BeginInit();
            this.publicFoldersPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureAccessability)).BeginInit();
            this.SuspendLayout();
            // 
            // flowLayoutTitlePanel
            // 
            this.flowLayoutTitlePanel.Controls.Add(this.pictureAccessability);
            this.flowLayoutTitlePanel.Controls.Add(this.labelAccessability);
            this.flowLayoutTitlePanel.Controls.SetChildIndex(this.pictureAccessability, 1);
            this.flowLayoutTitlePanel.Controls.SetChildIndex(this.labelAccessability, 2);
            // 
            // titlePanel
            // 
            this.titlePanel.Controls.Add(this.deletePictureBox1);
            this.titlePanel.Controls.SetChildIndex(this.deletePictureBox1, 0);
            // 
            // deletePictureBox1
            // 
            this.deletePictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("deletePictureBox1.BackgroundImage")));
            this.deletePictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.deletePictureBox1.Dock = System.Windows.Forms.DockStyle.Right;
            this.deletePictureBox1.Location = new System.Drawing.Point(439, 0);
            this.deletePictureBox1.Name = "deletePictureBox1";
            this.deletePictureBox1.Size = new System.Drawing.Size(27, 29);
            this.deletePictureBox1.TabIndex = 8;
            this.deletePictureBox1.TabStop = false;
            this.deletePictureBox1.Click += new System.EventHandler(this.deletePictureBox1_Click);
            // 
            // leftSpacerPanel
            // 
            this.leftSpacerPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.leftSpacerPanel.Location = new System.Drawing.Point(0, 31);
            this.leftSpacerPanel.Name = "leftSpacerPanel";
            this.leftSpacerPanel.Size = new System.Drawing.Size(23, 98);
            this.leftSpacerPanel.TabIndex = 4;
            // 
            // publicFoldersPanel
            // 
            this.publicFoldersPanel.Controls.Add(this.publicFoldersCheckBox);
            this.publicFoldersPanel.Controls.Add(this.publicFoldersWarningLabel);
            this.publicFoldersPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.publicFoldersPanel.Location = new System.Drawing.Point(23, 91);
            this.publicFoldersPanel.Name = "publicFoldersPanel";
            this.publicFoldersPanel.Size = new System.Drawing.Size(468, 28);
            this.publicFoldersPanel.TabIndex = 5;
            // 
            // publicFoldersCheckBox
            // 
            this.publicFoldersCheckBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.publicFoldersCheckBox.AutoSize = true;
            this.publicFoldersCheckBox.Location = new System.Drawing.Point(8, 6);
            this.publicFoldersCheckBox.Margin = new System.Windows.Forms.Padding(8, 6, 3, 3);
            this.publicFoldersCheckBox.Name = "publicFoldersCheckBox";
            this.publicFoldersCheckBox.Size = new System.Drawing.Size(126, 17);
            this.publicFoldersCheckBox.TabIndex = 0;
            this.publicFoldersCheckBox.Text = "Back up public folders";
            this.publicFoldersCheckBox.UseVisualStyleBackColor = true;
            this.publicFoldersCheckBox.CheckedChanged += new System.EventHandler(this.publicFoldersCheckBox_CheckedChanged);
            // 
            // publicFoldersWarningLabel
            // 
            this.publicFoldersWarningLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.publicFoldersWarningLabel.AutoSize = true;
            this.publicFoldersWarningLabel.ForeColor = System.Drawing.Color.Brown;
            this.publicFoldersWarningLabel.Location = new System.Drawing.Point(140, 8);
            this.publicFoldersWarningLabel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 0);
            this.publicFoldersWarningLabel.Name = "publicFoldersWarningLabel";
            this.publicFoldersWarningLabel.Size = new System.Drawing.Size(211, 13);
            this.publicFoldersWarningLabel.TabIndex = 1;
            this.publicFoldersWarningLabel.Text = "Not available for \'ANSI PST using Exmerge\'";
            // 
            // exchangeMailboxControl1
            // 
            this.exchangeMailboxControl1.AllowAutoResize = true;
            this.exchangeMailboxControl1.BackColor = System.Drawing.Color.White;
            this.exchangeMailboxControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.exchangeMailboxControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.exchangeMailboxControl1.Location = new System.Drawing.Point(23, 60);
            this.exchangeMailboxControl1.MailboxSelection = null;
            this.exchangeMailboxControl1.MinSize = 28;
            this.exchangeMailboxControl1.Name = "exchangeMailboxControl1";
            this.exchangeMailboxControl1.ResizeMargin = 0;
            this.exchangeMailboxControl1.ScrollLocked = false;
            this.exchangeMailboxControl1.Size = new System.Drawing.Size(468, 31);
            this.exchangeMailboxControl1.TabIndex = 3;
            this.exchangeMailboxControl1.Visible = false;
            this.exchangeMailboxControl1.WrapperImplementation = WelmeVio.BA.BackupEngines.Exmerge.WrapperImplementation.NotSet;
            // 
            // exchangeStorageGroupControl1
            // 
            this.exchangeStorageGroupControl1.AllowAutoResize = true;
            this.exchangeStorageGroupControl1.BackColor = System.Drawing.Color.White;
            this.exchangeStorageGroupControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.exchangeStorageGroupControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.exchangeStorageGroupControl1.Location = new System.Drawing.Point(23, 31);
            this.exchangeStorageGroupControl1.MinSize = 29;
            this.exchangeStorageGroupControl1.Name = "exchangeStorageGroupControl1";
            this.exchangeStorageGroupControl1.ResizeMargin = 0;
            this.exchangeStorageGroupControl1.ScrollLocked = false;
            this.exchangeStorageGroupControl1.ServerSelection = null;
            this.exchangeStorageGroupControl1.Size = new System.Drawing.Size(468, 29);
            this.exchangeStorageGroupControl1.TabIndex = 2;
            this.exchangeStorageGroupControl1.Visible = false;
            // 
            // pictureAccessability
            // 
            this.pictureAccessability.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureAccessability.Location = new System.Drawing.Point(26, 6);
            this.pictureAccessability.Margin = new System.Windows.Forms.Padding(10, 6, 0, 3);
            this.pictureAccessability.Name = "pictureAccessability";
            this.pictureAccessability.Size = new System.Drawing.Size(17, 17);
            this.pictureAccessability.TabIndex = 9;
            this.pictureAccessability.TabStop = false;
            this.pictureAccessability.Visible = false;
            // 
            // labelAccessability
            // 
            this.labelAccessability.AutoSize = true;
            this.labelAccessability.Location = new System.Drawing.Point(43, 7);
            this.labelAccessability.Margin = new System.Windows.Forms.Padding(0, 7, 3, 3);
            this.labelAccessability.Name = "labelAccessability";
            this.labelAccessability.Size = new System.Drawing.Size(0, 13);
            this.labelAccessability.TabIndex = 9;
            this.labelAccessability.Visible = false;
            // 
            // ExchangeSingleServerControl
            // 
            this.Controls.Add(this.publicFoldersPanel);
            this.Controls.Add(this.exchangeMailboxControl1);
            this.Controls.Add(this.exchangeStorageGroupControl1);
            this.Controls.Add(this.leftSpacerPanel);
            this.Name = "ExchangeSingleServerControl";
            this.Size = new System.Drawing.Size(491, 129);
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.Controls.SetChildIndex(this.leftSpacerPanel, 0);
            this.Controls.SetChildIndex(this.exchangeStorageGroupControl1, 0);
            this.Controls.SetChildIndex(this.exchangeMailboxControl1, 0);
            this.Controls.SetChildIndex(this.publicFoldersPanel, 0);
            this.titlePanel.ResumeLayout(false);
            this.flowLayoutTitlePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.deletePictureBox1)).EndInit();
            this.publicFoldersPanel.ResumeLayout(false);
            this.publicFoldersPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureAccessability)).EndInit();
            this.ResumeLayout(false);

		}

        #endregion

        #endregion
        /// <summary>
        /// Background worker for checking that the exchange server is accessible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgw_CheckServerAccessibility(object sender, DoWorkEventArgs e)
        {
            // Data is built by CheckAccessibility as [server or null, remote logon or null]; the
            // order of the two entries must match that array.
            object[] data = (object[])e.Argument;
            // A null first entry is kept as a null server, and the check below then skips both
            // queries.
            ExchangeServer exchangeServer = (ExchangeServer)data[0];
            // The remote loop below runs only when a logon was passed in.
            Maybe<LogonUPD> remoteLogon = new Maybe<LogonUPD>((LogonUPD)data[1]);

            // A null result means neither logon reached the server, and is shown as not accessible
            // on completion.
            e.Result = null;

            // Without a server or its ServerInfo, no query runs and the result stays null.
            if (exchangeServer != null && exchangeServer.ServerInfo != null)
            {
                // Try remote logon
                foreach (LogonUPD logonUPD in remoteLogon)
                {
                    // Each server found makes the remote logon the result; an empty query leaves
                    // the result unchanged.
                    foreach (ServerInfo serverInfo in ExchangeQuery.FindExchangeServer(exchangeServer.ServerInfo, logonUPD))
                    {
                        // Only the logon is stored. The ServerInfo that was found is not used.
                        e.Result = logonUPD;
                    }
                }

                // Default logon
                LogonUPD logon = new LogonUPD(true);
                // The default logon is tried after the remote one, so when both reach the server
                // the default logon overwrites the result.
                foreach (ServerInfo serverInfo in ExchangeQuery.FindExchangeServer(exchangeServer.ServerInfo, logon))
                {
                    e.Result = logon;
                }
            }
        }

        /// <summary>
        /// Runworker completed for the accessibility check
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Fix control invoke
            if (this.InvokeRequired)
            {
                // Re-enters itself on the UI thread, so the controls below are only touched on the
                // thread that owns them.
                this.Invoke(new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted), new object[] { sender, args });
                // Returning stops the worker-thread call from touching the controls after the
                // UI-thread call has handled them.
                return;
            }

            // The result is a LogonUPD or null; null becomes an empty Maybe and shows the not
            // accessible state.
            Maybe<LogonUPD> result = new Maybe<LogonUPD>((LogonUPD)args.Result);
            // With a remote logon that works and a default logon that fails, the remote logon
            // arrives here and may replace the stored server logon.
            this.UpdateServerAccessibility(result);
        }
        /// <summary>
        /// Raised when the delete icon in the title panel is clicked.
        /// </summary>
        public event EventHandler RemoveMe;
        private void deletePictureBox1_Click(object sender, EventArgs e)
        {
            // Throws if nothing has subscribed to RemoveMe.
            this.RemoveMe.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Subscribers are stored on the inner mailbox control, so the events come from it.
        /// </summary>
        public event EventHandler MailboxSelectionActiveChanged
        {
            // Handlers go straight onto the inner mailbox control, so removing a handler works
            // only while that control still exists.
            add { exchangeMailboxControl1.MailboxSelectionActiveChanged += value; }
            remove { exchangeMailboxControl1.MailboxSelectionActiveChanged -= value; }
        }

        private void publicFoldersCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Also fires when code changes the tick, as in the MailboxSelection setter or when the
            // WrapperImplementation setter clears a checked box, so those changes mark the control
            // as changed too.
            this.HasChanged = true;
        }

        public override void SaveMe()
        {
            // With a mailbox selection, copies the tick back into it before the base save.
            if (this.mailboxSelection != null)
            {
                // Without a mailbox selection, the tick is not stored anywhere.
                this.mailboxSelection.BackupPublicFolders = publicFoldersCheckBox.Checked;
            }
            // The base save runs after the tick has been copied, so it sees the current value.
            base.SaveMe();
        }
    }
}
