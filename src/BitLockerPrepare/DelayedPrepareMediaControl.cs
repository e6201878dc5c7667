/*
 * A WinForms row control that prepares one portable backup medium for BitLocker encryption: it
 * shows the medium label, a drive picker, refresh/encrypt/pause/eject buttons, a status icon and
 * text, and a progress bar. Slow work runs on the thread pool in three procedures (media search,
 * preparation, eject). These pass results back through the fields Result, errorMessage and
 * FoundDrive, and signal completion by setting the shared ProgressState to 100. OnProgressUpdated
 * marshals each progress update to the UI thread and moves Status to the next state. The Status
 * setter is the one place that turns a state into enabled buttons, icon, text and progress-bar
 * mode. Encrypt only moves to EncryptionRequested; the ready check and preparation start in
 * DoEncrypt.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using WelmeVio.BA;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Images;
using WelmeVio.IO;
using WelmeVio.Functional;
using WelmeVio.Activities;
using WelmeVio.Globalization;
using PrineRex.UI.ContentPanels.Job.PrepareMedia;
using BitLockerPrepare.Win7ProgressBar;

namespace BitLockerPrepare
{
	public class DelayedPrepareMediaControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.PictureBox imgMedia;
		private System.Windows.Forms.Label lblMediaLabel;
		private System.Windows.Forms.ComboBox cmbDrives;
		private System.Windows.Forms.Button btnRefresh;
		private System.Windows.Forms.Button btnEncrypt;
		private System.Windows.Forms.Button btnEject;
		private System.Windows.Forms.Button btnPause;
		private System.Windows.Forms.PictureBox imgStatus;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private Windows7ProgressBar progresBar;		
		
		/// <summary>
		/// Its LinkedGenericMedium is the medium passed to every destination call here, and its
		/// MediumNeedsPreparation decides the starting state in the constructor.
		/// </summary>
		private ScheduleInstance instance;
		/// <summary>
		/// Outcome of the current preparation; OnProgressUpdated reads it at 100 percent to choose
		/// Paused, Error or Completed.
		/// </summary>
		private BackupReportStatus result;
		private BackupDestination destination;
		/// <summary>
		/// Shared by the UI thread and the worker procedures; workers report through it, and
		/// setting Progress to 100 is how they mark the end of a search, preparation or eject.
		/// </summary>
		public ProgressState progress = new ProgressState( );

		private PrepareBitlockerMediaStatus status;
		/// <summary>
		/// Empty means no error; after a search a non-empty value turns SearchingMedia into Error,
		/// and the Error state shows its trimmed text instead of the localized status.
		/// </summary>
		private string errorMessage = string.Empty;

		/// <summary>
		/// Stays None until a search finds a medium that passes every check; IsDriveFound,
		/// CanEncrypt's default and CanEject all depend on it.
		/// </summary>
		private DriveLetter foundDrive = DriveLetter.None;		
		private bool mediaSearchRequested = true;
		/// <summary>
		/// Drive letter read from the destination when the control is built with a destination.
		/// </summary>
		private DriveLetter cashedDefaultDrive = DriveLetter.None;

		public DelayedPrepareMediaControl()
		{
			// The parameterized constructor chains here, so layout, localization and tooltips are
			// in place before any state is set.
			InitializeComponent( );
			LocalizedSettings.LocalizeControl( this, typeof( DelayedPrepareMediaControl ) );
			toolTip.SetToolTip( btnRefresh, lsRefreshTooltip );
			toolTip.SetToolTip( btnEncrypt, lsEncryptTooltip );
			toolTip.SetToolTip( btnPause, lsPauseTooltip );
			toolTip.SetToolTip( btnEject, lsEjectTooltip );
		}

		public DelayedPrepareMediaControl( Form owner, ScheduleInstance instance, BackupDestination destination )
			: this( )
		{
			this.instance = instance;
			this.Destination = destination;
            // Destination must be assigned first, because the drive letter, the label width check
            // and the icon below all read it.
            cashedDefaultDrive = PrepareMediaTools.GetDriveLetter(Destination);
			this.progress.ProgressUpdated += OnProgressUpdated;
			this.progresBar.ContainerControl = owner;

			// With a fixed drive letter the drive combo box is not needed, so the label is widened
			// by the combo's width (54 px at design time) less 4 px to fill its space.
			if ( !this.Destination.HasChangeableDriveLetter( ) )
			{
				this.lblMediaLabel.Size = new Size( this.lblMediaLabel.Size.Width + cmbDrives.Size.Width - 4, this.lblMediaLabel.Size.Height );
			}
			
			this.lblMediaLabel.Text = this.MediaLabel;
			this.imgMedia.Image = this.Destination.UI_GetImage( 16 );

			// No preparation needed means no search is started; AlreadyEncrypted has no case in
			// the Status switch, so the defaults apply and encrypt stays disabled because
			// FoundDrive is still None.
			if ( !this.instance.MediumNeedsPreparation )
			{
				this.Status = PrepareBitlockerMediaStatus.AlreadyEncrypted;
				return;
			}
                
			// Starts the background search; btnRefresh is enabled by default, so the guard in
			// RefreshDrives lets this first call through.
			this.RefreshDrives( );
		}

		public string MediaLabel
		{
			get
			{
				// The loop body returns on the first value the Maybe yields, so the label comes
				// from a linked PortableMedium; any other medium gives an empty string.
				var PM = this.instance.LinkedGenericMedium as PortableMedium;
				foreach ( var medium in new Maybe<PortableMedium>( PM ) )
				{
					return FixText( medium.Label );
				}
				return string.Empty;
			}
		}
		public BackupDestination Destination
		{
			get
			{
				return this.destination;
			}
			set
			{
				this.destination = value;
			}
		}

		public bool IsDriveFound
		{
			get
			{
				return this.FoundDrive != DriveLetter.None;
			}
		}		
		public DriveLetter FoundDrive
		{
			get
			{
				return this.foundDrive;
			}
			protected set
			{
				this.foundDrive = value;
			}
		}
		public PrepareBitlockerMediaStatus Status
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
				this.lblStatus.Text = LocalizedEnums.ToString( this.status );
				
				// Defaults for states the switch does not change, such as AlreadyEncrypted;
				// CanEncrypt starts from IsDriveFound, so FoundDrive must be set before Status.
				bool CanSelectDrive = false;
				bool CanRefreshDrives = true;
				bool CanEncrypt = this.IsDriveFound;
				bool CanPause = false;		// Always turn pause off. The button will re-enable if required
				bool CanEject = true;

				bool ShowProgress = false;
				bool ShowInTaskBar = false;

				Windows7ProgressBar.ProgressBarState progressState = Windows7ProgressBar.ProgressBarState.Normal;
				Image img = null;

                // This variable will contain a string which will be set as the label beside the status
                string statusText = LocalizedEnums.ToString(this.Status);


                // Most localized texts are format strings: the placeholders are filled with
                // MediaLabel, FoundDrive or the awaited drive name. Encrypting starts at "0"
                // percent, and OnProgressUpdated later rewrites the text with the real percentage.
                switch (value)
                {
                    case PrepareBitlockerMediaStatus.Unknown:
                        {
                            CanEncrypt = CanEject = false;
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.DriveNotAvailable):
                        {
                            CanEject = false;
                            statusText = string.Format(statusText, MediaLabel);
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.SearchingMedia):
                        {
                            CanEject = CanPause = CanRefreshDrives = CanSelectDrive = false;
                            statusText = string.Format(statusText, MediaLabel);
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.MediaFound):
                        {
                            CanSelectDrive = false;
                            statusText = string.Format(statusText, MediaLabel, FoundDrive);
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.QueuedForEncryption):
                        {
                            CanEncrypt = CanEject = false;
                            // When no awaited drive name is known the status text is left blank
                            // rather than showing an unfilled format string.
                            if (string.IsNullOrWhiteSpace(DriveWeAreWatingToComplete))
                            {
                                statusText = "";
                            }
                            else
                            {
                                statusText = string.Format(statusText, DriveWeAreWatingToComplete);
                            }
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.EncryptionRequested):
                        {
                            CanEject = CanRefreshDrives = CanPause = CanSelectDrive = false;
                            CanEncrypt = true;
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.Encrypting):
                        {
                            CanEject = CanRefreshDrives = CanSelectDrive = CanEncrypt = false;
                            CanPause = true;
                            ShowProgress = ShowInTaskBar = true;
                            statusText = string.Format(statusText, FoundDrive, "0");
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.Pausing):
                        {
                            CanRefreshDrives = CanPause = CanSelectDrive = CanEncrypt = false;
                            CanEject = false;
                            ShowProgress = ShowInTaskBar = true;
                            progressState = Windows7ProgressBar.ProgressBarState.Pause;
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.Paused):
                        {
                            CanSelectDrive = false;
                            img = ResultImages.GetImage(BackupReportStatus.Cancelled);
                            progressState = Windows7ProgressBar.ProgressBarState.Pause;
                            ShowInTaskBar = true;
                            break;
                        }
                    // The Error state shows errorMessage, set by a worker or by DoEncrypt, in
                    // place of the localized enum text.
                    case (PrepareBitlockerMediaStatus.Error):
                        {
                            img = ResultImages.GetImage(BackupReportStatus.Errors);
                            statusText = errorMessage.Trim();
                            progressState = Windows7ProgressBar.ProgressBarState.Error;
                            ShowInTaskBar = true;
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.Ejecting):
                        {
                            CanRefreshDrives = CanSelectDrive = CanPause = CanEncrypt = CanEject = false;
                            statusText = string.Format(statusText, FoundDrive);
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.Ejected):
                        {
                            CanEncrypt = CanEject = false;
                            statusText = string.Format(statusText, FoundDrive);
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.Completed):
                        {
                            CanSelectDrive = CanEncrypt = false;
                            img = ResultImages.GetImage(BackupReportStatus.Success);
                            ShowInTaskBar = true;
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.CompletedEjecting):
                        {
                            CanRefreshDrives = CanSelectDrive = CanPause = CanEncrypt = CanEject = false;
                            img = ResultImages.GetImage(BackupReportStatus.Success);
                            ShowInTaskBar = true;
                            statusText = string.Format(statusText, FoundDrive);
                            break;
                        }
                    case (PrepareBitlockerMediaStatus.CompletedEjected):
                        {
                            CanEject = CanEncrypt = CanSelectDrive = false;
                            img = ResultImages.GetImage(BackupReportStatus.Success);
                            statusText = string.Format(statusText, FoundDrive);
                            ShowInTaskBar = true;
                            break;
                        }
                }
                // Update the user interface with the correct configuration
                this.CanSelectDrive = CanSelectDrive;
                this.CanRefreshDrives = CanRefreshDrives;
                this.CanEncrypt = CanEncrypt;
                this.CanPause = CanPause;
                // CanEject's setter also requires eject support and a found drive, so CanEject =
                // true here can still leave the button disabled.
                this.CanEject = CanEject;

                // The icon is hidden for every state whose case sets no image.
                this.imgStatus.Visible = (img != null);
                this.imgStatus.Image = img;
                this.lblStatus.Text = statusText;

                // The bar itself is visible only while Encrypting or Pausing, but the taskbar
                // indicator also stays on for Paused, Error and the Completed states.
                this.progresBar.Visible = ShowProgress;
                this.progresBar.State = progressState;
                this.progresBar.ShowInTaskbar = ShowInTaskBar;

			}
		}
		public BackupReportStatus Result
		{
			get
			{
				return this.result;
			}
			private set
			{
				// PrepareProc sets Result from a pool thread, so the setter re-runs itself on the
				// UI thread through Invoke before touching imgMedia.
				if (this.InvokeRequired)
				{
					this.Invoke(new MethodInvoker(() => this.Result = value));
					return;
				}
				this.result = value;
				// A successful preparation replaces the medium's icon with the success image;
				// other results leave the icon unchanged.
				if (this.result == BackupReportStatus.Success)
				{
					this.imgMedia.Image = ResultImages.GetImage(this.result);
				}
			}
		}
		public bool MediaSearchRequested
		{
			get
			{
				return this.mediaSearchRequested;
			}
			set
			{
				// Only the change from true to false, made while the state is CompletedEjected,
				// Completed, Error or AlreadyEncrypted, re-enables the drive combo and sets
				// encrypt by IsDriveFound; RefreshDrives sets it back to true.
				if (
					(
						this.Status == PrepareBitlockerMediaStatus.CompletedEjected ||
						this.Status == PrepareBitlockerMediaStatus.Completed ||
						this.Status == PrepareBitlockerMediaStatus.Error ||
						this.Status == PrepareBitlockerMediaStatus.AlreadyEncrypted
					) &&
					!value &&
					this.mediaSearchRequested != value
				   )
				{
					this.CanSelectDrive = true;
					this.CanEncrypt = this.IsDriveFound;
				}
				this.mediaSearchRequested = value;
			}
		}

		/// <summary>
		/// Each Can property reads and writes the Enabled flag of its control, so the button state
		/// is the only record of what is allowed.
		/// </summary>
		public bool CanSelectDrive
		{
			get
			{
				return this.cmbDrives.Enabled;
			}
			set
			{
				this.cmbDrives.Enabled = value;
			}
		}
		public bool CanRefreshDrives
		{
			get
			{
				return this.btnRefresh.Enabled;
			}
			set
			{
				this.btnRefresh.Enabled = value;
			}
		}
		public bool CanEncrypt
		{
			get
			{
				return this.btnEncrypt.Enabled;
			}
			set
			{
				this.btnEncrypt.Enabled = value;
			}
		}
		public bool CanPause
		{
			get
			{
				return this.btnPause.Enabled;
			}
			set
			{
				this.btnPause.Enabled = value;
			}
		}
		public bool CanEject
		{
			get
			{
				// Both getter and setter AND the flag with eject support and a found drive. For
				// example, Eject called with no drive found returns at its guard.
				return this.btnEject.Enabled && Destination.Actions.SupportsEject && this.IsDriveFound;
			}
			set
			{
				this.btnEject.Enabled = value && Destination.Actions.SupportsEject && this.IsDriveFound;
			}
		}

		protected override void Dispose( bool disposing )
		{
			// The tooltip is created in the components container, so disposing the container also
			// releases it.
			if ( disposing )
			{
				if ( this.components != null )
				{
					this.components.Dispose( );
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Layout for the row. Encrypt, pause and eject start disabled; the drive combo starts
        /// disabled and hidden; the progress bar, status icon and status label share a three-column
        /// table panel, with the bar and icon hidden at first.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblMediaLabel = new System.Windows.Forms.Label();
            this.cmbDrives = new System.Windows.Forms.ComboBox();
            this.btnEncrypt = new System.Windows.Forms.Button();
            this.btnEject = new System.Windows.Forms.Button();
            this.btnPause = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.imgMedia = new System.Windows.Forms.PictureBox();
            this.imgStatus = new System.Windows.Forms.PictureBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.progresBar = new BitLockerPrepare.Win7ProgressBar.Windows7ProgressBar();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.imgMedia)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgStatus)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblMediaLabel
            // 
            this.lblMediaLabel.AutoSize = true;
            this.lblMediaLabel.Location = new System.Drawing.Point(27, 7);
            this.lblMediaLabel.Name = "lblMediaLabel";
            this.lblMediaLabel.Size = new System.Drawing.Size(0, 13);
            this.lblMediaLabel.TabIndex = 1;
            // 
            // cmbDrives
            // 
            this.cmbDrives.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDrives.Enabled = false;
            this.cmbDrives.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cmbDrives.FormattingEnabled = true;
            this.cmbDrives.Location = new System.Drawing.Point(159, 3);
            this.cmbDrives.Name = "cmbDrives";
            this.cmbDrives.Size = new System.Drawing.Size(54, 21);
            this.cmbDrives.TabIndex = 2;
            this.cmbDrives.Visible = false;
            this.cmbDrives.SelectedIndexChanged += new System.EventHandler(this.cmbDrives_SelectedIndexChanged);
            // 
            // btnEncrypt
            // 
            this.btnEncrypt.Enabled = false;
            this.btnEncrypt.FlatAppearance.BorderSize = 0;
            this.btnEncrypt.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnEncrypt.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnEncrypt.Image = global::BitLockerPrepare.Properties.Resources.play16;
            this.btnEncrypt.Location = new System.Drawing.Point(240, 2);
            this.btnEncrypt.Name = "btnEncrypt";
            this.btnEncrypt.Size = new System.Drawing.Size(23, 23);
            this.btnEncrypt.TabIndex = 4;
            this.btnEncrypt.UseVisualStyleBackColor = true;
            this.btnEncrypt.Click += new System.EventHandler(this.btnPlay_Click);
            // 
            // btnEject
            // 
            this.btnEject.Enabled = false;
            this.btnEject.FlatAppearance.BorderSize = 0;
            this.btnEject.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnEject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnEject.Image = global::BitLockerPrepare.Properties.Resources.eject16;
            this.btnEject.Location = new System.Drawing.Point(292, 2);
            this.btnEject.Name = "btnEject";
            this.btnEject.Size = new System.Drawing.Size(23, 23);
            this.btnEject.TabIndex = 6;
            this.btnEject.UseVisualStyleBackColor = true;
            this.btnEject.Click += new System.EventHandler(this.btnEject_Click);
            // 
            // btnPause
            // 
            this.btnPause.Enabled = false;
            this.btnPause.FlatAppearance.BorderSize = 0;
            this.btnPause.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPause.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnPause.Image = global::BitLockerPrepare.Properties.Resources.pause16;
            this.btnPause.Location = new System.Drawing.Point(266, 2);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(23, 23);
            this.btnPause.TabIndex = 5;
            this.btnPause.UseVisualStyleBackColor = true;
            this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnRefresh.FlatAppearance.BorderSize = 0;
            this.btnRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRefresh.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnRefresh.Image = global::BitLockerPrepare.Properties.Resources.refresh16;
            this.btnRefresh.Location = new System.Drawing.Point(214, 2);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(23, 23);
            this.btnRefresh.TabIndex = 3;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // imgMedia
            // 
            this.imgMedia.Location = new System.Drawing.Point(3, 5);
            this.imgMedia.Name = "imgMedia";
            this.imgMedia.Size = new System.Drawing.Size(18, 18);
            this.imgMedia.TabIndex = 0;
            this.imgMedia.TabStop = false;
            // 
            // imgStatus
            // 
            this.imgStatus.Location = new System.Drawing.Point(81, 0);
            this.imgStatus.Margin = new System.Windows.Forms.Padding(0);
            this.imgStatus.Name = "imgStatus";
            this.imgStatus.Padding = new System.Windows.Forms.Padding(4, 6, 0, 0);
            this.imgStatus.Size = new System.Drawing.Size(20, 24);
            this.imgStatus.TabIndex = 7;
            this.imgStatus.TabStop = false;
            this.imgStatus.Visible = false;
            // 
            // lblStatus
            // 
            this.lblStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblStatus.Location = new System.Drawing.Point(101, 0);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(215, 26);
            this.lblStatus.TabIndex = 8;
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.progresBar, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.imgStatus, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblStatus, 2, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(318, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(319, 26);
            this.tableLayoutPanel1.TabIndex = 10;
            // 
            // progresBar
            // 
            this.progresBar.ContainerControl = this;
            this.progresBar.Location = new System.Drawing.Point(1, 5);
            this.progresBar.Margin = new System.Windows.Forms.Padding(1, 5, 0, 0);
            this.progresBar.MarqueeAnimationSpeed = 50;
            this.progresBar.Name = "progresBar";
            this.progresBar.Size = new System.Drawing.Size(80, 16);
            this.progresBar.Step = 1;
            this.progresBar.TabIndex = 9;
            this.progresBar.Visible = false;
            // 
            // DelayedPrepareMediaControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.btnEject);
            this.Controls.Add(this.btnPause);
            this.Controls.Add(this.btnEncrypt);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.cmbDrives);
            this.Controls.Add(this.lblMediaLabel);
            this.Controls.Add(this.imgMedia);
            this.Name = "DelayedPrepareMediaControl";
            this.Size = new System.Drawing.Size(637, 27);
            ((System.ComponentModel.ISupportInitialize)(this.imgMedia)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgStatus)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}		
		public void RefreshDrives( )
		{
			// SearchingMedia disables refresh, so a second call during a running search returns
			// here until OnProgressUpdated moves on to another state.
			if ( !this.CanRefreshDrives )
			{
				return;
			}
			this.MediaSearchRequested = true;
			// Clearing the found drive and the error before setting Status makes the setter
			// compute encrypt as disabled and keeps an old error from ending the new search as
			// Error.
			this.FoundDrive = DriveLetter.None;
			this.errorMessage = string.Empty;
			this.progress.CancelEnabled = false;
			this.Status = PrepareBitlockerMediaStatus.SearchingMedia;
			// The control itself is the work item's argument, since MediaSearchProc is static.
			ThreadPool.QueueUserWorkItem( new WaitCallback( MediaSearchProc ), this );
		}

		public void Encrypt( )
		{
			// A queued item may proceed even with its encrypt button disabled, because
			// QueuedForEncryption turns that button off.
			if ( !this.CanEncrypt && this.Status != PrepareBitlockerMediaStatus.QueuedForEncryption )
			{
				return;
			}
			// A queued item whose drive was never found ends in DriveNotAvailable instead of being
			// requested.
			if ( !this.IsDriveFound && this.Status == PrepareBitlockerMediaStatus.QueuedForEncryption )
			{
				this.Status = PrepareBitlockerMediaStatus.DriveNotAvailable;
				return;
			}
			// This only records the request; the ready check and preparation begin in DoEncrypt.
			this.Status = PrepareBitlockerMediaStatus.EncryptionRequested;
		}
		public void DoEncrypt( )
		{
			// Progress is reset and Result set to Unknown before the check, so any Errors result
			// below comes from this run only.
			this.progress.Reset( );
			this.progress.CancelEnabled = true;
			this.Result = BackupReportStatus.Unknown;
			this.errorMessage = string.Empty;
			this.Status = PrepareBitlockerMediaStatus.Encrypting;
			bool DestinationAvailable;
			bool MediumAvailable;
			// Initialized to false because an exception from the check would leave them unassigned
			// while they are read below.
			bool MediumNeedsPreparation = false;
			bool DestinationHasChangeableDriveLetter = false;
			MediumId CurrentID;
			string AdditionalInfo;

			try
			{
				// Runs synchronously on the caller's thread; a missing destination is reported
				// ahead of a missing medium.
				Destination.Actions.PortableMediumReadyCheck(instance.LinkedGenericMedium, out DestinationAvailable, out MediumAvailable, out MediumNeedsPreparation, out DestinationHasChangeableDriveLetter, out CurrentID, out AdditionalInfo);
				if ( !DestinationAvailable )
				{
					this.Result = BackupReportStatus.Errors;
					this.errorMessage = PrepareMediaItem.destinationMissingErrorString;
				}
				else if ( !MediumAvailable )
				{
					this.Result = BackupReportStatus.Errors;
					this.errorMessage = PrepareMediaItem.noMediaErrorString;
				}
			}
			catch ( Exception ex )
			{
				this.Result = BackupReportStatus.Errors;
				this.errorMessage = ex.Message;
			}


			var condition = Destination.Actions as IHasCustomPortableMediumReadyCheckResult;
			// A destination with its own ready-check result overrides the message with its
			// localized condition plus additional info.
			if (condition != null && condition.PortableMediumReadyCheckCondition != BackupConditionEnum.SUCCESSFUL)
			{
				Result = BackupReportStatus.Errors;
				errorMessage = string.Format("{0} - {1}", LocalizedEnums.ToString(condition.PortableMediumReadyCheckCondition), condition.PortableMediumReadyCheckAdditionalInfo);
			}

			if ( this.Result == BackupReportStatus.Unknown )
			{
				// Preparation runs only when both flags from the check are true; otherwise the
				// search is repeated.
				if ( MediumNeedsPreparation && DestinationHasChangeableDriveLetter )
				{
					ThreadPool.QueueUserWorkItem( new WaitCallback( PrepareProc ), this );
				}
				else
				{
					// The drive may have changed so lets refresh the combobox
					this.CanRefreshDrives = true;
					// Encrypting disabled refresh, so the flag is re-enabled first; without it
					// RefreshDrives would return at its guard.
					RefreshDrives( );
				}
			}
			else
			{
				// Set the progress bar to complete so we don't get stuck at whatever point the check got to if it found a problem
				this.progress.Progress = 100;
			}
		}
		public void EncrtyptAfter( string driveWeAreWaitingFor )
		{
			// Re-queuing behind the same drive name does nothing; a different name replaces it and
			// the status text is refreshed.
			if ( this.Status == PrepareBitlockerMediaStatus.QueuedForEncryption )
			{
				if ( driveWeAreWaitingFor ==  this.DriveWeAreWatingToComplete ) { return; }
			}
			else
			{
				// A fresh queue request needs the encrypt button to be enabled, as for Encrypt.
				if ( !this.CanEncrypt ) { return; }
			}

			this.DriveWeAreWatingToComplete = driveWeAreWaitingFor;
			this.Status = PrepareBitlockerMediaStatus.QueuedForEncryption;
		}
		public void Pause( )
		{
			if ( !this.CanPause )
			{
				return;
			}
			// Pausing is shown first; the worker sees Cancelled and, once it sets
			// CancelAcknowledged, the run ends as Paused.
			this.Status = PrepareBitlockerMediaStatus.Pausing;
			this.progress.Cancelled = true;
		}
		public void Eject( )
		{
			if ( !this.CanEject )
			{
				return;
			}

			// Ejecting from Completed goes through CompletedEjecting, so the finished state keeps
			// its success icon after the eject.
			this.Status = this.Status == PrepareBitlockerMediaStatus.Completed ? PrepareBitlockerMediaStatus.CompletedEjecting : PrepareBitlockerMediaStatus.Ejecting;
			// Cancel is turned off because an eject cannot be paused.
			this.progress.CancelEnabled = false;

			ThreadPool.QueueUserWorkItem( new WaitCallback( EjectProc ), this );
		}

		/// <summary>
		/// Name of the drive this one is queued behind; it fills the QueuedForEncryption status
		/// text.
		/// </summary>
		private string DriveWeAreWatingToComplete { get; set; }

		private String FixText(String p)
		{
			// Double quotes in the label become single quotes, so "Backup" shows as 'Backup'.
			return p.Replace('"', '\'');
		}

		private void DoEject( )
		{
			// Runs on a pool thread. The temporary-letter cleanup happens only when the eject
			// succeeds, but Progress is set to 100 either way, so the state still advances to
			// Ejected or CompletedEjected.
			if ( Destination.Actions.Eject( this.instance.LinkedGenericMedium ) )
			{
				OnEjected();
			}
			this.progress.Progress = 100;
		}

        private void OnEjected()
        {
            var changableDriveLetter = Destination != null ? Destination.InnerDestination as IHaveChangeableDriveLetter : null;
            // A temporary drive letter is dropped only when the found drive differs from the
            // destination's original letter.
            if (changableDriveLetter != null && changableDriveLetter.OriginalDriveLetter != FoundDrive)
            {
                changableDriveLetter.DisableTemporaryDriveLetter();
            }
        }

		#region EventHandlers
		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			// Each button handler calls the matching public method, which repeats its own enable
			// check.
			this.RefreshDrives();
		}

        private void btnPause_Click(object sender, System.EventArgs e)
        {
			this.Pause( );
        }

        private void btnEject_Click(object sender, System.EventArgs e)
        {
			this.Eject();
        }
	
		private void btnPlay_Click(object sender, System.EventArgs e)
        {
			this.Encrypt( );
        }

        private void cmbDrives_SelectedIndexChanged(object sender, System.EventArgs e)
        {
			this.OnSelectedDriveChanged( );
        }
		private void OnSelectedDriveChanged( )
		{
		}
		#endregion

		#region ThreadProcs
		private static void MediaSearchProc( object param )
		{
			// Runs on a pool thread and writes errorMessage and FoundDrive; OnProgressUpdated
			// reads them when it sees 100 percent during SearchingMedia.
			DelayedPrepareMediaControl dpmc = param as DelayedPrepareMediaControl;
			ProgressState progress = dpmc.progress;
		    bool destinationAvailable;
		    bool mediaAvailable;
		    bool needsPreparation;
		    bool matchingMedia;
		    MediumId id;
		    string additionalInfo;

		    try
		    {

		        dpmc.Destination.Actions.PortableMediumReadyCheck(dpmc.instance.LinkedGenericMedium, out destinationAvailable,
		            out mediaAvailable, out needsPreparation, out matchingMedia, out id, out additionalInfo);
		    }
		    catch ( Exception ex )
		    {
		        // An exception from the check ends the search with its message, which
		        // OnProgressUpdated turns into the Error state.
		        dpmc.errorMessage = ex.Message;
		        progress.Progress = 100;
		        return;
		    }
            // We are doing this separate because we want to show a more specific error on the UI if it applies
		    var condition = dpmc.Destination.Actions as IHasCustomPortableMediumReadyCheckResult;
		    if (condition != null && condition.PortableMediumReadyCheckCondition != BackupConditionEnum.SUCCESSFUL)
		    {
                dpmc.errorMessage = string.Format("{0} - {1}", LocalizedEnums.ToString(condition.PortableMediumReadyCheckCondition), condition.PortableMediumReadyCheckAdditionalInfo);
		        progress.Progress = 100;
		        return;
		    }

		    // A drive counts as found only when all four flags are true; otherwise FoundDrive
		    // stays None and the search ends as DriveNotAvailable.
		    if (destinationAvailable && mediaAvailable && matchingMedia && needsPreparation)
		    {
		        dpmc.FoundDrive = PrepareMediaTools.GetDriveLetter(dpmc.Destination);
		    }

			progress.Progress = 100;
		}

		private static void PrepareProc( object param )
		{
			DelayedPrepareMediaControl dpmc = param as DelayedPrepareMediaControl;
			ProgressState progress = dpmc.progress;

			try
			{
				bool res = false;

				// Destinations that can report progress prepare with the existing medium ID and
				// feed the shared ProgressState, so the bar moves; others get a plain Prepare
				// call.
				var destination = dpmc.Destination.Actions as ICanReportPrepareMediumProgress;
				if ( destination != null )
				{
					res = destination.CompletePrepareWithExistingID( dpmc.instance.LinkedGenericMedium, progress );
				}
				else
				{
                    res = dpmc.Destination.Actions.Prepare(dpmc.instance.LinkedGenericMedium);
				}
					
				if ( res )
				{
					dpmc.Result = BackupReportStatus.Success;
				}
				else if ( progress.CancelAcknowledged )
				{
					// A pause the volume has acknowledged ends the run as paused, not failed.
					dpmc.Result = BackupReportStatus.Cancelled;
				}
				else
				{
					dpmc.Result = BackupReportStatus.Errors;
					// A message already set is kept; the generic failure text is used only when
					// none exists.
					if ( string.IsNullOrWhiteSpace( dpmc.errorMessage ) )
					{
						dpmc.errorMessage = PrepareMediaItem.prepareMediaFailedErrorString;
					}
				}
			}
			catch ( Exception ex )
			{
				dpmc.Result = BackupReportStatus.Errors;
				string errorMessage = ex.Message;
				// An exception with an empty message is reported by its type name, so the Error
				// state never shows a blank text.
				if ( string.IsNullOrEmpty( errorMessage ) )
				{
					errorMessage = ex.GetType().Name;
				}
				
				dpmc.errorMessage = errorMessage;
			}

			// Reached after both success and failure, so the UI always sees the end of a
			// preparation.
			progress.Progress = 100;
		}

		private static void EjectProc( object param )
		{
			DelayedPrepareMediaControl dpmc = param as DelayedPrepareMediaControl;

			dpmc.DoEject();
		}
		#endregion		

		#region EventProcessors
		// OnProgressUpdated Handler
		void OnProgressUpdated( object sender, ProgressEventArgs args )
		{

			// Worker threads raise progress, so the handler re-invokes itself on the UI thread and
			// blocks the caller until it has run.
			if (this.InvokeRequired)
			{
				this.Invoke(new ProgressEventHandler(OnProgressUpdated), sender, args);
				return;
			}


				int ProgressPercent = args.ProgressPercent;

				// The current Status decides what a progress update means; in any state not listed
				// here the update is ignored.
				if ( this.Status == PrepareBitlockerMediaStatus.SearchingMedia )
				{
					if ( ProgressPercent == 100 )
					{
						if ( !string.IsNullOrEmpty( this.errorMessage ) )
						{
							this.Status = PrepareBitlockerMediaStatus.Error;
						}
						else
						{
							this.Status = ( this.IsDriveFound ? PrepareBitlockerMediaStatus.MediaFound : PrepareBitlockerMediaStatus.DriveNotAvailable );
						}
					}
				}
				else if ( this.Status == PrepareBitlockerMediaStatus.Encrypting ||
						  this.Status == PrepareBitlockerMediaStatus.Pausing )
				{
					// The bar and percentage text are updated only while encrypting or pausing.
					this.progresBar.Value = ProgressPercent;
					if ( this.Status == PrepareBitlockerMediaStatus.Encrypting )
					{
						// A worker message takes priority over the localized "encrypting" text
						// filled with drive and percent.
						this.lblStatus.Text = string.IsNullOrEmpty( this.progress.Message ) ?
							string.Format( LocalizedEnums.ToString( PrepareBitlockerMediaStatus.Encrypting ), this.FoundDrive, ProgressPercent ) :
							this.progress.Message;
					}

					if ( ProgressPercent == 100 )
					{
						// At 100 percent Result chooses the final state. Unknown while Encrypting
						// leaves the state unchanged, while Unknown during Pausing counts as
						// Completed.
						switch ( this.Result )
						{
							case BackupReportStatus.Cancelled:
								{
									this.Status = PrepareBitlockerMediaStatus.Paused;
									break;
								}
							case BackupReportStatus.Errors:
								{
									// When the preparation failed without setting an error, the
									// worker's last progress message becomes the error text.
									if ( string.IsNullOrEmpty( this.errorMessage ) && !string.IsNullOrEmpty( this.progress.Message ) )
									{
										this.errorMessage = this.progress.Message;
									}
									this.Status = PrepareBitlockerMediaStatus.Error;
									break;
								}
							case BackupReportStatus.Success:
								{
									this.Status = PrepareBitlockerMediaStatus.Completed;
									break;
								}
							case BackupReportStatus.Unknown:
								{
									if ( this.Status == PrepareBitlockerMediaStatus.Pausing )
									{
										this.Status = PrepareBitlockerMediaStatus.Completed;
									}
									break;
								}
						}
					}
					else if ( this.progress.Cancelled && this.progress.CancelAcknowledged )
					{
						this.Status = PrepareBitlockerMediaStatus.Paused;
					}
				}
				else if ( this.Status == PrepareBitlockerMediaStatus.Ejecting )
				{
					// Eject results do not change the outcome; reaching 100 is enough to show the
					// drive as ejected.
					if ( ProgressPercent == 100 )
					{
						this.Status = PrepareBitlockerMediaStatus.Ejected;
					}
				}
				else if ( this.Status == PrepareBitlockerMediaStatus.CompletedEjecting )
				{
					if ( ProgressPercent == 100 )
					{
						this.Status = PrepareBitlockerMediaStatus.CompletedEjected;
					}
				}
		}
		#endregion

		#region LocalizedSettings
		/// <summary>
		/// Button tooltip texts, applied by the default constructor after LocalizeControl has run.
		/// </summary>
		[LocalizedSetting]
		private static string lsRefreshTooltip = "Refresh available drives";	// The tooltip for the refresh button
		[LocalizedSetting]
		private static string lsEncryptTooltip = "Start encryption";	// The tooltip for the encrypt button
		[LocalizedSetting]
		private static string lsPauseTooltip = "Pause encryption"; // The tooltip for the pause button
		[LocalizedSetting]
		private static string lsEjectTooltip = "Eject media"; // The tooltip for the eject button
		#endregion
	}
}
