using System.Collections.Generic;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Validation;
using WelmeVio.Windows.Forms.Validation.Validators;
using Xunit;

namespace WelmeVio.Tests.FormsTests
{
	public class ValidationTests
	{
		[Fact]
		public void VirtualFolderIsRefusedWithAMessageNamingTheField()
		{
			var errors = new List<string>();
			var validator = new NonVirtualPathValidator();

			Assert.False(validator.Validate("::{20D04FE0-3AEA-1069-A2D8-08002B30309D}", "Backup destination", errors));
			Assert.Equal(new[] { "Backup destination must be a non-virtual path, either drive-rooted or UNC" }, errors);

			Assert.True(validator.Validate(@"C:\Backups", "Backup destination", errors));
			Assert.True(validator.Validate(string.Empty, "Backup destination", errors));
			Assert.Single(errors);
		}

		[Fact]
		public void PortRangeAndRequiredAddressAreChecked()
		{
			var errors = new List<string>();

			Assert.True(new TcpPortValidator().Validate("65535", "Port", errors));
			Assert.False(new TcpPortValidator().Validate("0", "Port", errors));
			Assert.False(new EmailAddressValidator(false).Validate(string.Empty, "E-mail", errors));
			Assert.True(new EmailAddressValidator().Validate(string.Empty, "E-mail", errors));
			Assert.False(new EmailAddressValidator().Validate("someone@", "E-mail", errors));

			Assert.Equal(3, errors.Count);
			Assert.Equal("Port must be a port number from 1 to 65535.", errors[0]);
		}

		/// <summary>
		/// An entry field that checks its text with one rule, as the screens' text boxes do.
		/// </summary>
		private class CheckedField : TextBox, IValidatable
		{
			private readonly IValidator rule;
			private readonly bool abortOnFailure;
			public int Asked;

			public CheckedField(IValidator rule, string text, bool abortOnFailure = false)
			{
				this.rule = rule;
				this.abortOnFailure = abortOnFailure;
				Text = text;
			}

			public bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
			{
				Asked++;
				bool ok = rule.Validate(Text, Name, errorStringList);
				if (!ok && abortOnFailure)
					abortValidation = true;
				return ok;
			}
		}

		[Fact]
		public void ContainerChecksEveryFieldInsideItUntilOneAborts()
		{
			var panel = new Panel();
			var path = new CheckedField(new NonVirtualPathValidator(), "::{desktop}") { Name = "Path" };
			var aborting = new CheckedField(new NonVirtualPathValidator(), "::{network}", true) { Name = "Share" };
			var last = new CheckedField(new NonVirtualPathValidator(), "::{printers}") { Name = "Printer" };
			panel.Controls.Add(path);
			panel.Controls.Add(aborting);
			var container = new SettingContainer();
			container.Controls.Add(panel);
			container.Controls.Add(last);

			var errors = new List<string>();
			bool abort = false, disableBypass = false;
			Assert.False(container.ValidateMe(errors, ref abort, ref disableBypass));

			Assert.True(abort);
			Assert.Equal(2, errors.Count);
			Assert.StartsWith("Path ", errors[0]);
			Assert.StartsWith("Share ", errors[1]);
			Assert.Equal(0, last.Asked);
		}
	}
}
