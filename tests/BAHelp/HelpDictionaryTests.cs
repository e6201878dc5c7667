using WelmeVio.BA.Help;
using WelmeVio.BA.Help.Keys;
using WelmeVio.Custom;
using WelmeVio.Help;
using WelmeVio.Preferences;
using Xunit;

namespace WelmeVio.Tests.BAHelp
{
	/// <summary>
	/// The help links the screens and the web service's preferences hand out
	/// (HelpFactory.GetHelpDictionary().Get(key)): each key's page on the support redirector, with
	/// the product, build, language and version of this installation; keys of different screens
	/// that share a number lead to their own pages; a key with no page gives no link.
	/// </summary>
	public class HelpDictionaryTests
	{
		[Fact]
		public void AHelpKeyGivesItsPagesLinkAndAKeyWithoutAPageNone()
		{
			HelpDictionary help = HelpFactory.GetHelpDictionary();
			BasicPreferences preferences = BasicPreferences.GetInstance();
			string query = "source=" + WelmeVio.Software.Software.Instance.ProductID + "&build=" + CustomBuild.Instance.Name
				+ "&lang=" + preferences.LanguageCode + "&version=" + preferences.VersionNumber;

			Assert.Equal("https://www.vendor.example/support/redirector.php?" + query + "&link=multisite-manager/digital-certificates.htm",
				help.Get(MultiSiteManager.Main.digitalCertificates));
			Assert.EndsWith("&link=getting-started/prinerex-overview.htm", help.Get(HelpDictionary.Main.overview));
			Assert.EndsWith("&link=prinerex/hyper-v/overview.htm", help.Get(WelmeVio.BA.Help.Keys.HyperV.Main.overview));
			Assert.Equal("https://www.vendor.example/support/redirector.php?" + query + "&article=prinerex/manage/sql-servers.htm",
				help.GetSupportArticleURL(Manage.Main.sqlServers));

			Assert.Equal(string.Empty, help.Get((Backup.Main)99));
			Assert.Equal(string.Empty, help.GetSupportArticleURL((Backup.Main)99));
		}
	}
}
