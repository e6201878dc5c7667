using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines.Exmerge.Controls
{
	/// <summary>
	/// Shows when the job's mailboxes were last exported, by hand and automatically (the job's
	/// ExmergeJobTransients).
	/// </summary>
	[IgnoreLocalizedSettings]
	public class ExportStatusControl : ExpandableSettingControl
	{
		[LocalizedSetting]
		private static string lsTitle = "Export status";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsLastManualExport = "Last manual export: {0}";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsLastAutomaticExport = "Last automatic export: {0}";
		[LocalizedSetting]
		private static string lsNever = "never";

		private readonly ExmergeEngine engine;
		private readonly Label manualLabel = new Label();
		private readonly Label automaticLabel = new Label();

		static ExportStatusControl()
		{
			LocalizedSettings.Load(typeof(ExportStatusControl));
		}

		public ExportStatusControl(ExmergeEngine engine)
		{
			this.engine = engine;
			TitleText = lsTitle;
			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.FlowDirection = FlowDirection.TopDown;
			panel.AutoSize = true;
			panel.Dock = DockStyle.Fill;
			this.manualLabel.AutoSize = true;
			this.automaticLabel.AutoSize = true;
			panel.Controls.Add(this.manualLabel);
			panel.Controls.Add(this.automaticLabel);
			Controls.Add(panel);
		}

		public override void LoadMe()
		{
			ExmergeJobTransients transients = new ExmergeJobTransients(this.engine.JobKey);
			this.manualLabel.Text = string.Format(lsLastManualExport, transients.HasManualExport ? transients.LastManualExportDate.ToString("g") : lsNever);
			this.automaticLabel.Text = string.Format(lsLastAutomaticExport, transients.HasAutomaticExport ? transients.LastAutomaticExportDate.ToString("g") : lsNever);
			base.LoadMe();
		}
	}
}
