using System.Linq;
using WelmeVio.Web.Mail;
using Xunit;

namespace WelmeVio.Tests.WebTests
{
	public class MailRecipientsTests
	{
		private static MailAddress Address(string name, string email, MailContentType type)
		{
			return new MailAddress(name, email) { ContentType = type };
		}

		[Fact]
		public void HeaderListsJoinAddressesWithTheirNames()
		{
			var recipients = new MailRecipients(Address("Ops Team", "ops@example.com", MailContentType.HTML), Address("", "backup@example.com", MailContentType.PlainText));
			recipients.AddCC("Manager", "boss@example.com");
			recipients.AddBCC(new MailAddress("audit@example.com"));

			Assert.Equal(
				"TO:\n\"Ops Team\" <ops@example.com>,backup@example.com\n\n" +
				"CC:\n\"Manager\" <boss@example.com>\n\n" +
				"BCC:\naudit@example.com\n",
				recipients.ToString());
			Assert.Equal(4, recipients.GetAllRecipients().Count);
		}

		[Fact]
		public void RecipientsAreSplitByTheFormatTheyWant()
		{
			var recipients = new MailRecipients(Address("A", "a@example.com", MailContentType.HTML), Address("B", "b@example.com", MailContentType.PlainText));
			recipients.AddCC(Address("C", "c@example.com", MailContentType.PlainText));

			var plain = recipients.GetRecipientsByContentType(MailContentType.PlainText);
			Assert.Equal(new[] { "b@example.com" }, plain.ToList.Cast<MailAddress>().Select(a => a.EmailAddress));
			Assert.Equal(new[] { "c@example.com" }, plain.CcList.Cast<MailAddress>().Select(a => a.EmailAddress));
			Assert.Single(recipients.GetAllRecipientsByContentType(MailContentType.HTML));
			Assert.True(recipients.GetRecipientsByContentType(MailContentType.Summary).IsEmpty());
		}

		[Fact]
		public void AppendingSkipsAddressesAlreadyInTheSameListInAnyCase()
		{
			var recipients = new MailRecipients(Address("A", "a@example.com", MailContentType.HTML));
			var more = new MailRecipients(Address("Other name", "A@EXAMPLE.COM", MailContentType.HTML), Address("A", "a@example.com", MailContentType.PlainText));
			more.AddCC(Address("A", "a@example.com", MailContentType.HTML));

			recipients.AppendRecipients(more);

			Assert.Equal(2, recipients.ToList.Count);
			Assert.Single(recipients.CcList);
			recipients.RemoveRecipient(Address("", "a@example.com", MailContentType.HTML));
			Assert.Single(recipients.ToList);
			Assert.Empty(recipients.CcList);
		}
	}
}
