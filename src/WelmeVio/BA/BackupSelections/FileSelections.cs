using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.Help;
using WelmeVio.IO;
using WelmeVio.BA.IO;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.Settings;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.Windows.Forms;
using WelmeVio.BA.BackupReporting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using Path = System.IO.Path;

namespace WelmeVio.BA.BackupSelections
{

	/// <summary>
	/// The include/exclude tree behind the folder picker; the ordering rules rely on the longest
	/// matching path winning.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Class)]
	public class FileSelections : BackupSelectionsBase, INTBackupSelection, IHasNetworkPaths, ITraverserSelections
	{
        [NonSetting]
        public static readonly FileSelections Empty;

		public FileSelections() { }

		public FileSelections(SerializationInfo info, StreamingContext context) : base (info, context) {}

		/// <summary>
		/// Empty is tested up front, so ValidRuntimeSelections is filled before anyone uses it.
		/// </summary>
		static FileSelections()
		{
			Empty = new FileSelections();
			BackupCondition[] conditions;
			Empty.TestRuntimeSelections(out conditions, false);
		}




		/// <summary>
		/// Gives the distinct uppercase drive letters of include selections in first-seen order,
		/// e.g. "d:\x", "C:\y", "D:\z" gives {"D","C"}; UNC paths start with '\' and are skipped.
		/// </summary>
		public string[] GetDriveList()
		{
			string drives = string.Empty;

			foreach (FileSelection selection in selections)
			{
				if (selection.IsInclude)
				{
					char driveLetter = selection.Path[0];
					if (char.IsLetter(driveLetter))
					{
						string s = char.ToUpper(driveLetter).ToString();
						if (drives.Contains(s))
							continue;
						drives += s;
					}
				}
			}
			string[] driveLetters = new string[drives.Length];
			int i = 0;
			foreach (char c in drives.ToCharArray())
			{
				driveLetters[i++] = c.ToString();
			}

			return driveLetters;
		}

		/// <summary>
		/// Adds the passed in FileSelection but ensures that no exclusive duplicate entries are allowed except for 
		/// in the NT backup utility synax is needed.
		/// </summary>
		/// <param name="selection">
		/// The inclusive/exclusive file selection to be added.
		/// </param>
		public void AddSelection(FileSelection selection)
		{
			// Every existing selection at or below the new path is dropped first, so the new one
			// overrides its subtree; the match is case-sensitive.
			ArrayList newList = new ArrayList();
			foreach (FileSelection fileSelection in selections)
			{
				if (!PathHandler.IsSubdirectoryOf(fileSelection.Path, selection.Path) && fileSelection.Path != selection.Path)
				{
					newList.Add(fileSelection);
				}
			}

			selections = newList;
			// The selection is stored only if it changes the inherited state, which gives no
			// redundant entries. For example, excluding a folder under an included drive is
			// stored, but including it again is not.
			if ((GetState(selection.PathInfo) > 0) != selection.IsInclude)
			{
				base.AddSelection(selection);
			}
		}


		public void SetNetworkPathSelections(ArrayList newSelections)
		{
			// Old network selections are removed directly; new ones go through AddSelection, so
			// redundant ones are dropped.
			foreach (FileSelection oldSelection in GetNetworkPathFileSelections())
			{
				selections.Remove(oldSelection);
			}

			foreach (FileSelection fileSelection in newSelections)
			{
				AddSelection(fileSelection);
			}			
		}


		public ArrayList GetNetworkPathFileSelections()
		{
			ArrayList networkPaths = new ArrayList();
			foreach (FileSelection fileSelection in selections)
			{
				if (fileSelection.IsLinkedNetworkPath)
				{
					networkPaths.Add(fileSelection);
				}
			}
			return networkPaths;
		}

		public NetworkPath[] GetNetworkPaths()
		{
			ArrayList arrayList = new ArrayList();
			ArrayList networkKeys = new ArrayList();
			foreach (FileSelection selection in GetNetworkPathFileSelections())
			{
				// Only one NetworkPath is kept per key, and selections whose NetworkPath is null
				// add nothing.
				if (!networkKeys.Contains(selection.PathInfo.NetworkPathKey))
				{
					NetworkPath networkPath = selection.PathInfo.NetworkPath;
					if (networkPath != null)
					{
						arrayList.Add(networkPath);
						networkKeys.Add(selection.PathInfo.NetworkPathKey);
					}
				} 
			}
			return (NetworkPath[])arrayList.ToArray(typeof(NetworkPath));
		}

		public string[] GetValidLocalDrives()
		{
			ArrayList drives = GetRootDirectoryInclusions(true);
			// SortedList sorts the roots and would throw on a duplicate key; keys come from a
			// Hashtable, so they are distinct.
			SortedList sortedList = new SortedList();
			foreach (DirectoryInclusion inclusion in drives)
			{
				if (Drive.GetDriveType(inclusion.Path) != WelmeVio.IO.DriveType.Network)
				{
					sortedList.Add(inclusion.Path, inclusion);
				}
			}
			string[] retVal = new string[sortedList.Count];
			sortedList.Keys.CopyTo(retVal, 0);

			return retVal;
		}

		public void ExcludeDriveFromRuntimeSelections(char driveLetter)
		{
			// The items are collected first so that ValidRuntimeSelections is not changed while it
			// is being enumerated.
			ArrayList removals = new ArrayList();
			foreach (FileSelection selection in ValidRuntimeSelections)
			{
				if (selection.IsLocal && selection.Path.StartsWith(driveLetter.ToString() + ":"))
				{
					removals.Add(selection);
				}
			}
			foreach (FileSelection removal in removals)
			{
				ValidRuntimeSelections.Remove(removal);
			}
		}

		public string ToNTBackupString()
		{
			StringBuilder syntax = new StringBuilder(string.Empty);
			// Each entry ends with "\n", unlike exclusions, which use SEPARATOR.
			foreach (FileSelection selection in ValidRuntimeSelections)
			{
				syntax.Append(selection.ToNTBackupString());
				syntax.Append("\n");
			}
			return syntax.ToString();
		}




		/// <summary>
		/// Returns the inclusive/exclusive state for the given path. Note that this
		/// is not a selection state.
		/// </summary>
		/// <returns>
		/// 1 - The given path is the descendant of an inclusive selection.
		/// 2 - The given path is inclusively checked.
		/// 0 - Neither of the above.
		/// </returns>
		/// <remarks>
		/// is a descendant of an inclusive selection 
		/// 2 - is checked inclusively
		/// 0 - neither of the above
		/// This function is used to determine the inclusive/exclusive state
		/// of the toast icon indicator.
		/// </remarks>
		public int GetState(PathInfo pathInfo)
		{
			return GetState(pathInfo.Fullpath);
		}


		/// <summary>
		/// %Gets the inclusive/exclusive state for the given path. Note that this
		/// is not a selection state.
		/// </summary>
		/// <returns>
		/// 1 - The given path is the descendant of an inclusive selection.
		/// 2 - The given path is inclusively checked.
		/// 0 - Neither of the above.
		/// </returns>
		/// <remarks>
		/// is a descendant of an inclusive selection 
		/// 2 - is checked inclusively
		/// 0 - neither of the above
		/// This function is used to determine the inclusive/exclusive state
		/// of the toast icon indicator.
		/// </remarks>
		public int GetState(string path)
		{
			//chop any 'floating' backslash from the path, 
			//select state can't be based on this character
			string refPath = path.TrimEnd(new char[] { System.IO.Path.DirectorySeparatorChar });
			// The default selection has IsInclude false and a one-character path, so with no
			// ancestor match the result is 0.
			FileSelection longestPathSelection = new FileSelection();
			foreach (FileSelection fileSelection in selections)
			{
				string filePath = fileSelection.PathInfo.Fullpath.TrimEnd(new char[] { System.IO.Path.DirectorySeparatorChar });

				// Any selection under the path returns 1 at once, even an exclusion, so 1 takes
				// priority over 2.
				if (PathHandler.IsSubdirectoryOf(filePath, refPath))
				{
					return 1;
				} 
				else if (PathHandler.IsSubdirectoryOf(refPath, filePath) || refPath == filePath)
				{
					//Get the longest path, which would be the 'dominant' selection
					if (filePath.Length > longestPathSelection.PathInfo.Fullpath.TrimEnd(new char[] { System.IO.Path.DirectorySeparatorChar }).Length)
					{
						longestPathSelection = fileSelection;
					}
				}
			}
			if (longestPathSelection.IsInclude)
			{
				return 2;
			}
			return 0;
		}


		public bool IsChecked(PathInfo pathInfo)
		{
			return IsChecked(pathInfo.Fullpath);
		}


		public bool IsChecked(string path)
		{
			// The default path is "\", so the outer test keeps only selections under "\"; matches
			// below a drive letter need PathHandler to treat them that way.
			FileSelection longestPathSelection = new FileSelection();
			foreach (FileSelection fileSelection in selections)
			{
				if (PathHandler.IsSubdirectoryOf(fileSelection.PathInfo.Fullpath, longestPathSelection.Path))
				{
					//Exact path match has priority over subdirectory match
					if (path.TrimEnd(new char[] { '\\' }) == fileSelection.PathInfo.Fullpath.TrimEnd(new char[] { '\\' })) 
					{
						return fileSelection.IsInclude;
					}

					//Check for subdir match, else where no match is found the longest path selection should have precedence
					if (PathHandler.IsSubdirectoryOf(path, fileSelection.PathInfo.Fullpath))
					{
						if (fileSelection.PathInfo.Fullpath.Length > longestPathSelection.PathInfo.Fullpath.Length)
						{
							longestPathSelection = fileSelection;
						}
					}
				}
			}

			// The default's "\" is not empty, so this branch always returns the default's
			// IsInclude, which is false.
			if (!string.IsNullOrEmpty(longestPathSelection.PathInfo.Fullpath))
			{
				return longestPathSelection.IsInclude;
			}
			else
			{
				return false;
			}
		}


		public ArrayList GetRootDirectoryInclusions(bool includeValidOnly)
		{
			// The value is true when the root itself is selected, and false when it is only
			// implied by a deeper selection; true is never downgraded.
			Hashtable dictionary = new Hashtable();
			ArrayList rootInclusions = new ArrayList();
			ArrayList invalidSelections;
			if (includeValidOnly)
			{
				// The runtime list is copied, so the loop is not affected by later changes to it.
				invalidSelections = new ArrayList(ValidRuntimeSelections);
			}
			else
			{
				invalidSelections = selections;
			}
			foreach (FileSelection fileSelection in invalidSelections)
			{
				if (PathHandler.isRoot(fileSelection.Path))
				{
					if (dictionary.ContainsKey(fileSelection.Path))
					{
						dictionary[fileSelection.Path] = true;
					}
					else
					{
						dictionary.Add(fileSelection.Path, true);
					}
				}
				else
				{
					string rootPath = PathHandler.GetRootPath(fileSelection.Path);
					if (!dictionary.ContainsKey(rootPath))
					{
						dictionary.Add(rootPath, false);
					}
				}
			}
			foreach (string key in dictionary.Keys)
			{
				rootInclusions.Add(new DirectoryInclusion(key, (bool)dictionary[key]));
			}
			return rootInclusions;
		}


		public bool HasImmediateDirectoryExclusions(string path)
		{			
			foreach (FileSelection fileSelection in selections)
			{
				//Only directory selections with path immediate subdirectories of the given path are relevant
				if (fileSelection.IsDirectory 
					&& PathHandler.IsImmediateSubdirectoryOf(fileSelection.Path, path))
				{
					//The selection is exclusive
					if (!fileSelection.IsInclude)
					{
						return true;
					}
				}
			}
			return false;
		}


		/// <summary>
		/// Gets any immediate subdirectory exclusions of the given path 
		/// </summary>
		/// <param name="path">
		/// The root path which to search, looking for immediate subdirectory
		/// exclusions of this path
		/// </param>
		/// <returns>
		/// Any exclusive file selections that are immediate subdirectories of the given path
		/// </returns>
		public ArrayList GetImmediateDirectoryExclusions(string path)
		{
			ArrayList exclusions = new ArrayList();
			foreach (FileSelection fileSelection in selections)
			{
				//Only directory selections with path immediate subdirectories of the given path are relevant
				if (fileSelection.IsDirectory 
                        && PathHandler.IsImmediateSubdirectoryOf(fileSelection.Path, path))
				{
					//the selection is exclusive
					if (!fileSelection.IsInclude)
					{
						exclusions.Add(fileSelection.Path);
					}
				}
			}
			return exclusions;
		}


		/// <summary>
		/// Returns true if there are any subdirectory selections at the next directory level. That is, if given the path "C:\ABC", 
		/// "C:\ABC\DEF" is considered an immediate subdirectory inclusion, whereas the Other directories are not immediate
		/// subdirectory inclusions according to the given root inclusion:
		/// C:\ABC\DEF (Directory)
		/// C:\ABC\GHI (Directory)
		/// C:\ABC\123 (Directory)
		/// C:\ABC\DEF\XYZ (File)
		/// C:\ABC\DEF\789 (Directory)
		/// </summary>
		/// <param name="path">
		/// The root level inclusion against which the immediate subdirectory inclusions will be compared.
		/// Example: Given "C:\ABC" as the root inclusion, "C:\ABC\DEF" is an immediate 
		/// subdirectory included directory.
		/// </param>
		/// <returns>
		/// True if the given path has immediate subdirectory inclusions, else false.
		/// </returns>
		public bool HasImmediateDirectoryInclusions(string path)
		{
			foreach (FileSelection fileSelection in selections)
			{
				// This uses IsSubdirectoryOf, so any deeper inclusion counts, not only the next
				// level.
				if (fileSelection.IsDirectory && fileSelection.IsInclude && PathHandler.IsSubdirectoryOf(fileSelection.Path, path))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets a list of all subdirectory inclusions at the next directory level. That is, if given the path "C:\ABC", 
		/// "C:\ABC\DEF" is considered an immediate subdirectory inclusion, whereas the Other directories are not immediate
		/// subdirectory inclusions according to the given root inclusion:
		/// C:\ABC\DEF (Directory)
		/// C:\ABC\GHI (Directory)
		/// C:\ABC\123 (Directory)
		/// C:\ABC\DEF\XYZ (File)
		/// C:\ABC\DEF\012 (Directory)
		/// </summary>
		/// <param name="path">
		/// The root level inclusion against which the immediate subdirectory inclusions will be compared.
		/// Example: Given "C:\ABC" as the root inclusion, "C:\ABC\DEF" is an immediate 
		/// subdirectory included directory.
		/// </param>
		/// <returns>
		/// An ArrayList containing all immediate directory inclusions. If there are no immediate directory 
		/// inclusions, the return value is an ArrayList with a capacity of zero.
		/// </returns>
		public ArrayList GetImmediateDirectoryInclusions(string path)
		{
			ArrayList rootInclusions = new ArrayList();
			Hashtable dictionary = new Hashtable();
			foreach (FileSelection fileSelection in selections)
			{
				if (fileSelection.IsInclude && fileSelection.IsDirectory)
				{
					if (PathHandler.IsImmediateSubdirectoryOf(fileSelection.Path, path))
					{
						if (dictionary.ContainsKey(fileSelection.Path))
						{
							dictionary[fileSelection.Path] = true;
						}
						else
						{
							dictionary.Add(fileSelection.Path, true);
						}
					}
                    else if (PathHandler.IsSubdirectoryOf(fileSelection.Path, path))
					{
						// Deeper inclusions are cut to the child level of path, e.g.
						// "C:\ABC\DEF\789" under "C:\ABC" gives an implicit "C:\ABC\DEF" entry.
						int level = PathHandler.GetDirectoryPathLevel(path);
						string subdirectory = PathHandler.GetDirectoryPathToNLevels(fileSelection.Path, level + 1);
						if (!dictionary.ContainsKey(subdirectory))
						{
							dictionary.Add(subdirectory, false);
						}
					}
				}
			}
			foreach (string key in dictionary.Keys)
			{
				rootInclusions.Add(new DirectoryInclusion(key, (bool)dictionary[key]));
			}
			return rootInclusions;
		}


		public bool HasNestedDirectoryInclusions(string path)
		{
			foreach (FileSelection fileSelection in selections)
			{
				if (fileSelection.IsInclude && fileSelection.IsDirectory && PathHandler.IsSubdirectoryOf(fileSelection.Path, path))
				{
					return true;
				}
			}
			return false;
		}


		public bool HasNestedFileInclusions(string path)
		{
			foreach (FileSelection fileSelection in selections)
			{
				if (fileSelection.IsInclude && !fileSelection.IsDirectory && PathHandler.IsSubdirectoryOf(fileSelection.Path, path))
				{
					return true;
				}
			}
			return false;
		}


		public bool HasImmediateFileInclusions(string path)
		{
			foreach (FileSelection fileSelection in selections)
			{
				if (!fileSelection.IsDirectory && fileSelection.IsInclude && PathHandler.IsImmediateSubdirectoryOf(fileSelection.Path, path))
				{
					return true;
				}
			}
			return false;
		}


		public ArrayList GetImmediateFileInclusions(string path)
		{
			ArrayList inclusions = new ArrayList();
			foreach (FileSelection fileSelection in selections)
			{
				if (!fileSelection.IsDirectory && fileSelection.IsInclude && PathHandler.IsImmediateSubdirectoryOf(fileSelection.Path, path))
				{
					inclusions.Add(fileSelection.Path);
				}
			}
			return inclusions;
		}


		public bool HasImmediateFileExclusions(string path)
		{
			foreach (FileSelection fileSelection in selections)
			{
				if (!fileSelection.IsDirectory && !fileSelection.IsInclude && PathHandler.IsImmediateSubdirectoryOf(fileSelection.Path, path))
				{
					return true;
				}
			}
			return false;
		}


		public ArrayList GetImmediateFileExclusions(string path)
		{
			ArrayList exclusions = new ArrayList();
			foreach (FileSelection fileSelection in selections)
			{
				if (!fileSelection.IsDirectory && !fileSelection.IsInclude && PathHandler.IsImmediateSubdirectoryOf(fileSelection.Path, path))
				{
					exclusions.Add(fileSelection.Path);
				}
			}
			return exclusions;
		}


		public void UpdateNetworkPathFileSelections()
		{
			// GetNetworkPathFileSelections returns a fresh list, so removing items while looping
			// over it is allowed.
			foreach (FileSelection selection in GetNetworkPathFileSelections())
			{
				if (!selection.PathInfo.IsValidNetworkPath)
				{
					RemoveSelection(selection);
				}				
			}
		}

		public void RemoveNetworkPathFileSelections()
		{
			foreach (FileSelection selection in GetNetworkPathFileSelections())
			{
				this.RemoveSelection(selection);
			}
		}

		public void RemoveSystemVolumeInformationFolderSelection()
		{
			List<FileSelection> fileSelectionsToRemove = new List<FileSelection>();
			var systemVolumeInformationFolderName = new WelmeVio.Traverser.Path.Component("System Volume Information");

			foreach (FileSelection selection in Selections)
			{
				if (selection.IsDirectory && selection.IsInclude)
				{
					// The volume root is removed so that the root folder itself is never matched,
					// while "System Volume Information" at any depth is.
					Traverser.Path withoutVolumeRoot = Traverser.Path.FromString(selection.Path).PathWithoutVolumeRoot;
					if (!withoutVolumeRoot.IsEmpty && withoutVolumeRoot.FileName == systemVolumeInformationFolderName)
					{
						fileSelectionsToRemove.Add(selection);
					}
				}
			}

			// Removal happens after the loop so that Selections is not changed while it is being
			// enumerated.
			foreach (var selection in fileSelectionsToRemove)
			{
				this.RemoveSelection(selection);
			}
		}

	   
		#region ITraverserSelections Members

		/// <summary>
		/// Only FileSelection items are expected; any other type in selections would throw an
		/// InvalidCastException here.
		/// </summary>
		IEnumerator<ITraverserSelection> IEnumerable<ITraverserSelection>.GetEnumerator()
		{
			foreach (FileSelection x in selections)
			{
				yield return x;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<ITraverserSelection>)this).GetEnumerator();
		}

		#region Nested Types

		public class DirectoryInclusion
		{
			public string Path;
			public bool IsExplicit;
			public DirectoryInclusion(string path, bool isExplicit)
			{
				Path = path;
				IsExplicit = isExplicit;
			}
		}

		#endregion
		#endregion
	}
}
