using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Traverser
{
	/// <summary>
	/// Shows only what a filter lets through of another traverser: its files that pass
	/// FilterFile and its sub-folders that pass FilterDirectory, each walked with the filter's
	/// sub-folder filter.
	/// </summary>
	[Serializable]
	public class FilterTraverser : NestedTraverser
	{
		private readonly Filter filter;

		public FilterTraverser(Filter filter, Traverser traverser)
			: base(traverser)
		{
			this.filter = filter.Optimise(traverser.GetPath());
			traverser.CopyEvents(this);
		}

		public Filter Filter { get { return filter; } }

		public override IFileDictionary GetFiles()
		{
			var dirPath = GetPath();
			return new FileDictionary(traverser.GetFiles().Where(f => filter.FilterFile(dirPath, f.Key, f.Value)));
		}

		public override IEnumerator<Traverser> GetEnumerator()
		{
			var dirPath = GetPath();
			foreach (var child in traverser)
			{
				var name = child.GetName();
				var lazyFileInfo = new Lazy<FileInfo>(child.GetFileInfo);
				if (filter.FilterDirectory(dirPath, name, lazyFileInfo))
					yield return new FilterTraverser(filter.GetSubdirectoryFilter(name, lazyFileInfo), child);
			}
		}
	}
}
