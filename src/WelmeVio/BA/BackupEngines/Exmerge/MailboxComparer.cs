/*
 * Orders ExchangeMailbox objects by MailboxID regardless of case, by lowercasing both ids before a
 * culture-sensitive String.Compare.
 */
using System;
using System.Collections;
using WelmeVio.BA.IO.ExchangePicker.Helpers;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	internal class MailboxComparer : IComparer
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			ExchangeMailbox mbx1 = (ExchangeMailbox) x;
			ExchangeMailbox mbx2 = (ExchangeMailbox) y;
			return String.Compare (mbx1.MailboxID.ToLower(), mbx2.MailboxID.ToLower());
		}

		/// <summary>
		/// Applies the same lowercased comparison against a plain id string, so its results agree
		/// with the order that Compare produces.
		/// </summary>
		public int CompareToString(object x, string y)
		{
			ExchangeMailbox mbx1 = (ExchangeMailbox) x;

			return string.Compare(mbx1.MailboxID.ToLower(), y.ToLower());
		}

		#endregion
	}
}
