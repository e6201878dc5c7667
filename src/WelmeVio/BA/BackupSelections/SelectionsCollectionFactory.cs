using System.Collections.Generic;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupSelections
{
	/// <summary>
	/// Builds job selections from plain paths, as the web API's recovery requests give them.
	/// </summary>
	public class SelectionsCollectionFactory
	{
		public static readonly SelectionsCollectionFactory Instance = new SelectionsCollectionFactory();

		/// <summary>
		/// One file selection including each folder (with everything under it) and each file.
		/// </summary>
		public FileSelections CreateFileSelectionsFromPaths(IEnumerable<Path> files, IEnumerable<Path> folders)
		{
			FileSelections selections = new FileSelections();
			foreach (Path folder in folders)
				selections.AddSelection(new FileSelection(new PathInfo(folder.LogicalPath), true, true));
			foreach (Path file in files)
				selections.AddSelection(new FileSelection(new PathInfo(file.LogicalPath), true, false));
			return selections;
		}
	}
}
