/*
 * Sends an email to the given recipients through the notification service, on the base class's
 * background worker. Subject, body and attachment properties read and write the wrapped
 * MailContent. The parameterless constructor creates that content; the other constructor uses the
 * message it is given.
 */
using System;
using System.Collections;

using WelmeVio.Web.Mail;
using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.BA.Daemons.Core.Commands
{
	[Serializable]
	public class SendEmailCommand : Base_NotificationServiceCommand
	{
		private MailContent content;
		private MailRecipients mailRecipients;

		public MailRecipients MailRecipients
		{
			get { return mailRecipients; }
			set { mailRecipients = value; }
		}

		/// <summary>
		/// Throws NullReferenceException if the constructor was given a null message.
		/// </summary>
		public string Subject
		{
			get { return content.Subject; }
			set { content.Subject = value; }
		}

		public string PlainTextBody
		{
			get { return content.PlainTextBody; }
			set { content.PlainTextBody = value; }
		}

		public string HtmlBody
		{
			get { return content.HTMLBody; }
			set { content.HTMLBody = value; }
		}

		public string[] Attachments
		{
			// Converts the ArrayList to a string array; a non-string element makes ToArray throw
			// InvalidCastException.
			get { return (string[])content.FileAttachments.ToArray(typeof(string)); }
			// Copies the array into a new ArrayList; assigning null throws ArgumentNullException.
			set { content.FileAttachments = new ArrayList(value); }
		}

		public SendEmailCommand()
		{
			content = new MailContent();
		}

		public SendEmailCommand(MailRecipients mailRecipients, MailContent message)
		{
			this.mailRecipients = mailRecipients;
			this.content = message;
		}

		protected override void DoExecute(object sender, IDesign.Threading.DoWorkEventArgs args)
		{
			NotificationService.SendEmail(mailRecipients, content);
		}
	}
}
