/*
 * Sends a net-send notification with the given addresses, subject and body. The call runs on the
 * base class's background worker, and failures are retried by the base class.
 */
using System;
using System.Web;

using WelmeVio.BA.Notifications;
using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.BA.Daemons.Core.Commands
{
	[Serializable]
	public class NetSendCommand : Base_NotificationServiceCommand
	{
		private NetSendAddressKeysList netSendAddressKeysList;
		private string subject;
		private string body;

		public NetSendAddressKeysList NetSendAddressKeysList
		{
			get { return netSendAddressKeysList; }
			set { netSendAddressKeysList = value; }
		}

		public string Subject
		{
			get { return subject; }
			set { subject = value; }
		}

		public string Body
		{
			get { return body; }
			set { body = value; }
		}

		public NetSendCommand() : base()
		{ }

		protected override void DoExecute(object sender, IDesign.Threading.DoWorkEventArgs args)
		{
			// NotificationService is resolved lazily from the executing daemon, not serialized
			// with the command.
			NotificationService.NetSend(netSendAddressKeysList, subject, body);
		}
	}
}
