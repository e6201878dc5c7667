using System.Collections.Generic;
using System.IO;
using WelmeVio.Ransomware.Common.Enums;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.Playlists.Common;
using WelmeVio.Ransomware.Rules.Common;
using Xunit;

namespace WelmeVio.Tests.Ransomware
{
	public class OverallResultTests
	{
		private static RuleGroupResult Group(string name, params RuleResult[] ruleResults)
		{
			var group = new RuleGroupResult { GroupName = name };
			foreach (var ruleResult in ruleResults)
			{
				group.AddResult(ruleResult);
			}
			return group;
		}

		private static RuleResult Rule(RuleType ruleType, int effectiveness, bool threat)
		{
			var suspicious = threat ? new[] { new FileInfoAdapter(Path.Combine(Path.GetTempPath(), ruleType + ".locked")) } : new FileInfoAdapter[0];
			return new RuleResult(suspicious) { RuleType = ruleType, EffectivenessRating = effectiveness, IsFinalLevel = true };
		}

		[Fact]
		public void RatingWeighsFinalRulesByEffectiveness()
		{
			// One hit in four parts of effectiveness scores 1 * 3/4 + 10 * 1/4 = 3.25: suspected.
			var suspected = new OverallResult();
			suspected.AddResult(Group(null, Rule(RuleType.FileSize, 3, false), Rule(RuleType.FileEntropy, 1, true)));
			Assert.Equal(ThreatRating.SuspectedThreat, suspected.OverallThreatRating);

			// The other way round it scores 7.75: confirmed.
			var confirmed = new OverallResult();
			confirmed.AddResult(Group(null, Rule(RuleType.FileSize, 1, false), Rule(RuleType.FileEntropy, 3, true)));
			Assert.Equal(ThreatRating.ConfirmedThreat, confirmed.OverallThreatRating);

			var clean = new OverallResult();
			clean.AddResult(Group(null, Rule(RuleType.FileSize, 1, false), Rule(RuleType.FileEntropy, 3, false)));
			Assert.Equal(ThreatRating.NoThreat, clean.OverallThreatRating);
		}

		[Fact]
		public void ConjunctiveGroupThatDisagreesLeavesTheScanIncomplete()
		{
			var result = new OverallResult { PlaylistOptions = new PlaylistOptions { ConjunctiveGroups = new List<string> { "both" } } };
			result.AddResult(Group(null, Rule(RuleType.FileSize, 1, false)));
			result.AddResult(Group("both", Rule(RuleType.FileEntropy, 5, true)));
			result.AddResult(Group("both", Rule(RuleType.FileExtension, 5, false)));

			Assert.Equal(ThreatRating.ScanIncomplete, result.OverallThreatRating);
		}
	}
}
