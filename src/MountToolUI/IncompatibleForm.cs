using System;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace MountToolUI
{
	/// <summary>
	/// Shown instead of the main form where the system cannot attach virtual hard disks.
	/// </summary>
	public class IncompatibleForm : Form
	{
		[LocalizedSetting]
		static string lsTitle = "PrineRex Mount Tool";

		[LocalizedSetting]
		static string lsMessage = "This system cannot mount virtual hard disks: the mount tool needs Windows 7, Windows Server 2008 R2 or later.";

		[LocalizedSetting]
		static string lsClose = "Close";

		static IncompatibleForm()
		{
			LocalizedSettings.Load(typeof(IncompatibleForm));
		}

		public IncompatibleForm()
		{
			Label message = new Label { Text = lsMessage, Dock = DockStyle.Fill, Padding = new Padding(12), TextAlign = ContentAlignment.MiddleLeft };
			Button close = new Button { Text = lsClose, Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
			close.Click += delegate { Close(); };

			Text = lsTitle;
			ClientSize = new Size(420, 120);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			CancelButton = close;
			Controls.Add(message);
			Controls.Add(close);
		}
	}
}
