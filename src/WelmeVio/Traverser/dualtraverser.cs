using System;
using System.Collections;
using System.Collections.Generic;
using WelmeVio.Activities;

namespace WelmeVio.Traverser
{
	[Serializable]
	public class DualTraverser: IEnumerable<DualTraverser>, ICancelManager
	{
		/// <summary>
		/// Always a ReplicatorTraverser; the second constructor wraps a plain Traverser to keep
		/// this so.
		/// </summary>
		private ReplicatorTraverser first;
		private Traverser second;
		/// <summary>
		/// When set, a directory that exists only on the first side is skipped, with no events for
		/// it or for anything beneath it.
		/// </summary>
		private bool pruneFirst = false;
		private bool pruneSecond = false;
		/// <summary>
		/// copyEvents replaces this with the parent's manager, so every child in a walk reads the
		/// same cancel state.
		/// </summary>
		private CancelManager cancelManager = new CancelManager();

		public DualTraverser(ReplicatorTraverser traverser1, Traverser traverser2)
		{
			first = traverser1;
			second = traverser2;
			// Hands this object's cancel manager to both traversers as a canceller.
			first.RegisterCanceller(cancelManager);
			second.RegisterCanceller(cancelManager);
		}

		/// <summary>
		/// Reuses the argument if it is already a ReplicatorTraverser and wraps it otherwise, so
		/// First is never a plain Traverser.
		/// </summary>
		public DualTraverser(Traverser traverser1, Traverser traverser2):
			this((traverser1 as ReplicatorTraverser) ?? new ReplicatorTraverser(traverser1), traverser2)
		{
		}

		public IEnumerator<DualTraverser> GetEnumerator()
		{
			// Second-side children keyed by name. Entries still here after the first side has been
			// matched are second-only children.
			var secondTraversers = new Dictionary<Path.Component, Traverser>();

			// A null Second is treated as having no children.
			foreach (var t in Second ?? new EmptyTraverser())
			{
				Second.CopyEvents(t);
				// A duplicate name overwrites the earlier child, so only the last one can be
				// paired.
				secondTraversers[t.GetName()] = t;	// names must be unique
			}

			if (First != null)
			{
				foreach (var t in First.GetTraversers())
				{
					First.CopyEvents(t);
					var name = t.GetName();
					// Example: first children {a,b} and second children {b,c} yield (a, empty),
					// (b, b), then the pair for c, in that order.
					if (secondTraversers.ContainsKey(name))
					{
						var dt = new DualTraverser(t, secondTraversers[name]);
						dt.copyEvents(this);
						yield return dt;
						// Runs when the consumer resumes; removing the name keeps b out of the
						// second-only loop below.
						secondTraversers.Remove(name);
					}
					else
					{
						// EmptyTraverser reports no directory and no file, so the child walk sees
						// a first-only entry.
						var dt = new DualTraverser(t, new EmptyTraverser());
						dt.copyEvents(this);
						yield return dt;
					}
				}
			}
			// Second-only names come after every first-side child, each paired with a
			// ReplicatorTraverser built with no arguments.
			foreach (var e in secondTraversers.Values)
			{
				var dt = new DualTraverser(new ReplicatorTraverser(), e);
				dt.copyEvents(this);
				yield return dt;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public ReplicatorTraverser First => first;

		public Traverser Second => second;

		public IEnumerable<Pair<Walker.WalkResult>> Walk()
		{
			return Walk(0);
		}

		/// <summary>
		/// Pre-order: this node's pair comes before its children's pairs, and a side with no
		/// directory gives null. A subdirectory x present only under First yields (x, null) after
		/// its parent's pair.
		/// </summary>
		private IEnumerable<Pair<Walker.WalkResult>> Walk(int depth)
		{
			var sf = First.DirectoryExists() ? First.ThisWalkResult(depth) : null;
			var st = Second.DirectoryExists() ? Second.ThisWalkResult(depth) : null;

			yield return new Pair<Walker.WalkResult>(sf, st);

			foreach (var t in this)
			{
				foreach (var ss in t.Walk(depth + 1))
				{
					yield return ss;
				}
			}
		}

		/// <summary>
		/// Adds the first side's original, destination and relative paths; second-only events pass
		/// empty paths for these.
		/// </summary>
		public class FoundFileEventArgs : Walker.FoundFileEventArgs
		{
			public Path OriginalPath { get; private set; }
			public Path DestinationPath { get; private set; }
			public Path RelativePath { get; private set; }

			internal FoundFileEventArgs(Path path, FileInfo fileInfo, int depth, Path originalPath, Path destinationPath, Path relativePath) : base(path, fileInfo, depth)
			{
				OriginalPath = originalPath;
				DestinationPath = destinationPath;
				RelativePath = relativePath;
			}
		}

		/// <summary>
		/// Path and FileInfo describe the first side, Path2 and FileInfo2 the second.
		/// </summary>
		public class FoundBothFilesEventArgs : FoundFileEventArgs
		{
			public Path Path1 => Path;

			public FileInfo FileInfo1 => FileInfo;

			public Path Path2 { get; private set; }

			public FileInfo FileInfo2 { get; private set; }

			internal FoundBothFilesEventArgs(Path path1, FileInfo fileInfo1, Path path2, FileInfo fileInfo2, int depth, Path originalPath, Path destinationPath, Path relativePath) : base(path1, fileInfo1, depth, originalPath, destinationPath, relativePath)
			{
				Path2 = path2;
				FileInfo2 = fileInfo2;
			}

			public FoundBothFilesEventArgs(FoundFileEventArgs args)
				: this(args.Path, args.FileInfo, args.DestinationPath, args.FileInfo, args.Depth, args.OriginalPath, args.DestinationPath, args.RelativePath)
			{
			}
		}

		public event EventHandler<FoundBothFilesEventArgs> FoundBothFiles;

		/// <summary>
		/// Before events fire ahead of a directory's files and subdirectories; After events fire
		/// once the whole subtree has been walked.
		/// </summary>
		public event EventHandler<FoundBothFilesEventArgs> FoundBothDirectoriesBefore;

		public event EventHandler<FoundBothFilesEventArgs> FoundBothDirectoriesAfter;

		public event EventHandler<FoundFileEventArgs> FoundFirstFile;

		public event EventHandler<FoundFileEventArgs> FoundSecondFile;

		public event EventHandler<FoundFileEventArgs> FoundFirstDirectoryBefore;

		public event EventHandler<FoundFileEventArgs> FoundFirstDirectoryAfter;

		public event EventHandler<FoundFileEventArgs> FoundSecondDirectoryBefore;

		public event EventHandler<FoundFileEventArgs> FoundSecondDirectoryAfter;

		/// <summary>
		/// Calls the handler if one is set, then checks cancellation, so a handler that cancels
		/// stops the walk right after its own event.
		/// </summary>
		private void OnFoundBoth(EventHandler<FoundBothFilesEventArgs> handler, Path path1, FileInfo fileInfo1, Path path2, FileInfo fileInfo2, int depth, Path originalPath, Path destinationPath, Path relativePath)
		{
			if (handler != null)
			{
				handler(this, new FoundBothFilesEventArgs(path1, fileInfo1, path2, fileInfo2, depth, originalPath, destinationPath, relativePath));
			}
			if (Cancelled)
			{
				throw new WalkCancelledException();
			}
		}

		/// <summary>
		/// Same as OnFoundBoth, for events that concern only one side.
		/// </summary>
		private void OnFoundOne(EventHandler<FoundFileEventArgs> handler, Path path, FileInfo fileInfo, int depth, Path originalPath, Path destinationPath, Path relativePath)
		{
			if (handler != null)
			{
				handler(this, new FoundFileEventArgs(path, fileInfo, depth, originalPath, destinationPath, relativePath));
			}
			if (Cancelled)
			{
				throw new WalkCancelledException();
			}
		}

		/// <summary>
		/// Thrown at any depth to unwind the recursive walk at once; only the public WalkWithEvents
		/// catches it.
		/// </summary>
		[Serializable]
		private class WalkCancelledException: Exception
		{
		}

		public delegate void WalkCancelledHandler();

		public event WalkCancelledHandler WalkCancelled;

		/// <summary>
		/// Delegates are immutable, so handlers added to a child later do not reach the parent.
		/// </summary>
		private void copyEvents(DualTraverser traverser)
		{
			FoundBothFiles = traverser.FoundBothFiles;
			FoundBothDirectoriesBefore = traverser.FoundBothDirectoriesBefore;
			FoundBothDirectoriesAfter = traverser.FoundBothDirectoriesAfter;
			FoundFirstFile = traverser.FoundFirstFile;
			FoundSecondFile = traverser.FoundSecondFile;
			FoundFirstDirectoryBefore = traverser.FoundFirstDirectoryBefore;
			FoundFirstDirectoryAfter = traverser.FoundFirstDirectoryAfter;
			FoundSecondDirectoryBefore = traverser.FoundSecondDirectoryBefore;
			FoundSecondDirectoryAfter = traverser.FoundSecondDirectoryAfter;
			WalkCancelled = traverser.WalkCancelled;

			cancelManager = traverser.cancelManager;
			pruneFirst = traverser.pruneFirst;
			pruneSecond = traverser.pruneSecond;
		}

		/// <summary>
		/// A cancelled walk ends by raising WalkCancelled instead of letting the internal exception
		/// reach the caller.
		/// </summary>
		public void WalkWithEvents()
		{
			try
			{
				WalkWithEvents(0);
			}
			catch (WalkCancelledException)
			{
				if (WalkCancelled != null)
				{
					WalkCancelled();
				}
			}
		}

		/// <summary>
		/// Picks one case from what exists on each side: both directories, first-only directory,
		/// second-only directory, both files, first-only file, then second-only file. Nothing is
		/// raised when neither side exists. Each traverser's own event comes before this object's
		/// combined event.
		/// </summary>
		private void WalkWithEvents(int depth)
		{
			if (First.DirectoryExists() && Second.DirectoryExists())
			{
				First.OnFoundDirectoryBefore(First.GetPath(), First.GetFileInfo(), depth);
				if (Cancelled)
				{
					throw new WalkCancelledException();
				}
				Second.OnFoundDirectoryBefore(Second.GetPath(), Second.GetFileInfo(), depth);
				if (Cancelled)
				{
					throw new WalkCancelledException();
				}
				OnFoundBoth(FoundBothDirectoriesBefore, First.GetPath(), First.GetFileInfo(), Second.GetPath(), Second.GetFileInfo(), depth, First.OriginalPath, First.DestinationPath, First.RelativePath);
				// Second side's files by name, so each first-side file is matched by one lookup
				// and the leftovers can be found afterwards.
				var files2 = buildDictionary(Second.GetFiles());
				foreach (var nf in First.GetFiles())
				{
					var path1 = First.GetPath().Construct(nf.Key);
					// For first files {a,b} and second files {b,c}: a raises FoundFirstFile, b
					// raises both sides' events and then FoundBothFiles, and c is left for the
					// loop below.
					if (files2.ContainsKey(nf.Key))
					{
						First.OnFoundFile(path1, nf.Value, depth+1);
						if (Cancelled)
						{
							throw new WalkCancelledException();
						}
						var path2 = Second.GetPath().Construct(nf.Key);
						Second.OnFoundFile(path2, files2[nf.Key], depth+1);
						if (Cancelled)
						{
							throw new WalkCancelledException();
						}

						OnFoundBoth(FoundBothFiles, path1, nf.Value, path2, files2[nf.Key], depth + 1, First.OriginalPath / nf.Key, First.DestinationPath / nf.Key, First.RelativePath / nf.Key);
						files2.Remove(nf.Key);
					}
					else
					{
						First.OnFoundFile(path1, nf.Value, depth + 1);
						if (Cancelled)
						{
							throw new WalkCancelledException();
						}
						OnFoundOne(FoundFirstFile, First.GetPath() / nf.Key, nf.Value, depth+1, First.OriginalPath/nf.Key, First.DestinationPath/nf.Key, First.RelativePath/nf.Key);
					}
					if (Cancelled)
					{
						throw new WalkCancelledException();
					}
				}
				// Only files that exist solely on the second side remain here.
				foreach (var nf in files2)
				{
					var path2 = Second.GetPath().Construct(nf.Key);
					Second.OnFoundFile(path2, nf.Value, depth + 1);
					if (Cancelled)
					{
						throw new WalkCancelledException();
					}
					OnFoundOne(FoundSecondFile, path2, nf.Value, depth + 1, Path.Empty, Path.Empty, Path.EmptyRelative);
				}

				// Subdirectories are walked after this directory's files and before its After
				// events.
				foreach (var t in this)
				{
					t.WalkWithEvents(depth + 1);
				}
				First.OnFoundDirectoryAfter(First.GetPath(), First.GetFileInfo(), depth);
				if (Cancelled)
				{
					throw new WalkCancelledException();
				}
				Second.OnFoundDirectoryAfter(Second.GetPath(), Second.GetFileInfo(), depth);
				if (Cancelled)
				{
					throw new WalkCancelledException();
				}
				OnFoundBoth(FoundBothDirectoriesAfter, First.GetPath(), First.GetFileInfo(), Second.GetPath(), Second.GetFileInfo(), depth, First.OriginalPath, First.DestinationPath, First.RelativePath);
			}
			else if (First.DirectoryExists())
			{
				// Pruning skips the traverser's own events as well as this object's events, for
				// the whole subtree.
				if (!pruneFirst)
				{
					First.OnFoundDirectoryBefore(First.GetPath(), First.GetFileInfo(), depth);
					if (Cancelled)
					{
						throw new WalkCancelledException();
					}
					OnFoundOne(FoundFirstDirectoryBefore, First.GetPath(), First.GetFileInfo(), depth, First.OriginalPath, First.DestinationPath, First.RelativePath);
					foreach (var nf in First.GetFiles())
					{
						var path = First.GetPath().Construct(nf.Key);
						First.OnFoundFile(path, nf.Value, depth + 1);
						if (Cancelled)
						{
							throw new WalkCancelledException();
						}
						OnFoundOne(FoundFirstFile, path, nf.Value, depth+1, First.OriginalPath/nf.Key, First.DestinationPath/nf.Key, First.RelativePath/nf.Key);
					}
					foreach (var t in this)
					{
						t.WalkWithEvents(depth + 1);
					}
					First.OnFoundDirectoryAfter(First.GetPath(), First.GetFileInfo(), depth);
					if (Cancelled)
					{
						throw new WalkCancelledException();
					}
					OnFoundOne(FoundFirstDirectoryAfter, First.GetPath(), First.GetFileInfo(), depth, First.OriginalPath, First.DestinationPath, First.RelativePath);
				}
			}
			else if (Second.DirectoryExists())
			{
				// Second-only subtrees pass empty original, destination and relative paths
				// throughout.
				if (!pruneSecond)
				{
					Second.OnFoundDirectoryBefore(Second.GetPath(), Second.GetFileInfo(), depth);
					if (Cancelled)
					{
						throw new WalkCancelledException();
					}
					OnFoundOne(FoundSecondDirectoryBefore, Second.GetPath(), Second.GetFileInfo(), depth, Path.Empty, Path.Empty, Path.EmptyRelative);
					foreach (var nf in Second.GetFiles())
					{
						var path = Second.GetPath().Construct(nf.Key);
						Second.OnFoundFile(path, nf.Value, depth + 1);
						if (Cancelled)
						{
							throw new WalkCancelledException();
						}
						OnFoundOne(FoundSecondFile, path, nf.Value, depth + 1, Path.Empty, Path.Empty, Path.EmptyRelative);
					}
					foreach (var t in this)
					{
						t.WalkWithEvents(depth + 1);
					}
					Second.OnFoundDirectoryAfter(Second.GetPath(), Second.GetFileInfo(), depth);
					if (Cancelled)
					{
						throw new WalkCancelledException();
					}
					OnFoundOne(FoundSecondDirectoryAfter, Second.GetPath(), Second.GetFileInfo(), depth, Path.Empty, Path.Empty, Path.EmptyRelative);
				}
			}
			else if (First.FileExists() && Second.FileExists())
			{
				// Both sides are files rather than directories, so each traverser reports its own
				// entry before FoundBothFiles.
				First.OnFoundFile(First.GetPath(), First.GetFileInfo(), depth + 1);
				if (Cancelled)
				{
					throw new WalkCancelledException();
				}
				Second.OnFoundFile(Second.GetPath(), Second.GetFileInfo(), depth + 1);
				if (Cancelled)
				{
					throw new WalkCancelledException();
				}
				OnFoundBoth(FoundBothFiles, First.GetPath(), First.GetFileInfo(), Second.GetPath(), Second.GetFileInfo(), depth, First.OriginalPath, First.DestinationPath, First.RelativePath);
			}
			else if (First.FileExists())
			{
				First.OnFoundFile(First.GetPath(), First.GetFileInfo(), depth + 1);
				if (Cancelled)
				{
					throw new WalkCancelledException();
				}
				OnFoundOne(FoundFirstFile, First.GetPath(), First.GetFileInfo(), depth, First.OriginalPath, First.DestinationPath, First.RelativePath);
			}
			else if (Second.FileExists())
			{
				Second.OnFoundFile(Second.GetPath(), Second.GetFileInfo(), depth + 1);
				if (Cancelled)
				{
					throw new WalkCancelledException();
				}
				OnFoundOne(FoundSecondFile, Second.GetPath(), Second.GetFileInfo(), depth, Path.Empty, Path.Empty, Path.EmptyRelative);
			}
		}

		/// <summary>
		/// Children share this manager through copyEvents, so a canceller added here is checked
		/// throughout the walk.
		/// </summary>
		public void RegisterCanceller(IGetCancelProperty canceller) => cancelManager.RegisterCanceller(canceller);

		public void UnregisterCanceller(IGetCancelProperty canceller) => cancelManager.UnregisterCanceller(canceller);

		bool Cancelled => cancelManager.Cancelled;

		/// <summary>
		/// Each child copies this flag when it is created, so a change reaches only traversers
		/// created from this one afterwards.
		/// </summary>
		public bool PruneFirst
		{
			set
			{
				pruneFirst = value;
			}
		}

		public bool PruneSecond
		{
			set
			{
				pruneSecond = value;
			}
		}

		/// <summary>
		/// A repeated key overwrites the earlier value instead of throwing, unlike Dictionary.Add.
		/// </summary>
		private static Dictionary<K, V> buildDictionary<K, V>(IEnumerable<KeyValuePair<K, V>> e)
		{
			var d = new Dictionary<K, V>();
			foreach (var kv in e)
			{
				d[kv.Key] = kv.Value;
			}
			return d;
		}
	}
}
