/*
 * Stacks an Exchange server selection control above an export status control, and keeps the export
 * status control enabled and expanded only while mailbox selection is active. Both controls are
 * passed in and added in that order. The constructor subscribes to the selection control's change
 * event, so each later toggle enables and expands the export status control, or disables and
 * collapses it. LoadMe applies the same state by setting Enabled and Expanded directly, then
 * resizes the container.
 */
namespace WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
{
	using WelmeVio.BA.BackupEngines.Exmerge.Controls;
	using Lang = WelmeVio.Globalization.LocalizedSettings;
	using WelmeVio.Windows.Forms.Components;
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class StandaloneControlsContainer : FlowSettingContainer
	{
		private WelmeVio.BA.BackupEngines.Exmerge.Controls.ExportStatusControl exportStatusControl;
		private ExchangeServerSelectionControl serverSelectionControl;
		private IContainer components;

		public StandaloneControlsContainer(ExchangeServerSelectionControl serverSelectionControl, WelmeVio.BA.BackupEngines.Exmerge.Controls.ExportStatusControl exportStatusControl) : base()
		{
			InitializeComponent();
			
			this.serverSelectionControl = serverSelectionControl;
			// The constructor does not set the initial state, so until LoadMe runs the export
			// status control stays as it was passed in.
			this.serverSelectionControl.MailboxSelectionActiveChanged += new EventHandler(serverSelectionControl_MailboxSelectionActiveChanged);
			
			this.exportStatusControl = exportStatusControl;

			Add(this.serverSelectionControl, exportStatusControl);
		}

		private void serverSelectionControl_MailboxSelectionActiveChanged(object sender, EventArgs e)
		{
			bool active = (this.serverSelectionControl.MailboxSelectionActive);
			exportStatusControl.Enabled = active;

			if (active)
				exportStatusControl.Expand(true);
			else
				exportStatusControl.Collapse(true);
		}

		public override void LoadMe()
		{
			base.LoadMe ();

			bool active = (this.serverSelectionControl.MailboxSelectionActive);
			exportStatusControl.Enabled = active;
			exportStatusControl.Expanded = active;

			// Resizing comes after Expanded is set so that the container's size matches the state
			// just applied.
			this.DoAutoResize();
		}


		protected override void Dispose(bool disposing)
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
		}
		#endregion
	} //StandaloneControlsContainer
} //WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
