/*
 * Lists in a left menu the backup schemes a destination offers. Selecting one shows that scheme's
 * view control in the overview panel and its schedule or time control in the panel above. Setting
 * Destination rebuilds the menu and selects the first item through the same handler a click uses.
 * currentScheme and timeControl hold what is shown between selections, and the previous time
 * control's schedule is copied into the next one. Leaving an edited CustomDailyScheme asks the
 * user whether to save.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Menus;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Controls {
	/// <summary>
	/// Sub heading for scheme selection, visible in dark blue on the select scheme step of the wizard
	/// </summary>
	[SettingContext("Sub heading for scheme selection, visible in dark blue on the select scheme step of the wizard", "JS_schd_select_gfs.jpg")]
	public class SchemeSelectorControl : WelmeVio.Windows.Forms.Components.SettingContainer {
		#region Controls Stuff
		private BackupDestination destination;
		private WelmeVio.Windows.Forms.Components.SeparatorVertical separatorVertical1;
		private System.Windows.Forms.Panel leftPanel;
		private System.Windows.Forms.Panel bottomPanel;
		private WelmeVio.Windows.Forms.Components.Separator separator1;
		private WelmeVio.Windows.Forms.Components.SettingContainer timeControlPanel;
		private WelmeVio.Windows.Forms.Menus.MenuContainerDynamic menuScheme;
		private System.Windows.Forms.Panel spacerPanelTopRight;
		/// <summary>
		/// Null while a scheme's schedule control is shown, and also before any scheme has been
		/// selected.
		/// </summary>
		private ITimeControl timeControl;
		private System.Windows.Forms.Panel pnlSchemeOverview;
		private System.ComponentModel.IContainer components = null;
		#endregion Controls Stuff
		#region Constructor, Destructor
		public SchemeSelectorControl() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			LocalizedSettings.LocalizeControl(this, typeof(SchemeSelectorControl));

			// A placeholder time of 22:00 is shown until a scheme is picked; it is not stored in
			// timeControl, so it is never read back.
			this.timeControlPanel.Controls.Add(new BlankTimeControl(new TimeSpan(22, 0, 0)));
		}

		public SchemeSelectorControl(BackupDestination destination): this() {
			Destination = destination;
		}

		/// <summary>
		/// The time only takes effect if the destination produced a selected scheme that uses a
		/// time control; with a null destination, timeControl stays null and the time is ignored.
		/// </summary>
		public SchemeSelectorControl(BackupDestination destination, TimeSpan time) : this(destination) {
			ITimeControl c = this.timeControl;
			if (c != null) c.Time = time;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion Constructor, Destructor

		#region Properties

		/// <summary>
		/// The destination that you are going to use to store some.
		/// </summary>
		/// <remarks>
		/// This is used to populate the list of schemes that are relevant.
		/// </remarks>
		public BackupDestination Destination {
			get {
				return destination;
			}
			set {
				// The comparison is by reference, so assigning the same destination does not
				// rebuild. Assigning null clears the field but leaves the old menu items in place.
				if ((object)destination == (object)value) return;
				destination = value;
				if (destination != null){
					RepopulateMenu();
				}
			}
		}

		/// <summary>
		/// The selected scheme, or null when nothing is selected
		/// </summary>
		public BackupScheme SelectedScheme {
			get {
				IMenuItem m = this.menuScheme.SelectedMenuItem;
				if (m == null) return null;
				return (BackupScheme)m.Tag;
			}
			// Matching is by UI_Name, so a different scheme object with the same name still
			// selects its item. A null value or a name with no match changes nothing.
			// SelectThisScheme is called directly, so no save prompt is shown.
			set {
				foreach (IMenuItem m in this.menuItems) {
					BackupScheme s = m.Tag as BackupScheme;
					if (s != null && value != null && s.UI_Name == value.UI_Name) {
						menuScheme.SelectMenuItem(m.Key);
						SelectThisScheme(s);
						break;
					}
				}
			}
		}
		#endregion Properties


		#region Member Controls
		ArrayList menuItems = new ArrayList();
		BackupScheme currentScheme;
		private WelmeVio.Windows.Forms.BorderedPanels.Heading schemeSelectionHeading;
		#endregion Member Controls

		#region Helper Methods

		/// <summary>
		/// Item keys are the index as a string ("0", "1", …), and only the first item starts with
		/// TabStop. Afterwards, key "0" is selected and the click handler is invoked directly, so
		/// the first scheme's controls are shown and the unsaved-changes check runs just as for a
		/// click.
		/// </summary>
		private void RepopulateMenu() {
			menuItems = new ArrayList();
			int itemIndex = 0;
			foreach (BackupScheme scheme in destination.GetBackupSchemes()) {
				HeadingDescriptionMenuItem hdmi = new HeadingDescriptionMenuItem(scheme.UI_Name, scheme.UI_RecommendedFor, itemIndex.ToString());
				hdmi.Tag = scheme;
				hdmi.TabStop = itemIndex == 0; //will be overriden whenever selected, but this at least sets it as the default starter.
				menuItems.Add(hdmi);
				itemIndex++;
			}

			this.menuScheme.Clear();
			this.menuScheme.Add(menuItems);
			this.menuScheme.SelectMenuItem("0");
			this.menuScheme_MenuItemSelected(
				menuScheme.SelectedMenuItem,
				new MenuItemClickedEventArgs(
				menuScheme.SelectedMenuItem.Key,
				menuScheme.SelectedMenuItem,
				menuScheme.SelectedMenuItem.Tag
				));
		}

		
		/// <summary>
		/// A scheme's own schedule control takes priority: it replaces the panel contents and
		/// clears timeControl. Otherwise the scheme's time control is seeded with the previous time
		/// control's Schedule, so values carry across schemes, and it becomes the new timeControl.
		/// </summary>
		private void SetScheduleControl(BackupScheme scheme) {
			Control scheduleControl = scheme.UI_GetWizardScheduleControl();
			if (scheduleControl != null) {
				this.timeControlPanel.SuspendLayout();
				this.timeControlPanel.Controls.Clear();
				scheduleControl.Dock = DockStyle.Top;
				this.timeControlPanel.Controls.Add(scheduleControl);
				this.timeControl = null;
				this.timeControlPanel.ResumeLayout();
				return;
			}else{
				ITimeControl c = scheme.UI_GetWizardTimeControl();
				//this solves an issue where when you play around with the control, switching between them.
				if (this.timeControl != null) c.SetScheduleValues(this.timeControl.Schedule);
				this.timeControlPanel.SuspendLayout();
				this.timeControlPanel.Controls.Clear();
				this.timeControlPanel.Controls.Add((Control)c);
				this.timeControl = c;
				this.timeControlPanel.ResumeLayout();
			}
		}

		/// <summary>
		/// currentScheme is updated first, so a later save prompt names this scheme. LoadMe runs
		/// last, once the new time and view controls are in their panels.
		/// </summary>
		private void SelectThisScheme(BackupScheme scheme) {
			currentScheme = scheme;
			SetScheduleControl(scheme);

			UserControl h = (UserControl)scheme.UI_GetViewControl();

			h.Visible = true;

			this.pnlSchemeOverview.SuspendLayout();
			// Clearing the panel first leaves exactly one view control in it.
			this.pnlSchemeOverview.Controls.Clear();

			h.Dock = DockStyle.Top;
			h.TabStop = false;

			this.pnlSchemeOverview.Controls.Add(h);
			h.BringToFront();

			h.ResumeLayout();
			this.pnlSchemeOverview.ResumeLayout(true);
			LoadMe();
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent() {
			this.pnlSchemeOverview = new System.Windows.Forms.Panel();
			this.schemeSelectionHeading = new WelmeVio.Windows.Forms.BorderedPanels.Heading();
			this.separatorVertical1 = new WelmeVio.Windows.Forms.Components.SeparatorVertical();
			this.leftPanel = new System.Windows.Forms.Panel();
			this.menuScheme = new WelmeVio.Windows.Forms.Menus.MenuContainerDynamic();
			this.spacerPanelTopRight = new System.Windows.Forms.Panel();
			this.bottomPanel = new System.Windows.Forms.Panel();
			this.separator1 = new WelmeVio.Windows.Forms.Components.Separator();
			this.timeControlPanel = new WelmeVio.Windows.Forms.Components.SettingContainer();
			this.leftPanel.SuspendLayout();
			this.bottomPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlSchemeOverview
			// 
			this.pnlSchemeOverview.AutoScroll = true;
			this.pnlSchemeOverview.BackColor = System.Drawing.SystemColors.Window;
			this.pnlSchemeOverview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlSchemeOverview.Location = new System.Drawing.Point(0, 0);
			this.pnlSchemeOverview.Name = "pnlSchemeOverview";
			this.pnlSchemeOverview.Size = new System.Drawing.Size(413, 409);
			this.pnlSchemeOverview.TabIndex = 2;
			// 
			// schemeSelectionHeading
			// 
			this.schemeSelectionHeading.BackColor = System.Drawing.Color.FromArgb(44, 86, 156);
			this.schemeSelectionHeading.BorderColor = System.Drawing.Color.Black;
			this.schemeSelectionHeading.BorderWidth = 0;
			this.schemeSelectionHeading.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.schemeSelectionHeading.Dock = System.Windows.Forms.DockStyle.Top;
			this.schemeSelectionHeading.FillClientArea = false;
			this.schemeSelectionHeading.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.schemeSelectionHeading.ForeColor = System.Drawing.Color.White;
			this.schemeSelectionHeading.GradientColor1 = System.Drawing.Color.Red;
			this.schemeSelectionHeading.GradientColor2 = System.Drawing.Color.Blue;
			this.schemeSelectionHeading.GradientFill = false;
			this.schemeSelectionHeading.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.schemeSelectionHeading.Location = new System.Drawing.Point(0, 0);
			this.schemeSelectionHeading.Name = "schemeSelectionHeading";
			this.schemeSelectionHeading.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
			this.schemeSelectionHeading.Size = new System.Drawing.Size(162, 28);
			this.schemeSelectionHeading.TabIndex = 0;
			this.schemeSelectionHeading.TabStop = false;
			this.schemeSelectionHeading.TextHeading = "Select scheme";
			// 
			// separatorVertical1
			// 
			this.separatorVertical1.BottomSpacing = 0;
			this.separatorVertical1.DarkColor = System.Drawing.Color.Gainsboro;
			this.separatorVertical1.Dock = System.Windows.Forms.DockStyle.Left;
			this.separatorVertical1.Enabled = false;
			this.separatorVertical1.ForeColor = System.Drawing.Color.DimGray;
			this.separatorVertical1.LightColor = System.Drawing.Color.WhiteSmoke;
			this.separatorVertical1.Location = new System.Drawing.Point(162, 0);
			this.separatorVertical1.Name = "separatorVertical1";
			this.separatorVertical1.Size = new System.Drawing.Size(1, 409);
			this.separatorVertical1.SWidth = 1;
			this.separatorVertical1.TabIndex = 1;
			this.separatorVertical1.TopSpacing = 0;
			// 
			// leftPanel
			// 
			this.leftPanel.BackColor = System.Drawing.SystemColors.Window;
			this.leftPanel.Controls.Add(this.menuScheme);
			this.leftPanel.Controls.Add(this.spacerPanelTopRight);
			this.leftPanel.Controls.Add(this.schemeSelectionHeading);
			this.leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.leftPanel.Location = new System.Drawing.Point(0, 0);
			this.leftPanel.Name = "leftPanel";
			this.leftPanel.Size = new System.Drawing.Size(162, 409);
			this.leftPanel.TabIndex = 0;
			// 
			// menuScheme
			// 
			this.menuScheme.AutoScroll = true;
			this.menuScheme.Dock = System.Windows.Forms.DockStyle.Fill;
			this.menuScheme.DockDirection = System.Windows.Forms.DockStyle.Top;
			this.menuScheme.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.menuScheme.IsMenuOverflowing = false;
			this.menuScheme.Location = new System.Drawing.Point(0, 33);
			this.menuScheme.MaxItems = 0;
			this.menuScheme.Name = "menuScheme";
			this.menuScheme.NewItemsAppearAtTop = false;
			this.menuScheme.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this.menuScheme.Size = new System.Drawing.Size(162, 376);
			this.menuScheme.TabIndex = 1;
			this.menuScheme.MenuItemClicked += new WelmeVio.Windows.Forms.Menus.MenuItemClickedEvent.MenuItemClickedEventHandler(this.menuScheme_MenuItemSelected);
			// 
			// spacerPanelTopRight
			// 
			this.spacerPanelTopRight.Dock = System.Windows.Forms.DockStyle.Top;
			this.spacerPanelTopRight.Location = new System.Drawing.Point(0, 28);
			this.spacerPanelTopRight.Name = "spacerPanelTopRight";
			this.spacerPanelTopRight.Size = new System.Drawing.Size(162, 5);
			this.spacerPanelTopRight.TabIndex = 2;
			// 
			// bottomPanel
			// 
			this.bottomPanel.Controls.Add(this.separator1);
			this.bottomPanel.Controls.Add(this.pnlSchemeOverview);
			this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.bottomPanel.Location = new System.Drawing.Point(163, 0);
			this.bottomPanel.Name = "bottomPanel";
			this.bottomPanel.Size = new System.Drawing.Size(413, 409);
			this.bottomPanel.TabIndex = 0;
			// 
			// separator1
			// 
			this.separator1.DarkColor = System.Drawing.SystemColors.Window;
			this.separator1.Dock = System.Windows.Forms.DockStyle.Top;
			this.separator1.Enabled = false;
			this.separator1.LeftSpacing = 0;
			this.separator1.LightColor = System.Drawing.Color.Gainsboro;
			this.separator1.Location = new System.Drawing.Point(0, 0);
			this.separator1.Name = "separator1";
			this.separator1.RightSpacing = 0;
			this.separator1.Size = new System.Drawing.Size(413, 1);
			this.separator1.SWidth = 413;
			this.separator1.TabIndex = 1;
			// 
			// timeControlPanel
			// 
			this.timeControlPanel.AutoSize = true;
			this.timeControlPanel.BackColor = System.Drawing.SystemColors.Window;
			this.timeControlPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.timeControlPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.timeControlPanel.Location = new System.Drawing.Point(163, 0);
			this.timeControlPanel.Name = "timeControlPanel";
			this.timeControlPanel.ScrollLocked = false;
			this.timeControlPanel.Size = new System.Drawing.Size(413, 0);
			this.timeControlPanel.TabIndex = 2;
			// 
			// SchemeSelectorControl
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.bottomPanel);
			this.Controls.Add(this.timeControlPanel);
			this.Controls.Add(this.separatorVertical1);
			this.Controls.Add(this.leftPanel);
			this.Name = "SchemeSelectorControl";
			this.Size = new System.Drawing.Size(576, 409);
			this.leftPanel.ResumeLayout(false);
			this.bottomPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Events
		/// <summary>
		/// Handles both user clicks and the call from RepopulateMenu. Only a changed
		/// CustomDailyScheme prompts; Yes saves, while No and Cancel both still switch without
		/// saving. Changes to other scheme types are not saved here.
		/// </summary>
		private void menuScheme_MenuItemSelected(object sender, MenuItemClickedEventArgs e) {
			BackupScheme s = (BackupScheme)e.Tag;

			if (HasChanged) {
                if (currentScheme is CustomDailyScheme && DialogResult.Yes == MessageBox.Show(this, string.Format(lsSaveChangesText, currentScheme.UI_Name), Software.Software.Instance.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)) {
					SaveMe();
				}
			}
			SelectThisScheme(s);
		}
		#endregion

		#region Localization

		[TargetedLocalizedSetting("schemeSelectionHeading", "TextHeading")]
		protected static string lsSchemeSelectionHeadingTextHeading = "Select scheme";

        /// <summary>
        /// The {0} placeholder receives the current scheme's UI_Name.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string lsSaveChangesText = "Would you like to save your changes in {0}?"; 
		#endregion
	}
}
