/*
 * Shows the entries of an ILogbook in a grid and lets the user narrow them by object access type.
 * On load and on each Refresh click, RefreshData asks the logbook for recent entries, passing
 * MaxRows. DataTableFromEntries flattens those entries into a DataTable whose columns follow the
 * LogbookEntry header, and the table goes into m_View, sorted by Entry descending. OnFilter then
 * turns the All/Select radio buttons and the check boxes into m_View.RowFilter, and the grid shows
 * the result through its binding to m_View. Clear asks for confirmation, empties the logbook and
 * reloads; control texts come from the static localized strings applied in the constructor.
 */
namespace WelmeVio.Logging.ContextLogger {
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Data;
	using WelmeVio.Globalization;

	/// <summary>
	/// Summary description for LogbookViewer.
	/// </summary>
	[IgnoreLocalizedSettings]
	public class LogbookViewer : System.Windows.Forms.UserControl {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Source of the entries. RefreshData and OnClear check it for null, so while it is unset,
		/// Refresh and Clear do nothing.
		/// </summary>
		private ILogbook m_Logbook;
		/// <summary>
		/// Shared by the grid, which shows it, and by OnFilter, which rewrites its RowFilter.
		/// RefreshData swaps in a new table on each reload that returns rows.
		/// </summary>
		private DataView m_View;
		private System.Windows.Forms.Panel panel1;
		private WelmeVio.Windows.Forms.Components.CortexButton m_ClearButton;
		private WelmeVio.Windows.Forms.Components.CortexButton m_ReloadButton;
		private System.Windows.Forms.GroupBox m_FilterGroup;
		private System.Windows.Forms.CheckBox errorsCheckBox;
		private System.Windows.Forms.CheckBox eventsCheckBox;
		private System.Windows.Forms.CheckBox delegateRemovesCheckBox;
		private System.Windows.Forms.CheckBox delegateAddsCheckBox;
		private System.Windows.Forms.CheckBox fieldSetsCheckBox;
		private System.Windows.Forms.CheckBox fieldGetsCheckBox;
		private System.Windows.Forms.CheckBox propertySetsCheckBox;
		private System.Windows.Forms.CheckBox propertyGetsCheckBox;
		private System.Windows.Forms.CheckBox exceptionsCheckBox;
		private System.Windows.Forms.CheckBox methodCallsCheckBox;
		private System.Windows.Forms.RadioButton selectCheckBox;
		private System.Windows.Forms.CheckBox constructorsCheckBox;
		private System.Windows.Forms.RadioButton m_AllRadioButton;    
		private System.Windows.Forms.DataGridView m_EntriesGrid;
		
		private int maxRows;

        /// <summary>
        /// Setting this does not reload anything. The new logbook is read on the next RefreshData,
        /// which Load, the Refresh button or a caller triggers.
        /// </summary>
        public ILogbook Logbook {
            get { return m_Logbook; }
            set { m_Logbook = value; }
        }

        /// <summary>
        /// Read on every RefreshData and passed unchanged to GetRecentEntries. It stays 0 until a
        /// caller sets it, and the logbook decides what 0 means.
        /// </summary>
        public int MaxRows {
            get { return maxRows; }
            set { maxRows = value; }
        }

		/// <summary>
		/// Each attribute names a field of this class and one of its properties, so renaming a
		/// control field means updating its attribute too.
		/// </summary>
		[TargetedLocalizedSetting("m_View", "RowFilter")]
		protected static string lsM_ViewRowFilter = "ExceptionName <> \'\'";
		[TargetedLocalizedSetting("m_FilterGroup", "Text")]
		protected static string lsM_FilterGroupText = "View Filter:";
		[TargetedLocalizedSetting("errorsCheckBox", "Text")]
		protected static string lsErrorsCheckBoxText = "Errors";
		[TargetedLocalizedSetting("eventsCheckBox", "Text")]
		protected static string lsEventsCheckBoxText = "Events";
		[TargetedLocalizedSetting("delegateRemovesCheckBox", "Text")]
		protected static string lsDelegateRemovesCheckBoxText = "Delegate Removes";
		[TargetedLocalizedSetting("delegateAddsCheckBox", "Text")]
		protected static string lsDelegateAddsCheckBoxText = "Delegate Adds";
		[TargetedLocalizedSetting("fieldSetsCheckBox", "Text")]
		protected static string lsFieldSetsCheckBoxText = "Field Sets";
		[TargetedLocalizedSetting("fieldGetsCheckBox", "Text")]
		protected static string lsFieldGetsCheckBoxText = "Field Gets";
		[TargetedLocalizedSetting("propertySetsCheckBox", "Text")]
		protected static string lsPropertySetsCheckBoxText = "Property Sets";
		[TargetedLocalizedSetting("propertyGetsCheckBox", "Text")]
		protected static string lsPropertyGetsCheckBoxText = "Property Gets";
		[TargetedLocalizedSetting("exceptionsCheckBox", "Text")]
		protected static string lsExceptionsCheckBoxText = "Exceptions";
		[TargetedLocalizedSetting("methodCallsCheckBox", "Text")]
		protected static string lsMethodCallsCheckBoxText = "Method Calls";
		[TargetedLocalizedSetting("selectCheckBox", "Text")]
		protected static string lsSelectCheckBoxText = "Select";
		[TargetedLocalizedSetting("constructorsCheckBox", "Text")]
		protected static string lsConstructorsCheckBoxText = "Constructors";
		[TargetedLocalizedSetting("m_AllRadioButton", "Text")]
		protected static string lsM_AllRadioButtonText = "All";
		[TargetedLocalizedSetting("m_ClearButton", "Text")]
		protected static string lsM_ClearButtonText = "Clear";
		[TargetedLocalizedSetting("m_ReloadButton", "Text")]
		protected static string lsM_ReloadButtonText = "Refresh";

		
		
		public LogbookViewer() {
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			// Runs after InitializeComponent so the controls named by the TargetedLocalizedSetting
			// attributes already exist.
			LocalizedSettings.LocalizeControl(this, typeof(LogbookViewer));

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.m_View = new System.Data.DataView();
			this.m_EntriesGrid = new System.Windows.Forms.DataGridView();
			this.panel1 = new System.Windows.Forms.Panel();
			this.m_FilterGroup = new System.Windows.Forms.GroupBox();
			this.errorsCheckBox = new System.Windows.Forms.CheckBox();
			this.eventsCheckBox = new System.Windows.Forms.CheckBox();
			this.delegateRemovesCheckBox = new System.Windows.Forms.CheckBox();
			this.delegateAddsCheckBox = new System.Windows.Forms.CheckBox();
			this.fieldSetsCheckBox = new System.Windows.Forms.CheckBox();
			this.fieldGetsCheckBox = new System.Windows.Forms.CheckBox();
			this.propertySetsCheckBox = new System.Windows.Forms.CheckBox();
			this.propertyGetsCheckBox = new System.Windows.Forms.CheckBox();
			this.exceptionsCheckBox = new System.Windows.Forms.CheckBox();
			this.methodCallsCheckBox = new System.Windows.Forms.CheckBox();
			this.selectCheckBox = new System.Windows.Forms.RadioButton();
			this.constructorsCheckBox = new System.Windows.Forms.CheckBox();
			this.m_AllRadioButton = new System.Windows.Forms.RadioButton();
			this.m_ClearButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.m_ReloadButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			((System.ComponentModel.ISupportInitialize)(this.m_View)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_EntriesGrid)).BeginInit();
			this.panel1.SuspendLayout();
			this.m_FilterGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_View
			// 
			this.m_View.RowFilter = "ExceptionName <> \'\'";
			// 
			// m_EntriesGrid
			// 
			this.m_EntriesGrid.AutoGenerateColumns = false;
			this.m_EntriesGrid.DataSource = this.m_View;
			this.m_EntriesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_EntriesGrid.Location = new System.Drawing.Point(0, 0);
			this.m_EntriesGrid.Name = "m_EntriesGrid";
			this.m_EntriesGrid.Size = new System.Drawing.Size(597, 409);
			this.m_EntriesGrid.TabIndex = 4;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.m_FilterGroup);
			this.panel1.Controls.Add(this.m_ClearButton);
			this.panel1.Controls.Add(this.m_ReloadButton);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 277);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(597, 132);
			this.panel1.TabIndex = 5;
			// 
			// m_FilterGroup
			// 
			this.m_FilterGroup.Controls.Add(this.errorsCheckBox);
			this.m_FilterGroup.Controls.Add(this.eventsCheckBox);
			this.m_FilterGroup.Controls.Add(this.delegateRemovesCheckBox);
			this.m_FilterGroup.Controls.Add(this.delegateAddsCheckBox);
			this.m_FilterGroup.Controls.Add(this.fieldSetsCheckBox);
			this.m_FilterGroup.Controls.Add(this.fieldGetsCheckBox);
			this.m_FilterGroup.Controls.Add(this.propertySetsCheckBox);
			this.m_FilterGroup.Controls.Add(this.propertyGetsCheckBox);
			this.m_FilterGroup.Controls.Add(this.exceptionsCheckBox);
			this.m_FilterGroup.Controls.Add(this.methodCallsCheckBox);
			this.m_FilterGroup.Controls.Add(this.selectCheckBox);
			this.m_FilterGroup.Controls.Add(this.constructorsCheckBox);
			this.m_FilterGroup.Controls.Add(this.m_AllRadioButton);
			this.m_FilterGroup.Location = new System.Drawing.Point(3, 2);
			this.m_FilterGroup.Name = "m_FilterGroup";
			this.m_FilterGroup.Size = new System.Drawing.Size(373, 126);
			this.m_FilterGroup.TabIndex = 6;
			this.m_FilterGroup.TabStop = false;
			this.m_FilterGroup.Text = "View Filter:";
			// 
			// errorsCheckBox
			// 
			this.errorsCheckBox.Location = new System.Drawing.Point(244, 29);
			this.errorsCheckBox.Name = "errorsCheckBox";
			this.errorsCheckBox.Size = new System.Drawing.Size(53, 17);
			this.errorsCheckBox.TabIndex = 14;
			this.errorsCheckBox.Text = "Errors";
			this.errorsCheckBox.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// eventsCheckBox
			// 
			this.eventsCheckBox.Location = new System.Drawing.Point(149, 29);
			this.eventsCheckBox.Name = "eventsCheckBox";
			this.eventsCheckBox.Size = new System.Drawing.Size(59, 17);
			this.eventsCheckBox.TabIndex = 13;
			this.eventsCheckBox.Text = "Events";
			this.eventsCheckBox.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// delegateRemovesCheckBox
			// 
			this.delegateRemovesCheckBox.Location = new System.Drawing.Point(244, 100);
			this.delegateRemovesCheckBox.Name = "delegateRemovesCheckBox";
			this.delegateRemovesCheckBox.Size = new System.Drawing.Size(117, 17);
			this.delegateRemovesCheckBox.TabIndex = 12;
			this.delegateRemovesCheckBox.Text = "Delegate Removes";
			this.delegateRemovesCheckBox.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// delegateAddsCheckBox
			// 
			this.delegateAddsCheckBox.Location = new System.Drawing.Point(244, 77);
			this.delegateAddsCheckBox.Name = "delegateAddsCheckBox";
			this.delegateAddsCheckBox.Size = new System.Drawing.Size(96, 17);
			this.delegateAddsCheckBox.TabIndex = 11;
			this.delegateAddsCheckBox.Text = "Delegate Adds";
			this.delegateAddsCheckBox.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// fieldSetsCheckBox
			// 
			this.fieldSetsCheckBox.Location = new System.Drawing.Point(62, 100);
			this.fieldSetsCheckBox.Name = "fieldSetsCheckBox";
			this.fieldSetsCheckBox.Size = new System.Drawing.Size(72, 17);
			this.fieldSetsCheckBox.TabIndex = 10;
			this.fieldSetsCheckBox.Text = "Field Sets";
			this.fieldSetsCheckBox.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// fieldGetsCheckBox
			// 
			this.fieldGetsCheckBox.Location = new System.Drawing.Point(62, 77);
			this.fieldGetsCheckBox.Name = "fieldGetsCheckBox";
			this.fieldGetsCheckBox.Size = new System.Drawing.Size(73, 17);
			this.fieldGetsCheckBox.TabIndex = 9;
			this.fieldGetsCheckBox.Text = "Field Gets";
			this.fieldGetsCheckBox.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// propertySetsCheckBox
			// 
			this.propertySetsCheckBox.Location = new System.Drawing.Point(149, 100);
			this.propertySetsCheckBox.Name = "propertySetsCheckBox";
			this.propertySetsCheckBox.Size = new System.Drawing.Size(89, 17);
			this.propertySetsCheckBox.TabIndex = 8;
			this.propertySetsCheckBox.Text = "Property Sets";
			this.propertySetsCheckBox.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// propertyGetsCheckBox
			// 
			this.propertyGetsCheckBox.Location = new System.Drawing.Point(149, 77);
			this.propertyGetsCheckBox.Name = "propertyGetsCheckBox";
			this.propertyGetsCheckBox.Size = new System.Drawing.Size(90, 17);
			this.propertyGetsCheckBox.TabIndex = 7;
			this.propertyGetsCheckBox.Text = "Property Gets";
			this.propertyGetsCheckBox.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// exceptionsCheckBox
			// 
			this.exceptionsCheckBox.Location = new System.Drawing.Point(244, 54);
			this.exceptionsCheckBox.Name = "exceptionsCheckBox";
			this.exceptionsCheckBox.Size = new System.Drawing.Size(78, 17);
			this.exceptionsCheckBox.TabIndex = 6;
			this.exceptionsCheckBox.Text = "Exceptions";
			this.exceptionsCheckBox.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// methodCallsCheckBox
			// 
			this.methodCallsCheckBox.Location = new System.Drawing.Point(149, 54);
			this.methodCallsCheckBox.Name = "methodCallsCheckBox";
			this.methodCallsCheckBox.Size = new System.Drawing.Size(87, 17);
			this.methodCallsCheckBox.TabIndex = 5;
			this.methodCallsCheckBox.Text = "Method Calls";
			this.methodCallsCheckBox.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// selectCheckBox
			// 
			this.selectCheckBox.Location = new System.Drawing.Point(62, 24);
			this.selectCheckBox.Name = "selectCheckBox";
			this.selectCheckBox.Size = new System.Drawing.Size(80, 24);
			this.selectCheckBox.TabIndex = 4;
			this.selectCheckBox.Text = "Select";
			this.selectCheckBox.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// constructorsCheckBox
			// 
			this.constructorsCheckBox.Location = new System.Drawing.Point(62, 54);
			this.constructorsCheckBox.Name = "constructorsCheckBox";
			this.constructorsCheckBox.Size = new System.Drawing.Size(85, 17);
			this.constructorsCheckBox.TabIndex = 3;
			this.constructorsCheckBox.Text = "Constructors";
			this.constructorsCheckBox.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// m_AllRadioButton
			// 
			this.m_AllRadioButton.Checked = true;
			this.m_AllRadioButton.Location = new System.Drawing.Point(16, 24);
			this.m_AllRadioButton.Name = "m_AllRadioButton";
			this.m_AllRadioButton.Size = new System.Drawing.Size(40, 24);
			this.m_AllRadioButton.TabIndex = 0;
			this.m_AllRadioButton.TabStop = true;
			this.m_AllRadioButton.Text = "All";
			this.m_AllRadioButton.CheckedChanged += new System.EventHandler(this.OnFilter);
			// 
			// m_ClearButton
			// 
			this.m_ClearButton.Location = new System.Drawing.Point(501, 5);
			this.m_ClearButton.Name = "m_ClearButton";
			this.m_ClearButton.Size = new System.Drawing.Size(75, 23);
			this.m_ClearButton.TabIndex = 5;
			this.m_ClearButton.Text = "Clear";
			this.m_ClearButton.Click += new System.EventHandler(this.OnClear);
			// 
			// m_ReloadButton
			// 
			this.m_ReloadButton.Location = new System.Drawing.Point(393, 5);
			this.m_ReloadButton.Name = "m_ReloadButton";
			this.m_ReloadButton.Size = new System.Drawing.Size(75, 23);
			this.m_ReloadButton.TabIndex = 4;
			this.m_ReloadButton.Text = "Refresh";
			this.m_ReloadButton.Click += new System.EventHandler(this.OnReload);
			// 
			// LogbookViewer
			// 
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.m_EntriesGrid);
			this.Name = "LogbookViewer";
			this.Size = new System.Drawing.Size(597, 409);
			this.Load += new System.EventHandler(this.LogbookViewer_Load);
			((System.ComponentModel.ISupportInitialize)(this.m_View)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_EntriesGrid)).EndInit();
			this.panel1.ResumeLayout(false);
			this.m_FilterGroup.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Wired to the Refresh button's Click. LogbookViewer_Load and OnClear also call it.
		/// </summary>
		private void OnReload(object sender, System.EventArgs e) {
			RefreshData();
		}

		/// <summary>
		/// Public so a host can reload after setting Logbook or MaxRows. It is a no-op while no
		/// logbook is set.
		/// </summary>
		public void RefreshData() {       
			if (m_Logbook != null) {                
				// Builds a fresh table on every call, so a reload never merges with or appends to
				// the rows shown before.
				DataTable table = DataTableFromEntries(m_Logbook.GetRecentEntries(maxRows));
				// An empty result unbinds the grid but leaves m_View.Table unchanged, so the view
				// still holds the previous table.
				if (table.Rows.Count > 0) {
					m_View.Table = table;
					m_View.Sort = "Entry desc";
					// Binds the grid again, since an earlier reload that found no entries may have
					// set DataSource to null.
					m_EntriesGrid.DataSource = m_View;                    
				} else {
					m_EntriesGrid.DataSource = null;
				}
                // Reapplies the current filter choice to the new table and brings the check boxes'
                // enabled state in line with it.
                OnFilter(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns a table with one column per header key except Time, and one row per entry in
		/// array order. A column created from a name alone has type string, so each value assigned
		/// below is stored as text. Sorting on Entry and filtering on ObjectAccessType therefore
		/// work on those strings.
		/// </summary>
		private DataTable DataTableFromEntries(LogbookEntry[] logbookEntries) {
			DataTable table = new DataTable( "fred" );
			
			// Column names and their order come from the tab-separated header; a name the switch
			// below does not handle gets a null value.
			String[] keys = LogbookEntry.FlatStartString.Split('\t'  );
			
			// Time is left out here because its value is merged into the Date column of the same
			// row further down.
			foreach ( string key in keys ) {
				if ( key != "Time" )
					table.Columns.Add(new DataColumn(key));
			}
			
			String time;
			DataRow row;
			
			// time and row are declared outside the loop but reset at the top of each pass.
			foreach (LogbookEntry logbookEntry in logbookEntries) {
				// Reset for each entry so one entry's time is never joined to another entry's
				// date.
				time = null;
				row = table.NewRow(  );
				foreach ( string key in keys ) {
					Object value = null;
					switch (key) {
						case "Entry":
						  // This value fills the Entry column that RefreshData sorts on.
						  value = logbookEntry.PreFilledEntryId;
						  break;
						case "Date":
						  value = logbookEntry.ContextDetail.Date;
						  break;
						case "Time":
						  time = logbookEntry.ContextDetail.Time;
						  break;
						case "ObjectAccessType":
							 // The enum value is stored as text, which is what OnFilter's equality
							 // tests on the ObjectAccessType column compare against.
							 value = logbookEntry.ObjectAccessDetail.ObjectAccessType;
						  break;
						case "ItemName":
						  value = logbookEntry.ObjectAccessDetail.ItemName;
						  break;
						case "Type":
						  value = logbookEntry.ObjectAccessDetail.TypeName;
						  break;
						case "Assembly":
						  value = logbookEntry.ObjectAccessDetail.AssemblyName;
						  break;
						case "FileName":
						  value = logbookEntry.ObjectAccessDetail.FileName;
						  break;
						case "LineNumber":
							value = logbookEntry.ObjectAccessDetail.LineNumber;
						  break;
						case "LineColumnNumber":
							value = logbookEntry.ObjectAccessDetail.LineColumnNumber;
						  break;
						case "Machine":
						  value = logbookEntry.ContextDetail.MachineName;
						  break;
						case "AppDomain":
						  value = logbookEntry.ContextDetail.AppDomainName;
						  break;
						case "ProcessID":
							value = logbookEntry.ContextDetail.ProcessID;
						  break;
						case "ThreadID":
							value = logbookEntry.ContextDetail.ThreadID;
						  break;
						case "ThreadName":
						  value = logbookEntry.ContextDetail.ThreadName;
						  break;
						case "ContextID":
							value = logbookEntry.ContextDetail.ContextID;
						  break;
						case "User":
						  value = logbookEntry.ContextDetail.UserName;
						  break;
						case "IsException":
						  value = logbookEntry.ExceptionDetail.IsException;
						  break;
						case "ExceptionName":
						  value = logbookEntry.ExceptionDetail.ExceptionName;
						  break;
						case "ExceptionMessage":
						  value = logbookEntry.ExceptionDetail.ExceptionMessage;
						  break;
						case "EventLevel":
							value = logbookEntry.EventDetail.EventLevel;
						  break;
						case "ErrorNumber":
							value = logbookEntry.EventDetail.ErrorNumber;
						  break;
						case "EventTitle":
							value = logbookEntry.EventDetail.EventTitle;
						  break;
						case "EventDescription":
							value = logbookEntry.EventDetail.EventDescription;
						  break;
					}
					// Time has no column, and writing to an unknown column name throws
					// ArgumentException; its value is folded into Date below instead.
					if (key != "Time")
						row[key] = value;
				}
				
				// Runs after every key of the entry is read, so it works whichever order Date and
				// Time come in the header. DateTime.Parse uses the current culture and throws
				// FormatException on text it cannot read. The parsed value has no kind, so
				// ToLocalTime treats it as UTC and shifts it by the local offset.
				if (time != null) {
                    // Reads back the Date text that the key loop above has already written into
                    // this row.
                    String date = (String)row["Date"];                    
                    if (date != null) {
                        DateTime dateTime = DateTime.Parse(date + " " + time).ToLocalTime();
                        // The combined local time, formatted with the current culture's default
                        // pattern, replaces the plain date. The grid therefore shows date and time
                        // in one column.
                        row["Date"] = dateTime.ToString();
                    }
                }

				// The row joins the table only after its Date has been rewritten. A parse failure
				// throws before Add, so that entry's row is never added to this table.
				table.Rows.Add(row);
			}
			return table;
		}


		/// <summary>
		/// Wired to the Clear button. Nothing is deleted unless a logbook is set and the user
		/// answers Yes.
		/// </summary>
		private void OnClear(object sender, System.EventArgs e) {
			if (m_Logbook != null) {
				DialogResult answer = MessageBox.Show("Are you sure you want to clear the content of the logbook?", "Logbook Viewer", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
				if (answer == DialogResult.Yes) {
					m_Logbook.Clear();
					// Reloads so the grid reflects the emptied logbook. If the logbook now returns
					// no entries, RefreshData unbinds the grid instead of showing an empty table.
					OnReload(this, e);
				}
			}
		}

		/// <summary>
		/// Handles every filter control and is also called by RefreshData. All and Select are the
		/// only radio buttons in m_FilterGroup, so they exclude each other, and a switch raises
		/// CheckedChanged on both and runs this twice.
		/// </summary>
		private void OnFilter(object sender, System.EventArgs e) {
			// The designer checks All by default, so the first call from RefreshData disables the
			// check boxes and clears the designer's ExceptionName filter.
			if ( m_AllRadioButton.Checked ) {
				// The check boxes are only disabled, not cleared, so switching back to Select
				// restores the previous choice.
				constructorsCheckBox.Enabled = false;
				methodCallsCheckBox.Enabled = false;
				exceptionsCheckBox.Enabled = false;
				propertyGetsCheckBox.Enabled = false;
				propertySetsCheckBox.Enabled = false;
				fieldGetsCheckBox.Enabled = false;
				fieldSetsCheckBox.Enabled = false;
				delegateAddsCheckBox.Enabled = false;
				delegateRemovesCheckBox.Enabled = false;
				eventsCheckBox.Enabled = false;
				errorsCheckBox.Enabled = false;
				// An empty filter shows all rows and also replaces the designer filter on
				// ExceptionName.
				m_View.RowFilter = String.Empty;
			} else {
				constructorsCheckBox.Enabled = true;
				methodCallsCheckBox.Enabled = true;
				exceptionsCheckBox.Enabled = true;
				propertyGetsCheckBox.Enabled = true;
				propertySetsCheckBox.Enabled = true;
				fieldGetsCheckBox.Enabled = true;
				fieldSetsCheckBox.Enabled = true;
				delegateAddsCheckBox.Enabled = true;
				delegateRemovesCheckBox.Enabled = true;
				eventsCheckBox.Enabled = true;
				errorsCheckBox.Enabled = true;
				
				// make filter
				ObjectAccessTypes objectAccessType = ObjectAccessTypes.None;
				// Each checked box ORs its flag into the mask. The mask is rebuilt from scratch on
				// every call, so unchecking a box drops its flag.
				if ( constructorsCheckBox.Checked ) {
					objectAccessType |= ObjectAccessTypes.Constructors;
				}
				if ( methodCallsCheckBox.Checked ) {
					objectAccessType |= ObjectAccessTypes.MethodCalls;
				}
				if ( exceptionsCheckBox.Checked ) {
					objectAccessType |= ObjectAccessTypes.Exceptions;
				}
				if ( propertyGetsCheckBox.Checked ) {
					objectAccessType |= ObjectAccessTypes.PropertyGets;
				}
				if ( propertySetsCheckBox.Checked ) {
					objectAccessType |= ObjectAccessTypes.PropertySets;
				}
				if ( fieldGetsCheckBox.Checked ) {
					objectAccessType |= ObjectAccessTypes.FieldGets;
				}
				if ( fieldSetsCheckBox.Checked ) {
					objectAccessType |= ObjectAccessTypes.FieldSets;
				}
				if ( delegateAddsCheckBox.Checked ) {
					objectAccessType |= ObjectAccessTypes.DelegateAdds;
				}
				if ( delegateRemovesCheckBox.Checked ) {
					objectAccessType |= ObjectAccessTypes.DelegateRemoves;
				}
				if ( eventsCheckBox.Checked ) {
					objectAccessType |= ObjectAccessTypes.Events;
				}
				if ( errorsCheckBox.Checked ) {
					objectAccessType |= ObjectAccessTypes.Errors;
				}
				
				// set filter
				m_View.RowFilter = String.Empty;
				// Builds an OR of one equality per selected flag name, matched against the enum
				// name text stored in the ObjectAccessType column. Constructors and Events checked
				// give "ObjectAccessType = 'Constructors' OR ObjectAccessType = 'Events'". A name
				// whose value shares a bit with the selection is added, and a zero-valued name
				// never is. With nothing checked the filter stays empty and every row shows.
				foreach (string val in Enum.GetNames(typeof(ObjectAccessTypes))) {
					// Enum.Parse turns each name back into its value so it can be tested against
					// the mask.
					if ( ( objectAccessType & (ObjectAccessTypes)Enum.Parse(typeof(ObjectAccessTypes), val) ) > 0 ) {
						m_View.RowFilter += (m_View.RowFilter == String.Empty ? "" : " OR ") + "ObjectAccessType = '" + val + "'";
					}
				}

			} // if
			// Forces a repaint. The rows themselves already changed through the binding when
			// RowFilter was assigned.
			m_EntriesGrid.Refresh();
		}

		/// <summary>
		/// Wired to the control's Load event, so the first fetch happens when the control is first
		/// loaded for display. Logbook must be set by then, or the grid stays empty until
		/// RefreshData is called.
		/// </summary>
		private void LogbookViewer_Load(object sender, System.EventArgs e) {
			// The designer leaves this off; turning it on at load lets the grid build its columns
			// from the DataTable made by DataTableFromEntries.
			m_EntriesGrid.AutoGenerateColumns = true;
			// Goes through the same path as the Refresh button, so the first display is also
			// sorted and filtered by OnFilter.
			OnReload(this, EventArgs.Empty);
		}
	}
}
