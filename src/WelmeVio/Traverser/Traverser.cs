/*
 * Models an abstract directory tree in which each node reports its own name, path, metadata and
 * file map and enumerates its child nodes, and builds generic walking, lookup and printing on
 * those few members. Walk yields one WalkResult per existing directory, either parents before
 * children or children before parents, and WalkTraversers yields the nodes themselves parents
 * first. WalkWithEvents raises the base Walker events and copies its handlers and cancel manager
 * to each child before recursing into it. Lookups turn a path into components relative to a root
 * and descend child by child by name. Two file maps are provided: a hash-based one and an ordered
 * list that only appends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WelmeVio.Functional;

namespace WelmeVio.Traverser
{
    public abstract class Traverser : Walker, IEnumerable<Traverser>, ITreePart, Functional.IPrettyPrintable
    {
        #region Classes

		/// <summary>
		/// File maps keyed by name component; Union merges two maps, and the receiver's entries win
		/// over same-named entries of the argument.
		/// </summary>
		public interface IFileDictionary : IDictionary<Path.Component, FileInfo>
		{
			IFileDictionary Union(IFileDictionary other);
		}

		protected class FileDictionary : Dictionary<Path.Component, FileInfo>, IFileDictionary
		{
			public FileDictionary() : base() {}
			public FileDictionary(FileDictionary dict) : base(dict) {}

			/// <summary>
			/// Copies pairs through the indexer, so a later pair with an already seen key
			/// overwrites the earlier one instead of throwing as Add would.
			/// </summary>
			public FileDictionary(IEnumerable<KeyValuePair<Path.Component, FileInfo>> pairs)
			{
				foreach(var pair in pairs)
					this[pair.Key] = pair.Value;
			}

			/// <summary>
			/// Returns a new map and leaves both inputs unchanged; e.g. this = {a:1, b:2} and other
			/// = {b:9, c:3} gives {a:1, b:2, c:3}.
			/// </summary>
			public FileDictionary Union(IFileDictionary other)
			{
				var result = new FileDictionary(this);

				foreach(var additional in other)
				{
					if(!result.ContainsKey(additional.Key))
						result[additional.Key] = additional.Value;
				}

				return result;
			}

            IFileDictionary IFileDictionary.Union(IFileDictionary other)
            {
                return Union(other);
            }
		}

		/// <summary>
		/// Ordered file map backed by a list: enumeration keeps insertion order, every key lookup
		/// is a linear scan, and removing or setting by key throws.
		/// </summary>
		protected class FileList : List<KeyValuePair<Path.Component, FileInfo>>, IFileDictionary
		{
			public FileList() : base() {}
			public FileList(IFileDictionary e) : base(e) {}

			/// <summary>
			/// Keeps this list's order, then appends other's entries in other's order, skipping
			/// names already present; each skip check scans the list, so merging n and m entries
			/// costs about n times m comparisons.
			/// </summary>
			public FileList Union(IFileDictionary other)
			{
				var result = new FileList(this);

				foreach(var additional in other)
				{
					result.Insert(additional.Key, additional.Value);
				}

				return result;
			}

            IFileDictionary IFileDictionary.Union(IFileDictionary other)
            {
                return Union(other);
            }

			/// <summary>
			/// Duplicate-checked append used by Union; the public Add below appends without
			/// checking, so a list built with Add can hold the same name twice.
			/// </summary>
			void Insert(Path.Component name, FileInfo fileInfo)
			{
				foreach(var pair in this)
				{
					if(pair.Key == name)
						return;
				}

				base.Add(new KeyValuePair<Path.Component, FileInfo>(name,fileInfo));
			}

			public void Add(Path.Component name, FileInfo fileInfo)
			{
				base.Add(Functional.KeyValuePair.Create(name,fileInfo));
			}

			public bool ContainsKey(Path.Component name)
			{
				return this.Select(p=>p.Key).Any(it=>it==name);
			}

			public ICollection<Path.Component> Keys { get { return this.Select(p=>p.Key).ToList(); } }
			public ICollection<FileInfo> Values { get { return this.Select(p=>p.Value).ToList(); } }

			public bool Remove(Path.Component name)
			{
				throw new NotImplementedException("Can't remove from FileList");
			}

			/// <summary>
			/// Returns the first pair with a matching name, so when Add has stored a name twice the
			/// later entries are never found.
			/// </summary>
			public bool TryGetValue(Path.Component name, out FileInfo fileInfo)
			{
				foreach(var item in this.Where(p=>p.Key==name).Select(p=>p.Value))
				{
					fileInfo = item;
					return true;
				}

				fileInfo = null;
				return false;
			}

			public FileInfo this[Path.Component name]
			{
				get
				{
					FileInfo fileInfo;
					if(TryGetValue(name,out fileInfo))
						 return fileInfo;
					else
						throw new KeyNotFoundException(string.Format("FileList: path component {0} not found", name));

				}
				set { throw new NotImplementedException("Can't set value in FileList"); }
			}
		}

		#endregion

		#region Abstract Member Functions

		/// <summary>
		/// The walking, lookup and printing below rely on these members and on enumerating the
		/// children.
		/// </summary>
		public abstract Path.Component GetName();
		public abstract bool DirectoryExists();
		public abstract bool FileExists();
		public abstract FileInfo GetFileInfo();
		public abstract IFileDictionary GetFiles();

		/// <summary>
		/// Path.Empty by default; an override returning null makes LookupDirectory try each child's
		/// path as the root instead.
		/// </summary>
		public virtual Path GetRootPath() { return Path.Empty; }
		public abstract Path GetPath();

		// in order to allow recursive traversal, derived classes are required to implement IEnumerable
		public abstract IEnumerator<Traverser> GetEnumerator();

		// allow look-up of our original traverser
		public abstract Traverser BaseTraverser { get; }

		#endregion

		// whether to follow (otherwise bypass) reparse points
		public bool TraverseReparsePoints { get ; set ; }

		// return iterator over the names of the sub-directories
		public IEnumerable<Path.Component> GetDirectories()
		{
			// Lazy: each enumeration of the result enumerates the children again, including the
			// copy stored in a WalkResult.
			foreach(Traverser child in this)
				yield return child.GetName();
		}

		public IEnumerable<Path> GetDirectoryPaths()
		{
			foreach(Traverser child in this)
				yield return child.GetPath();
		}

		public IEnumerable<ITreePart> GetSubTrees()
		{
			foreach(ITreePart subTree in this)
				yield return subTree;
		}

		public IEnumerable<ITreeLeaf> GetLeaves()
		{
			foreach(var fileEntry in GetFiles())
				yield return new FileTreeLeaf(this.GetPath().LogicalPath,fileEntry);
		}

		// allow pretension of being a standard IEnumerable
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

		// allow return of results for current iterator (i.e. this object)
		public WalkResult ThisWalkResult(int depth)
		{
			// The directory list is the lazy GetDirectories sequence, so children are enumerated
			// when a consumer reads Directories, not when the result is made.
			return new WalkResult(GetPath(), GetFileInfo(), GetDirectories(), GetFiles(), depth, this);
		}

		// iteratively traverse entire structure
		public override IEnumerable<WalkResult> Walk(bool topDown)
		{
			// The two flags set the visit order: true yields this node, false recurses into the
			// children; {true,false} gives parents before children and {false,true} children
			// before parents. The same array is passed down, so every level uses the same order.
			return Walk(new[]{topDown,!topDown},0);
		}

		// iteratively traverse entire structure
		private IEnumerable<WalkResult> Walk(bool[] order, int depth)
		{
			// A node whose directory does not exist yields nothing, and its children are not
			// visited either.
			if(!DirectoryExists())
				yield break;

			foreach(var value in order)
			{
				if(value)
					yield return ThisWalkResult(depth);
				else
				{
					// iterate over our sub-tree
					foreach(Traverser subtraverser in this)
					{
						// Children get depth+1, so the starting node has depth 0 and its immediate
						// subdirectories depth 1.
						foreach(WalkResult walkResult in subtraverser.Walk(order,depth+1))
							yield return walkResult;
					}
				}
			}
		}

		// like Walk, but only return Traverser objects
		public IEnumerable<Traverser> WalkTraversers()
		{
			if(!DirectoryExists())
				yield break;

			// Always parents first: a node comes before every node below it.
			yield return this;

			foreach(Traverser subtraverser in this)
			{
				foreach(Traverser walkResult in subtraverser.WalkTraversers())
					yield return walkResult;
			}
		}

		// iteratively traverse entire structure, with events

		class WalkCancelledException : Exception {}

		/// <summary>
		/// Cancellation anywhere in the recursion surfaces as WalkCancelledException and is caught
		/// here, ending the whole walk right after the event whose handler cancelled.
		/// </summary>
		public override void WalkWithEvents()
		{
			try
			{
				WalkWithEvents(0);
			}
			catch(WalkCancelledException) {}
		}

		void WalkWithEvents(int depth)
		{
			if(!DirectoryExists())
				return;

			// Cancelled is checked after each event, so a handler can stop the walk immediately
			// after the item it was given.
			OnFoundDirectoryBefore(GetPath(), GetFileInfo(), depth);
			if(Cancelled)
				throw new WalkCancelledException();

			foreach(var file in GetFiles())
			{
				// File events report the file's full path and a depth one more than its
				// directory's.
				OnFoundFile(GetPath() / file.Key, file.Value, depth+1);
				if(Cancelled)
					throw new WalkCancelledException();
			}

			foreach(Traverser subtraverser in this)
			{
				// Handlers are attached to the child before it is walked, because the child raises
				// events on itself; only the three FoundFileHandler events are copied, so the
				// EventArgs-style events fire only on walkers they were subscribed on.
				CopyEvents(subtraverser);
				subtraverser.WalkWithEvents(depth+1);
			}

			// Raised after all files and subdirectories, giving handlers a hook that runs once the
			// subtree is done.
			OnFoundDirectoryAfter(GetPath(), GetFileInfo(), depth);
			if(Cancelled)
				throw new WalkCancelledException();
		}

		Functional.Maybe<Traverser> LookupDirectoryComponents(IEnumerable<Path.Component> components)
		{
			// Each step takes the first child whose name equals the component c and continues in
			// that child with the remaining components cs; a missing child gives FirstOrNothing's
			// empty value, which SelectMany passes through.
			return Functional.Enumerable<Path.Component>.Match(components, Functional.Maybe.Create(this),(c,cs)=>
				this.Where(t=>t.GetName()==c).FirstOrNothing().SelectMany(t=>t.LookupDirectoryComponents(cs))
			);
		}

		public Functional.Maybe<Traverser> LookupDirectory(Path lookupPath)
		{
			// normally, a component-wise comparison over lookedUpPath and GetPath()
			// if GetRootPath() returns something else, we need to try every item that GetDirectoryPaths() returns
			// and test it against GetPath().

			var root = GetRootPath();
			if(root == null) // in different branch
			{
				// Result if there are no children; each child path is then tried as the root until
				// one lookup has a value.
				Functional.Maybe<Traverser> result = (Traverser)null;

				foreach(var directory in GetDirectoryPaths())
				{
					result = lookupPath.ComponentsRelativeToRootAnd(directory, GetPath())
						.SelectMany(LookupDirectoryComponents);

					if(result.HasValue) break;
				}

				return result;
			}
			else
			{
				return lookupPath.ComponentsRelativeToRootAnd(root, GetPath())
					.SelectMany(LookupDirectoryComponents);
			}
		}

		public Functional.Maybe<FileInfo> LookupFile(Path filePath)
		{
			// Resolves the parent directory first, then looks the file name up in that directory's
			// file map; there is no value if either step fails.
			return
				LookupDirectory(filePath.Parent)
				.SelectMany(t=>Functional.MaybeExtensions.Lookup(t.GetFiles(),filePath.FileName));
		}

		public Functional.PrettyPrinter PrettyPrint()
		{
			// Prints this node's line, then each child's subtree, then its files, both indented
			// one level; file sizes are right-aligned in 12 characters and times are shown in
			// local time.
			return
				Functional.PrettyPrinter.FormatLine("* {0}\t{1}", GetFileInfo().ModificationTime.ToLocalTime(), GetName())
				+ Functional.PrettyPrinter.Concat(this.Select(t=>t.PrettyPrint())).Indent()
				+ Functional.PrettyPrinter.Concat(GetFiles().Select(p=>Functional.PrettyPrinter.FormatLine("- {0}\t{1,12}\t{2}", p.Value.ModificationTime.ToLocalTime(),p.Value.Size,p.Key))).Indent()
				;
		}
	}
}
