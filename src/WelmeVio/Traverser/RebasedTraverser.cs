using System;
using System.Collections.Generic;

namespace WelmeVio.Traverser
{
	/// <summary>
	/// Shows another traverser's tree under another root: what the inner traverser finds at its
	/// own starting path appears at the new root, and everything below keeps its place relative to
	/// it (e.g. a volume read from an image shown under the path it had on the machine).
	/// </summary>
	[Serializable]
	public class RebasedTraverser : NestedTraverser
	{
		private readonly Path newRoot;
		private readonly Path oldRoot;

		public RebasedTraverser(Path newRoot, Traverser traverser)
			: this(newRoot, traverser.GetPath(), traverser)
		{
		}

		private RebasedTraverser(Path newRoot, Path oldRoot, Traverser traverser)
			: base(traverser)
		{
			this.newRoot = newRoot;
			this.oldRoot = oldRoot;
			traverser.CopyEvents(this);
		}

		public override Path GetRootPath()
		{
			return newRoot;
		}

		public override Path GetPath()
		{
			return traverser.GetPath().Reparent(oldRoot, newRoot);
		}

		public override Path.Component GetName()
		{
			return traverser.GetPath() == oldRoot ? newRoot.FileName : traverser.GetName();
		}

		public override IEnumerator<Traverser> GetEnumerator()
		{
			foreach (Traverser child in traverser)
				yield return new RebasedTraverser(newRoot, oldRoot, child);
		}
	}
}
