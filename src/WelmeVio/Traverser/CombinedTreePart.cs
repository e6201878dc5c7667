/*
 * Joins several tree parts into one by lazily chaining their subtrees, then their leaves, in
 * constructor order. The combined part has no path of its own, so it reports an empty one.
 */
using System.Collections.Generic;

namespace WelmeVio.Traverser {
	public class CombinedTreePart : ITreePart {
		private ITreePart[] treeParts;
		public CombinedTreePart (params ITreePart[] treeParts)
		{
			this.treeParts = treeParts;
		}

		public IEnumerable<ITreePart> GetSubTrees ()
		{
			foreach (var treePart in treeParts)
				foreach (var a in treePart.GetSubTrees())
					yield return a;
		}

		public IEnumerable<ITreeLeaf> GetLeaves ()
		{		
			foreach (var treePart in treeParts)
				foreach (var a in treePart.GetLeaves())
					yield return a;
		}

		public Path GetPath ()
		{
			return Path.Empty;
		}
	}
}
