/*
 * Wraps a traverser as a synthetic parent level: it reports the child's parent path, has no files,
 * and yields only the wrapped traverser.
 */
using System.Collections.Generic;
using WelmeVio.Functional;

namespace WelmeVio.Traverser {
	public class ParentTraverser : NestedTraverser {
		public ParentTraverser (Traverser childTraverser)
			: base(childTraverser)
		{
		}

		public override Path GetPath ()
		{
			return base.GetPath().Parent;
		}

		public override Path.Component GetName ()
		{
			return GetPath().FileName;
		}

		public override bool FileExists ()
		{
			return false;
		}

		public override Traverser.IFileDictionary GetFiles ()
		{
			return new Traverser.FileDictionary();
		}

		public override IEnumerator<Traverser> GetEnumerator ()
		{
			return EnumerableEx.Singleton<Traverser>(traverser).GetEnumerator();
		}

		public static Traverser CreateRootAncestorTraverser (Traverser traverser)
		{
			// Wraps until the path is a volume root or empty; a traverser already at such a path
			// comes back unwrapped, and one two levels below a root gains two wrappers.
			for (Path path = traverser.GetPath(); !path.IsVolumeRoot && !path.IsEmpty; path = ( traverser = new ParentTraverser(traverser)).GetPath()) {
			}
			return traverser;
		}
	}
}
