using System.IO;
using WelmeVio.Ransomware.Whitelists;
using Xunit;

namespace WelmeVio.Tests.Ransomware
{
	public class WhitelistTests
	{
		[Fact]
		public void WhitelistedExtensionsDirectoriesAndNamesAreDropped()
		{
			string root = Path.Combine(Path.GetTempPath(), "whitelist");
			var whitelist = new Whitelist();
			whitelist.Extensions.Add("tmp");
			whitelist.Directories.Add(Path.Combine(root, "cache"));
			whitelist.FileNames.Add("desktop.ini");

			string kept = Path.Combine(root, "report.docx");
			string keptBesideCache = Path.Combine(root, "cachedata", "a.bin");
			var survivors = whitelist.Apply(new[]
			{
				kept,
				Path.Combine(root, "~report.TMP"),
				Path.Combine(root, "cache", "a.bin"),
				keptBesideCache,
				Path.Combine(root, "Desktop.ini")
			});

			Assert.Equal(new[] { kept, keptBesideCache }, survivors);
		}
	}
}
