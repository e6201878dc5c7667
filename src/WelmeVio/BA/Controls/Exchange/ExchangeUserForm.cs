/*
 * Shows a login dialog in which the user picks the account for an Exchange connection: the current
 * Windows user, the stored Backup User Identity, or a typed remote user, domain and password. The
 * two-argument constructor sets the style, which hides one of the first two options, then stores
 * the incoming logon, fills the domain list and checks the option that matches. The radio buttons'
 * CheckedChanged handlers keep the credential fields enabled only for the remote option. On OK the
 * banner form's button event validates the fields and replaces Logon with a new object built from
 * the selection; a failed check keeps the dialog open.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using WelmeVio.UserId;
using System.Security.Principal;
using WelmeVio.Preferences;
using WelmeVio.Software;
using WelmeVio.Globalization;

namespace WelmeVio.BA.Controls.Exchange
{
	public class ExchangeUserForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm, LocalizedSettings.IDoPostLocalizeControlFixes
	{
		#region Localized Settings
		/// <summary>
		/// The verification attribute lists the placeholder that this text must contain;
		/// PostLocalizeControlFixes replaces it with the product name at run time.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification( new string[] { "[PRINEREX]" } )]
		[TargetedLocalizedSetting( new string[] { "labelWarning", "Text" } )]
		private static string lsLabelWarningText = "[PRINEREX] will not validate these credentials.";
		[TargetedLocalizedSetting( new string[] { "radioBUI", "Text" } )]
		private static string lsRadioBUIText = "&Use the Backup User Identity";
		[TargetedLocalizedSetting( new string[] { "Title" } )]
		private static string lsTitle = "Exchange login required";
		[TargetedLocalizedSetting( new string[] { "labelDomain", "Text" } )]
		private static string lsLabelDomainText = "&Domain";
		[TargetedLocalizedSetting( new string[] { "labelPasswordShouldNotExpire", "Text" } )]
		private static string lsLabelPasswordShouldNotExpireText = "This password should never expire.";
		[TargetedLocalizedSetting( new string[] { "labelPassword", "Text" } )]
		private static string lsLabelPasswordText = "&Password";
		[TargetedLocalizedSetting( new string[] { "labelUserName", "Text" } )]
		private static string lsLabelUserNameText = "User &Name";
		[TargetedLocalizedSetting( new string[] { "radioRemoteUser", "Text" } )]
		private static string lsRadioRemoteUserText = "Use the &Remote User";
		[TargetedLocalizedSetting( new string[] { "radioCurrentUser", "Text" } )]
		private static string lsRadioCurrentText = "&Use the Current User";
		/// <summary>
		/// Shown in labelBUI, and radioBUI is disabled, when the preferences hold no backup
		/// identity.
		/// </summary>
		[LocalizedSetting]
		private static string lsBUINotSpecified = "Not specified.";
		[LocalizedSetting]
		private static string lsNoUserName = "Please specify the user name.";
		[LocalizedSetting]
		private static string lsNoPassword = "Please specify the password.";
		[LocalizedSetting]
		private static string lsNoDomain = "Please specify the domain.";
		/// <summary>
		/// Shown by the current-user link, with the form's text (the product name) as the caption.
		/// </summary>
		[LocalizedSetting]
		private static string lsHowToChangeCurrentUser = "In order to change the current user you may need to restart this tool as a different user (e.g. using RunAs.exe).";
		#endregion Localized Settings

		#region Construction
		/// <summary>
		/// Runs once, before the first instance, so the static strings hold their loaded values
		/// before any constructor localizes controls from them.
		/// </summary>
		static ExchangeUserForm( )
		{
			LocalizedSettings.Load( typeof( ExchangeUserForm ) );
		}//ExchangeUserForm static .ctor

		/// <summary>
		/// Used alone, this leaves logon null, so UpdateUI and UpdateDataFromUI do nothing. It also
		/// never sets DialogStyle, so OnDialogStyleChanged does not run and every option stays
		/// visible.
		/// </summary>
		public ExchangeUserForm( )
			: base( )
		{
			InitializeComponent( );
			LocalizedSettings.LocalizeControl(this, typeof(ExchangeUserForm) );
			LocalizedSettings.LocalizeControl( this, typeof( ExchangeUserForm ) );

			this.OnButtonClicked += new ButtonClickedEventHandler( ExchangeConnectionDetails_OnButtonClicked );
			this.pictureWarning.BackgroundImage = WelmeVio.BA.Images.ResultImages.GetImage(WelmeVio.BA.Images.ResultImagesType.MajorWarning);

			BasicPreferences prefs = BasicPreferences.GetInstance( );

			bool isNoBUISpecified = prefs.IsNoBUISpecified;
			this.radioBUI.Enabled = !isNoBUISpecified;
			// The backup identity is shown as domain and name joined by a backslash, e.g. domain
			// CORP and name svc give CORP\svc.
			this.labelBUI.Text = isNoBUISpecified ? lsBUINotSpecified : string.Format( "{0}\\{1}", prefs.UserDomain, prefs.UserName );

			WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent( );
			// The link shows the account this process runs under, as DOMAIN\name from the Windows
			// identity.
			this.linkCurrentUser.Text = windowsIdentity.Name;
			this.Text = WelmeVio.Software.Software.Instance.ProductName;
		}//ExchangeUserForm .ctor	

		public ExchangeUserForm( LogonUPD logon, Style dialogStyle )
			: this( )
		{
			// DialogStyle is set before Logon so the visibility of the options is settled before
			// UpdateUI picks which one to check.
			this.DialogStyle = (uint)dialogStyle;
			this.Logon = logon;
			// Logon must already be assigned, because PrefillDomains reads Logon.Domain. UpdateUI
			// runs after it so that a stored remote-user domain replaces the prefilled one.
			PrefillDomains( );
			UpdateUI( );
		}//ExchangeUserForm .ctor

		#endregion Construction


		#region Constants and Enums
		/// <summary>
		/// Only the values 0 and 1 are defined. Remote and CASWithDefaultButton are aliases of
		/// those two, so a switch on the numeric value cannot tell an alias from its base name.
		/// </summary>
		public enum Style : uint
		{
			ShowCurrentUser_HideBUI = 0x0,
			ShowBUI_HideCurrentUser = 0x1,
			// A remote server's logon (restore): current user or another account.
			Remote = ShowCurrentUser_HideBUI,
			// The Client Access Server logon: opens on the Backup User Identity.
			CASWithDefaultButton = ShowBUI_HideCurrentUser
		}//Style
		#endregion //constants and enums

		#region Properties
		/// <summary>
		/// After OK passes validation, this returns a new object built from the dialog and not the
		/// one passed in. Until then it returns the original.
		/// </summary>
		public LogonUPD Logon
		{
			get { return this.logon; }
			protected set { logon = value; }
		}

		/// <summary>
		/// Stored as a raw uint, so values outside Style are accepted. Setting it updates option
		/// visibility at once but does not re-run UpdateUI, so the checked option is not re-chosen.
		/// </summary>
		public uint DialogStyle
		{
			get { return dialogStyle; }
			set
			{
				dialogStyle = value;
				OnDialogStyleChanged( );
			}
		}
		#endregion //properties



		#region Control Events
		/// <summary>
		/// CheckedChanged fires on the button being checked and on the one being unchecked, so
		/// switching options runs UpdateUIState twice. Focus moves to the user name only when this
		/// option becomes checked.
		/// </summary>
		private void radioRemoteUser_CheckedChanged( object sender, EventArgs e )
		{
			UpdateUIState( );
			if( radioRemoteUser.Checked )
				textUserName.Focus( );
		}//radioRemoteUser_CheckedChanged


		private void radioBUI_CheckedChanged( object sender, EventArgs e )
		{
			UpdateUIState( );
		}//radioBUI_CheckedChanged


		private void radioCurrentUser_CheckedChanged( object sender, EventArgs e )
		{
			UpdateUIState( );
		}//radioCurrentUser_CheckedChanged


		/// <summary>
		/// The account cannot be changed from here, so the link only explains how to run the tool
		/// as another user.
		/// </summary>
		private void linkCurrentUser_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			MessageBox.Show( lsHowToChangeCurrentUser, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information );
		}//linkCurrentUser_LinkClicked
		#endregion //control events



		#region Protected Methods
		/// <summary>
		/// components stays null unless designer code creates a container, so the null check
		/// matters.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose( );
			}
			base.Dispose( disposing );
		}//Dispose
		#endregion //protected methods


		#region Public Methods
		/// <summary>
		/// Declared by the LocalizedSettings.IDoPostLocalizeControlFixes interface that this form
		/// implements.
		/// </summary>
		public void PostLocalizeControlFixes( )
		{
			// Runs after localization, so the product name replaces the placeholder in whichever
			// translation was loaded.
			this.labelWarning.Text = lsLabelWarningText.Replace( "[PRINEREX]", WelmeVio.Software.Software.Instance.ProductName );
		}//PostLocalizeControlFixes
		#endregion //public methods


		#region LogonUserData initialization and validation
		/// <summary>
		/// Returns without touching any control when no logon was supplied. The style decides which
		/// of the current-user and backup-identity options starts checked, and a stored logon that
		/// uses neither overrides it with the remote-user option. The radio buttons share one
		/// container, so checking one unchecks the others.
		/// </summary>
		private void UpdateUI( )
		{
			if( this.logon == null )
				return;
			// Worked case: with style ShowCurrentUser_HideBUI and a stored logon whose
			// UseBackupUserIdentity is true, radioBUI is set false and radioCurrentUser true, so
			// the current user ends up selected. Only the remote-user case is taken from the
			// stored logon. With an undefined style such as 2 and a non-remote logon, no option is
			// checked.
			radioBUI.Checked = (uint)Style.ShowBUI_HideCurrentUser == this.DialogStyle;
			radioCurrentUser.Checked = (uint)Style.ShowCurrentUser_HideBUI == this.DialogStyle;
			// The remote option counts as chosen only when the stored logon uses neither the
			// current logon nor the backup identity. Only then are its user name, password and
			// domain copied into the fields.
			bool radioRemoteUserChecked = !logon.UseCurrentLogon && !logon.UseBackupUserIdentity;
			this.radioRemoteUser.Checked = radioRemoteUserChecked;
			if( radioRemoteUserChecked )
			{
				textUserName.Text = logon.Username;
				textPassword.Text = logon.Password;
				comboDomain.Text = logon.Domain;
			}
			// Called directly because setting Checked to the value it already has raises no
			// CheckedChanged event. Without this call, the fields' enabled state could stay at its
			// designer default.
			UpdateUIState( );
		}//UpdateUI


		/// <summary>
		/// The logon is replaced by a new object rather than edited in place. Fields of options
		/// that are not selected are dropped.
		/// </summary>
		private void UpdateDataFromUI( )
		{
			if( this.logon == null )
				return;
			if( radioRemoteUser.Checked )
			{
				string username = textUserName.Text.Trim( );
				// The password is trimmed, so leading or trailing spaces are never kept.
				// ValidateData applies the same trim, so a password made only of spaces is
				// rejected.
				string password = textPassword.Text.Trim( );
				string domain = comboDomain.Text.Trim( );
				// Only this branch carries typed credentials; the other branch builds the logon
				// from a single flag.
				this.logon = new LogonUPD( username, password, domain, false );
				return;
			}
			//else
			bool useBackupUserIdentity = radioBUI.Checked;
			// False here means the current user, because remote user was ruled out above.
			this.logon = new LogonUPD( useBackupUserIdentity );
		}//UpdateDataFromUI


		/// <summary>
		/// Only the remote-user option needs input. Fields are checked in order (user name,
		/// password, domain), and only the first empty one gets focus and a message.
		/// </summary>
		private bool ValidateData( )
		{
			// The current-user and backup-identity options need no input, so they always pass.
			if( radioRemoteUser.Checked )
			{
				// The check uses trimmed text, so " " counts as empty and is rejected.
				// UpdateDataFromUI applies the same trim.
				if( String.IsNullOrEmpty( textUserName.Text.Trim( ) ) )
				{
					textUserName.Focus( );
					MessageBox.Show( lsNoUserName, WelmeVio.Software.Software.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning );
					return false;
				}
				if( String.IsNullOrEmpty( textPassword.Text.Trim( ) ) )
				{
					textPassword.Focus( );
					MessageBox.Show( lsNoPassword, WelmeVio.Software.Software.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning );
					return false;
				}
				if( String.IsNullOrEmpty( comboDomain.Text.Trim( ) ) )
				{
					comboDomain.Focus( );
					MessageBox.Show( lsNoDomain, WelmeVio.Software.Software.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning );
					return false;
				}
			}//if logon remote user
			return true;
		}//ValidateData
		#endregion LogonUserData initialization and validation

		#region Control States and dialog style
		/// <summary>
		/// The typed-credential fields and the warning are active only while the remote-user option
		/// is checked. The other options' labels are dimmed while it is.
		/// </summary>
		private void UpdateUIState( )
		{
			// Called after each option change, and once from UpdateUI, to bring every dependent
			// control in line with the remote-user option.
			bool remoteUser = radioRemoteUser.Checked;

			this.linkCurrentUser.Enabled = !remoteUser;
			this.labelBUI.Enabled = !remoteUser;

			this.labelUserName.Enabled = remoteUser;
			this.textUserName.Enabled = remoteUser;
			this.labelPassword.Enabled = remoteUser;
			this.textPassword.Enabled = remoteUser;
			this.labelDomain.Enabled = remoteUser;
			this.comboDomain.Enabled = remoteUser;

			this.labelWarning.Visible = remoteUser;
			this.pictureWarning.Visible = remoteUser;

			this.labelPasswordShouldNotExpire.Visible = remoteUser;
		}//UpdateUIState


		private void PrefillDomains( )
		{
			// Worked case: user domain CORP, machine PC1 and stored domain OTHER give the items
			// CORP, PC1, OTHER. If the stored domain were PC1, the Contains check would skip it.
			// Either way, CORP ends up selected.
			comboDomain.Text = System.Environment.UserDomainName;
			comboDomain.Items.Add( System.Environment.UserDomainName );
			// On a machine outside a domain the user domain equals the machine name, so the name
			// is listed only once.
			if( System.Environment.UserDomainName != System.Environment.MachineName )
				comboDomain.Items.Add( System.Environment.MachineName );
			// A stored domain that differs from the user and machine domains is added as a choice.
			// Duplicates and empty values are skipped.
			if( Logon != null && !String.IsNullOrEmpty( Logon.Domain ) && !comboDomain.Items.Contains( Logon.Domain ) )
				comboDomain.Items.Add( Logon.Domain );
			// Index 0 is always the current user's domain, so this selection also resets the text
			// set two lines earlier.
			comboDomain.SelectedIndex = 0;
		}//PrefillDomains


		/// <summary>
		/// Any value other than the two defined styles shows both the current-user and the
		/// backup-identity options.
		/// </summary>
		private void OnDialogStyleChanged( )
		{
			// Both start as true, so only the two defined values hide anything.
			bool showCurrent = true;
			bool showBUI = true;
			switch( this.DialogStyle )
			{
				case (uint)Style.ShowCurrentUser_HideBUI:
					showBUI = false;
					break;
				case (uint)Style.ShowBUI_HideCurrentUser:
					showCurrent = false;
					break;
			}//switch

			radioCurrentUser.Visible = showCurrent;
			linkCurrentUser.Visible = showCurrent;
			radioBUI.Visible = showBUI;
			labelBUI.Visible = showBUI;
		}//OnDialogStyleChanged
		#endregion Control States


		#region ExchangeConnectionDetails_OnButtonClicked
		/// <summary>
		/// On OK, the input is validated before the logon is rebuilt. A failed check sets OkToClose
		/// to false, which keeps the dialog open and leaves the previous Logon unchanged. Other
		/// buttons close without reading the fields.
		/// </summary>
		private void ExchangeConnectionDetails_OnButtonClicked( object sender, ref WelmeVio.Windows.Forms.Components.BannerFormEventArgs e )
		{
			// Only OK is handled. OkToClose is passed by reference, so setting it to false here
			// stops the base form from closing.
			if( e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.ButtonOk )
			{
				// Validation runs before the rebuild, so Logon is never replaced with incomplete
				// remote credentials.
				if( ValidateData( ) )
				{
					UpdateDataFromUI( );
				}
				else
					e.OkToClose = false;
			}//Ok button clicked
		}//ExchangeConnectionDetails_OnButtonClicked

		#endregion ExchangeConnectionDetails_OnButtonClicked


		#region Windows Form Designer generated code
		/// <summary>
		/// Designer layout. All three radio buttons sit directly in tableLayoutMain, which makes
		/// them one exclusive group: current user in row 0 with its link in row 1, backup identity
		/// in row 2 with its label in row 3, and remote user in row 4. Below them are the
		/// credentials panel in row 5 and the warning panel in row 6. The CheckedChanged and
		/// LinkClicked handlers are attached here.
		/// </summary>
		private void InitializeComponent( )
		{
			this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel( );
			this.radioCurrentUser = new System.Windows.Forms.RadioButton( );
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel( );
			this.labelUserName = new System.Windows.Forms.Label( );
			this.textUserName = new System.Windows.Forms.TextBox( );
			this.labelPassword = new System.Windows.Forms.Label( );
			this.textPassword = new System.Windows.Forms.TextBox( );
			this.labelDomain = new System.Windows.Forms.Label( );
			this.labelPasswordShouldNotExpire = new System.Windows.Forms.Label( );
			this.comboDomain = new System.Windows.Forms.ComboBox( );
			this.labelBUI = new System.Windows.Forms.Label( );
			this.radioRemoteUser = new System.Windows.Forms.RadioButton( );
			this.linkCurrentUser = new System.Windows.Forms.LinkLabel( );
			this.radioBUI = new System.Windows.Forms.RadioButton( );
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel( );
			this.pictureWarning = new System.Windows.Forms.PictureBox( );
			this.labelWarning = new System.Windows.Forms.Label( );
			this.tableLayoutMain.SuspendLayout( );
			this.tableLayoutPanel1.SuspendLayout( );
			this.tableLayoutPanel2.SuspendLayout( );
			( (System.ComponentModel.ISupportInitialize)( this.pictureWarning ) ).BeginInit( );
			this.SuspendLayout( );
			// 
			// tableLayoutMain
			// 
			this.tableLayoutMain.ColumnCount = 2;
			this.tableLayoutMain.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Absolute, 15F ) );
			this.tableLayoutMain.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( ) );
			this.tableLayoutMain.Controls.Add( this.radioCurrentUser, 0, 0 );
			this.tableLayoutMain.Controls.Add( this.tableLayoutPanel1, 1, 5 );
			this.tableLayoutMain.Controls.Add( this.labelBUI, 1, 3 );
			this.tableLayoutMain.Controls.Add( this.radioRemoteUser, 0, 4 );
			this.tableLayoutMain.Controls.Add( this.linkCurrentUser, 1, 1 );
			this.tableLayoutMain.Controls.Add( this.radioBUI, 0, 2 );
			this.tableLayoutMain.Controls.Add( this.tableLayoutPanel2, 1, 6 );
			this.tableLayoutMain.Location = new System.Drawing.Point( 12, 40 );
			this.tableLayoutMain.Name = "tableLayoutMain";
			this.tableLayoutMain.RowCount = 7;
			this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
			this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutMain.Size = new System.Drawing.Size( 360, 211 );
			this.tableLayoutMain.TabIndex = 2008;
			// 
			// radioCurrentUser
			// 
			this.radioCurrentUser.AutoSize = true;
			this.tableLayoutMain.SetColumnSpan( this.radioCurrentUser, 2 );
			this.radioCurrentUser.Location = new System.Drawing.Point( 3, 3 );
			this.radioCurrentUser.Name = "radioCurrentUser";
			this.radioCurrentUser.Size = new System.Drawing.Size( 127, 17 );
			this.radioCurrentUser.TabIndex = 10;
			this.radioCurrentUser.TabStop = true;
			this.radioCurrentUser.Text = "&Use the Current User";
			this.radioCurrentUser.UseVisualStyleBackColor = true;
			this.radioCurrentUser.CheckedChanged += new System.EventHandler( this.radioCurrentUser_CheckedChanged );
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( ) );
			this.tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( ) );
			this.tableLayoutPanel1.Controls.Add( this.labelUserName, 0, 0 );
			this.tableLayoutPanel1.Controls.Add( this.textUserName, 1, 0 );
			this.tableLayoutPanel1.Controls.Add( this.labelPassword, 0, 1 );
			this.tableLayoutPanel1.Controls.Add( this.textPassword, 1, 1 );
			this.tableLayoutPanel1.Controls.Add( this.labelDomain, 0, 3 );
			this.tableLayoutPanel1.Controls.Add( this.labelPasswordShouldNotExpire, 1, 2 );
			this.tableLayoutPanel1.Controls.Add( this.comboDomain, 1, 3 );
			this.tableLayoutPanel1.Location = new System.Drawing.Point( 15, 130 );
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding( 0, 3, 3, 3 );
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
			this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
			this.tableLayoutPanel1.Size = new System.Drawing.Size( 248, 99 );
			this.tableLayoutPanel1.TabIndex = 201;
			// 
			// labelUserName
			// 
			this.labelUserName.AutoSize = true;
			this.labelUserName.Location = new System.Drawing.Point( 3, 6 );
			this.labelUserName.Margin = new System.Windows.Forms.Padding( 3, 6, 3, 0 );
			this.labelUserName.Name = "labelUserName";
			this.labelUserName.Size = new System.Drawing.Size( 59, 13 );
			this.labelUserName.TabIndex = 10;
			this.labelUserName.Text = "User &Name";
			// 
			// textUserName
			// 
			this.textUserName.Location = new System.Drawing.Point( 68, 3 );
			this.textUserName.Name = "textUserName";
			this.textUserName.Size = new System.Drawing.Size( 177, 21 );
			this.textUserName.TabIndex = 11;
			// 
			// labelPassword
			// 
			this.labelPassword.AutoSize = true;
			this.labelPassword.Location = new System.Drawing.Point( 3, 33 );
			this.labelPassword.Margin = new System.Windows.Forms.Padding( 3, 6, 3, 0 );
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size( 53, 13 );
			this.labelPassword.TabIndex = 20;
			this.labelPassword.Text = "&Password";
			// 
			// textPassword
			// 
			this.textPassword.Font = new System.Drawing.Font( "Wingdings", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 2 ) ) );
			this.textPassword.Location = new System.Drawing.Point( 68, 30 );
			this.textPassword.Name = "textPassword";
			this.textPassword.PasswordChar = 'l';
			this.textPassword.Size = new System.Drawing.Size( 177, 20 );
			this.textPassword.TabIndex = 21;
			// 
			// labelDomain
			// 
			this.labelDomain.AutoSize = true;
			this.labelDomain.Location = new System.Drawing.Point( 3, 78 );
			this.labelDomain.Margin = new System.Windows.Forms.Padding( 3, 6, 3, 0 );
			this.labelDomain.Name = "labelDomain";
			this.labelDomain.Size = new System.Drawing.Size( 42, 13 );
			this.labelDomain.TabIndex = 40;
			this.labelDomain.Text = "&Domain";
			// 
			// labelPasswordShouldNotExpire
			// 
			this.labelPasswordShouldNotExpire.AutoSize = true;
			this.labelPasswordShouldNotExpire.ForeColor = System.Drawing.SystemColors.GrayText;
			this.labelPasswordShouldNotExpire.Location = new System.Drawing.Point( 68, 53 );
			this.labelPasswordShouldNotExpire.Margin = new System.Windows.Forms.Padding( 3, 0, 3, 6 );
			this.labelPasswordShouldNotExpire.Name = "labelPasswordShouldNotExpire";
			this.labelPasswordShouldNotExpire.Size = new System.Drawing.Size( 177, 13 );
			this.labelPasswordShouldNotExpire.TabIndex = 30;
			this.labelPasswordShouldNotExpire.Text = "This password should never expire.";
			// 
			// comboDomain
			// 
			this.comboDomain.FormattingEnabled = true;
			this.comboDomain.Location = new System.Drawing.Point( 68, 75 );
			this.comboDomain.Name = "comboDomain";
			this.comboDomain.Size = new System.Drawing.Size( 177, 21 );
			this.comboDomain.TabIndex = 41;
			// 
			// labelBUI
			// 
			this.labelBUI.AutoSize = true;
			this.labelBUI.Location = new System.Drawing.Point( 18, 81 );
			this.labelBUI.Margin = new System.Windows.Forms.Padding( 3, 6, 3, 10 );
			this.labelBUI.Name = "labelBUI";
			this.labelBUI.Size = new System.Drawing.Size( 0, 13 );
			this.labelBUI.TabIndex = 101;
			// 
			// radioRemoteUser
			// 
			this.radioRemoteUser.AutoSize = true;
			this.tableLayoutMain.SetColumnSpan( this.radioRemoteUser, 2 );
			this.radioRemoteUser.Location = new System.Drawing.Point( 3, 107 );
			this.radioRemoteUser.Name = "radioRemoteUser";
			this.radioRemoteUser.Size = new System.Drawing.Size( 127, 17 );
			this.radioRemoteUser.TabIndex = 200;
			this.radioRemoteUser.TabStop = true;
			this.radioRemoteUser.Text = "Use the &Remote User";
			this.radioRemoteUser.UseVisualStyleBackColor = true;
			this.radioRemoteUser.CheckedChanged += new System.EventHandler( this.radioRemoteUser_CheckedChanged );
			// 
			// linkCurrentUser
			// 
			this.linkCurrentUser.AutoSize = true;
			this.linkCurrentUser.Location = new System.Drawing.Point( 18, 29 );
			this.linkCurrentUser.Margin = new System.Windows.Forms.Padding( 3, 6, 3, 10 );
			this.linkCurrentUser.Name = "linkCurrentUser";
			this.linkCurrentUser.Size = new System.Drawing.Size( 0, 13 );
			this.linkCurrentUser.TabIndex = 1;
			this.linkCurrentUser.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.linkCurrentUser_LinkClicked );
			// 
			// radioBUI
			// 
			this.radioBUI.AutoSize = true;
			this.tableLayoutMain.SetColumnSpan( this.radioBUI, 2 );
			this.radioBUI.Location = new System.Drawing.Point( 3, 55 );
			this.radioBUI.Name = "radioBUI";
			this.radioBUI.Size = new System.Drawing.Size( 213, 17 );
			this.radioBUI.TabIndex = 100;
			this.radioBUI.TabStop = true;
			this.radioBUI.Text = "&Use the Backup User Identity";
			this.radioBUI.UseVisualStyleBackColor = true;
			this.radioBUI.CheckedChanged += new System.EventHandler( this.radioBUI_CheckedChanged );
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.AutoSize = true;
			this.tableLayoutPanel2.ColumnCount = 2;
			this.tableLayoutPanel2.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( ) );
			this.tableLayoutPanel2.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( ) );
			this.tableLayoutPanel2.Controls.Add( this.pictureWarning, 0, 0 );
			this.tableLayoutPanel2.Controls.Add( this.labelWarning, 1, 0 );
			this.tableLayoutPanel2.Location = new System.Drawing.Point( 19, 232 );
			this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding( 4, 0, 0, 0 );
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 18F ) );
			this.tableLayoutPanel2.Size = new System.Drawing.Size( 273, 18 );
			this.tableLayoutPanel2.TabIndex = 2009;
			// 
			// pictureWarning
			// 
			this.pictureWarning.Location = new System.Drawing.Point( 0, 0 );
			this.pictureWarning.Margin = new System.Windows.Forms.Padding( 0 );
			this.pictureWarning.Name = "pictureWarning";
			this.pictureWarning.Size = new System.Drawing.Size( 18, 18 );
			this.pictureWarning.TabIndex = 2010;
			this.pictureWarning.TabStop = false;
			// 
			// labelWarning
			// 
			this.labelWarning.AutoSize = true;
			this.labelWarning.ForeColor = System.Drawing.SystemColors.GrayText;
			this.labelWarning.Location = new System.Drawing.Point( 18, 1 );
			this.labelWarning.Margin = new System.Windows.Forms.Padding( 0, 1, 0, 0 );
			this.labelWarning.Name = "labelWarning";
			this.labelWarning.Size = new System.Drawing.Size( 255, 13 );
			this.labelWarning.TabIndex = 2010;
			this.labelWarning.Text = "[PRINEREX] will not validate these credentials.";
			// 
			// ExchangeUserForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.ButtonOk | WelmeVio.Windows.Forms.Components.BannerFormType.ButtonCancel;
			this.ClientSize = new System.Drawing.Size( 375, 289 );
			this.Controls.Add( this.tableLayoutMain );
			this.Name = "ExchangeUserForm";
			this.ShowSmallTitlePanel = true;
			this.ShowSmallTitleSeparator = true;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "";
			this.Title = "Exchange login required";
			this.Controls.SetChildIndex( this.tableLayoutMain, 0 );
			this.tableLayoutMain.ResumeLayout( false );
			this.tableLayoutMain.PerformLayout( );
			this.tableLayoutPanel1.ResumeLayout( false );
			this.tableLayoutPanel1.PerformLayout( );
			this.tableLayoutPanel2.ResumeLayout( false );
			this.tableLayoutPanel2.PerformLayout( );
			( (System.ComponentModel.ISupportInitialize)( this.pictureWarning ) ).EndInit( );
			this.ResumeLayout( false );
		}//InitializeComponent
		#endregion Windows Form Designer generated code


		#region Fields
		/// <summary>
		/// Defaults to 0, the same value as ShowCurrentUser_HideBUI, until the property setter
		/// runs.
		/// </summary>
		private uint dialogStyle;
		/// <summary>
		/// Replaced by a new object rather than edited in place, so a caller holding the earlier
		/// reference does not see the change.
		/// </summary>
		private LogonUPD logon;

		private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
		private System.Windows.Forms.RadioButton radioCurrentUser;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Label labelUserName;
		private System.Windows.Forms.TextBox textUserName;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textPassword;
		private System.Windows.Forms.Label labelDomain;
		private System.Windows.Forms.Label labelPasswordShouldNotExpire;
		private System.Windows.Forms.ComboBox comboDomain;
		private System.Windows.Forms.Label labelBUI;
		private System.Windows.Forms.RadioButton radioRemoteUser;
		private System.Windows.Forms.LinkLabel linkCurrentUser;
		private System.Windows.Forms.RadioButton radioBUI;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.PictureBox pictureWarning;
		private System.Windows.Forms.Label labelWarning;
		/// <summary>
		/// Disposed in Dispose when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#endregion Fields

	}//class ExchangeUserForm
}//end namespace
