using System;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Wizard;
using MountToolLib;
using MountToolUI.MountImageWizard;
using MountToolUI.MountImageWizard.Controls.WizardSteps.ChooseSnapshotStep;
using MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep;
using MountToolUI.MountedDrive;
using MountToolUI.MountVHDFile;
using MountToolUI.MountVHDFile.Controls;

namespace MountToolUI
{
	/// <summary>
	/// The mount tool's window: what the mount tool has mounted (source and where it is exposed),
	/// kept up to date as mounts change, with the selected one unmounted on request; above it the
	/// page of its mount type (a VHD file to mount for SingleVHD, the image-backup wizard for the
	/// others).
	/// </summary>
	public class MainForm : Form
	{
		[LocalizedSetting]
		static string lsTitle = "PrineRex Mount Tool";

		[LocalizedSetting]
		static string lsSource = "Mounted";

		[LocalizedSetting]
		static string lsExposedAt = "As";

		[LocalizedSetting]
		static string lsUnmount = "Unmount";

		static MainForm()
		{
			LocalizedSettings.Load(typeof(MainForm));
		}

		readonly MountToolService mountTool = MountToolConfiguration.Instance;
		readonly ListView mountList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
		readonly Button unmountButton = new Button { Dock = DockStyle.Bottom, Enabled = false };
		readonly MainFormController controller;

		public MainForm(MountType mountType, string[] args)
		{
			Text = lsTitle;
			ClientSize = new Size(560, 300);
			StartPosition = FormStartPosition.CenterScreen;
			mountList.Columns.Add(lsSource, 340);
			mountList.Columns.Add(lsExposedAt, 200);
			unmountButton.Text = lsUnmount;
			Controls.Add(mountList);
			Controls.Add(unmountButton);

			controller = new MainFormController(mountType);
			if (mountType == MountType.SingleVHD)
			{
				MountVHDFileControl mountVHDFileControl = new MountVHDFileControl { Dock = DockStyle.Top };
				mountVHDFileControl.SetMountVHDFileController(new MountVHDFileController(controller));
				Controls.Add(mountVHDFileControl);
			}
			else
			{
				// ImageBackup and HyperVImage: the wizard that finds the backups, takes a snapshot
				// and mounts its drives
				ClientSize = new Size(900, 760);
				MountImageWizardController wizardController = new MountImageWizardController(controller);
				WizardControl wizard = new WizardControl { Dock = DockStyle.Top, Height = 520 };
				wizard.AddStep(new Step1ChooseSnapshot { Controller = wizardController });
				wizard.AddStep(new Step2MountDrives { Controller = wizardController });
				Controls.Add(wizard);
				wizard.Ready();
			}

			mountList.SelectedIndexChanged += delegate { unmountButton.Enabled = mountList.SelectedItems.Count == 1; };
			unmountButton.Click += delegate { Unmount((IMountable)mountList.SelectedItems[0].Tag); };
			mountTool.DataChanged += mountTool_DataChanged;
			FormClosed += delegate { mountTool.DataChanged -= mountTool_DataChanged; controller.Detach(); };
			FillMountList();
		}

		void mountTool_DataChanged(object sender, EventArgs e)
		{
			if (IsHandleCreated && InvokeRequired)
				BeginInvoke((Action)FillMountList);
			else
				FillMountList();
		}

		void FillMountList()
		{
			mountList.BeginUpdate();
			mountList.Items.Clear();
			foreach (IMountable mountable in mountTool.CurrentMountList)
			{
				ListViewItem item = new ListViewItem(new[] { mountable.SourcePath, mountable.ExposedPath });
				item.Tag = mountable;
				mountList.Items.Add(item);
			}
			mountList.EndUpdate();
			unmountButton.Enabled = mountList.SelectedItems.Count == 1;
		}

		void Unmount(IMountable mountable)
		{
			try
			{
				mountTool.Unmount(mountable, false);
			}
			catch (Exception e)
			{
				MessageBox.Show(this, e.Message, lsTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
	}
}
