using System;
using System.Linq;
using System.Text;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.SupportedApplications;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms;
using FolderBrowser = WelmeVio.Windows.Forms.FolderBrowser;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace WelmeVio.Restore
{
	public class SimpleSaveFileAsPrompter : ISaveFileAsPrompter
	{
		#region Localized string

		[LocalizedSetting]
		static string lsAllFilesFilter = "All files (*.*)|*.*";

		[LocalizedSetting]
		[LocalizedSettingVerification(1, new string[] { /* won't contain any backslashes */})]
		static string lsFolderBrowserMsg = "Save {0} in:";

		[LocalizedSetting]
		static string lsFile = "file";

		#endregion Localized string 

		static SimpleSaveFileAsPrompter()
		{
			LocalizedSettings.Load(typeof(SimpleSaveFileAsPrompter));
		}

		public SimpleSaveFileAsPrompter(IWin32Window dlgOwner, bool allowPromptingUser, Path initialDirForSaveAsDialog,
			Path defaultDirIfUserDidntSpecifyLocation)
		{
			AllowPromptingUser = allowPromptingUser;
			// Null directories are replaced with Path.Empty, so later code can test IsEmpty
			// instead of null.
			InitialDirForUI = initialDirForSaveAsDialog ?? Path.Empty;
			DefaultDir = defaultDirIfUserDidntSpecifyLocation ?? Path.Empty;

			UserExplicitlySpecifiedFullPath = false;
			UserSpecifiedFullPath = Path.Empty;

			DialogOwner = dlgOwner;
		}

		#region ISaveFileAsPrompter Members

		public IWin32Window DialogOwner { get; set; }

		public Path DefaultDir { get; protected set; }

		public Path InitialDirForUI { get; set; }

		public bool AllowPromptingUser { get; protected set; }

		/// <summary>
		/// Indicates whether the user specified a full path explicitly.
		/// If the <see cref="UserSpecifiedFullPath"/> is false then use the value pointed to by the  <see cref="DefaultDir"/> instead.
		/// </summary>
		public bool UserExplicitlySpecifiedFullPath { get; protected set; }

		/// <summary>
		/// This value should only be read if <see cref="UserSpecifiedFullPath"/> is true. Otherwise the value is not defined.
		/// </summary>
		public Path UserSpecifiedFullPath { get; protected set; }

		/// <summary>
		/// Convenience overload returning the chosen path through an out parameter; fullPath is
		/// empty whenever false is returned.
		/// </summary>
		public bool PromptUserForFullPath(string defaultFileName, out Path fullPath, string promptTitle = default)
		{
			PromptUserForFullPath(defaultFileName, promptTitle);
			fullPath = UserSpecifiedFullPath;
			return UserExplicitlySpecifiedFullPath;
		}

		/// <summary>
		/// Prompts the user for a save path and file name and puts the results in <see cref="UserSpecifiedFullPath"/>
		/// and <see cref="UserExplicitlySpecifiedFullPath"/>.
		/// <see cref="AllowPromptingUser"/> should be true before invoking.
		/// </summary>
		/// <param name="defaultFileName">The default file name. The default path will be either <see cref="DefaultDir"/> or the directory specified here.</param>
		/// <returns>true if the user selected a path.</returns>
		public bool PromptUserForFullPath(string defaultFileName, string promptTitle = default)
		{
			// Both results are cleared first, so an early return leaves no path from an earlier
			// call and always reports no explicit choice.
			this.UserSpecifiedFullPath = Path.Empty;
			this.UserExplicitlySpecifiedFullPath = false;

			if (!AllowPromptingUser)
				return false;

			var defaultFileNameExcludingDir = System.IO.Path.GetFileName(defaultFileName);
			// With no UI directory set, the dialog starts in the folder part of defaultFileName,
			// e.g. "C:\Data" for "C:\Data\a.txt".
			var initialDirectory = InitialDirForUI.IsEmpty ? System.IO.Path.GetDirectoryName(defaultFileName) : InitialDirForUI.LogicalPath;

			// Server-core systems get a folder picker, so the user picks only the directory and
			// the default file name is appended to it.
			var isCore = WindowsInfo.Instance.IsCoreOnly;
			if (isCore)
			{
				var dlg = new FolderBrowser(SpecialFolderType.Desktop,
				String.Format(lsFolderBrowserMsg, String.IsNullOrWhiteSpace(defaultFileName)
					? lsFile
					: defaultFileNameExcludingDir), FolderBrowserFlags.NoNewFolder);
				dlg.DefaultSelection = initialDirectory;
				dlg.Show(DialogOwner);

				if (String.IsNullOrEmpty(dlg.Path))
				{
					return false;
				}
				else if (!dlg.Path.StartsWith("::")) //Workaround in case there is a bug in CFolderBrowse which causes Path == ::{GUID} when a path with non-standard formatting (e.g. <volumeGUID>\) is explictly seleced.
				{
					UserSpecifiedFullPath = Path.FromString(System.IO.Path.Combine(dlg.Path, defaultFileNameExcludingDir ?? String.Empty));
				}
			}
			else
			{
				var dlg = new SaveFileDialog
				{
					OverwritePrompt = true, InitialDirectory = initialDirectory,
					FileName = defaultFileNameExcludingDir, RestoreDirectory = true
				};
				// A title is set only when one was passed; otherwise the dialog keeps its own
				// default title.
				if (promptTitle != default)
					dlg.Title = promptTitle;

				// For "report.docx" the filter becomes "*.docx|*.docx|" followed by the all-files
				// entry, and FilterIndex 1 selects the extension entry; without an extension only
				// the all-files entry is offered.
				var ext = System.IO.Path.GetExtension(defaultFileNameExcludingDir);
				var filterSB = new StringBuilder();
				if (!String.IsNullOrWhiteSpace(ext))
					filterSB.AppendFormat("*{0}|*{0}|", ext);
				filterSB.Append(lsAllFilesFilter);
				dlg.Filter = filterSB.ToString();
				dlg.FilterIndex = 1;
				if (dlg.ShowDialog(DialogOwner) != System.Windows.Forms.DialogResult.OK)
					return false;

				UserSpecifiedFullPath = Path.FromString(dlg.FileName);
			}

			UserExplicitlySpecifiedFullPath = true;

			return true;
		}

		#endregion
	}
}
