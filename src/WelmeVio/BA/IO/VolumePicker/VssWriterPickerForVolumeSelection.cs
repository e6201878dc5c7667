/*
 * Provides a settings panel with a tool strip at the top, a directory picker filling the middle,
 * and a second picker control docked at the bottom below a one-pixel separator. The constructor
 * builds the designer layout and localizes it. It then hands the directory picker the controller's
 * DirectoryPickerController and the cross control the whole VolumePickerController, and only then
 * populates the picker. Tool strip clicks act on the directory picker: Refresh redraws its
 * content, Key shows its key, and Check selections opens a manual selection dialog whose OK result
 * refreshes caches and content. Both that dialog and the picker's HasChangedChanged event set the
 * inherited HasChanged flag, which nothing here clears.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using WelmeVio.Core;
using WelmeVio.Globalization;
using WelmeVio.BA.Images;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.DirectoryPicker;
using WelmeVio.BA.IO.DirectoryPicker.DPManualView;
using WelmeVio.BA.Licensing;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.IO.VolumePicker
{
	/// <summary>
	/// HasChanged, inherited from SettingContainer, is the flag this control sets to report edits
	/// to the settings it hosts.
	/// </summary>
	public class VssWriterPickerForVolumeSelection : SettingContainer
	{
		/// <summary>
		/// Each attribute names a control and the property that LocalizeControl overwrites, so the
		/// first entry must match that control's designer Name, for example "keyToolStripButton".
		/// </summary>
		[TargetedLocalizedSetting(new string[] {"keyToolStripButton", "Text"})]
		static string lsKeyToolStripButtonText = "Key";

		/// <summary>
		/// One control may appear in several attributes when more than one of its properties is
		/// localized, as with the cancel button's ToolTipText and Text here.
		/// </summary>
		[TargetedLocalizedSetting(new string[] {"cancelToolStripButton", "ToolTipText"})]
		static string lsCancelToolStripButtonToolTipText = "Cancel estimate";

		[TargetedLocalizedSetting(new string[] {"cancelToolStripButton", "Text"})]
		static string lsCancelToolStripButtonText = "Ca&ncel";

		[TargetedLocalizedSetting(new string[] {"estimateSizeToolStripButton", "Text"})]
		static string lsEstimateSizeToolStripButtonText = "&Estimate size";

		[TargetedLocalizedSetting(new string[] {"addNetworkPathToolStripButton", "Text"})]
		static string lsAddNetworkPathToolStripButtonText = "&Add network path";

		[TargetedLocalizedSetting(new string[] {"checkSelectionsToolStripButton", "Text"})]
		static string lsCheckSelectionsToolStripButtonText = "&Check selections";

		[TargetedLocalizedSetting(new string[] {"refreshToolStripButton", "Text"})]
		static string lsRefreshToolStripButtonText = "&Refresh";

		[TargetedLocalizedSetting(new string[] {"toolStrip1", "Text"})]
		static string lsToolStrip1Text = "toolStrip1";

		/// <summary>
		/// Both click handlers and the refresh handler read this picker's Controller or Selections,
		/// so they depend on the constructor having assigned the controller first.
		/// </summary>
		DirectoryPicker.DirectoryPicker directoryPicker1;

		private ToolStrip toolStrip1;
		private ToolStripButton refreshToolStripButton;
		private ToolStripButton checkSelectionsToolStripButton;
		private ToolStripButton addNetworkPathToolStripButton;
		private ToolStripButton estimateSizeToolStripButton;
		private ToolStripButton cancelToolStripButton;
		private ToolStripLabel estimateSizeToolStripLabel;
		private ToolStripButton keyToolStripButton;
		/// <summary>
		/// Receives the full VolumePickerController, while the directory picker gets only the
		/// sub-controller exposed by it.
		/// </summary>
		private VolumePickerVssWriterCrossControl volumePickerVssWriterCrossControl1;
		private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel separatorPanel;
		/// <summary>
		/// Created first in InitializeComponent and disposed together with the other child
		/// components in Dispose.
		/// </summary>
		private IContainer components;

		public VssWriterPickerForVolumeSelection(VolumePickerController controller)
		{
			InitializeComponent();

			// Localization runs after InitializeComponent so that the localized strings replace
			// the texts the designer assigns.
			LocalizedSettings.LocalizeControl(this, typeof(VssWriterPickerForVolumeSelection));

			// Only the enabled state follows the licensed edition. The designer separately sets
			// this button's Visible to false.
			this.addNetworkPathToolStripButton.Enabled = EditionManager.NetworkSelectionsEnabled;

			// The designer leaves both Controller properties null, so they must be assigned here,
			// before Populate fills the picker.
			directoryPicker1.Controller = controller.DirectoryPickerController;

			this.volumePickerVssWriterCrossControl1.Controller = controller;

			// add controls and settings in correct layout
			this.directoryPicker1.Populate(controller.DirectoryPickerDisplayProperties);

			// This runs last, so these three images replace the ones the designer loaded from
			// resources.
			SetToolStripImages();
		}

		/// <summary>
		/// The images come from three separate image catalogs. Only these three buttons are given
		/// new images, and every other button keeps the one loaded from resources.
		/// </summary>
		private void SetToolStripImages()
		{
			refreshToolStripButton.Image = CommonImages.GetImage(CommonImagesType.Refresh);
			keyToolStripButton.Image = GeneralImages.GetImage(GeneralImagesType.key);
			checkSelectionsToolStripButton.Image = MenuImages.GetImage(MenuImagesType16.Folder);
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Managed children are released only when disposing is true, not on the finalizer
			// path.
			if (disposing)
			{
				// Each null check keeps Dispose from throwing for a field that was never assigned.
				// The tool strip is disposed before its item buttons, which are then disposed one
				// by one below.
				if (this.toolStrip1 != null) { this.toolStrip1.Dispose(); }
				if (this.directoryPicker1 != null) { this.directoryPicker1.Dispose(); }
				if (this.components != null)
				{
					components.Dispose();
				}

				if (this.refreshToolStripButton != null) { this.refreshToolStripButton.Dispose(); }
				if (this.checkSelectionsToolStripButton != null) { this.checkSelectionsToolStripButton.Dispose();  }
				if (this.addNetworkPathToolStripButton != null) { this.addNetworkPathToolStripButton.Dispose(); }
				if (this.estimateSizeToolStripButton != null) { this.estimateSizeToolStripButton.Dispose(); }
				if (this.cancelToolStripButton != null) { this.cancelToolStripButton.Dispose(); }
				if (this.estimateSizeToolStripLabel != null) { this.estimateSizeToolStripLabel.Dispose(); }
				if (this.keyToolStripButton != null) { this.keyToolStripButton.Dispose();}
			}

			// Called whether or not disposing is true, so the base class always gets to release
			// its own resources.
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VssWriterPickerForVolumeSelection));
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.refreshToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.checkSelectionsToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.addNetworkPathToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.estimateSizeToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.cancelToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.estimateSizeToolStripLabel = new System.Windows.Forms.ToolStripLabel();
			this.keyToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.separatorPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
			this.directoryPicker1 = new WelmeVio.BA.IO.DirectoryPicker.DirectoryPicker();
			this.volumePickerVssWriterCrossControl1 = new WelmeVio.BA.IO.VolumePicker.VolumePickerVssWriterCrossControl();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(207)))), ((int)(((byte)(255)))));
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refreshToolStripButton,
            this.checkSelectionsToolStripButton,
            this.addNetworkPathToolStripButton,
            this.estimateSizeToolStripButton,
            this.cancelToolStripButton,
            this.estimateSizeToolStripLabel,
            this.keyToolStripButton});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
			this.toolStrip1.ShowItemToolTips = false;
			this.toolStrip1.Size = new System.Drawing.Size(714, 25);
			this.toolStrip1.TabIndex = 15;
			this.toolStrip1.TabStop = true;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// refreshToolStripButton
			// 
			this.refreshToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("refreshToolStripButton.Image")));
			this.refreshToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.refreshToolStripButton.Name = "refreshToolStripButton";
			this.refreshToolStripButton.Size = new System.Drawing.Size(66, 22);
			this.refreshToolStripButton.Text = "&Refresh";
			this.refreshToolStripButton.Click += new System.EventHandler(this.refreshToolStripButton_Click);
			// 
			// checkSelectionsToolStripButton
			// 
			this.checkSelectionsToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("checkSelectionsToolStripButton.Image")));
			this.checkSelectionsToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.checkSelectionsToolStripButton.Name = "checkSelectionsToolStripButton";
			this.checkSelectionsToolStripButton.Size = new System.Drawing.Size(115, 22);
			this.checkSelectionsToolStripButton.Text = "&Check selections";
			this.checkSelectionsToolStripButton.Click += new System.EventHandler(this.checkSelectionsToolStripButton_Click);
			// 
			// addNetworkPathToolStripButton
			// 
			this.addNetworkPathToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("addNetworkPathToolStripButton.Image")));
			this.addNetworkPathToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.addNetworkPathToolStripButton.Name = "addNetworkPathToolStripButton";
			this.addNetworkPathToolStripButton.Size = new System.Drawing.Size(122, 22);
			this.addNetworkPathToolStripButton.Text = "&Add network path";
			this.addNetworkPathToolStripButton.Visible = false;
			// 
			// estimateSizeToolStripButton
			// 
			this.estimateSizeToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("estimateSizeToolStripButton.Image")));
			this.estimateSizeToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.estimateSizeToolStripButton.Name = "estimateSizeToolStripButton";
			this.estimateSizeToolStripButton.Size = new System.Drawing.Size(94, 22);
			this.estimateSizeToolStripButton.Text = "&Estimate size";
			this.estimateSizeToolStripButton.Visible = false;
			// 
			// cancelToolStripButton
			// 
			this.cancelToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("cancelToolStripButton.Image")));
			this.cancelToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.cancelToolStripButton.Name = "cancelToolStripButton";
			this.cancelToolStripButton.Size = new System.Drawing.Size(63, 22);
			this.cancelToolStripButton.Text = "Ca&ncel";
			this.cancelToolStripButton.ToolTipText = "Cancel estimate";
			this.cancelToolStripButton.Visible = false;
			// 
			// estimateSizeToolStripLabel
			// 
			this.estimateSizeToolStripLabel.Name = "estimateSizeToolStripLabel";
			this.estimateSizeToolStripLabel.Size = new System.Drawing.Size(0, 22);
			// 
			// keyToolStripButton
			// 
			this.keyToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.keyToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("keyToolStripButton.Image")));
			this.keyToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.keyToolStripButton.Name = "keyToolStripButton";
			this.keyToolStripButton.Size = new System.Drawing.Size(46, 22);
			this.keyToolStripButton.Text = "Key";
			this.keyToolStripButton.Click += new System.EventHandler(this.keyToolStripButton_Click);
			// 
			// separatorPanel
			// 
			this.separatorPanel.BorderColor = System.Drawing.Color.DimGray;
			this.separatorPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.separatorPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.separatorPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.separatorPanel.Location = new System.Drawing.Point(0, 354);
			this.separatorPanel.Name = "separatorPanel";
			this.separatorPanel.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)(((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left)));
			this.separatorPanel.Size = new System.Drawing.Size(714, 1);
			this.separatorPanel.TabIndex = 17;
			// 
			// directoryPicker1
			// 
			this.directoryPicker1.Controller = null;
			this.directoryPicker1.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.directoryPicker1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.directoryPicker1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.directoryPicker1.LeftPanelWidth = 280;
			this.directoryPicker1.Location = new System.Drawing.Point(0, 25);
			this.directoryPicker1.Name = "directoryPicker1";
			this.directoryPicker1.ScrollLocked = false;
			this.directoryPicker1.Size = new System.Drawing.Size(714, 330);
			this.directoryPicker1.TabIndex = 0;
			this.directoryPicker1.HasChangedChanged += new System.EventHandler(this.directoryPicker1_HasChangedChanged);
			// 
			// volumePickerVssWriterCrossControl1
			// 
			this.volumePickerVssWriterCrossControl1.Controller = null;
			this.volumePickerVssWriterCrossControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.volumePickerVssWriterCrossControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.volumePickerVssWriterCrossControl1.Location = new System.Drawing.Point(0, 355);
			this.volumePickerVssWriterCrossControl1.Name = "volumePickerVssWriterCrossControl1";
			this.volumePickerVssWriterCrossControl1.Padding = new System.Windows.Forms.Padding(5);
			this.volumePickerVssWriterCrossControl1.ScrollLocked = false;
			this.volumePickerVssWriterCrossControl1.Size = new System.Drawing.Size(714, 208);
			this.volumePickerVssWriterCrossControl1.TabIndex = 16;
			// 
			// VssWriterPickerForVolumeSelection
			// 
			this.Controls.Add(this.separatorPanel);
			this.Controls.Add(this.directoryPicker1);
			this.Controls.Add(this.volumePickerVssWriterCrossControl1);
			this.Controls.Add(this.toolStrip1);
			this.Name = "VssWriterPickerForVolumeSelection";
			this.Size = new System.Drawing.Size(714, 563);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Every click passes true, so repeated clicks send the same request to the picker instead
		/// of toggling anything here.
		/// </summary>
		private void keyToolStripButton_Click(object sender, EventArgs e)
		{
			this.directoryPicker1.ShowKey(true);
		}

		private void checkSelectionsToolStripButton_Click(object sender, System.EventArgs e)
		{
			// The dialog needs the concrete VssSelections type. A null here is refused with an
			// exception rather than opening the dialog.
			VssSelections vssSelections = this.directoryPicker1.Selections.VssSelections;

			if (vssSelections == null)
			{
				throw new ArgumentException("ManualFileSelectionManager being called with IVssSelections" +
					" that aren't VssSelections");
			}

			// The using block disposes the dialog whatever result it returns, including when
			// ShowDialog throws.
			using (ManualFileSelectionManager manualSelectionManager = 
					   new ManualFileSelectionManager(this.directoryPicker1.Selections.FileSelections, vssSelections))
			{
				// Nothing changes unless the dialog returns OK. Caches are refreshed before
				// content so the redrawn view reflects the edited selections.
				if (manualSelectionManager.ShowDialog() == DialogResult.OK)
				{
					this.directoryPicker1.Controller.RefreshCaches();
					this.directoryPicker1.Controller.RefreshContent();
					// Accepting the dialog counts as a change even if the user altered nothing.
					this.HasChanged = true;
				}
			}
		}

		private void refreshToolStripButton_Click(object sender, System.EventArgs e)
		{
			// Only the content is redrawn here, and the caches are left as they are.
			directoryPicker1.Controller.RefreshContent();
		}

		/// <summary>
		/// Attached in InitializeComponent to the directory picker's HasChangedChanged event, so
		/// edits made inside the picker reach the container's HasChanged flag.
		/// </summary>
		private void directoryPicker1_HasChangedChanged(object sender, System.EventArgs e)
		{
			// Any change reported by the picker marks the settings as modified. This handler only
			// ever sets the flag to true and never clears it.
			this.HasChanged = true;
		}
	}
}
