/*
 * Represents one selected path, marked as include or exclude and as directory or file. It writes
 * itself as a Windows NT backup line, checks at run time whether the path exists, and compares
 * equal to another selection of the same type when the paths match, ignoring case.
 */
using System;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.Settings;
using System.Runtime.Serialization;
using WelmeVio.IO;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.Patches;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupSelections
{
	[Serializable]
	[ClassSetting(ClassSectionType.Class)]
	public class FileSelection : SettingsBase, IBackupSelection, INTBackupSelection, ITraverserSelection
    {
        [Setting] private PathInfo pathInfo;
		[Setting] private bool isInclude;
		[Setting] private bool isDirectory;
		[Setting] private bool isLocal;



		/// <summary>
		/// Defaults to the path "\" as an exclusion of a file.
		/// </summary>
		public FileSelection() : this(new PathInfo(@"\", string.Empty), false, false) { }


		public FileSelection(PathInfo pathInfo, bool isInclude, bool isDirectory)
		{
			this.IsInclude = isInclude;
			this.IsDirectory = isDirectory;
			this.pathInfo = pathInfo;
		}

		public FileSelection(SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}

        public virtual string Path => pathInfo.Fullpath;

        public virtual PathInfo PathInfo
        {
            get { return pathInfo; }
            set { pathInfo = value; }
        }

        public virtual bool IsInclude
		{
			get { return isInclude; }
			set { isInclude = value; }
		}

		public virtual bool IsDirectory
		{
			get { return this.isDirectory; }
			set { this.isDirectory = value; }
		}

		public virtual bool IsLocal
		{
			get { return  pathInfo.IsLocal; }
			set { isLocal = value; }
		}

		public virtual bool IsLinkedNetworkPath
		{
			get { return PathInfo.IsLinkedNetworkPath; }
		}

		/// <summary>
		/// Adds the flags with weights 1, 2 and 4 to the path hash. For example, an included local
		/// directory adds 1+2+4=7.
		/// </summary>
		public override int GetHashCode()
		{
			return (IsInclude ? 1 : 0) +
				(IsDirectory ? 1 : 0) * 2 +
				(IsLocal ? 1 : 0) * 4 +
				Path.GetHashCode();
		}


		public override bool Equals(object obj)
		{
			// Matching needs the exact same runtime type, so a subclass never equals a base
			// FileSelection.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			FileSelection other = obj as FileSelection;
			return other.Path.ToLower() == Path.ToLower();
		}


		/// <summary>
		/// Converts this FileSelection object into its Windows NT backup program
		/// equivalent.
		/// </summary>
		/// <returns>
		/// The Windows NT Backup friendly string representation of this
		/// FileSelection object. Synbology is defined in the Windows NT 
		/// Backup program documentation.
		/// </returns>
		public virtual string ToNTBackupString()
		{
			string path = Path;

			// Paths under the deleted-path prefix become an empty line.
			if (path.StartsWith(PathInfo.DELETED_PATH))
			{
				//don't backup deleted paths
				return string.Empty;
			}
			// A directory always ends in a backslash, so "C:\Data" is written as "C:\Data\".
			if (IsDirectory && !Path.EndsWith("\\"))
			{
				path = Path + @"\";
			}

			if (path.Length > 1)
			{
				// Keeps the first character and collapses doubled backslashes after it, so
				// "\\srv\share\\dir" becomes "\\srv\share\dir" and the leading UNC pair survives.
				path = path.Substring(0, 1) + path.Substring(1).Replace(@"\\", @"\");
			}

			if (!IsInclude)
			{
				path += " /Exclude";
			}
			return path;
		}


		public virtual bool TestRuntimeSelection(out BackupCondition[] conditions, bool callerCanBlock)
		{
			// Always set, so callers get an empty array rather than null when nothing is wrong.
			conditions = new BackupCondition[0];
			if (!IsInclude)
			{
				// Exclusions, deleted paths and NetWare paths count as valid without any check on
				// disk.
				return true;
			}

			if (Path.StartsWith(PathInfo.DELETED_PATH))
			{
				//deleted path (deleted drive etc.)
				return true;
			}

			if (pathInfo.IsNetwarePath())
			{
				//unsupported for now
				return true;
			}

			WelmeVio.Traverser.Traverser path = new FilesystemTraverser(WelmeVio.Traverser.Path.FromString(Path));
			// A path passes if it exists as either a directory or a file.
			bool exists = path.DirectoryExists() || path.FileExists();
			if (exists == false)
				conditions = new BackupCondition[] { new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.SELECTED_FILE_DOESNT_EXIST, this.Path, "FileSelection.TestRuntimeSelection") };

			return exists;

		}


		public override string ToString()
		{
			// Exclusions get " \excluded" appended, for example "C:\Temp \excluded".
			return (string.Format("{0}{1}", Path, IsInclude ? "" : " \\excluded"));
		}

		#region ITraverserSelection Members

        public bool HasActiveSelections()
        {
            return true;
        }

	    #endregion
    }
}
