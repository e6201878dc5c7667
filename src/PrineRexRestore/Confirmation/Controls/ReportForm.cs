using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.Restore.Reporting;
using WelmeVio.Globalization;

namespace PrineRexRestore.Confirmation.Controls
{
	/// <summary>
	/// The report of the restore just run: its summary and each section's entries.
	/// </summary>
	public class ReportForm : Form
	{
		[TargetedLocalizedSetting("Text")]
		private static string lsText = "Restore report";

		public ReportForm(ReportSettings report)
		{
			var browser = new WebBrowser { Dock = DockStyle.Fill, DocumentText = report.ToSummaryReportHTML() };
			Controls.Add(browser);
			Text = lsText;
			ClientSize = new Size(700, 500);
			StartPosition = FormStartPosition.CenterParent;
		}
	}
}
