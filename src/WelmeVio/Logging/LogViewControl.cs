/*
 * Shows the latest log entries in a read-only grid. They are fetched from the logging daemon proxy
 * when the control loads and on each tick of a timer, which is enabled with a 10 second interval.
 * RefreshGrid asks for up to MaxRows entries and records in ConnectionStatus whether the call
 * worked. On success BindGrid rebuilds a DataTable and shows it through a view sorted newest ID
 * first. A failed fetch leaves the previous rows on screen.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using WelmeVio.Daemons.StandardLogging;


namespace WelmeVio.Logging
{
	public class LogViewControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGrid dataGrid1;
        private System.Windows.Forms.Timer timer1;

        public LogViewControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.dataGrid1 = new System.Windows.Forms.DataGrid();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGrid1
            // 
            this.dataGrid1.DataMember = "";
            this.dataGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGrid1.Location = new System.Drawing.Point(0, 0);
            this.dataGrid1.Name = "dataGrid1";
            this.dataGrid1.ReadOnly = true;
            this.dataGrid1.Size = new System.Drawing.Size(240, 159);
            this.dataGrid1.TabIndex = 3;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 10000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // LogViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGrid1);
            this.Name = "LogViewControl";
            this.Size = new System.Drawing.Size(240, 159);
            this.Load += new System.EventHandler(this.LogViewControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

        #region public properties

        /// <summary>
        /// Only switches the timer, so turning it off stops periodic refreshes but not the one on
        /// Load.
        /// </summary>
        public bool AutoRefresh
        {
            get { return this.timer1.Enabled; }
            set { this.timer1.Enabled = value;}
        }

        /// <summary>
        /// Whole seconds stored as the timer's milliseconds: setting 5 gives an Interval of 5000.
        /// Reading uses integer division, so 2500 ms reads back as 2. Values are passed to the
        /// timer unchecked.
        /// </summary>
        public int RefreshTimeout
        {
            get { return this.timer1.Interval / 1000; }
            set { this.timer1.Interval = value * 1000; }
        }

        /// <summary>
        /// Private, starts true and is set nowhere in this class, so RefreshGrid always tries the
        /// proxy.
        /// </summary>
        private bool isOnline = true;
        public bool IsOnline
        {
            get { return this.isOnline; }
        }

        /// <summary>
        /// Passed as is to GetCurrentEntries; it defaults to 0, and what 0 means is up to the
        /// proxy.
        /// </summary>
        private int maxRows;
        public int MaxRows
        {
            get { return this.maxRows; }
            set { this.maxRows = value; }
        }

        /// <summary>
        /// Stays "Unknown" until the first refresh, then holds the outcome of the latest fetch
        /// attempt.
        /// </summary>
        string connectionStatus = "Unknown";
        public string ConnectionStatus
        {
            get { return this.connectionStatus;}
        }

        #endregion

        private void RefreshGrid()
        {
            try
            {
                // Reset in the finally block, so the wait cursor clears even if binding throws.
                this.UseWaitCursor = true;

                ILogEntry[] entries = null;

                if (this.IsOnline)
                {
                    try
                    {
                        entries = StandardLoggingDaemonProxy.GetInstance().GetCurrentEntries(this.MaxRows);

                        this.connectionStatus = "Connected";
                    }
                    catch
                    {
                        // Entries stay null here, so the grid is not rebound and keeps its old
                        // rows.
                        this.connectionStatus = "Disconnected";
                    }
                }

                if (entries != null)
                {
                    this.BindGrid(entries);
                }																				
            }
            finally
            {
                this.UseWaitCursor = false;
            }
            
        }

        private void BindGrid(ILogEntry [] entries)
        {
            DataTable tableEntries = new DataTable("entries");
            tableEntries.Columns.Add(new DataColumn("ID", typeof(int)));
            tableEntries.Columns.Add(new DataColumn("datetime", typeof(string)));
            tableEntries.Columns.Add(new DataColumn("level", typeof(string)));
            tableEntries.Columns.Add(new DataColumn("category", typeof(string)));
            tableEntries.Columns.Add(new DataColumn("title", typeof(string)));
            tableEntries.Columns.Add(new DataColumn("description", typeof(string)));
            tableEntries.Columns.Add(new DataColumn("errornumber", typeof(string)));
            tableEntries.Columns.Add(new DataColumn("IsException", typeof(bool)));
            tableEntries.Columns.Add(new DataColumn("ExceptionName", typeof(string)));
            tableEntries.Columns.Add(new DataColumn("ExceptionMessage", typeof(string)));
            
            // The foreach casts each ILogEntry to StandardLogEntry, so any other implementation
            // throws InvalidCastException here.
            foreach (StandardLogEntry entry in entries)
            {
                DataRow row = tableEntries.NewRow();

                // Cells are filled by position, so this order must match the column order added
                // above.
                int index = 0;
                row[index++] = entry.ID;
                // The sortable "s" format with T replaced by a space gives local time as
                // yyyy-MM-dd HH:mm:ss.
                row[index++] = entry.DateTime.ToLocalTime().ToString("s").Replace("T", " ");
                row[index++] = entry.Level;
                row[index++] = entry.EventCategory;
                row[index++] = entry.EventTitle;
                row[index++] = entry.EventDescription;
                row[index++] = entry.ErrorNumber;
                row[index++] = entry.IsException;
                row[index++] = entry.ExceptionName;
                row[index++] = entry.ExceptionMessage;

                tableEntries.Rows.Add(row);
            }

            DataView dv = new DataView(tableEntries);
            // Sorts the view, not the table, so the highest ID shows first whatever order the
            // proxy returned.
            dv.Sort = "ID desc";
            this.dataGrid1.DataSource = dv;
        }

        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so the UI waits while the proxy call runs.
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            this.RefreshGrid();
        }

        private void LogViewControl_Load(object sender, System.EventArgs e)
        {
            this.RefreshGrid();
        }


    }
}
