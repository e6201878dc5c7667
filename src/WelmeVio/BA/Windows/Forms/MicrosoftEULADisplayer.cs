using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.BA.Windows.Forms
{
	/// <summary>
	/// Shows a licence agreement (plain text or RTF) and asks the user to accept it: OK when
	/// accepted, Cancel otherwise.
	/// </summary>
	public static class MicrosoftEULADisplayer
	{
		[LocalizedSetting]
		private static string lsCaption = "{0} - End User License Agreement";
		[LocalizedSetting]
		private static string lsAccept = "I &accept";
		[LocalizedSetting]
		private static string lsDecline = "I &decline";

		static MicrosoftEULADisplayer()
		{
			LocalizedSettings.Load(typeof(MicrosoftEULADisplayer));
		}

		public static DialogResult Show(IWin32Window owner, string productName, bool isRtf, string eulaText)
		{
			using (Form form = new Form())
			using (RichTextBox text = new RichTextBox())
			using (Button accept = new Button())
			using (Button decline = new Button())
			{
				form.Text = string.Format(lsCaption, productName);
				form.ClientSize = new Size(560, 420);
				form.StartPosition = FormStartPosition.CenterParent;
				form.MinimizeBox = false;
				form.ShowInTaskbar = false;

				text.ReadOnly = true;
				text.Location = new Point(8, 8);
				text.Size = new Size(544, 368);
				text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				if (isRtf)
					text.Rtf = eulaText;
				else
					text.Text = eulaText;

				accept.Text = lsAccept;
				accept.DialogResult = DialogResult.OK;
				accept.Location = new Point(384, 386);
				accept.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
				decline.Text = lsDecline;
				decline.DialogResult = DialogResult.Cancel;
				decline.Location = new Point(472, 386);
				decline.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

				form.Controls.Add(text);
				form.Controls.Add(accept);
				form.Controls.Add(decline);
				form.AcceptButton = accept;
				form.CancelButton = decline;
				return form.ShowDialog(owner);
			}
		}
	}
}
