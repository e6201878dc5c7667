using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Replicator;

namespace WelmeVio.BA.BackupSelections
{
	/// <summary>
	/// Turns an exclusion written as text, "folder\mask" with " /s" at the end for subfolders
	/// too, into FileExclusionSelections; $UserProfile$ stands for every user profile folder.
	/// A last part without wildcards names a folder, which is excluded whole.
	/// </summary>
	public static class FileExclusionSelectionStrings
	{
		private const string UserProfileToken = "$UserProfile$";
		private const string SubfoldersSwitch = " /s";

		public static IEnumerable<FileExclusionSelection> ToFileExclusionSelectionsWithWildcardExpansion(this string exclusion)
		{
			bool applyToSubfolders = exclusion.EndsWith(SubfoldersSwitch, StringComparison.OrdinalIgnoreCase);
			string path = applyToSubfolders ? exclusion.Substring(0, exclusion.Length - SubfoldersSwitch.Length) : exclusion;
			foreach (string expanded in ExpandUserProfiles(path))
			{
				int cut = expanded.LastIndexOf('\\');
				string last = expanded.Substring(cut + 1);
				if (last.IndexOfAny(new[] { '*', '?' }) >= 0)
					yield return new FileExclusionSelection(last, cut > 0 ? expanded.Substring(0, cut) : @"\", applyToSubfolders, Applicability.Files);
				else
					yield return new FileExclusionSelection("*", expanded, true, Applicability.FilesAndFolder);
			}
		}

		/// <summary>
		/// The path once for each folder beside the current user's profile folder, drive-relative
		/// like the other exclusion base paths (e.g. \Users\jsmith\AppData).
		/// </summary>
		private static IEnumerable<string> ExpandUserProfiles(string path)
		{
			if (!path.Contains(UserProfileToken))
			{
				yield return path;
				yield break;
			}
			string profilesRoot = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
			if (string.IsNullOrEmpty(profilesRoot) || !Directory.Exists(profilesRoot))
				yield break;
			foreach (string profile in Directory.GetDirectories(profilesRoot))
			{
				string relative = profile.Substring(Path.GetPathRoot(profile).Length).Replace('/', '\\');
				yield return path.Replace(UserProfileToken, "\\" + relative);
			}
		}
	}
}
