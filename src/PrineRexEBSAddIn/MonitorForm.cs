using System;
using System.Windows.Forms;
using WelmeVio.BA.Activities.Controls;
using WelmeVio.BA.EBS;
using WelmeVio.Globalization;

namespace PrineRexEBSAddIn
{
	/// <summary>
	/// Shows the progress of a job running on a registered computer: the activity monitor bound
	/// to the run's activity over the add-in's TCP channel on that computer.
	/// </summary>
	public class MonitorForm : Form
	{
		[LocalizedSetting, LocalizedSettingVerification(2)] private static string lsTitleFormat = "{0} on {1}";

		private readonly ActivityMonitor monitor = new ActivityMonitor();

		static MonitorForm()
		{
			LocalizedSettings.Load(typeof(MonitorForm));
		}

		public MonitorForm()
		{
			ClientSize = new System.Drawing.Size(640, 480);
			monitor.Dock = DockStyle.Fill;
			Controls.Add(monitor);
		}

		public void SetActivity(string computerName, string computerDescription, string jobName, Guid activityGuid)
		{
			Text = string.Format(lsTitleFormat, jobName, computerDescription);
			monitor.BindToActivity(activityGuid, computerName, EBSRemoteTcpRemotingConfiguration.Instance.TcpChannelPort);
		}

		public void Reset()
		{
			monitor.Reset();
		}
	}
}
