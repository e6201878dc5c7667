using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using WelmeVio.Custom;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// Whether this build is a beta and how long it may run. A beta build carries a pre-release
	/// version ending in "-beta" (AssemblyInformationalVersion) and its expiry date as the
	/// assembly metadata "BetaExpiry" (yyyy-MM-dd); a beta without a readable expiry counts as
	/// expired. A release build is never beta, never expired.
	/// </summary>
	public class BetaVersion
	{
		private const string BetaTag = "-beta";
		private const string BetaExpiryKey = "BetaExpiry";

		private static readonly Lazy<BetaVersion> instance = new Lazy<BetaVersion>(() => new BetaVersion(typeof(BetaVersion).Assembly));

		private readonly bool isBetaVersion;
		private readonly DateTime betaExpiry;

		public static BetaVersion Instance
		{
			get { return instance.Value; }
		}

		private BetaVersion(Assembly build)
		{
			var informational = build.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
			isBetaVersion = informational != null && informational.InformationalVersion.EndsWith(BetaTag, StringComparison.OrdinalIgnoreCase);

			var expiry = build.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == BetaExpiryKey);
			DateTime parsed;
			betaExpiry = expiry != null && DateTime.TryParseExact(expiry.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)
				? parsed
				: DateTime.MinValue;
		}

		public bool IsBetaVersion
		{
			get { return isBetaVersion; }
		}

		/// <summary>The last day the beta runs; DateTime.MinValue when the build sets none.</summary>
		public DateTime BetaExpiry
		{
			get { return betaExpiry; }
		}

		public bool IsBetaExpired
		{
			get { return isBetaVersion && DateTime.Today > betaExpiry; }
		}

		/// <summary>A beta that has not expired yet.</summary>
		public bool IsBetaAvailable
		{
			get { return isBetaVersion && !IsBetaExpired; }
		}

		/// <summary>Whole days the beta still runs (0 on its last day and after).</summary>
		public int BetaDaysLeft
		{
			get { return IsBetaAvailable ? (betaExpiry - DateTime.Today).Days : 0; }
		}

		/// <summary>The beta's last week.</summary>
		public bool IsInBetaMajorWarningPeriod
		{
			get { return IsBetaAvailable && BetaDaysLeft <= 7; }
		}

		/// <summary>The week before the beta's last week.</summary>
		public bool IsInBetaMinorWarningPeriod
		{
			get { return IsBetaAvailable && BetaDaysLeft > 7 && BetaDaysLeft <= 14; }
		}

		/// <summary>Where beta feedback goes: the build's support address.</summary>
		public string SupportEmailAddress
		{
			get { return CustomBuild.Instance.SupportEmailAddress; }
		}
	}
}
