using System.Drawing;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;

namespace LordaRio.UI.UserForms
{
	/// <summary>
	/// The connect dialog for a mailbox in Exchange Online: the host is Office 365's, and the
	/// mailbox's own credentials are always asked for (Windows' current user is not an Office 365
	/// account).
	/// </summary>
	public class ConnectO365Form : ConnectForm
	{
		public const string O365Host = "outlook.office365.com";

		public ConnectO365Form(UGController controller, Icon icon)
			: base(controller, icon, null, O365Host)
		{
			UseOfficeHost();
		}

		public ConnectO365Form(UGController controller, Icon icon, ConnectInfo ci)
			: base(controller, icon, ci)
		{
			UseOfficeHost();
		}

		private void UseOfficeHost()
		{
			HostText.Text = O365Host;
			HostText.ReadOnly = true;
			UseCurUserCheckBox.Checked = false;
			UseCurUserCheckBox.Visible = false;
			Text = ProductManager.ReadResource("App/Strings/ConnectO365Form/Caption");
		}
	}
}
