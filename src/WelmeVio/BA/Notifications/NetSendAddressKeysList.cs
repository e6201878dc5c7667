using System;
using System.Collections;

using WelmeVio.BA.GlobalSelections.NetSend;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Net;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// The Net Send recipients of a notification, as keys into the global Net Send list.
	/// </summary>
	[Serializable]
	public class NetSendAddressKeysList : KeysListAncestor
	{
		private string[] recipientKeys;

		public NetSendAddressKeysList()
		{
			this.recipientKeys = new string[0];
		}

		public string[] RecipientKeys
		{
			get { return this.recipientKeys; }
			set { this.recipientKeys = value; }
		}

		/// <summary>
		/// The addresses the keys stand for; keys the global list no longer holds are left out.
		/// </summary>
		public NetSendAddress[] GetNetSendAddresses()
		{
			ArrayList addresses = new ArrayList();
			foreach(string key in this.recipientKeys)
			{
				BANetSendAddress address = NetSendList.Instance.GetNetSendAddressByKey(key);
				if(address != null)
				{
					addresses.Add(address.NetSendAddress);
				}
			}
			return (NetSendAddress[])addresses.ToArray(typeof(NetSendAddress));
		}

		public NetSendLibrary GetNetSendLibrary()
		{
			return new NetSendLibrary(this.GetNetSendAddresses());
		}

		public override string[] GetRecipientStrings()
		{
			ArrayList strings = new ArrayList();
			foreach(NetSendAddress address in this.GetNetSendAddresses())
			{
				strings.Add(address.Address);
			}
			return (string[])strings.ToArray(typeof(string));
		}

		public override int Count
		{
			get { return this.recipientKeys.Length; }
		}

		public override KeysListType KeysListType
		{
			get { return KeysListType.NetSend; }
		}

		/// <summary>
		/// The message is sent by the background service.
		/// </summary>
		public override void Send(Notification notification)
		{
			FlexibleBADaemonProxy.Instance.Notifications.NetSend(this, notification.ToSubject(), notification.ToPlainText());
		}
	}
}
