/*
 * A report notification whose recipients are a MailRecipients list supplied directly, rather than
 * keys in a KeysListAncestor. It starts from fresh ReportNotificationSettings and the default
 * report subject. Send bypasses Recipients and goes straight to
 * EmailAddressKeysList.SendToMailRecipients.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.GlobalSelections.Email;
using WelmeVio.Collections;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Web.Mail;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// This notification is based on a MailRecipients list. 
	/// </summary>
	[Serializable]
    [ClassSetting(ClassSectionType.Performance)]
	public class MailRecipientsReportNotificationInstance : ReportNotificationInstance
	{
		private MailRecipients recipients;

		public MailRecipientsReportNotificationInstance(MailRecipients recipients, BackupJobExecution execution)
			: base(new ReportNotificationSettings(), execution)
		{
			// The subject holds %-delimited placeholders, which the Subject getter passes through
			// RequestTranslate.
			base.Subject = NotificationDefault.DefaultReportSubject;
			this.recipients = recipients;
		}

		public MailRecipientsReportNotificationInstance(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{

		}

		public override void Send()
		{
			EmailAddressKeysList.SendToMailRecipients(this, this.recipients);
		}
	}
}
