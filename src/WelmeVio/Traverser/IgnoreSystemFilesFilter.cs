/*
 * Rejects entries flagged as system files, with separate switches for files and directories. When
 * Recursive is false, subdirectories get Filter.True, so only the top level is checked.
 */
using System;
using System.IO;

namespace WelmeVio.Traverser
{
	public class IgnoreSystemFilesFilter : Filter
	{
		bool recursive = true;
		bool filterDirectories = true;
		bool filterFiles = true;

		public bool Recursive
		{
			set { recursive = value; }
		}

		public bool FilterDirectories
		{
			set { filterDirectories = value; }
		}

		public bool FilterFiles
		{
			set { filterFiles = value; }
		}

		protected override bool FilterFile(FileInfo fileInfo)
		{
			return !filterFiles || !fileInfo.IsSystemFile;
		}

		protected override bool FilterDirectory(Path dirPath, Lazy<FileInfo> lazyFileInfo)
		{
			// Short-circuits before reading lazyFileInfo.Value, so turning off directory filtering
			// avoids loading the directory's info.
			return !filterDirectories || !lazyFileInfo.Value.IsSystemFile;
		}

		protected override Filter GetSubdirectoryFilter(Path.Component fileName)
		{
			if (recursive)
				return this;
			else
				return Filter.True;
		}
	}
}
