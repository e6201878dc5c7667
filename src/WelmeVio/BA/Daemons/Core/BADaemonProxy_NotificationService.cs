// This file was generated via the tool 'Proxy Generator'.
// DO NOT EDIT MANUALLY. You will lose the changes made to this file when you regenerate it!

using System;
using System.Web.Hosting;
using System.Runtime.Remoting;

using WelmeVio.BA.GlobalSelections.File;
using WelmeVio.BA.Notifications;
using WelmeVio.Web.Mail;

using WelmeVio.BA.Daemons.Core.Commands;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.BA.Licensing.MOP.API;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Logging;
using WelmeVio.Runtime.Remoting;

namespace WelmeVio.BA.Daemons.Core
{
	//GENERATION: CLASS_BEGIN
	//GENERATION: SERVICELOCATOR_BEGIN (GetService)
	[System.Serializable]
	public class BADaemonProxy_NotificationService : BADaemonProxy_Base
	{
		public
		BADaemonProxy_NotificationService(BADaemonProxy_Base source) : base(source) {}

		#region Service Locator
		public override object GetService(IDaemonCommand daemonCommand)
		{
			if (redirected)
			{
                return FlexibleBADaemonProxy.Instance.Notifications.WithNoSponsorship;
            }

			return ((BACommandDaemon) daemonCommand.CommandDaemon).NotificationService;
		}
		#endregion
	//GENERATION: SERVICELOCATOR_END


		//GENERATION: REMOTE_ACCESSOR_METHOD
		public void SendEmail(WelmeVio.Web.Mail.MailRecipients mailRecipients, WelmeVio.Web.Mail.MailContent message) {
			if (redirected) {
				throw new NotSupportedException("redirected SendEmail");
			}

			SendEmailCommand emailCommand = new SendEmailCommand(mailRecipients, message);
			ICommandAsyncResult result = BeginInvoke(
				emailCommand,
				new AsyncCallback(EnsureCommandEnded),
				null);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public void SendEmail(WelmeVio.Web.Mail.MailRecipients mailRecipients, string subject, string plainTextBody, string htmlBody, string[] attachments) {
			if (redirected) {
				throw new NotSupportedException("redirected SendEmail");
			}

			SendEmailCommand emailCommand = new SendEmailCommand();
			emailCommand.MailRecipients = mailRecipients;
			emailCommand.Subject = subject;
			emailCommand.PlainTextBody = plainTextBody;
			emailCommand.HtmlBody = htmlBody;
			emailCommand.Attachments = attachments;
			ICommandAsyncResult result = BeginInvoke(
				emailCommand,
				new AsyncCallback(EnsureCommandEnded),
				null);
		}

		//GENERATION: REMOTE_ACCESSOR_METHOD
		public void NetSend(WelmeVio.BA.Notifications.NetSendAddressKeysList netSendAddressKeysList, string subject, string body) {
			if (redirected) {
				throw new NotSupportedException("redirected NetSend");
			}

			NetSendCommand netSendCommand = new NetSendCommand();
			netSendCommand.NetSendAddressKeysList = netSendAddressKeysList;
			netSendCommand.Subject = subject;
			netSendCommand.Body = body;
			ICommandAsyncResult result = BeginInvoke(
				netSendCommand,
				new AsyncCallback(EnsureCommandEnded),
				null);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public void PerformPrint(WelmeVio.BA.Notifications.PrinterAddressKeysList printerAddressKeysList, string htmlContent) {
			if (redirected) {
				throw new NotSupportedException("redirected PerformPrint");
			}

			PerformPrintCommand performPrintCommand = new PerformPrintCommand();
			performPrintCommand.PrinterAddressKeysList = printerAddressKeysList;
			performPrintCommand.HtmlContent = htmlContent;
			ICommandAsyncResult result = BeginInvoke(
				performPrintCommand,
				new AsyncCallback(EnsureCommandEnded),
				null);
		}

		//GENERATION: REMOTE_ACCESSOR_METHOD
		public void SaveFile(string filename, WelmeVio.BA.GlobalSelections.File.FileNotificationDestination dest, string content) {
			if (redirected) {
				throw new NotSupportedException("redirected SaveFile");
			}

			SaveFileCommand notificationCommand = new SaveFileCommand();
			notificationCommand.Content = content;
			notificationCommand.FileName = filename;
			notificationCommand.Destination = dest;
			ICommandAsyncResult result = BeginInvoke(
				notificationCommand,
				new AsyncCallback(EnsureCommandEnded),
				null);
		}

	//GENERATION: CLASS_END
	}
}
