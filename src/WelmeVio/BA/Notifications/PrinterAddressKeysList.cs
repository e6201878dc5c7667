using System;
using System.Collections;

using WelmeVio.BA.GlobalSelections.Printer;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Drawing.Printing;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// The printers a notification is printed on, as keys into the global printer list.
	/// </summary>
	[Serializable]
	public class PrinterAddressKeysList : KeysListAncestor
	{
		private string[] recipientKeys;

		public PrinterAddressKeysList()
		{
			this.recipientKeys = new string[0];
		}

		public string[] RecipientKeys
		{
			get { return this.recipientKeys; }
			set { this.recipientKeys = value; }
		}

		/// <summary>
		/// The printer names the keys stand for; keys the global list no longer holds are left out.
		/// </summary>
		public override string[] GetRecipientStrings()
		{
			ArrayList strings = new ArrayList();
			foreach(string key in this.recipientKeys)
			{
				BAPrinterAddress address = GlobalPrinterList.Instance.GetPrinterAddressByKey(key);
				if(address != null)
				{
					strings.Add(address.Address);
				}
			}
			return (string[])strings.ToArray(typeof(string));
		}

		public PrintingLibrary GetPrintingLibrary()
		{
			return new PrintingLibrary(new ArrayList(this.GetRecipientStrings()));
		}

		public override int Count
		{
			get { return this.recipientKeys.Length; }
		}

		public override KeysListType KeysListType
		{
			get { return KeysListType.Printer; }
		}

		/// <summary>
		/// The report is printed by the background service.
		/// </summary>
		public override void Send(Notification notification)
		{
			FlexibleBADaemonProxy.Instance.Notifications.PerformPrint(this, notification.ToHTML());
		}
	}
}
