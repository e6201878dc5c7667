using System;
using System.IO;
using System.Linq;
using System.Text;
using WelmeVio.Ransomware.Common.Enums;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Deserializers;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.FileSystem;
using WelmeVio.Ransomware.RuleDefinitions.Common;
using WelmeVio.Ransomware.RuleDefinitions.FileEntropy;
using WelmeVio.Ransomware.Rules;
using WelmeVio.Ransomware.Rules.Common;
using Xunit;

namespace WelmeVio.Tests.Ransomware
{
	public class EntropyDetectionTests
	{
		[Fact]
		public void EncryptedLookingFileIsFlaggedAndPlainTextPasses()
		{
			string folder = Path.Combine(Path.GetTempPath(), "csg-scan-" + Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			string plain = Path.Combine(folder, "letter.txt");
			File.WriteAllText(plain, string.Concat(Enumerable.Repeat("Dear customer, your backup ran well last night and all files were copied. ", 200)), Encoding.ASCII);
			string encrypted = Path.Combine(folder, "letter.docx.locked");
			var bytes = new byte[64 * 1024];
			new Random(20).NextBytes(bytes);
			File.WriteAllBytes(encrypted, bytes);

			// The rule definition shipped with the detector, read without its signature check.
			string definitionFile = Path.Combine(Path.GetDirectoryName(typeof(EntropyDetectionTests).Assembly.Location), "..", "..", "..", "..", "src", "WelmeVio", "Ransomware", "RuleDefinitions", "FileEntropy", "FileEntropy.xml");
			var definition = (FileEntropyRuleDefinition)new Deserializer<RuleDefinition>().Deserialize(definitionFile, typeof(FileEntropyRuleDefinition));
			var logging = new ListLoggingFacade();
			var runner = new RuleGroupRunner();
			runner.AddRuleRunner(new RuleRunner(new FileEntropyRule(new FileReader(logging), logging), definition, RuleCommand.None, 0));
			var options = new RansomwareDetectorOptions("Default", new[] { folder }.ToList(), false, null, null, null, null);
			var files = new IFileInfoAdapter[] { new FileInfoAdapter(plain), new FileInfoAdapter(encrypted) };

			var result = new OverallResult();
			result.AddResult(runner.RunRules(files, options, 1, 1, logging));

			Assert.Equal(ThreatRating.ConfirmedThreat, result.OverallThreatRating);
			Assert.Equal(new[] { encrypted }, result.SuspiciousFiles[RuleType.FileEntropy].Select(f => f.FullName));
			Directory.Delete(folder, true);
		}
	}
}
