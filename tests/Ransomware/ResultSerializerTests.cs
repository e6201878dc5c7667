using System.IO;
using System.Linq;
using System.Xml.Linq;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Ransomware.Serializers;
using Xunit;

namespace WelmeVio.Tests.Ransomware
{
	public class ResultSerializerTests
	{
		[Fact]
		public void ResultIsWrittenAsXmlWithRatingAndSuspiciousFiles()
		{
			string folder = Path.Combine(Path.GetTempPath(), "csg-results-" + Path.GetRandomFileName());
			string encrypted = Path.Combine(folder, "photo.jpg.locked");
			var ruleResult = new RuleResult(new FileInfoAdapter(encrypted))
			{
				RuleType = RuleType.FileEntropy,
				IsFinalLevel = true,
				EffectivenessRating = 5
			};
			var group = new RuleGroupResult();
			group.AddResult(ruleResult);
			var result = new OverallResult { Header = new OverallResultHeader() };
			result.AddResult(group);

			string xmlFile = Path.Combine(folder, "1.1.xml");
			new ResultSerializer(new PlainVolumeFacade(), new ListLoggingFacade()).Serialize(result, xmlFile);

			XElement root = XDocument.Load(xmlFile).Root;
			Assert.Equal("CryptoDetectorResult", root.Name.LocalName);
			Assert.Equal("ConfirmedThreat", root.Element("OverallThreatRating").Value);
			Assert.Contains(root.Descendants("ScannerPath"), e => e.Value == encrypted);
			Directory.Delete(folder, true);
		}
	}
}
