/*
 * Converts paths between the Windows form used internally and a URL form, where a network prefix
 * becomes NETWORK:/ and a \\?\ prefix becomes GUEST:/, with slashes swapped.
 */
namespace WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard
{
	public static class CryptoSafeGuardInfectionExtensions
	{
		private const string NetworkUrlPrefix = "NETWORK:/";
		private const string GuestUrlPrefix = "GUEST:/";
		private const string NetworkPathPrefix = @"\\";
		private const string GuestPathPrefix = @"\\?\";

		public static string RemoveNetworkAndGuestPrefixes(this string path)
		{
			// Strips every leading backslash and question mark, whatever their count, so both
			// prefix kinds are removed.
			return path.TrimStart('\\', '?');
		}

		public static string ToLocalPath(this string urlPath)
		{
			string localPath = urlPath;
			// Only the leading prefix is swapped.
			if (urlPath.StartsWith(NetworkUrlPrefix, System.StringComparison.OrdinalIgnoreCase))
			{
				localPath = NetworkPathPrefix + urlPath.Substring(NetworkUrlPrefix.Length);
			}
			else if (urlPath.StartsWith(GuestUrlPrefix, System.StringComparison.OrdinalIgnoreCase))
			{
				localPath = GuestPathPrefix + urlPath.Substring(GuestUrlPrefix.Length);
			}
			// Only use "Windows" format internally
			localPath = localPath.Replace('/', '\\');

			// Local paths always end in a backslash. For example, NETWORK:/srv/share becomes
			// \\srv\share\, while an empty input stays empty.
			if (!string.IsNullOrEmpty(localPath) && !localPath.EndsWith(@"\"))
			{
				localPath += @"\";
			}
			return localPath;
		}

		public static string ToUrlPath(this string localPath, CryptoSafeGuardInfectionEntryInfoPathType pathType)
		{
			string prefix = string.Empty;
			if (pathType == CryptoSafeGuardInfectionEntryInfoPathType.Network)
			{
				prefix = NetworkUrlPrefix;
			}
			else if (pathType == CryptoSafeGuardInfectionEntryInfoPathType.Guest)
			{
				prefix = GuestUrlPrefix;
			}
			// For example, \\srv\share\f with Network type gives NETWORK:/srv/share/f.
			return prefix + localPath.RemoveNetworkAndGuestPrefixes().Replace('\\', '/');
		}
	}
}
