using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// A "Help" link that opens its Url, a help page, in the browser when clicked. Without a
	/// Url it only raises its Click event for the form to handle.
	/// </summary>
	public class HelpLink : LinkLabel
	{
		private string url;

		public HelpLink()
		{
			this.AutoSize = true;
			this.Text = "Help";
		}

		[DefaultValue(null)]
		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		protected override void OnLinkClicked(LinkLabelLinkClickedEventArgs e)
		{
			base.OnLinkClicked(e);
			if (string.IsNullOrEmpty(url))
				return;
			try
			{
				Process.Start(url);
				LinkVisited = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message + Environment.NewLine + url, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
	}
}
