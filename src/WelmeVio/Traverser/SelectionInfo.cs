using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Traverser.BackupSelections;

namespace WelmeVio.Traverser
{
	/// <summary>
	/// Include and exclude selections as a tree of names: a path is included when the nearest
	/// selection at or above it is an include (a later selection of the same path overrides an
	/// earlier one), and not included where no selection covers it. A node stands for one
	/// folder or file of that tree.
	/// </summary>
	[Serializable]
	public class SelectionInfo
	{
		[Serializable]
		class Node
		{
			public bool? IsInclude;
			public readonly Dictionary<Path.Component, Node> Children = new Dictionary<Path.Component, Node>();

			public bool AnyBelow(bool isInclude)
			{
				return Children.Values.Any(c => c.IsInclude == isInclude || c.AnyBelow(isInclude));
			}
		}

		private readonly Node node;
		private readonly bool inherited;

		private SelectionInfo(Node node, bool inherited)
		{
			this.node = node;
			this.inherited = inherited;
		}

		public static SelectionInfo FromSelections(IPathSelections selections)
		{
			var root = new Node();
			foreach (var selection in selections)
			{
				var n = root;
				foreach (var name in NamesOf(selection.Path))
					n = n.Children.TryGetValue(name, out var child) ? child : (n.Children[name] = new Node());
				n.IsInclude = selection.IsInclude;
			}
			return new SelectionInfo(root, false);
		}

		static IEnumerable<Path.Component> NamesOf(Path path)
		{
			return path.ComponentsRelativeTo(path.IsRelativePath ? Path.EmptyRelative : Path.Empty).FromMaybe(Enumerable.Empty<Path.Component>());
		}

		/// <summary>
		/// Whether this folder or file itself is selected.
		/// </summary>
		public bool IsIncluded
		{
			get { return node != null && node.IsInclude.HasValue ? node.IsInclude.Value : inherited; }
		}

		/// <summary>
		/// Whether some selection below this one includes what this one does not, so a walk must
		/// go in to find it.
		/// </summary>
		public bool HasIncludesBelow
		{
			get { return node != null && node.AnyBelow(true); }
		}

		/// <summary>
		/// Whether every folder and file below this one is selected as this one is.
		/// </summary>
		public bool IsUniform
		{
			get { return node == null || !node.AnyBelow(!IsIncluded); }
		}

		public SelectionInfo Lookup(Path.Component name)
		{
			Node child = null;
			if (node != null)
				node.Children.TryGetValue(name, out child);
			return new SelectionInfo(child, IsIncluded);
		}

		/// <summary>
		/// The node for a folder, found by its names from the top.
		/// </summary>
		public SelectionInfo LookupDirectory(Path path)
		{
			var result = this;
			foreach (var name in NamesOf(path))
				result = result.Lookup(name);
			return result;
		}
	}
}
