/*
 * Holds exclusion rules for a backup, adds a fixed set of default user exclusions, and turns the
 * rules that passed the runtime test into one string for the Windows NT backup program. A static
 * constructor fills a template list for user profile paths and prepares a shared Empty instance.
 * Callers add defaults, may expand environment variables in every rule, and then read the string.
 */
using System;
using System.Collections;
using System.Text;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.Text.RegularExpressions;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace WelmeVio.BA.BackupSelections
{

	[Serializable]
	[ClassSetting(ClassSectionType.Class)]
	public class FileExclusionSelections : BackupSelectionsBase, INTBackupSelection
	{
		/// <summary>
		/// Ends every exclusion in ToNTBackupString, including the last, so entries that hold
		/// spaces or slashes stay apart.
		/// </summary>
		public const char SEPARATOR = '\x0001';
        [NonSetting]
		static readonly FileExclusionSelections Empty;
		[NonSetting]
		static readonly IEnumerable<string> UserProfileFileExclusions;

		public FileExclusionSelections() { }

		public FileExclusionSelections(SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}


		static FileExclusionSelections()
		{
			// Each template keeps the literal $UserProfile$ token, which AddDefaultUserExclusions
			// expands later. This list must be assigned before Empty is built.
			UserProfileFileExclusions = new[] {
				string.Format("{0}\\AppData\\Local\\Microsoft\\WindowsApps\\*.* /s", "$UserProfile$"),
				string.Format("{0}\\AppData\\Local\\Packages\\Microsoft.MicrosoftEdge_8wekyb3d8bbwe", "$UserProfile$")
			};
			Empty = new FileExclusionSelections();
            BackupCondition[] conditions;
            // Runs the runtime test once with callerCanBlock false and throws the conditions away,
            // so Empty's runtime selections are in place before first use.
            Empty.TestRuntimeSelections(out conditions, false);
        }

        /// <summary>
        /// Yields lazily from the underlying list, so it reflects selections added after the
        /// enumerable was obtained.
        /// </summary>
        public IEnumerable<FileExclusionSelection> Exclusions
        {
            get
            {
                foreach (FileExclusionSelection item in selections)
                {
                    yield return item;
                }
            }
        }

        public void ExpandEnvironmentVariables()
        {
            foreach (FileExclusionSelection selection in selections)
            {
                selection.ExpandEnvironmentVariables();
            }
        }

        /// <summary>
        /// Example: "C:\dir\a.txt" gives "C:\dir", and "C:\a.txt" gives "C:", which becomes "C:\"
        /// so a drive root stays a valid directory. A path with no backslash makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string GetDirectoryPath(string filePath)
		{
			string directoryPath = filePath.Substring(0, filePath.LastIndexOf('\\'));
			if (directoryPath.EndsWith(":"))
			{
				directoryPath = directoryPath + @"\";
			}
			return directoryPath;
		}


		private string GetFileName(string filePath)
		{
			// With no backslash, LastIndexOf returns -1, so the whole string comes back as the
			// name.
			return filePath.Substring(filePath.LastIndexOf(@"\") + 1);
		}


		private bool MaskApplies(string mask, string filePath)
		{
			// Builds a new case-insensitive Wildcard on every call.
			var wildCard = new Wildcard(mask, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			return wildCard.IsMatch(filePath);
		}

		public void AddDefaultUserExclusions()
		{
			AddSelection(new FileExclusionSelection("Thumbs.db", @"\", true, Applicability.CompressedFilesBackup));
			AddSelection(new FileExclusionSelection("*", @"\System Volume Information", true, Applicability.CompressedFilesBackup));

            foreach (var fileExclusionSelectionString in UserProfileFileExclusions)
            {
                // A template may produce several selections or none.
                foreach (var item in fileExclusionSelectionString.ToFileExclusionSelectionsWithWildcardExpansion())
                {
                    AddSelection(item);
                }
            }
		}


		/// <summary>
		/// Converts the valid run-time FileExclusionSelection objects into their Windows NT 
		/// backup program equivalents, each followed by the separator character.
		/// </summary>
		/// <returns>
		/// The Windows NT Backup friendly representation of the run-time exclusions. 
		/// </returns>
		public string ToNTBackupString()
		{
			StringBuilder syntax = new StringBuilder();
            // Only selections that passed the runtime test are written. An empty set gives an
            // empty string.
            foreach (FileExclusionSelection exclusion in ValidRuntimeSelections)
                {
                    syntax.Append(exclusion.ToNTBackupString());
					syntax.Append(SEPARATOR);
                }

            return syntax.ToString();
		}

	}
}
