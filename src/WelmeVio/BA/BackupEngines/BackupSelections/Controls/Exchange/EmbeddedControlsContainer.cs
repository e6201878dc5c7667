/*
 * Stacks a server selection control above a destination control and an export status control, and
 * keeps the last two in step with whether mailbox selection is active. The constructor stores the
 * three controls, subscribes to the selection change and adds them in display order. When
 * selection is toggled later, the handler enables and expands or collapses the two dependent
 * controls through Expand and Collapse. LoadMe applies the same state by setting Expanded directly
 * and then resizes the container.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.BA.BackupEngines.Exmerge.Controls;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
{
	public class EmbeddedControlsContainer : FlowSettingContainer
	{
        /// <summary>
        /// Used as the container's ResizeMargin in InitializeComponent.
        /// </summary>
        private const int ExpandableControlMargin = 10;

        private ExportStatusControl exportStatusControl;
        private ExchangeServerSelectionControl serverSelectionControl;
        private ExpandableSettingControl directoryOptionsControlAsExpandable;
        System.ComponentModel.IContainer components;

        public EmbeddedControlsContainer(ExchangeServerSelectionControl serverSelectionControl, ExpandableSettingControl destinationControl, ExportStatusControl exportStatusControl)
		{
            // Runs first so AllowAutoResize and ResizeMargin are already set when Add places the
            // child controls.
            InitializeComponent();

            this.directoryOptionsControlAsExpandable = destinationControl;

            this.serverSelectionControl = serverSelectionControl;
            // Later toggles of mailbox selection reach the handler below, while the state at load
            // time is applied in LoadMe.
            this.serverSelectionControl.MailboxSelectionActiveChanged += new EventHandler(serverSelectionControl_MailboxSelectionActiveChanged);
            this.exportStatusControl = exportStatusControl;            

            // The argument order sets the flow order: server selection first, then the
            // destination, then the export status.
            Add(this.serverSelectionControl, directoryOptionsControlAsExpandable, exportStatusControl);
		}

        void serverSelectionControl_MailboxSelectionActiveChanged(object sender, EventArgs e)
        {
            bool selected = this.serverSelectionControl.MailboxSelectionActive;            

            directoryOptionsControlAsExpandable.Enabled = selected;
            exportStatusControl.Enabled = selected;

            // Status is expanded before the destination, and it is also collapsed first.
            if (selected)
            {
                exportStatusControl.Expand(true);
                directoryOptionsControlAsExpandable.Expand(true);
            }
            else
            {
                exportStatusControl.Collapse(true);
                directoryOptionsControlAsExpandable.Collapse(true);
            }
        }

        public override void LoadMe()
        {
            base.LoadMe();

            bool selected = this.serverSelectionControl.MailboxSelectionActive;

            directoryOptionsControlAsExpandable.Enabled = selected;
            // Sets Expanded directly, unlike the handler, which calls Expand or Collapse.
            directoryOptionsControlAsExpandable.Expanded = selected;
            exportStatusControl.Enabled = selected;
            exportStatusControl.Expanded = selected;

            // Runs after both Expanded values change so the container's size reflects the new
            // layout.
            this.DoAutoResize();
        }

        #region Designer Generated Code

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            base.SuspendLayout();
            this.AllowAutoResize = true;
            this.Name = "EmbeddedControlsContainer";
            this.ResizeMargin = EmbeddedControlsContainer.ExpandableControlMargin;
            base.ResumeLayout(false);
        }
        #endregion
	}
}
