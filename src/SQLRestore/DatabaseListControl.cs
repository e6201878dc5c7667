namespace SQLRestore
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Threading;
	using WelmeVio.Settings;
	using WelmeVio.DB;
	using WelmeVio.Windows.Forms.Components;

	/// <summary>
	/// Lists the databases on a SQL server.
	/// </summary>
	public class DatabaseListControl : FlowSettingContainer
	{
		/// <summary>
		/// Timeout passed to each GetDatabases call, loaded from static settings in the static
		/// constructor.
		/// </summary>
		[StaticSetting()]
		private static int SqlTimeout = 30;

		private ISqlServer sqlServer;
		private System.ComponentModel.IContainer components;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ISqlServer SqlServer
		{
			get { return sqlServer; }
			set 
			{
				sqlServer = value;
				// Setting the server reloads the list at once, which blocks the UI thread while
				// the retries run.
				PopulateList();
			}
		}


		static DatabaseListControl()
		{
			StaticSettings.Load(typeof(DatabaseListControl));
		}

		public DatabaseListControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public void PopulateList()
		{
			// clear the list
			Clear();

			Add(new System.Windows.Forms.Label() { Text = "  Loading...", AutoSize = true });
			// Lets the placeholder paint before the blocking database query starts.
			System.Windows.Forms.Application.DoEvents();

			int x;
			string[] databases = new string[]{};

			// Up to 5 attempts with a 5 second pause between them, and no pause after the last: at
			// worst 4 × 5 s of sleep plus 5 timeouts.
			for(x = 5; x != 0; x -- )
			{	
				databases = sqlServer.GetDatabases(SqlTimeout);
				// An empty result is treated as the server not yet responding; after the fifth
				// empty result the list is shown empty.
				if(databases.Length > 0 || x == 1)
				{
					break;
				}
				Thread.Sleep(5000);
			}

			DatabaseListItemControl[] dblItems = new DatabaseListItemControl[databases.Length];

			for(x = 0; x < dblItems.Length; x ++)
			{
				dblItems[x] = new DatabaseListItemControl(new SqlDatabase(sqlServer, databases[x]));
			}

			Clear();
			
			Add(dblItems);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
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
			this.SuspendLayout();
			// 
			// DatabaseListControl
			// 
			this.AlternateBackColorActive = true;
			this.AutoScroll = true;
			this.Name = "DatabaseListControl";
			this.Size = new System.Drawing.Size(248, 150);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
