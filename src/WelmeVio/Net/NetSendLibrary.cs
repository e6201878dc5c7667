using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace WelmeVio.Net
{
	/// <summary>
	/// Sends a message to Net Send recipients (users or machines) through the Windows messenger
	/// call that "net send" uses.
	/// </summary>
	public class NetSendLibrary
	{
		private readonly NetSendAddress[] addresses;

		public NetSendLibrary(NetSendAddress[] addresses)
		{
			this.addresses = addresses;
		}

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int NetMessageBufferSend(string servername, string msgname, string fromname, byte[] buf, int buflen);

		/// <summary>
		/// One message a recipient, the subject on its first line; a recipient that can't be
		/// reached fails the call with the system's error.
		/// </summary>
		public void SendMessage(string subject, string body)
		{
			byte[] message = System.Text.Encoding.Unicode.GetBytes(subject + Environment.NewLine + body);
			foreach (NetSendAddress address in addresses)
			{
				int result = NetMessageBufferSend(null, address.Address, null, message, message.Length);
				if (result != 0)
				{
					throw new Win32Exception(result, "Net send to '" + address.Address + "' failed");
				}
			}
		}
	}
}
