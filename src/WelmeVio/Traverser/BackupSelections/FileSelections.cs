using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using WelmeVio.Traverser.IO;

namespace WelmeVio.Traverser.BackupSelections
{
    /// <summary>
    /// Holds include and exclude selections where a nested selection overrides the state its
    /// nearest containing selection would give.
    /// </summary>
    [Serializable][CoverageExclude]
	public class FileSelections : ITraverserSelections
	{
		[Serializable][CoverageExclude]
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

		private List<FileSelection> selections = new List<FileSelection>();

		public static readonly FileSelections Empty = new FileSelections();

		public FileSelections()
		{

		}

		public FileSelections(SerializationInfo info, StreamingContext context)
		{
		}

		/// <summary>
		/// Returns each drive letter of an include selection once, upper-cased, in first-seen
		/// order; paths not starting with a letter are skipped.
		/// </summary>
		public string[] GetDriveList()
		{
			string drives = string.Empty;

			foreach (FileSelection i in selections)
			{
				if (i.IsInclude == false) continue;
				// Assumes a non-empty path; an empty one throws here.
				char drive = i.Path[0];
				if (char.IsLetter(drive))
				{
					string driveStr  = char.ToUpper(drive).ToString();

					if (!drives.Contains(driveStr))
					{
						drives += driveStr;
					}
				}
			}

			string[] ret = new string[drives.Length];
			int j = 0;
			foreach (char drive in drives.ToCharArray())
			{
				ret[j++] = drive.ToString();
			}
			return ret;
		}

		/// <summary>
		/// Drops every selection at or beneath the new path, so the new choice replaces everything
		/// under it.
		/// </summary>
		public void AddSelection(FileSelection selection)
		{
			List<FileSelection> newSelections = new List<FileSelection>();

			// only add an entry if it's not already present

			foreach (FileSelection i in selections)
			{
				// Ignore subdirectories and the same one (which should not occur)
				if (!PathHandler.IsSubdirectoryOf(i.Path, selection.Path) && i.Path != selection.Path)
				{
					newSelections.Add(i);
				}
			}
			// The list is swapped before GetState runs so the dropped children no longer decide
			// the inherited state.
			selections = newSelections;

			// If the leaf node does not change state (e.g, directory <- include <- direectory <- include)
			// then don't add it.
			if ((GetState(selection.Path) > 0) != selection.IsInclude)
			{
				selections.Add(selection);
			}
		}

		/// <summary>
		/// Gets the state flag for a path:
		/// 2: path is included by its closest containing selection
		/// 1: a selection lies beneath the path
		/// 0: path is not included
		/// </summary>
		/// <returns>The state.</returns>
		/// <param name="path">Path.</param>
		public int GetState(string path)
		{
			// Trailing separators are trimmed so "C:\a\" and "C:\a" compare equal.
			string testPath = path.TrimEnd(System.IO.Path.DirectorySeparatorChar);

			// A default FileSelection acts as "no match"; its Path length must be readable here.
			FileSelection closestMatch = new FileSelection();
			foreach (FileSelection i in selections)
			{
				string iPath = i.Path.TrimEnd(System.IO.Path.DirectorySeparatorChar);
				if (PathHandler.IsSubdirectoryOf(iPath, testPath))
				{
					// Any selection below the path reports the mixed state at once, before the
					// closest ancestor is considered.
					return 1;
				}
				if (PathHandler.IsSubdirectoryOf(testPath, iPath) || testPath == iPath)
				{
					// The longest matching path is the nearest ancestor and decides the state.
					if (iPath.Length > closestMatch.Path.TrimEnd(System.IO.Path.DirectorySeparatorChar).Length)
					{
						closestMatch = i;
					}
				}
			}

			if (closestMatch.IsInclude)
			{
				return 2;
			}
			return 0;
		}

		public bool IsChecked(string path)
		{
			FileSelection closestMatch = new FileSelection();
			foreach (FileSelection i in selections)
			{
				// The closest match moves only to paths beneath the current one, so the later
				// checks refine it rather than jump sideways.
				if (PathHandler.IsSubdirectoryOf(i.Path, closestMatch.Path))
				{
					// If path is equal, given priority in order to resolve ambiguity.
					if (path.TrimEnd('\\') == i.Path.TrimEnd('\\'))
					{
						return i.IsInclude;
					}
					// else if path is a subdirectory
					else if (PathHandler.IsSubdirectoryOf(path, i.Path))
					{
						// pick the longer path
						if (i.Path.Length > closestMatch.Path.Length)
						{
							closestMatch = i;
						}
					}
				}
			}

			// closest match can be empty with no inclusions or exclusions;
			// defaults to unchecked
			if (!String.IsNullOrEmpty(closestMatch.Path))
			{
				return closestMatch.IsInclude;
			}

			return false;
		}

		/// <summary>
		/// Only directory exclusions exactly one level below the path count.
		/// </summary>
		public bool HasImmediateDirectoryExclusions(string path)
		{
			foreach (FileSelection i in selections)
			{
				if (i.IsDirectory && PathHandler.IsImmediateSubdirectoryOf(i.Path, path) && !i.IsInclude)
				{
					return true;
				}
			}

			return false;
		}

		public List<string> GetImmediateDirectoryExclusions(string path)
		{
			List<string> children = new List<string>();

			foreach (FileSelection i in selections)
			{
				if (i.IsDirectory && PathHandler.IsImmediateSubdirectoryOf(i.Path, path) && !i.IsInclude)
				{
					children.Add(i.Path);
				}
			}

			return children;
		}
			
		public bool HasImmediateDirectoryInclusions(string path)
		{
			foreach (FileSelection i in selections)
			{
				// This tests any depth below the path, not just one level.
				if (i.IsDirectory && i.IsInclude && PathHandler.IsSubdirectoryOf(i.Path, path))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Lists each directory one level below the path that is or leads to an included directory;
		/// IsExplicit tells a direct selection from one implied by a deeper inclusion.
		/// </summary>
		public List <DirectoryInclusion> GetImmediateDirectoryInclusions(string path)
		{
			List<DirectoryInclusion> children = new List<DirectoryInclusion>();

			// Prevent duplicate entries; ensure that an entry backed by an actual selection
			// trumps a fabricated one.
			Dictionary<string, bool> dirMap = new Dictionary<string, bool>(); 
			
			// build a map of descendant directories from the inclusions and add the one level
			// under the queried path to the list of immediate children.
			foreach (FileSelection i in selections)
			{
				if (i.IsInclude && i.IsDirectory)
				{
					// if child is an immediate subdirectory of path, and child is included,
					// then add it as a child with explict inclusion
					if (PathHandler.IsImmediateSubdirectoryOf(i.Path, path))
					{
						if (dirMap.ContainsKey(i.Path))
						{
							dirMap[i.Path] = true;
						}
						else
						{
							dirMap.Add(i.Path, true);
						}
					}
					// if child is a descendant, but not immediate descendant of path,
					// then add path truncated to the immediate descendant of path as a child 
					// without explicit inclusion
					else if (PathHandler.IsSubdirectoryOf(i.Path, path))
					{
						int pathLevel = PathHandler.GetDirectoryPathLevel(path);
						// Truncates to one level below the queried path, e.g. for path "C:\a" and
						// inclusion "C:\a\b\c" this gives "C:\a\b".
						string immediatePath = PathHandler.GetDirectoryPathToNLevels(i.Path, pathLevel + 1);
						
						// Don't overwrite an existing entry.
						if (!dirMap.ContainsKey(immediatePath))
						{
							dirMap.Add(immediatePath, false);
						}
					}
				}
			}

			foreach (string i in dirMap.Keys)
			{
				children.Add(new DirectoryInclusion(i, dirMap[i]));
			}
			return children;
		}


		public bool HasNestedDirectoryInclusions(string path)
		{
			foreach (FileSelection i in selections)
			{
				if (i.IsInclude && i.IsDirectory && PathHandler.IsSubdirectoryOf(i.Path, path))
				{
					return true;
				}
			}

			return false;
		}

		public bool HasNestedFileInclusions(string path)
		{
			foreach (FileSelection i in selections)
			{
				if (i.IsInclude && !i.IsDirectory && PathHandler.IsSubdirectoryOf(i.Path, path))
				{
					return true;
				}
			}

			return false;
		}

		public bool HasImmediateFileInclusions(string path)
		{
			foreach (FileSelection i in selections)
			{
				if (!i.IsDirectory && i.IsInclude && PathHandler.IsImmediateSubdirectoryOf(i.Path, path))
				{
					return true;
				}
			}

			return false;
		}

		public List<string> GetImmediateFileInclusions(string path)
		{
			List<string> children = new List<string>();

			foreach (FileSelection i in selections)
			{
				if (!i.IsDirectory && i.IsInclude && PathHandler.IsImmediateSubdirectoryOf(i.Path, path))
				{
					children.Add(i.Path);
				}
			}

			return children;
		}

		public bool HasImmediateFileExclusions(string path)
		{
			foreach (FileSelection i in selections)
			{
				if (!i.IsDirectory && !i.IsInclude && PathHandler.IsImmediateSubdirectoryOf(i.Path, path))
				{
					return true;
				}
			}

			return false;
		}

		public List<string> GetImmediateFileExclusions(string path)
		{
			List<string> children = new List<string>();

			foreach (FileSelection i in selections)
			{
				if (!i.IsDirectory && !i.IsInclude && PathHandler.IsImmediateSubdirectoryOf(i.Path, path))
				{
					children.Add(i.Path);
				}
			}

			return children;
		}
		
		/// <summary>
		/// The cast is needed because List's enumerator is a struct; it is boxed here.
		/// </summary>
		public IEnumerator<FileSelection> GetEnumerator()
		{
			// need explicit conversion
			return (IEnumerator<FileSelection>) selections.GetEnumerator();
		}

        /// <summary>
        /// Re-yields the entries to expose them as the interface type.
        /// </summary>
        IEnumerator<ITraverserSelection> IEnumerable<ITraverserSelection>.GetEnumerator()
        {
			foreach(var i in this)
			{
				yield return i;
			}
        }

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
