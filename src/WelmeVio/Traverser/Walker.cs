/*
 * Supplies the traversal base that Traverser builds on: two abstract entry points, Walk and
 * WalkWithEvents, plus file-listing helpers that flatten Walk's per-directory WalkResults into
 * full paths. WalkWithEvents implementations report items through paired events, each kind raised
 * both as a plain delegate and as an EventHandler carrying FoundFileEventArgs. Each walker owns a
 * CancelManager, and CopyEvents registers it as a canceller on child walkers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using WelmeVio.Activities;

namespace WelmeVio.Traverser
{
    /// <summary>
    /// A base which defines event-based walking (i.e. traversing) arbitrary data structures.
    /// </summary>
    public abstract class Walker : ICancelManager
    {
        #region Classes

        /// <summary>
        /// Public class defining the values returned from the enumerators defined below
        /// </summary>
        [Serializable]
        public class WalkResult
        {
            /// <summary>
            /// Set once in the constructor and exposed read-only; directories and files hold
            /// whatever sequences the caller passed, which may be lazy and are then evaluated when
            /// read.
            /// </summary>
            Path                                            path;
            FileInfo                                        fileInfo;
            IEnumerable<Path.Component>                     directories;
            IEnumerable<KeyValuePair<Path.Component,FileInfo>>  files;
            int                                             depth;
            Walker                                          walker;

            /// <summary>
            /// Internal, so results are created only inside this assembly, for example by
            /// Traverser.ThisWalkResult.
            /// </summary>
            internal WalkResult(Path path, FileInfo fileInfo, IEnumerable<Path.Component> directories, IEnumerable<KeyValuePair<Path.Component,FileInfo>> files, int depth, Walker walker)
            {
                this.path          = path;
                this.fileInfo      = fileInfo;
                this.directories   = directories;
                this.files         = files;
                this.depth         = depth;
                this.walker        = walker;
            }

            public Path                                     Path        { get { return path; } }
            public FileInfo                                 FileInfo    { get { return fileInfo; } }
            public IEnumerable<Path.Component>              Directories { get { return directories; } }
            public IEnumerable<KeyValuePair<Path.Component,FileInfo>>   Files       { get { return files; } }
            public int                                      Depth       { get { return depth; } }
            public Walker                                   Walker      { get { return walker; } }
        }

        /// <summary>
        /// Data from WalkEvents.
        /// </summary>
        /// <param name="path">Full path of the directory containing the file, or just the path for a directory</param>
        /// <param name="fileInfo">File data for the file or directory found</param>
        /// <param name="depth">Depth, such that AB\cdef.txt is at depth one, AB at depth zero, or relative depth for folder traversal</param>
        public class FoundFileEventArgs : EventArgs
        {
            public Path Path { get; private set; }
            public FileInfo FileInfo { get; private set; }
            public int Depth { get; private set; }

            internal FoundFileEventArgs(Path path, FileInfo fileInfo, int depth) { Path = path; FileInfo = fileInfo; Depth = depth; }
        }

        #endregion

        #region Abstract Member Functions

        // return data in walk order
        public abstract IEnumerable<WalkResult> Walk(bool topDown);

        // walk with events
        public abstract void WalkWithEvents();

        #endregion

        #region Default Impelmentation

        // return data in walk order
        public IEnumerable<WalkResult> Walk()
        {
            // Defaults to topDown = true; in Traverser this puts each directory's result before
            // its subdirectories' results.
            return Walk(true);
        }

        public IEnumerable<Path> GetAllFiles()
        {
            // Lists files only; the directories themselves are not returned.
            return GetAllFiles(true);
        }

        // return data in walk order
        public IEnumerable<Path> GetAllFiles(bool topDown)
        {
            // Each file path is the result's directory path combined with the file's name
            // component through Construct; a directory's files come out together, in the order
            // Walk gives the directories.
            foreach(var walkResult in Walk(topDown))
            {
                foreach(var file in walkResult.Files)
                    yield return walkResult.Path.Construct(file.Key);
            }
        }

        public IEnumerable<KeyValuePair<Path,FileInfo>> GetAllFilesAndFileInfos()
        {
            return GetAllFilesAndFileInfos(true);
        }

        // return data in walk order
        public IEnumerable<KeyValuePair<Path,FileInfo>> GetAllFilesAndFileInfos(bool topDown)
        {
            foreach(var walkResult in Walk(topDown))
            {
                foreach(var file in walkResult.Files)
                    yield return new KeyValuePair<Path,FileInfo>(walkResult.Path.Construct(file.Key),file.Value);
            }
        }

        // return data in walk order
        public IEnumerable<KeyValuePair<Path,FileInfo>> GetAllFilesAndFoldersAndFileInfos(bool topDown)
        {
            // Within each result the directory's own pair comes before its files even when topDown
            // is false; only the order between directories changes.
            foreach(var walkResult in Walk(topDown))
            {
                yield return new KeyValuePair<Path, FileInfo>(walkResult.Path, walkResult.FileInfo);

                foreach(var file in walkResult.Files)
                    yield return new KeyValuePair<Path,FileInfo>(walkResult.Path.Construct(file.Key),file.Value);
            }
        }

		#endregion

		#region Events
		/// <summary>
		/// Both event styles carry the same data: the delegate form takes the values directly, and
		/// the EventHandler form wraps them in FoundFileEventArgs with this walker as sender.
		/// </summary>
		public delegate void FoundFileHandler(Path path, FileInfo fileInfo, int depth);

		public event FoundFileHandler FoundFile;
		public event FoundFileHandler FoundDirectoryBefore;
		public event FoundFileHandler FoundDirectoryAfter;

		public event EventHandler<FoundFileEventArgs> FoundFileEvent;
		public event EventHandler<FoundFileEventArgs> FoundDirectoryBeforeEvent;
		public event EventHandler<FoundFileEventArgs> FoundDirectoryAfterEvent;
		#endregion

		#region Cancel properties
		/// <summary>
		/// One per instance; CopyEvents registers it as a canceller on child walkers during
		/// WalkWithEvents.
		/// </summary>
		protected CancelManager cancelManager = new CancelManager();

		protected bool Cancelled { get { return cancelManager.Cancelled; } }

		public void RegisterCanceller(IGetCancelProperty canceller)
		{
			cancelManager.RegisterCanceller(canceller);
		}

		public void UnregisterCanceller(IGetCancelProperty canceller)
		{
			cancelManager.UnregisterCanceller(canceller);
		}
		#endregion

		#region Event Call Generators
		internal void OnFoundFile(Path path, FileInfo fileInfo, int depth)
		{
			// The delegate event is raised before the EventHandler event, and each only when it
			// has subscribers.
			if(FoundFile != null)
				FoundFile(path, fileInfo, depth);

			if(FoundFileEvent != null)
				FoundFileEvent(this, new FoundFileEventArgs(path, fileInfo, depth));
		}

		internal void OnFoundDirectoryBefore(Path path, FileInfo fileInfo, int depth)
		{
			if(FoundDirectoryBefore != null)
				FoundDirectoryBefore(path, fileInfo, depth);

			if(FoundDirectoryBeforeEvent != null)
				FoundDirectoryBeforeEvent(this, new FoundFileEventArgs(path, fileInfo, depth));
		}

		internal void OnFoundDirectoryAfter(Path path, FileInfo fileInfo, int depth)
		{
			if(FoundDirectoryAfter != null)
				FoundDirectoryAfter(path, fileInfo, depth);

			if(FoundDirectoryAfterEvent != null)
				FoundDirectoryAfterEvent(this, new FoundFileEventArgs(path, fileInfo, depth));
		}

		// copy events from us to some other walker (for use in recursive structures)
		internal void CopyEvents(Walker other)
		{
			// Combines this walker's current subscriber lists into the child's events, so a
			// handler added to this walker afterwards is not seen by that child.
			other.FoundFile				+= FoundFile;
			other.FoundDirectoryBefore	+= FoundDirectoryBefore;
			other.FoundDirectoryAfter	+= FoundDirectoryAfter;
			// Adds this walker's cancel manager to the child's cancellers, linking the child's
			// cancel state to the parent's manager.
			other.RegisterCanceller(cancelManager);
		}
		#endregion
	}
}
