/*
 * Lets the user choose which Exchange mailboxes the Exmerge backup covers, and shows that choice.
 * LoadMe copies an ExchangeMailboxSelection into the control's fields (display state, mailbox
 * names, hidden and disabled flags), and RefreshDisplay draws them as a label and a list. The
 * select button loads the server's mailboxes into a picker dialog and updates those same fields.
 * SaveMe writes the fields back to the selection. LoadMe and SaveMe both do nothing while the
 * selection is null or Empty, so only a real selection is read or written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Preferences;
using Extensions = WelmeVio.Globalization.LocalizedSettings;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupEngines.Exmerge;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.BA.Exmerge;
using WelmeVio.UserId;


namespace WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
{
	/// <summary>
	/// The TargetedLocalizedSetting fields below supply the Text of the named child control when
	/// the constructor localizes the control.
	/// </summary>
	[SettingContext("Options for selecting mailboxes to back up for the Exmerge engine", "")]
	public class ExchangeMailboxControl : WelmeVio.Windows.Forms.Components.AutosizingSettingContainer
	{
		[TargetedLocalizedSetting("selectedMailboxButton", "Text")]
		protected static string lsSelectedMailboxButtonText = "Select mailboxes to back up...";
		[TargetedLocalizedSetting("exportNowButton", "Text")]
		protected static string lsExportNowButtonText = "Export now...";
		[TargetedLocalizedSetting("mailboxCheckBox", "Text")]
		protected static string lsMailboxCheckBoxText = "Back up individual mailboxes";
		[TargetedLocalizedSetting("selectedMailboxDescriptionLabel", "Text")]
		protected static string lsSelectedMailboxDescriptionLabelText = "All mailboxes are being backed up";

		#region Fields

		private LogonUPD logon;
		private ExchangeMailboxSelection mailboxSelection;
		/// <summary>
		/// When false, RefreshDisplay lists "All hidden users" as excluded in the all-mailbox
		/// states.
		/// </summary>
		private bool includeHidden;
		private bool includeDisabled;
		/// <summary>
		/// Holds one of four display states. SaveMe maps it to a stored selection type, and LoadMe
		/// rebuilds it from that type and the mailbox count.
		/// </summary>
		private MailboxSelectionDisplayState state;
		
		/// <summary>
		/// These texts are shown either as the description label or as extra rows after the mailbox
		/// names in the list.
		/// </summary>
		[LocalizedSetting] private static string allSelected = "All mailboxes are being backed up";
		[LocalizedSetting] private static string allButSelection = "All mailboxes except those below are being backed up";
		[LocalizedSetting] private static string noneButSelection = "Only the mailboxes below are being backed up";
		[LocalizedSetting] private static string noneSelected = "No mailboxes are being backed up";
		[LocalizedSetting] private static string allDisabledUsers = "All disabled users";
		[LocalizedSetting] private static string allHiddenUsers = "All hidden users";

		private CortexButton selectedMailboxButton;
		private Panel contentPanel;
		private ListBox selectedMailboxListBox;
		private Label selectedMailboxDescriptionLabel;
		private CortexButton exportNowButton;
		private CheckBox mailboxCheckBox;
		private Panel titlePanel;
		private Separator separator1;
		/// <summary>
		/// Whether these names are backed up or excluded depends on state. Starts empty so
		/// RefreshDisplay and the picker never see null.
		/// </summary>
		private string[] selectedMailboxes = new string[0];
		private WrapperImplementation wrapperImplementation;
		private System.ComponentModel.IContainer components;
		#endregion
		#region Creation and Initialization
		/// <summary>
		/// Creates a new ExchangeMailboxControl.
		/// </summary>
		public ExchangeMailboxControl()
		{
			// A default logon. The two-argument constructor replaces it with the caller's logon.
			logon = new LogonUPD(true);
			InitializeComponent();
			// Runs after InitializeComponent, because localization targets child controls that
			// must already exist.
			Extensions.LocalizeControl(this, typeof(ExchangeMailboxControl));
		}
		/// <summary>
		/// Creates a new ExchangeMailboxControl.
		/// </summary>
		public ExchangeMailboxControl(ExchangeMailboxSelection mailboxSelection, LogonUPD logon) : this()
		{
			this.logon = logon;
			this.mailboxSelection = mailboxSelection;
			// The picker can't be opened in support mode. The checkbox and list stay usable.
			selectedMailboxButton.Enabled = !BasicPreferences.SupportMode;
		}

		public WrapperImplementation WrapperImplementation
		{
			get { return wrapperImplementation; }
			set { wrapperImplementation = value; }
		}

		#endregion

		#region Implementation
		private void RefreshDisplay()
		{
			// The list is rebuilt from scratch each time. Names come first, then any summary rows
			// for the current state.
			selectedMailboxListBox.Items.Clear();
			selectedMailboxListBox.Items.AddRange( selectedMailboxes );
			switch (state)
			{
				case MailboxSelectionDisplayState.AllMailboxes:
					// Only when hidden and disabled users are both included does "all" mean
					// everything. Otherwise it is shown as an exclusion. For example, with
					// includeHidden false and includeDisabled true, the label reads
					// allButSelection in brown and one row, "All hidden users", is added.
					if (includeHidden && includeDisabled)
					{
						selectedMailboxDescriptionLabel.Text = allSelected;
						selectedMailboxListBox.ForeColor = Color.ForestGreen;
						selectedMailboxListBox.Items.Add(allSelected);
						break;
					}
					selectedMailboxDescriptionLabel.Text = allButSelection;
					selectedMailboxListBox.ForeColor = Color.Brown;
					if (!includeHidden)
					{
						selectedMailboxListBox.Items.Add(allHiddenUsers);
					}
					if (!includeDisabled)
					{
						selectedMailboxListBox.Items.Add(allDisabledUsers);
						break;
					}
					break;
				// The stored type is OnlySelectedMailboxes with no names, so a single placeholder
				// row explains the empty list.
				case MailboxSelectionDisplayState.NoneSelected:
					selectedMailboxDescriptionLabel.Text = noneSelected;
					selectedMailboxListBox.ForeColor = Color.Brown;
					selectedMailboxListBox.Items.Add(noneSelected);
					break;	
				case MailboxSelectionDisplayState.AllExceptSelectedMailboxes:
					selectedMailboxDescriptionLabel.Text = allButSelection;
					selectedMailboxListBox.ForeColor = Color.Brown;
					if (!includeHidden)
					{
						selectedMailboxListBox.Items.Add(allHiddenUsers);
					}
					if (!includeDisabled)
					{
						selectedMailboxListBox.Items.Add(allDisabledUsers);
						break;
					}
					break;				
				// Only the names themselves are listed. Hidden and disabled flags add no rows in
				// this state.
				case MailboxSelectionDisplayState.OnlySelectedMailboxes:
					selectedMailboxDescriptionLabel.Text = noneButSelection;
					selectedMailboxListBox.ForeColor = Color.ForestGreen;
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Tells the picker to open in select-all mode, where the passed names are the ones left
		/// out.
		/// </summary>
		private bool isAllSelected
		{
			get
			{
				if ((state == MailboxSelectionDisplayState.AllExceptSelectedMailboxes)
						||
						(state == MailboxSelectionDisplayState.AllMailboxes))
				{
					return true;
				}
				return false;
			}
		}

		public ExchangeMailboxSelection MailboxSelection
		{
			get
			{
				return mailboxSelection;
			}
			set
			{
				mailboxSelection = value;
			}
		}
		public bool MailboxSelectionActive
		{
			get
			{
				// Reads the checkbox live rather than the saved IsActive, so unsaved toggles are
				// reflected.
				return ( mailboxCheckBox.Checked );
			}
		}
		#endregion

		#region Overrides
		public override void SaveMe()
		{
			if (mailboxSelection == null || mailboxSelection == ExchangeMailboxSelection.Empty)
			{
				return;
			}

			// The base save runs before the fields are copied into the selection object.
			base.SaveMe();
			mailboxSelection.IsActive = mailboxCheckBox.Checked;
			// NoneSelected is stored as OnlySelectedMailboxes with an empty list.
			// GetMailboxSelectionState turns that back into NoneSelected on load, because the
			// count is 0.
			mailboxSelection.SelectionType = GetMailboxSelectionType(state);
			mailboxSelection.SetMailboxSelection(new System.Collections.ArrayList(selectedMailboxes));
			mailboxSelection.IncludeHiddenUsers = includeHidden;
			mailboxSelection.IncludeDisabledUsers = includeDisabled;
		}
		public override void LoadMe()
		{
			if (mailboxSelection == null || mailboxSelection == ExchangeMailboxSelection.Empty)
			{
				return;
			}

			// The state is derived first, from the stored type and how many names the selection
			// holds.
			state = GetMailboxSelectionState(
				mailboxSelection.SelectionType, mailboxSelection.SelectedMailboxes.Count);
			// The names are copied into a new array, so later edits in the picker replace this
			// array rather than the selection's list.
			selectedMailboxes = new string[mailboxSelection.SelectedMailboxes.Count];
			mailboxSelection.SelectedMailboxes.CopyTo(selectedMailboxes, 0);
			// If the value differs, setting Checked raises CheckedChanged, which shows or hides
			// the content panel and sets HasChanged.
			mailboxCheckBox.Checked = mailboxSelection.IsActive;
			includeHidden = mailboxSelection.IncludeHiddenUsers;
			includeDisabled = mailboxSelection.IncludeDisabledUsers;

			// The list is redrawn before the base load finishes, so it shows the loaded values.
			RefreshDisplay();
			base.LoadMe();
		}
        #endregion
        #region Selection state
        /// <summary>
        /// Maps the four display states onto three stored types. Any unexpected value falls back to
        /// OnlySelectedMailboxes.
        /// </summary>
        private ExchangeMailboxSelection.MailboxSelectionType GetMailboxSelectionType(
				MailboxSelectionDisplayState state)
		{
			if ((state == MailboxSelectionDisplayState.NoneSelected) ||
					(state == MailboxSelectionDisplayState.OnlySelectedMailboxes))
			{
				return ExchangeMailboxSelection.MailboxSelectionType.OnlySelectedMailboxes;
			}
			else
			{
				if (state == MailboxSelectionDisplayState.AllMailboxes)
				{
					return ExchangeMailboxSelection.MailboxSelectionType.AllMailboxes;
				}
				else
				{
					if (state == MailboxSelectionDisplayState.AllExceptSelectedMailboxes)
					{
						return ExchangeMailboxSelection.MailboxSelectionType.AllExceptSelectedMailboxes;
					}
					return ExchangeMailboxSelection.MailboxSelectionType.OnlySelectedMailboxes;
				}
			}
		}
		/// <summary>
		/// Reverse mapping. OnlySelectedMailboxes with 0 names, or any other type, gives
		/// NoneSelected.
		/// </summary>
		private MailboxSelectionDisplayState GetMailboxSelectionState(
				ExchangeMailboxSelection.MailboxSelectionType type, int numberOfSelections)
		{
			if (type == ExchangeMailboxSelection.MailboxSelectionType.AllMailboxes)
			{
				return MailboxSelectionDisplayState.AllMailboxes;
			}
			else
			{
				if (type == ExchangeMailboxSelection.MailboxSelectionType.AllExceptSelectedMailboxes)
				{
					return MailboxSelectionDisplayState.AllExceptSelectedMailboxes;
				}
				else
				{
					if ((type == ExchangeMailboxSelection.MailboxSelectionType.OnlySelectedMailboxes) && (numberOfSelections > 0))
					{
						return MailboxSelectionDisplayState.OnlySelectedMailboxes;
					}
					else
					{
						return MailboxSelectionDisplayState.NoneSelected;
					}
				}
			}
		}
		/// <summary>
		/// Builds the state from the picker's result. With select-all, an empty list means nothing
		/// is excluded (AllMailboxes); without it, an empty list means nothing is backed up.
		/// </summary>
		private MailboxSelectionDisplayState GetMailboxSelectionState(
						string[] mailboxes, bool IsSelectAll)
		{
			if (IsSelectAll)
			{
				if (mailboxes.Length == 0)
				{
					// All selected
					return MailboxSelectionDisplayState.AllMailboxes;
				}
				else
				{
					// There are selections that are unselected
					return MailboxSelectionDisplayState.AllExceptSelectedMailboxes;
				}
			}

			// Not all selected
			if (mailboxes.Length == 0)
			{
				// Nothing is selected
				return MailboxSelectionDisplayState.NoneSelected;
			}
			else
			{
				// Some are selected
				return MailboxSelectionDisplayState.OnlySelectedMailboxes;
			}
		} 
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer layout. Both panels dock to the top, with the title panel above the content
		/// panel. The content panel starts hidden until the checkbox is checked, and the export
		/// button also starts hidden.
		/// </summary>
		private void InitializeComponent()
		{
            this.selectedMailboxButton = new CortexButton();
            this.contentPanel = new System.Windows.Forms.Panel();
            this.selectedMailboxListBox = new System.Windows.Forms.ListBox();
            this.selectedMailboxDescriptionLabel = new System.Windows.Forms.Label();
            this.exportNowButton = new CortexButton();
            this.mailboxCheckBox = new System.Windows.Forms.CheckBox();
            this.titlePanel = new System.Windows.Forms.Panel();
            this.separator1 = new WelmeVio.Windows.Forms.Components.Separator();
            this.contentPanel.SuspendLayout();
            this.titlePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // selectedMailboxButton
            // 
            this.selectedMailboxButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(236)))), ((int)(((byte)(233)))), ((int)(((byte)(216)))));
            this.selectedMailboxButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.selectedMailboxButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.selectedMailboxButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.selectedMailboxButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.selectedMailboxButton.Location = new System.Drawing.Point(28, 130);
            this.selectedMailboxButton.Name = "selectedMailboxButton";
            this.selectedMailboxButton.Size = new System.Drawing.Size(171, 23);
            this.selectedMailboxButton.TabIndex = 2;
            this.selectedMailboxButton.Text = "Select mailboxes to back up...";
            this.selectedMailboxButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.selectedMailboxButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.selectedMailboxButton.UseVisualStyleBackColor = true;
            this.selectedMailboxButton.Click += new System.EventHandler(this.selectMailboxesButton_Click);
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.selectedMailboxButton);
            this.contentPanel.Controls.Add(this.selectedMailboxListBox);
            this.contentPanel.Controls.Add(this.selectedMailboxDescriptionLabel);
            this.contentPanel.Controls.Add(this.exportNowButton);
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.contentPanel.Location = new System.Drawing.Point(0, 31);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Size = new System.Drawing.Size(520, 161);
            this.contentPanel.TabIndex = 1;
            this.contentPanel.Visible = false;
            // 
            // selectedMailboxListBox
            // 
            this.selectedMailboxListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.selectedMailboxListBox.ColumnWidth = 80;
            this.selectedMailboxListBox.ForeColor = System.Drawing.Color.Brown;
            this.selectedMailboxListBox.FormattingEnabled = true;
            this.selectedMailboxListBox.Location = new System.Drawing.Point(28, 25);
            this.selectedMailboxListBox.MultiColumn = true;
            this.selectedMailboxListBox.Name = "selectedMailboxListBox";
            this.selectedMailboxListBox.Size = new System.Drawing.Size(466, 95);
            this.selectedMailboxListBox.TabIndex = 1;
            // 
            // selectedMailboxDescriptionLabel
            // 
            this.selectedMailboxDescriptionLabel.AutoSize = true;
            this.selectedMailboxDescriptionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.selectedMailboxDescriptionLabel.Location = new System.Drawing.Point(28, 8);
            this.selectedMailboxDescriptionLabel.Name = "selectedMailboxDescriptionLabel";
            this.selectedMailboxDescriptionLabel.Size = new System.Drawing.Size(199, 13);
            this.selectedMailboxDescriptionLabel.TabIndex = 0;
            this.selectedMailboxDescriptionLabel.Text = "All mailboxes are being backed up";
            // 
            // exportNowButton
            // 
            this.exportNowButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.exportNowButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(236)))), ((int)(((byte)(233)))), ((int)(((byte)(216)))));
            this.exportNowButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.exportNowButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.exportNowButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.exportNowButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.exportNowButton.Location = new System.Drawing.Point(399, 130);
            this.exportNowButton.Name = "exportNowButton";
            this.exportNowButton.Size = new System.Drawing.Size(95, 23);
            this.exportNowButton.TabIndex = 3;
            this.exportNowButton.Text = "Export now...";
            this.exportNowButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.exportNowButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.exportNowButton.UseVisualStyleBackColor = true;
            this.exportNowButton.Visible = false;
            // 
            // mailboxCheckBox
            // 
            this.mailboxCheckBox.AutoSize = true;
            this.mailboxCheckBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mailboxCheckBox.Location = new System.Drawing.Point(8, 7);
            this.mailboxCheckBox.Name = "mailboxCheckBox";
            this.mailboxCheckBox.Size = new System.Drawing.Size(185, 17);
            this.mailboxCheckBox.TabIndex = 2;
            this.mailboxCheckBox.Text = "Back up individual mailboxes";
            this.mailboxCheckBox.UseVisualStyleBackColor = true;
            this.mailboxCheckBox.CheckedChanged += new System.EventHandler(this.mailboxCheckBox_CheckedChanged);
            // 
            // titlePanel
            // 
            this.titlePanel.Controls.Add(this.separator1);
            this.titlePanel.Controls.Add(this.mailboxCheckBox);
            this.titlePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.titlePanel.Location = new System.Drawing.Point(0, 0);
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new System.Drawing.Size(520, 31);
            this.titlePanel.TabIndex = 0;
            // 
            // separator1
            // 
            this.separator1.DarkColor = System.Drawing.Color.White;
            this.separator1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.separator1.Enabled = false;
            this.separator1.LeftSpacing = 29;
            this.separator1.LightColor = System.Drawing.Color.LightGray;
            this.separator1.Location = new System.Drawing.Point(0, 29);
            this.separator1.Name = "separator1";
            this.separator1.RightSpacing = 29;
            this.separator1.Size = new System.Drawing.Size(520, 2);
            this.separator1.SWidth = 520;
            this.separator1.TabIndex = 3;
            // 
            // ExchangeMailboxControl
            // 
            this.AllowAutoResize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.titlePanel);
            this.MinSize = 28;
            this.Name = "ExchangeMailboxControl";
            this.Size = new System.Drawing.Size(520, 274);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.titlePanel.ResumeLayout(false);
            this.titlePanel.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
		#region Popup Handlers
		/// <summary>
		/// Any exception, including one from a missing server or selection, and a null mailbox
		/// array both end in the error popup. The current selection is then left unchanged.
		/// </summary>
		private void selectMailboxesButton_Click(object sender, EventArgs e)
		{
			ExchangeMailbox[] availableMailboxes = new ExchangeMailbox[0];
			bool success = true;
			try
			{
				ExmergeInstaller exmergeInstaller = new ExmergeInstaller();
				// The server is told whether the Exchange management tools are installed, which
				// may change how it lists mailboxes.
				availableMailboxes = mailboxSelection.Server.GetMailBoxes(exmergeInstaller.IsExchangeManagementToolsInstalled());
				if (availableMailboxes == null)
				{
					success = false; 
				}
			}
			catch
			{
				success = false;
			}
			if (!success)
			{
				ErrorPopup.Show("PrineRex - Exchange", "PrineRex was unable to access your mailboxes with the PrineRex user identity.  Please make sure this identity is an Exchange administrator.  Also make sure that the Exchange server is available and connected to this machine");
				return;
			}

			// The picker starts from the current names, select-all mode and hidden/disabled flags,
			// so an OK with no edits keeps the same selection.
			ExchangeMailboxPicker exchangeUserPicker = new ExchangeMailboxPicker(
				availableMailboxes, selectedMailboxes, isAllSelected, includeHidden, includeDisabled);

			if (exchangeUserPicker.ShowInForm() == DialogResult.OK)
			{
				// The new state depends on the new names, so it must be computed after
				// selectedMailboxes is replaced and before RefreshDisplay runs.
				selectedMailboxes = exchangeUserPicker.GetSelectedMailboxes();
				state = GetMailboxSelectionState(selectedMailboxes, exchangeUserPicker.IsSelectAll);
				includeDisabled = exchangeUserPicker.IsIncludeDisabled;
				includeHidden = exchangeUserPicker.IsIncludeHidden;
			    HasChanged = true; 
				RefreshDisplay();
			}
		} 
		#endregion
		#region MailboxCheckBox Change
		/// <summary>
		/// After the content panel is shown or hidden, DoAutoResize makes the container's height
		/// follow.
		/// </summary>
		private void mailboxCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			contentPanel.Visible = mailboxCheckBox.Checked;
			DoAutoResize();
			HasChanged = true;
		}

		/// <summary>
		/// Subscribers are attached straight to the checkbox's CheckedChanged, so the sender they
		/// receive is the checkbox, not this control.
		/// </summary>
		public event EventHandler MailboxSelectionActiveChanged
		{
			add
			{
				mailboxCheckBox.CheckedChanged += value;
			}
			remove
			{
				mailboxCheckBox.CheckedChanged -= value;
			}
		} 
		#endregion
		#region Handlers for Check Boxes Changes
		/// <summary>
		/// Only marks the control as changed. The hidden-user flag itself comes from the picker.
		/// </summary>
		private void chkHidden_CheckedChanged(object sender, EventArgs e)
		{
		    HasChanged = true;
		}

		private void chkDisabled_CheckedChanged(object sender, EventArgs e)
		{
		    HasChanged = true;
		} 
		#endregion
	}
}
