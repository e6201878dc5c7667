/*
 * Turns a list of keys from GlobalEmailList into email recipients and sends notifications to them.
 * Keys are stored in a plain array that Add and Remove replace with a resized copy. Every read
 * through RecipientKeys first removes keys that no longer resolve in the global list. The lookup
 * helpers use that pruned list to build display strings, MailRecipients or BAMailAddress arrays.
 * Send and the static SendToMailRecipients then build a MailContent and pass it to the daemon
 * proxy.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using WelmeVio.BA.GlobalSelections.Email;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Collections;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Web.Mail;
using WelmeVio.Preferences;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// Summary description for EmailAddressKeysList.
	/// </summary>
	[Serializable]
	public class EmailAddressKeysList : KeysListAncestor
	{
		/// <summary>
		/// Keys into GlobalEmailList in the order they were added. Add does not check for
		/// duplicates, and keys that no longer resolve stay here until the RecipientKeys getter
		/// prunes them.
		/// </summary>
		private string[] recipientKeys;

		public EmailAddressKeysList()
		{
			this.recipientKeys = new string[0];
		}

		#region Static common local strings

		/// <summary>
		/// {0} is filled with the notification subject and {1} with the recipient count. The static
		/// constructor's LocalizedSettings.Load call can replace this text.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerificationAttribute] 
		private static string lsSendingEmailFormat = "Sending email '{0}' to {1} recipients";

		static EmailAddressKeysList()
		{
			LocalizedSettings.Load(typeof(EmailAddressKeysList));
		}

		#endregion

		/// <summary>
		/// Reading this property rewrites the stored array with only the keys that still resolve. A
		/// read therefore also changes what Count reports.
		/// </summary>
		public string[] RecipientKeys
		{
			get
			{
				this.CheckKeysAgainstGlobalList();
				return this.recipientKeys;
			}
			set
			{
				this.recipientKeys = value;
			}
		}

		/// <summary>
		/// GetUpperBound(0) + 1 equals the old length, so the new key goes in the last slot. For
		/// example, ["a","b"] plus "c" gives a 3-slot copy with "c" at index 2; on an empty list
		/// the bound is -1 and the key lands at index 0.
		/// </summary>
		public void Add(string key)
		{
			string[] keysCopy = new string[this.recipientKeys.Length + 1];
			this.recipientKeys.CopyTo(keysCopy, 0);
			keysCopy[this.recipientKeys.GetUpperBound(0) + 1] = key;
			this.recipientKeys = keysCopy;
		}

		/// <summary>
		/// Copies into an array one slot shorter and skips only the first element equal to key. The
		/// list must not be empty, because a length of -1 makes the allocation throw.
		/// </summary>
		public void Remove(string key)
		{
			string[] keysCopy = new string[this.recipientKeys.Length - 1];

			int srcIndex = 0;
			bool removed = false;

			for(int i=0; i < keysCopy.Length; i++)
			{
				if(this.recipientKeys[srcIndex] == key && !removed)
				{
					srcIndex++;
					removed = true;
				}

				keysCopy[i] = this.recipientKeys[srcIndex];
				srcIndex++;
			}
			
			this.recipientKeys = keysCopy;
		}

		/// <summary>
		/// Goes through RecipientKeys, which has just dropped keys whose lookup returned null. Each
		/// remaining key becomes "Name (content type)", with the content type localized by
		/// LocalizedEnums.
		/// </summary>
		public override string[] GetRecipientStrings()
		{
			ArrayList strings = new ArrayList();
			foreach(string key in this.RecipientKeys)
			{
				BAMailAddress multi = GlobalEmailList.Instance.GetBAMailAddressByKey(key);
				strings.Add(multi.Name + " (" + LocalizedEnums.ToString(multi.MailContentType) + ")");
			}
			return (string[])strings.ToArray(typeof(string)); 
		}

		/// <summary>
		/// Skips entries that are null or have an empty EmailAddress, so the result can hold fewer
		/// recipients than Count.
		/// </summary>
		public MailRecipients GetMailRecipients()
		{
			MailRecipients recipients = new MailRecipients();
			foreach(string key in this.RecipientKeys)
			{
				BAMailAddress multi = GlobalEmailList.Instance.GetBAMailAddressByKey(key);
				if (multi != null && multi.EmailAddress != string.Empty)
				{
					recipients.AddTo(multi.MailAddress);
				}
			}
			return recipients;
		}

		public BAMailAddress[] GetBAMailAddresses()
		{
			ArrayList bamails = new ArrayList(this.recipientKeys.Length);
			foreach(string key in this.RecipientKeys)
			{
				BAMailAddress multi = GlobalEmailList.Instance.GetBAMailAddressByKey(key);
				if(multi != null && multi.EmailAddress != string.Empty)
				{
					bamails.Add(multi);
				}
			}

			return (BAMailAddress[])bamails.ToArray(typeof(BAMailAddress)); 
		}

		#region Abstract members

		/// <summary>
		/// Reads the field directly without pruning, so it can still include keys that
		/// RecipientKeys would drop.
		/// </summary>
		public override int Count
		{
			get { return this.recipientKeys.Length; }
		}

		public override KeysListType KeysListType
		{
			get { return KeysListType.Email; }
		}

		#endregion

		#region Overrides

		public override void Send(Notification notification)
		{
			SendToMailRecipients(notification, this.GetMailRecipients());
		}

		#endregion

		/// <summary>
		/// If the notification fails to render plain text, the error is logged and an empty body is
		/// used, so the email is still sent.
		/// </summary>
		private static string PlainText(Notification notification)
		{
			string plainText = "";
			try
			{
				plainText = notification.ToPlainText();
			}
			catch (Exception exc)
			{
				EventLog.LogError(ErrorLevel.Error, "Notification", "", "Unable to prepare PlainText for notification", exc);
			}
			return plainText;
		}

		/// <summary>
		/// Send the notification to the MailRecipients specified
		/// </summary>
		/// <param name="notification"></param>
		/// <param name="recipients"></param>
		public static void SendToMailRecipients(Notification notification, MailRecipients recipients)
		{
			// The debug log entry records the subject and the total from GetAllRecipients, with
			// the recipients' ToString as detail.
			EventLog.LogEvent(EventLevel.Debug, "Notification", string.Format(lsSendingEmailFormat, notification.ToSubject(), recipients.GetAllRecipients().Count), recipients.ToString());

			MailContent mailContent = new MailContent();
			// Inline images in the HTML body are resolved against the reports folder from
			// BasicPreferences.
			mailContent.InlineImageBasePath = BasicPreferences.GetInstance().ReportsPath;
			mailContent.Subject = notification.ToSubject();
			mailContent.PlainTextBody = PlainText(notification);
			mailContent.HTMLBody = HTMLLineBreaker.BreakDocument(notification.ToHTML(), 400);
			mailContent.FileAttachments = new ArrayList(notification.ToAttachments());

			FlexibleBADaemonProxy.Instance.Notifications.SendEmail(recipients, mailContent);
        }

		public bool Contains(string key)
		{
			foreach(string contained in this.RecipientKeys)
			{
				if(contained == key)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Asks the global list to refresh its validity check first, then keeps, in order, only the
		/// keys that GetBAMailAddressByKey still resolves.
		/// </summary>
		private void CheckKeysAgainstGlobalList()
		{
			GlobalEmailList.Instance.CheckAddressValidity();
			ArrayList validKeys = new ArrayList();
			foreach(string recipientKey in this.recipientKeys)
			{
				if (GlobalEmailList.Instance.GetBAMailAddressByKey(recipientKey) != null)
				{
					validKeys.Add(recipientKey);
				}
			}
			this.recipientKeys = (string[])validKeys.ToArray(typeof(string));
		}
	}
}
