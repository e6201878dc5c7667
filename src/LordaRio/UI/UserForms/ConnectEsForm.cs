using System.Drawing;
using LordaRio.ServiceClasses;

namespace LordaRio.UI.UserForms
{
	/// <summary>
	/// The main window's Exchange Server connect dialog: the connect form, as the main window
	/// names it.
	/// </summary>
	public class ConnectEsForm : ConnectForm
	{
		public ConnectEsForm(UGController controller, Icon icon, string originalMailbox, string host = "")
			: base(controller, icon, originalMailbox, host)
		{
		}

		public ConnectEsForm(UGController controller, Icon icon, ConnectInfo ci)
			: base(controller, icon, ci)
		{
		}
	}
}
