/*
 * Prints the HTML content to the given printers through the notification service. The work runs on
 * the base class's background worker, which retries on failure.
 */
using System;
using System.Web;

using WelmeVio.BA.Notifications;
using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.BA.Daemons.Core.Commands
{
	[Serializable]
	public class PerformPrintCommand : Base_NotificationServiceCommand
	{
		private PrinterAddressKeysList printerAddressKeysList;
		private string htmlContent;

		public PrinterAddressKeysList PrinterAddressKeysList
		{
			get { return printerAddressKeysList; }
			set { printerAddressKeysList = value; }
		}

		public string HtmlContent
		{
			get { return htmlContent; }
			set { htmlContent = value; }
		}

		public PerformPrintCommand() : base()
		{ }

		protected override void DoExecute(object sender, IDesign.Threading.DoWorkEventArgs args)
		{
			NotificationService.PerformPrint(printerAddressKeysList, htmlContent);
		}
	}
}
