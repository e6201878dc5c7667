/*
 * Builds a tree of infection entries from flat path records by splitting each relative path at
 * backslashes. Each level is a dictionary keyed by one path component, and AddEntry finds or
 * creates the node for the current component. It then recurses into that node's Children from the
 * next component, incrementing the node's count when the deeper call adds something.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard
{
	public class CryptoSafeGuardInfectionEntryCollection : Dictionary<string, CryptoSafeGuardInfectionEntry>
	{
		public CryptoSafeGuardInfectionEntryCollection() { }

		public CryptoSafeGuardInfectionEntryCollection(IEnumerable<CryptoSafeGuardInfectionEntryInfo> allEntryInfo)
		{
			foreach (CryptoSafeGuardInfectionEntryInfo entryInfo in allEntryInfo)
			{
				AddEntry(entryInfo, 0);
			}
		}

		/// <summary>
		/// Take relative a\b\c.txt with absolute D:\x\a\b\c.txt. Start 0 yields node a (absolute
		/// D:\x\a), start 2 yields b (D:\x\a\b), and start 4 yields c.txt with the full path. The
		/// call at 10 returns false, so c.txt keeps a count of 0 while a and b each gain 1.
		/// </summary>
		private bool AddEntry(CryptoSafeGuardInfectionEntryInfo entryInfo, int startIndex)
		{
			string relativePath = entryInfo.RelativePath;
			int endIndex;
			if (!TryGetEndIndex(relativePath, startIndex, out endIndex))
				return false;

			int pathPortionLength = endIndex - startIndex;
			string relativePathPortion = relativePath.Substring(startIndex, pathPortionLength);
			// A doubled or leading backslash gives an empty component and stops the record at that
			// level.
			if (string.IsNullOrEmpty(relativePathPortion))
				return false;

			string absolutePathPortion = GetAbsolutePathPortion(entryInfo.AbsolutePath, relativePath, pathPortionLength, startIndex);

			CryptoSafeGuardInfectionEntry infectionEntry =
				GetOrCreateInfectionEntry(entryInfo.PathType, absolutePathPortion, relativePathPortion);

			// Add child (directory or file).
			if (infectionEntry.Children.AddEntry(entryInfo, endIndex + 1))
			{
				++infectionEntry.TotalFileDescendents;
			}
			return true;
		}

		private bool TryGetEndIndex(string relativePath, int startIndex, out int endIndex)
		{
			endIndex = -1;
			int totalLength = relativePath.Length;

			if (startIndex >= totalLength)
				return false;

			endIndex = relativePath.IndexOf(@"\", startIndex, System.StringComparison.OrdinalIgnoreCase);
			if (endIndex == -1)
				endIndex = totalLength;
			return true;
		}

		private string GetAbsolutePathPortion(string absolutePath, string relativePath, int relativePathPortionLength, int startIndex)
		{
			int differenceLength = absolutePath.Length - relativePath.Length;
			int absoluteEndIndex = startIndex + differenceLength + relativePathPortionLength;
			return absolutePath.Substring(0, absoluteEndIndex);
		}

		private CryptoSafeGuardInfectionEntry GetOrCreateInfectionEntry(CryptoSafeGuardInfectionEntryInfoPathType pathType, string absolutePathPortion, string relativePathPortion)
		{
			CryptoSafeGuardInfectionEntry infectionEntry;
			if (!TryGetValue(relativePathPortion, out infectionEntry))
			{
				// Did not exist, we'll add it.
				infectionEntry = new CryptoSafeGuardInfectionEntry(new CryptoSafeGuardInfectionEntryInfo(absolutePathPortion, relativePathPortion, pathType));
				// New nodes take the path type of the record that created them; later records
				// reaching an existing node do not change it.
				Add(relativePathPortion, infectionEntry);
			}
			return infectionEntry;
		}
	}
}
