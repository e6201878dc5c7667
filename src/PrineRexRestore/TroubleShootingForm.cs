using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.PrineRex.Diagnostics.UI
{
	/// <summary>
	/// Where to get help: the help page of the screen it is opened from, opened in the browser
	/// from its link, and the diagnostics to send to support.
	/// </summary>
	public class TroubleShootingForm : Form
	{
		private readonly LinkLabel helpLinkLabel = new LinkLabel();
		private readonly LinkLabel diagnosticsLinkLabel = new LinkLabel();

		[LocalizedSetting]
		static string lsText = "Help and troubleshooting";
		[LocalizedSetting]
		static string lsHelpLink = "Open the help page for this screen";
		[LocalizedSetting]
		static string lsDiagnosticsLink = "Send diagnostics to support";

		public TroubleShootingForm()
		{
			Text = lsText;
			ClientSize = new Size(360, 90);
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			helpLinkLabel.Text = lsHelpLink;
			helpLinkLabel.AutoSize = true;
			helpLinkLabel.Location = new Point(15, 20);
			helpLinkLabel.LinkClicked += (sender, e) => Process.Start(HelpUrl);
			diagnosticsLinkLabel.Text = lsDiagnosticsLink;
			diagnosticsLinkLabel.AutoSize = true;
			diagnosticsLinkLabel.Location = new Point(15, 50);
			diagnosticsLinkLabel.LinkClicked += (sender, e) =>
			{
				using (var form = new SendDiagnosticsForm())
				{
					form.ShowDialog(this);
				}
			};
			Controls.Add(helpLinkLabel);
			Controls.Add(diagnosticsLinkLabel);
		}

		public string HelpUrl { get; set; }
	}
}
