/*
 * Builds a settings panel for a custom daily backup scheme from five collapsible sections (daily
 * to yearly) and an optional time picker. Assigning Scheme hands the same object to every section,
 * and the picker gets the scheme's Schedule only while ShowTime is on. Turning ShowTime on after
 * Scheme is set fills the picker at that point.
 */
namespace WelmeVio.BA.BackupSchemes.Controls {
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using WelmeVio.Globalization;

	using WelmeVio.BA.BackupSchemes;
	using WelmeVio.Windows.Forms.Components;

	public class CustomDailySchemeControl : SettingContainer {

		#region Controls

		private CustomSchemeDailyControl controlDaily;
		private CustomSchemeWeeklyControl controlWeekly;
		private CustomSchemeMonthlyControl controlMonthly;
		private CustomSchemeQuarterlyControl controlQuarterly;
		private CustomSchemeYearlyControl controlYearly;
		private BasicSchemeTimeControl basicSchemeTimeControl1;
		private System.ComponentModel.IContainer components;
		[IgnoreTargetedLocalizedSetting( new string[] { "controlYearly", "TitleLabel", "Text" } )]
		private static string lsControlYearlyTitleLabelText = "Yearly backups";
		[IgnoreTargetedLocalizedSetting( new string[] { "controlQuarterly", "TitleLabel", "Text" } )]
		private static string lsControlQuarterlyTitleLabelText = "Quarterly backups";
		[IgnoreTargetedLocalizedSetting( new string[] { "controlMonthly", "TitleLabel", "Text" } )]
		private static string lsControlMonthlyTitleLabelText = "Monthly backups";
		[IgnoreTargetedLocalizedSetting( new string[] { "controlWeekly", "TitleLabel", "Text" } )]
		private static string lsControlWeeklyTitleLabelText = "Weekly backups";
		[IgnoreTargetedLocalizedSetting( new string[] { "controlDaily", "TitleLabel", "Text" } )]
		private static string lsControlDailyTitleLabelText = "Daily backups";

		#endregion

		#region Members and properties

		private CustomDailyScheme scheme;
		/// <summary>
		/// The setter dereferences all five sections, so they must already exist. Both constructors
		/// ensure this by running InitializeComponent first.
		/// </summary>
		protected CustomDailyScheme Scheme {
			get {
				return scheme;
			}
			set {
				scheme = value;
				controlDaily.Scheme		   = value;
				controlWeekly.Scheme	   = value;
				controlMonthly.Scheme	   = value;
				controlQuarterly.Scheme	   = value;
				controlYearly.Scheme	   = value;
				// A null scheme still reaches the sections, but the picker keeps the schedule it
				// already had.
				if ( this.ShowTime && value != null ) {
					basicSchemeTimeControl1.Schedule = value.Schedule;
				}
			}
		}
		/// <summary>
		/// The picker's Visible property is the flag. It starts false because the designer code
		/// hides it. Visible also reads false while any parent is hidden.
		/// </summary>
		public bool ShowTime {
			get {
				return this.basicSchemeTimeControl1.Visible;
			}
			set {
				this.basicSchemeTimeControl1.Visible = this.basicSchemeTimeControl1.Enabled = value;
				if ( value && this.Scheme != null ) {
					this.basicSchemeTimeControl1.Schedule = this.Scheme.Schedule;
				}
			}
		}
		#endregion

		#region Construction

		/// <summary>
		/// Titles are set after LocalizeControl, so each section's own title string replaces
		/// whatever localization put on those labels.
		/// </summary>
		public CustomDailySchemeControl() {
			this.InitializeComponent();
			LocalizedSettings.LocalizeControl( this, typeof( CustomDailySchemeControl ) );
			this.controlDaily.TitleLabel.Text				= CustomSchemeDailyControl.lsLblTitleText;
			this.controlWeekly.TitleLabel.Text				= CustomSchemeWeeklyControl.lsLblTitleText;
			this.controlMonthly.TitleLabel.Text				= CustomSchemeMonthlyControl.lsLblTitleText;
			this.controlQuarterly.TitleLabel.Text			= CustomSchemeQuarterlyControl.lsLblTitleText;
			this.controlYearly.TitleLabel.Text				= CustomSchemeYearlyControl.lsLblTitleText;
		}
		public CustomDailySchemeControl( CustomDailyScheme scheme ) : this() {
			this.Scheme = scheme;
		}

		#endregion


		#region Methods
		public override void LoadMe() {
			base.LoadMe();
		}
		public override void SaveMe() {
			base.SaveMe();
		}
		#endregion
		protected override void Dispose( bool disposing ) {
			if ( disposing && ( components != null ) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// All sections dock Top and are added bottom to top, so the last one added sits highest.
		/// This gives the picker at y 0, Daily at 28 and Yearly lowest. Daily starts unfolded at
		/// height 250, and the rest are folded to their 24-pixel title bars.
		/// </summary>
		private void InitializeComponent() {
			controlYearly = new CustomSchemeYearlyControl();
			controlQuarterly = new CustomSchemeQuarterlyControl();
			controlMonthly = new CustomSchemeMonthlyControl();
			controlWeekly = new CustomSchemeWeeklyControl();
			controlDaily = new CustomSchemeDailyControl();
			basicSchemeTimeControl1 = new BasicSchemeTimeControl();

			controlYearly.TitlePanel.SuspendLayout();
			controlYearly.SuspendLayout();
			controlQuarterly.TitlePanel.SuspendLayout();
			controlQuarterly.SuspendLayout();
			controlMonthly.TitlePanel.SuspendLayout();
			controlMonthly.SuspendLayout();
			controlWeekly.TitlePanel.SuspendLayout();
			controlWeekly.SuspendLayout();
			controlDaily.TitlePanel.SuspendLayout();
			controlDaily.SuspendLayout();
			this.SuspendLayout();
			// 
			// controlYearly
			// 
			this.controlYearly.ContentPanel.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 217 ) ) ) ), ( (int)( ( (byte)( 255 ) ) ) ) );
			this.controlYearly.ContentPanel.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.controlYearly.ContentPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Both;
			this.controlYearly.ContentPanel.CornerRadius = 5;
			this.controlYearly.ContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.controlYearly.ContentPanel.FillClientArea = false;
			this.controlYearly.ContentPanel.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlYearly.ContentPanel.GradientColor1 = System.Drawing.Color.Red;
			this.controlYearly.ContentPanel.GradientColor2 = System.Drawing.Color.Blue;
			this.controlYearly.ContentPanel.GradientFill = false;
			this.controlYearly.ContentPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.controlYearly.ContentPanel.Location = new System.Drawing.Point( 3, 24 );
			this.controlYearly.ContentPanel.Name = "Content";
			this.controlYearly.ContentPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
			this.controlYearly.ContentPanel.Size = new System.Drawing.Size( 534, 0 );
			this.controlYearly.ContentPanel.TabIndex = 1;
			this.controlYearly.Dock = System.Windows.Forms.DockStyle.Top;
			this.controlYearly.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlYearly.IsFolded = true;
			this.controlYearly.Location = new System.Drawing.Point( 0, 350 );
			this.controlYearly.Name = "controlYearly";
			this.controlYearly.Padding = new System.Windows.Forms.Padding( 3, 0, 3, 0 );
			this.controlYearly.ScrollLocked = false;
			this.controlYearly.Size = new System.Drawing.Size( 540, 24 );
			this.controlYearly.TabIndex = 4;
			// 
			// TitleLabel
			// 
			this.controlYearly.TitleLabel.AutoSize = true;
			this.controlYearly.TitleLabel.Location = new System.Drawing.Point( 25, 6 );
			this.controlYearly.TitleLabel.Name = "TitleLabel";
			this.controlYearly.TitleLabel.Size = new System.Drawing.Size( 79, 13 );
			this.controlYearly.TitleLabel.TabIndex = 2;
			this.controlYearly.TitleLabel.Text = "Yearly backups";
			// 
			// TitlePanel
			// 
			this.controlYearly.TitlePanel.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 217 ) ) ) ), ( (int)( ( (byte)( 255 ) ) ) ) );
			this.controlYearly.TitlePanel.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.controlYearly.TitlePanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Both;
			this.controlYearly.TitlePanel.CornerRadius = 5;
			this.controlYearly.TitlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.controlYearly.TitlePanel.FillClientArea = false;
			this.controlYearly.TitlePanel.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlYearly.TitlePanel.GradientColor1 = System.Drawing.Color.Red;
			this.controlYearly.TitlePanel.GradientColor2 = System.Drawing.Color.Blue;
			this.controlYearly.TitlePanel.GradientFill = false;
			this.controlYearly.TitlePanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.controlYearly.TitlePanel.Location = new System.Drawing.Point( 3, 0 );
			this.controlYearly.TitlePanel.Name = "TitlePanel";
			this.controlYearly.TitlePanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopRight | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
			this.controlYearly.TitlePanel.Size = new System.Drawing.Size( 534, 24 );
			this.controlYearly.TitlePanel.TabIndex = 4;
			// 
			// controlQuarterly
			// 
			this.controlQuarterly.ContentPanel.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 213 ) ) ) ), ( (int)( ( (byte)( 213 ) ) ) ), ( (int)( ( (byte)( 255 ) ) ) ) );
			this.controlQuarterly.ContentPanel.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.controlQuarterly.ContentPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Both;
			this.controlQuarterly.ContentPanel.CornerRadius = 5;
			this.controlQuarterly.ContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.controlQuarterly.ContentPanel.FillClientArea = false;
			this.controlQuarterly.ContentPanel.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlQuarterly.ContentPanel.GradientColor1 = System.Drawing.Color.Red;
			this.controlQuarterly.ContentPanel.GradientColor2 = System.Drawing.Color.Blue;
			this.controlQuarterly.ContentPanel.GradientFill = false;
			this.controlQuarterly.ContentPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.controlQuarterly.ContentPanel.Location = new System.Drawing.Point( 3, 24 );
			this.controlQuarterly.ContentPanel.Name = "Content";
			this.controlQuarterly.ContentPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
			this.controlQuarterly.ContentPanel.Size = new System.Drawing.Size( 534, 0 );
			this.controlQuarterly.ContentPanel.TabIndex = 1;
			this.controlQuarterly.Dock = System.Windows.Forms.DockStyle.Top;
			this.controlQuarterly.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlQuarterly.IsFolded = true;
			this.controlQuarterly.Location = new System.Drawing.Point( 0, 326 );
			this.controlQuarterly.Name = "controlQuarterly";
			this.controlQuarterly.Padding = new System.Windows.Forms.Padding( 3, 0, 3, 0 );
			this.controlQuarterly.Scheme = null;
			this.controlQuarterly.ScrollLocked = false;
			this.controlQuarterly.Size = new System.Drawing.Size( 540, 24 );
			this.controlQuarterly.TabIndex = 3;
			// 
			// TitleLabel
			// 
			this.controlQuarterly.TitleLabel.AutoSize = true;
			this.controlQuarterly.TitleLabel.Location = new System.Drawing.Point( 25, 6 );
			this.controlQuarterly.TitleLabel.Name = "TitleLabel";
			this.controlQuarterly.TitleLabel.Size = new System.Drawing.Size( 95, 13 );
			this.controlQuarterly.TitleLabel.TabIndex = 2;
			this.controlQuarterly.TitleLabel.Text = "Quarterly backups";
			// 
			// TitlePanel
			// 
			this.controlQuarterly.TitlePanel.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 213 ) ) ) ), ( (int)( ( (byte)( 213 ) ) ) ), ( (int)( ( (byte)( 255 ) ) ) ) );
			this.controlQuarterly.TitlePanel.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.controlQuarterly.TitlePanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Both;
			this.controlQuarterly.TitlePanel.CornerRadius = 5;
			this.controlQuarterly.TitlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.controlQuarterly.TitlePanel.FillClientArea = false;
			this.controlQuarterly.TitlePanel.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlQuarterly.TitlePanel.GradientColor1 = System.Drawing.Color.Red;
			this.controlQuarterly.TitlePanel.GradientColor2 = System.Drawing.Color.Blue;
			this.controlQuarterly.TitlePanel.GradientFill = false;
			this.controlQuarterly.TitlePanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.controlQuarterly.TitlePanel.Location = new System.Drawing.Point( 3, 0 );
			this.controlQuarterly.TitlePanel.Name = "TitlePanel";
			this.controlQuarterly.TitlePanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopRight | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
			this.controlQuarterly.TitlePanel.Size = new System.Drawing.Size( 534, 24 );
			this.controlQuarterly.TitlePanel.TabIndex = 4;
			// 
			// controlMonthly
			// 
			this.controlMonthly.ContentPanel.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 200 ) ) ) ), ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 200 ) ) ) ) );
			this.controlMonthly.ContentPanel.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.controlMonthly.ContentPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Both;
			this.controlMonthly.ContentPanel.CornerRadius = 5;
			this.controlMonthly.ContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.controlMonthly.ContentPanel.FillClientArea = false;
			this.controlMonthly.ContentPanel.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlMonthly.ContentPanel.GradientColor1 = System.Drawing.Color.Red;
			this.controlMonthly.ContentPanel.GradientColor2 = System.Drawing.Color.Blue;
			this.controlMonthly.ContentPanel.GradientFill = false;
			this.controlMonthly.ContentPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.controlMonthly.ContentPanel.Location = new System.Drawing.Point( 3, 24 );
			this.controlMonthly.ContentPanel.Name = "Content";
			this.controlMonthly.ContentPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
			this.controlMonthly.ContentPanel.Size = new System.Drawing.Size( 534, 0 );
			this.controlMonthly.ContentPanel.TabIndex = 1;
			this.controlMonthly.Dock = System.Windows.Forms.DockStyle.Top;
			this.controlMonthly.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlMonthly.IsFolded = true;
			this.controlMonthly.Location = new System.Drawing.Point( 0, 302 );
			this.controlMonthly.Name = "controlMonthly";
			this.controlMonthly.Padding = new System.Windows.Forms.Padding( 3, 0, 3, 0 );
			this.controlMonthly.Scheme = null;
			this.controlMonthly.ScrollLocked = false;
			this.controlMonthly.Size = new System.Drawing.Size( 540, 24 );
			this.controlMonthly.TabIndex = 2;
			// 
			// TitleLabel
			// 
			this.controlMonthly.TitleLabel.AutoSize = true;
			this.controlMonthly.TitleLabel.Location = new System.Drawing.Point( 25, 6 );
			this.controlMonthly.TitleLabel.Name = "TitleLabel";
			this.controlMonthly.TitleLabel.Size = new System.Drawing.Size( 87, 13 );
			this.controlMonthly.TitleLabel.TabIndex = 2;
			this.controlMonthly.TitleLabel.Text = "Monthly backups";
			// 
			// TitlePanel
			// 
			this.controlMonthly.TitlePanel.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 200 ) ) ) ), ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 200 ) ) ) ) );
			this.controlMonthly.TitlePanel.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.controlMonthly.TitlePanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Both;
			this.controlMonthly.TitlePanel.CornerRadius = 5;
			this.controlMonthly.TitlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.controlMonthly.TitlePanel.FillClientArea = false;
			this.controlMonthly.TitlePanel.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlMonthly.TitlePanel.GradientColor1 = System.Drawing.Color.Red;
			this.controlMonthly.TitlePanel.GradientColor2 = System.Drawing.Color.Blue;
			this.controlMonthly.TitlePanel.GradientFill = false;
			this.controlMonthly.TitlePanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.controlMonthly.TitlePanel.Location = new System.Drawing.Point( 3, 0 );
			this.controlMonthly.TitlePanel.Name = "TitlePanel";
			this.controlMonthly.TitlePanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopRight | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
			this.controlMonthly.TitlePanel.Size = new System.Drawing.Size( 534, 24 );
			this.controlMonthly.TitlePanel.TabIndex = 4;
			// 
			// controlWeekly
			// 
			this.controlWeekly.ContentPanel.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 224 ) ) ) ), ( (int)( ( (byte)( 192 ) ) ) ) );
			this.controlWeekly.ContentPanel.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.controlWeekly.ContentPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Both;
			this.controlWeekly.ContentPanel.CornerRadius = 5;
			this.controlWeekly.ContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.controlWeekly.ContentPanel.FillClientArea = false;
			this.controlWeekly.ContentPanel.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlWeekly.ContentPanel.GradientColor1 = System.Drawing.Color.Red;
			this.controlWeekly.ContentPanel.GradientColor2 = System.Drawing.Color.Blue;
			this.controlWeekly.ContentPanel.GradientFill = false;
			this.controlWeekly.ContentPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.controlWeekly.ContentPanel.Location = new System.Drawing.Point( 3, 24 );
			this.controlWeekly.ContentPanel.Name = "Content";
			this.controlWeekly.ContentPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
			this.controlWeekly.ContentPanel.Size = new System.Drawing.Size( 534, 0 );
			this.controlWeekly.ContentPanel.TabIndex = 1;
			this.controlWeekly.Dock = System.Windows.Forms.DockStyle.Top;
			this.controlWeekly.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlWeekly.IsFolded = true;
			this.controlWeekly.Location = new System.Drawing.Point( 0, 278 );
			this.controlWeekly.Name = "controlWeekly";
			this.controlWeekly.Padding = new System.Windows.Forms.Padding( 3, 0, 3, 0 );
			this.controlWeekly.Scheme = null;
			this.controlWeekly.ScrollLocked = false;
			this.controlWeekly.Size = new System.Drawing.Size( 540, 24 );
			this.controlWeekly.TabIndex = 1;
			// 
			// TitleLabel
			// 
			this.controlWeekly.TitleLabel.AutoSize = true;
			this.controlWeekly.TitleLabel.Location = new System.Drawing.Point( 25, 6 );
			this.controlWeekly.TitleLabel.Name = "TitleLabel";
			this.controlWeekly.TitleLabel.Size = new System.Drawing.Size( 84, 13 );
			this.controlWeekly.TitleLabel.TabIndex = 2;
			this.controlWeekly.TitleLabel.Text = "Weekly backups";
			// 
			// TitlePanel
			// 
			this.controlWeekly.TitlePanel.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 224 ) ) ) ), ( (int)( ( (byte)( 192 ) ) ) ) );
			this.controlWeekly.TitlePanel.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.controlWeekly.TitlePanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Both;
			this.controlWeekly.TitlePanel.CornerRadius = 5;
			this.controlWeekly.TitlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.controlWeekly.TitlePanel.FillClientArea = false;
			this.controlWeekly.TitlePanel.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlWeekly.TitlePanel.GradientColor1 = System.Drawing.Color.Red;
			this.controlWeekly.TitlePanel.GradientColor2 = System.Drawing.Color.Blue;
			this.controlWeekly.TitlePanel.GradientFill = false;
			this.controlWeekly.TitlePanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.controlWeekly.TitlePanel.Location = new System.Drawing.Point( 3, 0 );
			this.controlWeekly.TitlePanel.Name = "TitlePanel";
			this.controlWeekly.TitlePanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopRight | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
			this.controlWeekly.TitlePanel.Size = new System.Drawing.Size( 534, 24 );
			this.controlWeekly.TitlePanel.TabIndex = 4;
			// 
			// controlDaily
			// 
			this.controlDaily.ContentPanel.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 213 ) ) ) ) );
			this.controlDaily.ContentPanel.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.controlDaily.ContentPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Both;
			this.controlDaily.ContentPanel.CornerRadius = 5;
			this.controlDaily.ContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.controlDaily.ContentPanel.FillClientArea = false;
			this.controlDaily.ContentPanel.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlDaily.ContentPanel.GradientColor1 = System.Drawing.Color.Red;
			this.controlDaily.ContentPanel.GradientColor2 = System.Drawing.Color.Blue;
			this.controlDaily.ContentPanel.GradientFill = false;
			this.controlDaily.ContentPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.controlDaily.ContentPanel.Location = new System.Drawing.Point( 3, 24 );
			this.controlDaily.ContentPanel.Name = "Content";
			this.controlDaily.ContentPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
			this.controlDaily.ContentPanel.Size = new System.Drawing.Size( 534, 226 );
			this.controlDaily.ContentPanel.TabIndex = 1;
			this.controlDaily.Dock = System.Windows.Forms.DockStyle.Top;
			this.controlDaily.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlDaily.IsFolded = false;
			this.controlDaily.Location = new System.Drawing.Point( 0, 28 );
			this.controlDaily.Name = "controlDaily";
			this.controlDaily.Padding = new System.Windows.Forms.Padding( 3, 0, 3, 0 );
			this.controlDaily.Scheme = null;
			this.controlDaily.ScrollLocked = false;
			this.controlDaily.Size = new System.Drawing.Size( 540, 250 );
			this.controlDaily.TabIndex = 0;
			// 
			// TitleLabel
			// 
			this.controlDaily.TitleLabel.AutoSize = true;
			this.controlDaily.TitleLabel.Location = new System.Drawing.Point( 25, 6 );
			this.controlDaily.TitleLabel.Name = "TitleLabel";
			this.controlDaily.TitleLabel.Size = new System.Drawing.Size( 72, 13 );
			this.controlDaily.TitleLabel.TabIndex = 2;
			this.controlDaily.TitleLabel.Text = "Daily backups";
			// 
			// TitlePanel
			// 
			this.controlDaily.TitlePanel.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 213 ) ) ) ) );
			this.controlDaily.TitlePanel.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.controlDaily.TitlePanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Both;
			this.controlDaily.TitlePanel.CornerRadius = 5;
			this.controlDaily.TitlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.controlDaily.TitlePanel.FillClientArea = false;
			this.controlDaily.TitlePanel.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.controlDaily.TitlePanel.GradientColor1 = System.Drawing.Color.Red;
			this.controlDaily.TitlePanel.GradientColor2 = System.Drawing.Color.Blue;
			this.controlDaily.TitlePanel.GradientFill = false;
			this.controlDaily.TitlePanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.controlDaily.TitlePanel.Location = new System.Drawing.Point( 3, 0 );
			this.controlDaily.TitlePanel.Name = "TitlePanel";
			this.controlDaily.TitlePanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopRight;
			this.controlDaily.TitlePanel.Size = new System.Drawing.Size( 534, 24 );
			this.controlDaily.TitlePanel.TabIndex = 4;
			// 
			// basicSchemeTimeControl1
			// 
			this.basicSchemeTimeControl1.AutoSize = true;
			this.basicSchemeTimeControl1.BackColor = System.Drawing.Color.White;
			this.basicSchemeTimeControl1.Dock = System.Windows.Forms.DockStyle.Top;
			this.basicSchemeTimeControl1.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.basicSchemeTimeControl1.Location = new System.Drawing.Point( 0, 0 );
			this.basicSchemeTimeControl1.Name = "basicSchemeTimeControl1";
			this.basicSchemeTimeControl1.Padding = new System.Windows.Forms.Padding( 10, 0, 0, 0 );
			this.basicSchemeTimeControl1.Schedule = null;
			this.basicSchemeTimeControl1.ScrollLocked = false;
			this.basicSchemeTimeControl1.Size = new System.Drawing.Size( 540, 28 );
			this.basicSchemeTimeControl1.TabIndex = 5;
			this.basicSchemeTimeControl1.Time = System.TimeSpan.Parse( "22:00:00" );
			this.basicSchemeTimeControl1.Visible = false;
			this.basicSchemeTimeControl1.Enabled = false;
			// 
			// CustomDailySchemeControl
			// 
			this.AutoScroll = true;
			this.AutoSize = true;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add( this.controlYearly );
			this.Controls.Add( this.controlQuarterly );
			this.Controls.Add( this.controlMonthly );
			this.Controls.Add( this.controlWeekly );
			this.Controls.Add( this.controlDaily );
			this.Controls.Add( this.basicSchemeTimeControl1 );
			this.Name = "CustomDailySchemeControl";
			this.Size = new System.Drawing.Size( 540, 397 );
			this.controlYearly.TitlePanel.ResumeLayout( false );
			this.controlYearly.TitlePanel.PerformLayout();
			this.controlYearly.ResumeLayout( false );
			this.controlQuarterly.TitlePanel.ResumeLayout( false );
			this.controlQuarterly.TitlePanel.PerformLayout();
			this.controlQuarterly.ResumeLayout( false );
			this.controlMonthly.TitlePanel.ResumeLayout( false );
			this.controlMonthly.TitlePanel.PerformLayout();
			this.controlMonthly.ResumeLayout( false );
			this.controlWeekly.TitlePanel.ResumeLayout( false );
			this.controlWeekly.TitlePanel.PerformLayout();
			this.controlWeekly.ResumeLayout( false );
			this.controlDaily.TitlePanel.ResumeLayout( false );
			this.controlDaily.TitlePanel.PerformLayout();
			this.controlDaily.ResumeLayout( false );
			this.ResumeLayout( false );
			this.PerformLayout();
		}
	}
}
