/*
 * Stands in for a side of a walk that has nothing: an empty path and name, no directory or file,
 * no files and no children.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.Traverser
{
	[Serializable]
	public class EmptyTraverser: Traverser
	{
		public override Path GetPath()
		{
			return Path.Empty;
		}

		public override Path.Component GetName()
		{
			// Every empty traverser returns the same empty name.
			return new Path.Component("");
		}

		public override bool DirectoryExists()
		{
			return false;
		}

		public override bool FileExists()
		{
			return false;
		}

		public override FileInfo GetFileInfo()
		{
			return FileInfo.Empty;
		}

		public override IFileDictionary GetFiles()
		{
			return new FileDictionary();
		}

		public override IEnumerator<Traverser> GetEnumerator()
		{
			yield break;
		}

		public override Traverser BaseTraverser => this;
	}
}
