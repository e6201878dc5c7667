/*
 * Measures disk usage for directory trees as counts of files and directories plus total,
 * link-deduplicated and compressed byte sizes. The path overloads wrap each path in a
 * FilesystemTraverser. The sequence overload asks the cache manager first; otherwise it walks the
 * tree and sums one Result per directory and file through walker events. Hard-link tracking is
 * shared by all traversers on the same volume root within one enumeration. GetTotalSize runs such
 * a walk on a worker thread under a timeout and cancellation, and FormatSize renders byte counts
 * in 1024-based units.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using WelmeVio.Activities;
using WelmeVio.Config;
using WelmeVio.Functional;
using WelmeVio.IO;

namespace WelmeVio.Traverser {
	public static class DiskUsage {
		[Serializable]
		public class Result {
			public ulong NumFiles;
			public ulong NumDirectories;
			public ulong Total;
			public ulong Actual;
			public ulong Compressed;

			public static Result operator+ (Result a, Result b)
			{
				return new Result {
					NumFiles = a.NumFiles + b.NumFiles,
					NumDirectories = a.NumDirectories + b.NumDirectories,
					Total = a.Total + b.Total,
					Actual = a.Actual + b.Actual,
					Compressed = a.Compressed + b.Compressed,
				};
			}

			/// <summary>
			/// Keeps a's counts and Total and subtracts b only from Actual and Compressed, clamping
			/// at zero: an Actual of 100 minus 150 gives 0.
			/// </summary>
			public static Result SubtractLink (Result a, Result b)
			{
				return new Result {
					NumFiles = a.NumFiles,
					NumDirectories = a.NumDirectories,
					Total = a.Total,
					Actual = a.Actual > b.Actual ? a.Actual - b.Actual : 0,
					Compressed = a.Compressed > b.Compressed ? a.Compressed - b.Compressed : 0,
				};
			}
		}

		public interface IDiskUsageCacheManager {
			/// <summary>
			/// isFirst is true only for the first traverser of a GetUsage sequence.
			/// </summary>
			Maybe<Result> Lookup (Path path, bool isFirst);

			void Update (Path path, Result result, bool isFirst);
		}

		/// <summary>
		/// Never hits and stores nothing, so every traverser is walked.
		/// </summary>
		private class NullDiskUsageCacheManager : IDiskUsageCacheManager {
			public Maybe<Result> Lookup (Path path, bool isFirst)
			{
				return Maybe<Result>.Nothing;
			}

			public void Update (Path path, Result result, bool isFirst)
			{
			}
		}

		public static Result GetUsage (Path path)
		{
			// The sequence yields one tuple per traverser, so the loop returns on its first pass.
			foreach ( Tuple<Path, Result> tuple in GetUsage(new [] { path }) ) {
				return tuple.Item2;
			}
			throw new Exception("Oops, this shouldn't happen");
		}

		public static IEnumerable<Tuple<Path, Result>> GetUsage (IEnumerable<Path> paths)
		{
			return GetUsage(paths, new NullDiskUsageCacheManager());
		}

		public static IEnumerable<Tuple<Path, Result>> GetUsage (IEnumerable<Path> paths,
			IDiskUsageCacheManager cacheManager)
		{
			return GetUsage(Functor.Map(p => new FilesystemTraverser(p), paths), cacheManager);
		}

		public static IEnumerable<Tuple<Path, Result>> GetUsage (IEnumerable<Traverser> traversers)
		{
			return GetUsage(traversers, new NullDiskUsageCacheManager());
		}

		public static IEnumerable<Tuple<Path, Result>> GetUsage (IEnumerable<Traverser> traversers,
			IDiskUsageCacheManager cacheManager)
		{
			// Hard-link indexes seen so far, kept per volume root, so a file reached from two
			// roots on the same volume is counted once in Actual and Compressed.
			Dictionary<Path, Dictionary<ulong, int>> seen = new Dictionary<Path, Dictionary<ulong, int>>();

			bool isFirst = true;
			foreach ( Traverser traverser in traversers ) {
				Path path = traverser.GetPath();

				Maybe<Result> maybeResult = cacheManager.Lookup(path, isFirst);
				// A cache hit is yielded as it is: no walk runs, nothing is added to seen and
				// Update is not called.
				if ( !maybeResult.IsEmpty ) {
					foreach ( Result res in maybeResult )
						yield return new Tuple<Path, Result>(path, res);
				}
				else {
					Path volumeRootPath = path.VolumeRoot;

					if ( !seen.ContainsKey(volumeRootPath) ) {
						seen[volumeRootPath] = new Dictionary<ulong, int>();
					}

					Result result = GetUsage(traverser, seen[volumeRootPath]);

					cacheManager.Update(path, result, isFirst);

					yield return new Tuple<Path, Result>(path, result);
				}

				isFirst = false;
			}
		}

		private static Result GetUsage (Walker walker, Dictionary<ulong, int> seen)
		{
			Result usage = new Result();

			// The handlers add into the captured usage and ignore depth; the total is read after
			// WalkWithEvents returns.
			walker.FoundDirectoryBefore += delegate(Path path, FileInfo fileInfo, int depth) { usage += GetUsageForDirectory(path, fileInfo); };

			walker.FoundFile += delegate(Path path, FileInfo fileInfo, int depth) { usage += GetUsageForFile(path, fileInfo, seen); };

			walker.WalkWithEvents();

			return usage;
		}

		public static Result GetUsageForDirectory (Path path, FileInfo fileInfo)
		{
			Result res = new Result();
			res.NumDirectories = 1;

			ulong size = fileInfo.Size;
			// A zero size is retried through ExtendedFileInfo; if that throws Win32Exception, the
			// directory counts as 0 bytes.
			if ( size == 0 ) {
				try {
					size = ExtendedFileInfo.FromPath(path).FileSize;
				}
				catch ( Win32Exception ) {
				}
			}

			res.Total = size;
			res.Actual = size;
			res.Compressed = size;

			return res;
		}

		private static Result GetUsageForFile (Path path, FileInfo fileInfo, Maybe<Dictionary<ulong, int>> mSeen)
		{
			Result res = new Result();
			res.NumFiles = 1;

			try {
				foreach ( Dictionary<ulong, int> seen in mSeen ) {
					ExtendedFileInfo info = ExtendedFileInfo.FromPath(path);
					res.Total = info.FileSize;
					// A single-link file always counts, and a multi-link file counts only the
					// first time its index is met. Example: two links to a 1000-byte file give
					// Total 2000 but Actual 1000, and a null compressed size falls back to
					// FileSize.
					if ( info.NumberOfLinks == 1 || !seen.ContainsKey(info.FileIndex) ) {
						res.Actual = info.FileSize;
						res.Compressed = FileRoutines.GetCompressedFileSizeNoThrow(path.FullPath) ?? info.FileSize;
						if ( info.NumberOfLinks > 1 ) {
							seen[info.FileIndex] = 0;
						}
					}

					return res;
				}
			}
			catch ( Win32Exception ) {
			}

			// Reached when mSeen is Nothing or a Win32Exception was thrown; sizes then come from
			// fileInfo, with no link tracking.
			res.Total = fileInfo.Size;
			res.Actual = fileInfo.Size;
			res.Compressed = FileRoutines.GetCompressedFileSizeNoThrow(path.FullPath) ?? fileInfo.Size;

			return res;
		}

		public static Result GetUsageForFile (Path path, FileInfo fileInfo)
		{
			return GetUsageForFile(path, fileInfo, Maybe<Dictionary<ulong, int>>.Nothing);
		}

		public static Traverser GetMediaUsageTraverser (Traverser traverser)
		{
			// Sorting is wrapped first and filtering outermost; both filters apply non-recursively
			// and also to directories.
			traverser = new SortTraverser(
				SortTraverser.Reverse(SortTraverser.ModificationTime),
				traverser);
			traverser = new FilterTraverser(
				new IgnoreSpecialPrefixDirsFilter {
					Recursive = false,
					FilterDirectories = true
				} &
				new IgnoreSystemFilesFilter {
					Recursive = false,
					FilterDirectories = true
				},
				traverser);

			return traverser;
		}

		public static Traverser GetMediaUsageTraverser (Path directory)
		{
			return GetMediaUsageTraverser(new FilesystemTraverser(directory));
		}

		/// <summary>
		/// Exposes a CancellationToken as IGetCancelProperty; the two setters discard their values.
		/// </summary>
		private class CancellationTokenCanceller : IGetCancelProperty {
			private readonly CancellationToken ct;

			internal CancellationTokenCanceller (CancellationToken ct)
			{
				this.ct = ct;
			}

			public bool Cancelled
			{
				get { return ct.IsCancellationRequested; }
			}

			public bool CancelEnabled
			{
				set { }
			}

			public bool CancelAcknowledged
			{
				set { }
			}
		}

		public static ulong? GetTotalSize (Path directory, TimeSpan timeout, CancellationToken ct = default(CancellationToken))
		{
			// When the MediaUsageSimulateTimeout registry property is true, the call returns null
			// at once, the same result a timeout gives.
			if ( ConfigHelper.RegistryOnly.HasProperty("", "MediaUsageSimulateTimeout") &&
				ConfigHelper.RegistryOnly.GetPropertyAsBool("", "MediaUsageSimulateTimeout") ) {
				return null;
			}

			ulong? result = null;

			Thread t = new Thread(state => {
				try {
					// Optional start-up delay read from the registry, waited out in 500 ms sleeps.
					int delay = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "MediaUsageDelaySeconds", 0);
					if ( delay > 0 ) {
						Stopwatch delayWatch = Stopwatch.StartNew();
						while ( delayWatch.Elapsed < TimeSpan.FromSeconds(delay) ) {
							Thread.Sleep(500);
						}
					}
					Traverser traverser = GetMediaUsageTraverser(directory);
					if ( ct.CanBeCanceled )
						traverser.RegisterCanceller(new CancellationTokenCanceller(ct));
					// Only a finished walk sets result; any exception inside the thread is
					// swallowed and result stays null.
					result = GetUsage(traverser, new Dictionary<ulong, int>()).Total;
				}
				catch {
				}
			});
			t.Start();

			Stopwatch sw = Stopwatch.StartNew();
			// Polls every 500 ms, so cancellation or timeout is noticed up to about half a second
			// late. A 2-second timeout is checked at roughly 0.5, 1, 1.5 and 2 seconds; then the
			// thread is aborted and null, or any result already set, is returned.
			while ( !t.Join(500) ) {
				if ( ct.IsCancellationRequested || sw.Elapsed >= timeout ) {
					t.Abort();
					break;
				}
			}

			return result;
		}

		public static string FormatSize (ulong size)
		{
			int k = 1024;
			double dsz = size;
			// Divides by 1024 at each step until the value is under 1024, so 1536 bytes becomes
			// 1.5 in KB; values past the PB step are reported in EB.
			foreach ( string unit in new [] { "Bytes", "KB", "MB", "GB", "TB", "PB" } ) {
				if ( dsz < k ) {
					return formatSize(dsz, unit);
				}
				dsz /= k;
			}
			return formatSize(dsz, "EB");
		}

		private static string formatSize (double size, string unit)
		{
			string sizeFormat;
			// Bytes, and values of 100 or more, get no decimals; values from 10 up to 100 get one
			// and smaller ones two. So 1536 bytes prints "1.50 KB" and 150000 bytes prints "146
			// KB", in the current culture's format.
			if ( unit == "Bytes" || size >= 100 )
				sizeFormat = "{0:F0} {1}";
			else if ( size >= 10 )
				sizeFormat = "{0:F1} {1}";
			else
				sizeFormat = "{0:F2} {1}";

			return String.Format(sizeFormat, size, unit);
		}
	}
}
