/*
 * Walks a traverser while carrying three related paths for each node: optional original and
 * destination paths, and a path relative to the start. Enumerating yields one new replicator per
 * child, with all three paths extended by that child's name, so the paths stay in step at every
 * level.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Functional;

namespace WelmeVio.Traverser {
	public class ReplicatorTraverser : NestedTraverser {
		private Maybe<Path> originalPath;
		private Maybe<Path> destinationPath;
		private Path relativePath;

		public ReplicatorTraverser (Traverser shadowCopyTraverser, Maybe<Path> originalPath, Maybe<Path> destinationPath,
			Path relativePath)
			: base(shadowCopyTraverser)
		{
			this.originalPath = originalPath;
			this.destinationPath = destinationPath;
			this.relativePath = relativePath;
		}
		public ReplicatorTraverser (Traverser traverser, Path originalPath, Path destinationPath, Path relativePath)
			: this(traverser, Maybe<Path>.Just(originalPath), Maybe<Path>.Just(destinationPath), relativePath)
		{
		}
		public ReplicatorTraverser (Traverser traverser)
			: this(traverser, Maybe<Path>.Nothing, Maybe<Path>.Nothing, Path.EmptyRelative)
		{
		}
		public ReplicatorTraverser ()
			: this(new EmptyTraverser())
		{
		}

		public IEnumerable<ReplicatorTraverser> GetTraversers ()
		{
			// A lazy Select, so new child objects are built on each enumeration. Example: an empty
			// relative path and a child named docs give relativePath / docs, which that child's
			// own children extend again.
			return this.traverser.Select(t => {
				return new ReplicatorTraverser(t,
					originalPath.Select(a => { return a / t.GetName(); }),
					destinationPath.Select(a => { return a / t.GetName(); }),
					relativePath / t.GetName());
			});
		}

		public override IEnumerator<Traverser> GetEnumerator ()
		{
			return  GetTraversers().GetEnumerator();
		}

		public Path OriginalPath
		{
			// When no original path was given, GetPath() stands in; DestinationPath does the same
			// below.
			get { return originalPath.FromMaybe(GetPath()); }
		}

		public Path DestinationPath
		{
			get { return destinationPath.FromMaybe(GetPath()); }
		}

		public Path RelativePath
		{
			get { return relativePath; }
		}
	}
}
