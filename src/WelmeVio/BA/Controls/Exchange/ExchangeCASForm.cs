using System.Windows.Forms;

using WelmeVio.Globalization;

namespace WelmeVio.BA.Controls.Exchange
{
	/// <summary>
	/// Asks for the Client Access Server through which the mailboxes are reached; an empty name
	/// leaves the mailboxes to be reached through their own Exchange server.
	/// </summary>
	public class ExchangeCASForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
	{
		#region Localized Settings
		[TargetedLocalizedSetting( new string[] { "Title" } )]
		private static string lsTitle = "Exchange Client Access Server";
		[TargetedLocalizedSetting( new string[] { "labelServerName", "Text" } )]
		private static string lsLabelServerNameText = "Client Access &Server name (leave empty to connect to the mailbox server):";
		#endregion Localized Settings

		#region Construction
		static ExchangeCASForm( )
		{
			LocalizedSettings.Load( typeof( ExchangeCASForm ) );
		}//ExchangeCASForm static .ctor

		public ExchangeCASForm( string clientAccessServerName )
			: base( )
		{
			InitializeComponent( );
			LocalizedSettings.LocalizeControl( this, typeof( ExchangeCASForm ) );
			this.Text = WelmeVio.Software.Software.Instance.ProductName;
			this.textServerName.Text = clientAccessServerName ?? string.Empty;
		}//ExchangeCASForm .ctor
		#endregion Construction

		#region Properties
		/// <summary>
		/// The name as typed, without surrounding spaces; read it once the dialog returns OK.
		/// </summary>
		public string ClientAccessServerName
		{
			get { return this.textServerName.Text.Trim( ); }
		}
		#endregion Properties

		#region Windows Form Designer generated code
		private void InitializeComponent( )
		{
			this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel( );
			this.labelServerName = new System.Windows.Forms.Label( );
			this.textServerName = new System.Windows.Forms.TextBox( );
			this.tableLayoutMain.SuspendLayout( );
			this.SuspendLayout( );
			// 
			// tableLayoutMain
			// 
			this.tableLayoutMain.ColumnCount = 1;
			this.tableLayoutMain.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.tableLayoutMain.Controls.Add( this.labelServerName, 0, 0 );
			this.tableLayoutMain.Controls.Add( this.textServerName, 0, 1 );
			this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutMain.Name = "tableLayoutMain";
			this.tableLayoutMain.Padding = new System.Windows.Forms.Padding( 12 );
			this.tableLayoutMain.RowCount = 3;
			this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle( ) );
			this.tableLayoutMain.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.tableLayoutMain.TabIndex = 0;
			// 
			// labelServerName
			// 
			this.labelServerName.AutoSize = true;
			this.labelServerName.Name = "labelServerName";
			this.labelServerName.TabIndex = 0;
			this.labelServerName.Text = "Client Access &Server name (leave empty to connect to the mailbox server):";
			// 
			// textServerName
			// 
			this.textServerName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textServerName.Name = "textServerName";
			this.textServerName.TabIndex = 1;
			// 
			// ExchangeCASForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.ButtonOk | WelmeVio.Windows.Forms.Components.BannerFormType.ButtonCancel;
			this.ClientSize = new System.Drawing.Size( 375, 160 );
			this.Controls.Add( this.tableLayoutMain );
			this.Name = "ExchangeCASForm";
			this.ShowSmallTitlePanel = true;
			this.ShowSmallTitleSeparator = true;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Title = "Exchange Client Access Server";
			this.Controls.SetChildIndex( this.tableLayoutMain, 0 );
			this.tableLayoutMain.ResumeLayout( false );
			this.tableLayoutMain.PerformLayout( );
			this.ResumeLayout( false );
		}//InitializeComponent
		#endregion Windows Form Designer generated code

		#region Fields
		private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
		private System.Windows.Forms.Label labelServerName;
		private System.Windows.Forms.TextBox textServerName;
		#endregion Fields
	}//class ExchangeCASForm
}//end namespace
