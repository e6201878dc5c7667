/*
 * Describes one exclusion rule: a file mask under a base folder, optionally recursive, aimed at
 * files, folders or both. The enum target is persisted through a string copy that is refreshed on
 * save and parsed back after load. The rule becomes text for the backup tool, checks itself at
 * runtime and is always treated as active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.Replicator;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSelections {
	[ClassSetting(ClassSectionType.BackupSetting)]
	[Serializable]
	public class FileExclusionSelection : SettingsBase, IBackupSelection, INTBackupSelection, IFileExclusionSelection {
		public const string UserProfileWildcard = "$UserProfile$";
		
		[LocalizedSetting()]
		public static string lsFilesAndFolder = "Files and folders"; // can't put it as const string, doesn't get localized
		[LocalizedSetting()]
		public static string lsFiles = "Files";
		[LocalizedSetting()]
		public static string lsFolders = "Folders";

#region Containment

		[Setting] private string FileMask;
		[Setting] private string BasePath;
		[Setting] private bool applyToSubfolders;

		/// <summary>
		/// A base folder of exactly "\" means anywhere, so the getter reports true then whatever
		/// the stored flag says.
		/// </summary>
		public bool ApplyToSubfolders { 
			get { return applyToSubfolders || IsBasePathPointsToAnywhere; }
			set { applyToSubfolders = value; }
		}

		/// <summary>
		/// The string form is what gets saved; the enum field below is not marked as a setting and
		/// is rebuilt from this string after load.
		/// </summary>
		[Setting] private string applicableToSetting;
		private Applicability applicableTo;

		/// <summary>
		/// Setting through the property keeps the saved string in step with the enum.
		/// </summary>
		public Applicability ApplicableTo { 
			get { return applicableTo; }
			set {
				applicableTo = value;
				applicableToSetting = applicableTo.ToString();
			}
		}

		public bool IsApplicableToFiles {
			get {
				return applicableTo == Applicability.Files || applicableTo == Applicability.FilesAndFolder;
			}
		}

		public bool IsApplicableToFolders { get {
			return applicableTo == Applicability.Folders || applicableTo == Applicability.FilesAndFolder;
		} }

		public bool IsApplicableToFilesAndFolders { get {
			return applicableTo == Applicability.FilesAndFolder;
		} }

		public bool IsApplicableToFilesOnly { get {
			return applicableTo == Applicability.Files;
		} }

		public bool IsApplicableToFoldersOnly { get {
			return applicableTo == Applicability.Folders;
		} }

		/// <summary>
		/// Both-targets is checked first because IsApplicableToFiles is also true for it; Folders
		/// and any other value fall through to the folders label.
		/// </summary>
		public string WhatExcludes { get {
			if (IsApplicableToFilesAndFolders)
				return lsFilesAndFolder;
			if (IsApplicableToFiles)
				return lsFiles;
			return lsFolders;
		} }

		public bool IsBasePathPointsToAnywhere { get {
			return BaseFolder == @"\";
		} }

        #endregion	// Containment

#region Construction

		static FileExclusionSelection() {
			LocalizedSettings.Load(typeof (FileExclusionSelection));
		}

		/// <summary>
		/// Assigns through the properties so the string copy of ApplicableTo is filled as well.
		/// </summary>
		public FileExclusionSelection(string mask, string basePath, bool applyToSubfolders, Applicability applicableTo) {
			FileMask = mask;
			BasePath = basePath;
			ApplyToSubfolders = applyToSubfolders;
			ApplicableTo = applicableTo;
		}

		/// <summary>
		/// Leaves ApplicableTo at its enum default and its string copy null; subfolders default to
		/// on.
		/// </summary>
		public FileExclusionSelection() {
			FileMask = string.Empty;
			BasePath = string.Empty;
			applyToSubfolders = true;
        }

        public FileExclusionSelection(SerializationInfo info, StreamingContext context) : base(info, context) { }

#endregion	// Construction

		/// <summary>
		/// After load, parses the saved string back into the enum when they differ; a string that
		/// does not parse is ignored and the enum keeps its value.
		/// </summary>
		public override void OnDeserialization(object sender) {
			base.OnDeserialization(sender);
			if (!string.IsNullOrWhiteSpace(applicableToSetting) && this.applicableTo.ToString() != applicableToSetting) { // invalid - try to correct
				try {
					applicableTo = (Applicability)Enum.Parse(typeof(Applicability), applicableToSetting);
				} catch { }
			}
		}

        /// <summary>
        /// Overwrites the value saved for the string field with the enum's current name, so a
        /// direct change to the enum is still written out.
        /// </summary>
        public override void GetObjectData(FieldInfo[] fieldMembers, out object[] fieldData)
        {
            base.GetObjectData(fieldMembers, out fieldData);
            var idx = new List<FieldInfo>(fieldMembers).FindIndex(field => field.Name == "applicableToSetting");
            fieldData[idx] = this.applicableTo.ToString();
        }

		#region Public methods

		public void ExpandEnvironmentVariables() {
			FileMask = System.Environment.ExpandEnvironmentVariables(FileMask);
			BasePath = System.Environment.ExpandEnvironmentVariables(BasePath);
		}

#region INTBackupSelection Methods

		/// <summary>
		/// Example: BasePath "C:\Data", mask "*.tmp", subfolders on gives "C:\Data\*.tmp /s".
		/// </summary>
		public string ToNTBackupString() {
			string mask = Path.Combine(BasePath,FileMask);
			if (ApplyToSubfolders)
				mask += " /s";
			return mask;
		}
#endregion

#region Overrides

		/// <summary>
		/// Fails with an INVALID_FILE_EXCLUSION condition when BasePath is the empty string or the
		/// mask is null or empty.
		/// </summary>
		public bool TestRuntimeSelection(out BackupCondition[] conditions, bool callerCanBlock) {
			conditions = new BackupCondition[0];
			if (BasePath != String.Empty && !String.IsNullOrEmpty(FileMask))
				return true;
			conditions = new[]{new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.INVALID_FILE_EXCLUSION, null, "FileExclusionSelection.TestRuntimeSelection")};
			return false;
		}

		public override bool Equals(object obj) {
			if (obj == null || GetType() != obj.GetType())
				return false;
			var other = obj as FileExclusionSelection;
			// Uses the ApplyToSubfolders property, so a "\" base folder counts as recursive
			// whatever the stored flag is.
			return String.Equals(other.FileMask, FileMask, StringComparison.CurrentCultureIgnoreCase) &&
				String.Equals(other.BasePath, BasePath, StringComparison.CurrentCultureIgnoreCase) &&
				other.ApplyToSubfolders == ApplyToSubfolders &&
				other.ApplicableTo == ApplicableTo
				;
		}

		/// <summary>
		/// Lower-casing the strings lets rules that differ only in case, and so are equal, hash
		/// alike; 397 mixes each field into the running value.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				int hashCode = (FileMask != null ? FileMask.ToLower().GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ BasePath?.ToLower().GetHashCode() ?? 0;
				hashCode = (hashCode * 397) ^ ApplyToSubfolders.GetHashCode();
				hashCode = (hashCode * 397) ^ ApplicableTo.GetHashCode();
				return hashCode;
			}
		}

		/// <summary>
		/// Example: a files-only rule with mask "*.tmp" prints "Files: *.tmp".
		/// </summary>
		public override string ToString() {
			return String.Format("{0}: {1}", WhatExcludes, FileMask);
		}
#endregion

#endregion	// Public methods

		/////////////////
		// implement the IBackupSelection interface
		/////////////////

		#region IBackupSelection Members

		public bool HasActiveSelections() {
			// Always true, so the base includes every exclusion in its runtime test.
			return true;
		}
		#endregion

		/////////////////
		// implementation of IFileExclusionSelection
		/////////////////

		#region Implementation of IFileExclusionSelection

		public string Mask {
			get { return FileMask; }
			set { FileMask = value; }
		}

		public string BaseFolder {
			get { return BasePath; }
			set { BasePath = value; }
		}

		#endregion
	}
}
