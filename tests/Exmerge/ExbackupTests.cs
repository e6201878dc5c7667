using WelmeVio.BA.Exmerge.Exbackup;
using Xunit;

namespace WelmeVio.Tests.ExmergeTests
{
	public class ExbackupTests
	{
		[Theory]
		[InlineData(0u, false, false, false, false)]
		[InlineData(10u, false, false, true, true)]
		[InlineData(11u, false, true, true, true)]
		[InlineData(0u, true, false, false, true)]
		public void PstCapabilitiesFollowTheMapiFound(uint outlookMajorVersion, bool exchangeMapi, bool unicode, bool outlookPst, bool anyMapi)
		{
			MAPIDetector detector = new MockMAPIDetector(outlookMajorVersion, exchangeMapi);

			Assert.Equal(unicode, detector.IsUnicodePSTSupported);
			Assert.Equal(outlookPst, detector.IsOutlookPSTSupported);
			Assert.Equal(exchangeMapi, detector.IsExchangePSTSupported);
			Assert.Equal(anyMapi, detector.IsMAPISupported);
		}

		[Fact]
		public void FolderErrorsAreKeptOncePerFolderAndShownWithTheFolderName()
		{
			var errors = new ProcessingErrors();
			errors.AddFolderErrorMessage("Inbox", "W", "item skipped");
			errors.AddFolderErrorMessage("Inbox", "W", "item skipped");
			errors.AddFolderErrorMessage(null, "E", "no folder");

			Assert.Equal(new[] { "Inbox", "" }, errors.FoldersWithErrors);
			Assert.Equal(new[] { "(W) [Folder 'Inbox'] item skipped" }, errors["Inbox"].FormattedMessages);
			Assert.Empty(errors["Drafts"]);
		}

		[Fact]
		public void ErrorListsShowEverythingSortedByTagOnlyWhenAnErrorIsAmongThem()
		{
			var list = new ExbackupErrorList();
			list.Add(new ExbackupError("W", "warning"));
			Assert.Empty(list.FormattedErrorMessages);

			list.Add(new ExbackupError("E", "failed"));
			Assert.Equal(new[] { "(W) warning", "(E) failed" }, list.FormattedErrorMessages);
			Assert.Equal(new[] { "(E) failed", "(W) warning" }, list.FormattedMessages);
		}

		/// <summary>
		/// A second session started on the same thread before the first logged its summary: the
		/// first session's items still count in the totals.
		/// </summary>
		[Fact]
		public void ASessionFollowedOnItsThreadBeforeItsSummaryStillCountsItsItems()
		{
			var parser = new ExbackupParser();
			foreach (string line in new[]
			{
				"(I) 0/ExBackup build of 1.0 starting",
				"(I) 1a/Session #1 created for mailbox: /o=Org/cn=alice",
				"(I) 1a/Opened Exchange Mailbox for \"Alice\"",
				"(I) 1a/Writing message 101",
				"(I) 1a/Session #2 created for mailbox: /o=Org/cn=bob",
				"(I) 1a/Opened Exchange Mailbox for \"Bob\"",
				"(I) 1a/Writing message 201",
			})
				parser.Parse(line);
			parser.ForceFinish();

			Assert.Equal(2u, parser.TotalItemsProcessedCount);
		}
	}
}
