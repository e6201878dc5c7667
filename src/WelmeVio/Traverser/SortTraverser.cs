using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Traverser
{
	/// <summary>
	/// Gives the files and sub-folders of another traverser in the order of a comparison of
	/// (name, info) pairs, at every level.
	/// </summary>
	[Serializable]
	public class SortTraverser : NestedTraverser
	{
		public static readonly Comparison<KeyValuePair<Path.Component, FileInfo>> ModificationTime =
			(a, b) => a.Value.ModificationTime.CompareTo(b.Value.ModificationTime);

		public static readonly Comparison<KeyValuePair<Path.Component, FileInfo>> Name =
			(a, b) => a.Key.CompareTo(b.Key);

		public static Comparison<KeyValuePair<Path.Component, FileInfo>> Reverse(Comparison<KeyValuePair<Path.Component, FileInfo>> comparison)
		{
			return (a, b) => comparison(b, a);
		}

		private readonly Comparison<KeyValuePair<Path.Component, FileInfo>> comparison;

		public SortTraverser(Comparison<KeyValuePair<Path.Component, FileInfo>> comparison, Traverser traverser)
			: base(traverser)
		{
			this.comparison = comparison;
		}

		public override IFileDictionary GetFiles()
		{
			var files = traverser.GetFiles().ToList();
			files.Sort(comparison);
			var sortedFiles = new FileList();
			foreach (var file in files)
				sortedFiles.Add(file.Key, file.Value);
			return sortedFiles;
		}

		public override IEnumerator<Traverser> GetEnumerator()
		{
			var children = traverser.Select(t => new KeyValuePair<Path.Component, Traverser>(t.GetName(), t)).ToList();
			var infos = children.ToDictionary(c => c.Value, c => c.Value.GetFileInfo());
			children.Sort((a, b) => comparison(
				new KeyValuePair<Path.Component, FileInfo>(a.Key, infos[a.Value]),
				new KeyValuePair<Path.Component, FileInfo>(b.Key, infos[b.Value])));
			return children.Select(c => (Traverser)new SortTraverser(comparison, c.Value)).GetEnumerator();
		}
	}
}
