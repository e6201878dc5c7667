using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Software;

namespace WelmeVio.Windows.Forms.Components.BannerForm
{
	/// <summary>
	/// A message with a link in it, shown as a dialog like TextRequestControl; clicking the link
	/// opens its text (an address) in the browser.
	/// </summary>
	public class ControlWithEmbeddedHyperLink : UserControl
	{
		private readonly LinkLabel labelLink = new LinkLabel();
		private Size dialogSize = new Size(580, 220);

		public ControlWithEmbeddedHyperLink()
		{
			labelLink.Dock = DockStyle.Fill;
			labelLink.Padding = new Padding(12, 7, 12, 7);
			labelLink.LinkClicked += labelLink_LinkClicked;
			Controls.Add(labelLink);
			Size = new Size(516, 120);
			DialogButtons = BannerFormType.Ok;
		}

		public LinkLabel LabelLink
		{
			get { return labelLink; }
		}

		public BannerFormType DialogButtons { get; set; }

		public Size DialogSize
		{
			get { return dialogSize; }
			set { dialogSize = value; }
		}

		public DialogResult ShowModal(IWin32Window owner)
		{
			using (BannerForm form = new BannerForm(this, DialogButtons, "", ""))
			{
				form.Size = dialogSize;
				form.Text = Software.Software.Instance.ProductName;
				form.ShowSmallTitlePanel = true;
				form.StartPosition = FormStartPosition.CenterParent;
				return form.ShowDialog(owner);
			}
		}

		private void labelLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			LinkArea area = labelLink.LinkArea;
			Process.Start(labelLink.Text.Substring(area.Start, area.Length));
		}
	}
}
