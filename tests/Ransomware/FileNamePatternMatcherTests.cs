using System.IO;
using System.Linq;
using System.Threading;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Matchers;
using Xunit;

namespace WelmeVio.Tests.Ransomware
{
	public class FileNamePatternMatcherTests
	{
		[Fact]
		public void WildcardsMatchWholeNamesIgnoringCase()
		{
			var files = new[] { "report.docx.LOCKED", "photo.jpg", "HOW_TO_DECRYPT.txt", "notlocked" }
				.Select(n => (IFileInfoAdapter)new FileInfoAdapter(Path.Combine(Path.GetTempPath(), n)));

			var found = new FileNamePatternMatcher()
				.GetFilesMatchingAnyPattern(files, new[] { "*.locked", "how_to_decrypt.???" }, CancellationToken.None)
				.Select(f => f.Name).OrderBy(n => n).ToArray();

			Assert.Equal(new[] { "HOW_TO_DECRYPT.txt", "report.docx.LOCKED" }, found);
		}
	}
}
