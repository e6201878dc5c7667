/*
 * Walks a stored backup tree from its ROOT object, checks that each directory, file and chunk-list
 * object it reaches exists, and logs every gap to the debug log instead of stopping. The public
 * IntegrityTest seeds the walk, then the private recursive overload fills two shared dictionaries
 * used as sets: one for hashes outside any HashFilter subtree, and one keyed by each HashFilter
 * file hash for the hashes below the directory holding it. After the walk, each backup's
 * HashFilter chunk is read as a bloom filter and tested against the hashes recorded under it.
 * Finally, every listed chunk hash found in neither set is logged. Nothing is returned.
 */
using WelmeVio.Functional;
using WelmeVio.Traverser;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Chunking;
using WelmeVio.Logging;

namespace WelmeVio.CloudDirectories
{
	internal class CloudTesting
	{
		/// <summary>
		/// Both passes use this manager: its coordinator supplies existence checks, chunk reads and
		/// listings, and the manager itself lists backups and their top-level files.
		/// </summary>
		readonly CloudBackupManager manager;
		/// <summary>
		/// Object whose existence gates the whole test; without it the test logs and returns before
		/// any walk.
		/// </summary>
		private static readonly string rootObjectName = "ROOT";
		/// <summary>
		/// Matched against file names during the walk, and looked up per backup to find that
		/// backup's filter chunk.
		/// </summary>
		private static readonly string hashFilterName = "HashFilter";

		public CloudTesting(CloudBackupManager manager)
		{
			this.manager   = manager;
		}

		/// <summary>
		/// Returns quietly when ROOT is absent, but throws when ROOT exists and its id object
		/// cannot be read, since every later step starts from that chunk id.
		/// </summary>
		public async Task IntegrityTest(CancellationToken cancellationToken)
		{
			bool bExist = await manager.coordinator.Container.ObjectExistsAsync(
				rootObjectName, 
				false, 
				cancellationToken);
			if (!bExist)
			{
				EventLog.LogDebug(
					"CloudTesting",
					"IntegrityTest - No ROOT Found.");

				return;
			}
			var rootResult = await CloudRootObject.GetCloudRootIdObject(
				manager.coordinator.GetCloudRootObjectArgs(cancellationToken));
			if (rootResult == null)
			{
				throw new InvalidOperationException("unexpected ROOT");
			}

			ChunkIdentifier rootChunkId = rootResult.Item1;
			ChunkHash h = rootChunkId.Hash;
			// rootSet starts with the root chunk and collects hashes outside any filter subtree;
			// hashListSet maps each registered HashFilter hash to its own set; the dictionary
			// values are placeholders.
			var rootSet     = new ConcurrentDictionary<ChunkHash,Unit>();
			rootSet[h]      = Unit.Instance;
			var hashListSet = new ConcurrentDictionary<ChunkHash, IDictionary<ChunkHash,Unit>>();
			var traverser   = new CloudTraverser(new ChunkIdentifier(h), manager.coordinator, cancellationToken);
			// ChunkHash.Default as the current set means no HashFilter has been met yet, so the
			// walk begins by filling rootSet.
			await IntegrityTest(
							 traverser, 
							 rootSet,
							 hashListSet,
							 ChunkHash.Default,
							 cancellationToken);
			EventLog.LogDebug(
				"CloudTesting",
				string.Format(
				    "IntegrityTest - Number of TOP hashes ({0}):",
					rootSet.Count));
			EventLog.LogDebug(
				"CloudTesting",
				string.Format(
					"IntegrityTest - Number of HashList files ({0}):",
					hashListSet.Count));
			// Check Hashlist
			var allHashSet = new ConcurrentDictionary<ChunkHash, Unit>();
			foreach (ChunkHash currentHashSet in hashListSet.Keys)
			{
				foreach(ChunkHash innerHash in hashListSet[currentHashSet].Keys)
				{
					allHashSet[innerHash] = Unit.Instance;
				} 
			}
			EventLog.LogDebug(
				"CloudTesting",
				string.Format(
					"IntegrityTest - Number of ALL HashList chunks ({0}):",
					allHashSet.Count));
			EventLog.LogDebug(
				"CloudTesting",
				string.Format(
					"IntegrityTest - Number of ALL Tracked chunks ({0}):",
					allHashSet.Count + rootSet.Count));
			// Check All Chunks
			IEnumerable<ChunkHash> allChunks = await manager.coordinator.ListChunkHashes(cancellationToken);
			EventLog.LogDebug(
				"CloudTesting",
				string.Format(
					"IntegrityTest - Number of Object hashes ({0}):",
					allChunks.Count()));
			// Check HashestFilter
			var backups = await manager.ListBackups(cancellationToken);
			// The filter lookups for all backups run concurrently; Task.WhenAll returns their
			// results in backup order.
			var tasks = backups.Select(async backup => {
				var fileHash = await manager.GetTopLevelFileHash(
					backup,
					(Path.Component)hashFilterName,
					cancellationToken);
				return Tuple.Create(backup, fileHash);
			}); 
			var hashFilterResults = await Task.WhenAll(tasks);
			foreach (Tuple<BackupIdentifier,ChunkHash> hashFilter in hashFilterResults)
			{
				// A default hash is treated as no filter for that backup.
				if (hashFilter.Item2.IsDefault())
				{
					EventLog.LogDebug(
						"CloudTesting",
						string.Format(
							"IntegrityTest - BloomFilter not found for {0}",
							hashFilter.Item1));

					continue;
				}
				ChunkHash bloomHash = hashFilter.Item2;
				if (!hashListSet.ContainsKey(bloomHash))
				{
					EventLog.LogDebug(
						"CloudTesting",
						string.Format(
							"IntegrityTest - BloomFilter object missing for {0} {1}",
							hashFilter.Item1,
							bloomHash));

					continue;
				}
				BloomFilterTesting filter;
				// The download stream is disposed right after the filter is built from it.
				using (var hashFilterStream = await manager.coordinator.DownloadChunk(
					bloomHash, 
					cancellationToken))
				{
					filter = new BloomFilterTesting(BloomFilter.ReadFromStream(hashFilterStream));
				}
				EventLog.LogDebug(
					"CloudTesting",
					string.Format(
						"IntegrityTest - HASHLIST {0}",
						bloomHash));
				// The walk registered this filter hash, as checked above; an unregistered one,
				// for example when its object was missing, is logged and skipped.
				foreach(ChunkHash ch in hashListSet[bloomHash].Keys)
				{
					// Every hash recorded under this filter should test positive; each miss is
					// logged by hash and the loop goes on.
					if (false == filter.Contains(ch))
					{
						EventLog.LogDebug(
							"CloudTesting",
							string.Format(
								"IntegrityTest - BFS Not Contains: {0}",
								ch));
					}
				}
				EventLog.LogDebug(
					"CloudTesting",
					"IntegrityTest - BFS CHECK TRACK");
				// CheckTrack runs after all Contains calls on the same wrapper; a false result is
				// logged once per filter.
				if(!filter.CheckTrack())
				{
					EventLog.LogDebug(
						"CloudTesting",
						"IntegrityTest - BFS Not ALL checked");
				}
			}
			// File missed check
			foreach(ChunkHash rh in rootSet.Keys)
			{
				// Root-level hashes are merged in only here, so allHashSet held filter-set hashes
				// alone when it was counted above.
				allHashSet[rh] = Unit.Instance;
			}
			// Any listed object hash missing from the merged set was not reached by the walk and
			// is logged as untracked.
			allChunks
				.Where(x => allHashSet.ContainsKey(x) == false)
				.ForAll(x => {
					EventLog.LogDebug(
						"CloudTesting",
						string.Format(
							"IntegrityTest - ALL BFS Not Contains: {0}",
							x));

				});
		}

		/// <summary>
		/// Visits one directory. It checks the directory object, routes its streams hash, file
		/// hashes, chunk-list hashes and subdirectory hashes to the set that currentSet selects,
		/// then awaits each subdirectory in turn.
		/// </summary>
		private async Task IntegrityTest(
			CloudTraverser traverser, 
			IDictionary<ChunkHash, Unit> hashSet,
			IDictionary<ChunkHash, IDictionary<ChunkHash, Unit>> hashListSet,
			ChunkHash currentSet,
			CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			var dirHash = await traverser.DirectoryHash;
			bool dirExist = await manager.coordinator.Container.ObjectExistsAsync(
				CloudCoordinator.HashToObjectName(dirHash), 
				true, 
				cancellationToken);
			// A missing directory object is logged with its path, and its subtree is skipped, so
			// nothing under it is recorded or checked.
			if (!dirExist)
			{
				EventLog.LogDebug(
					"CloudTraverser",
					string.Format(
						"IntegrityTest - Missing directory chunk {0} {1}", 
						dirHash, 
						traverser.GetPath().FullPath));

				return;
			}

			var cdr = await traverser.CloudDirectoryRecord;
			// This runs before this level's files are scanned, so at the level holding HashFilter
			// the streams hash still lands in hashSet. If currentSet names an unregistered filter,
			// the hash is dropped.
			if (cdr.NtfsStreamsHash.HasValue())
            {
				if (currentSet.HasValue())
				{ 
					if (hashListSet.ContainsKey(currentSet))
					{
						hashListSet[currentSet][cdr.NtfsStreamsHash] = Unit.Instance;
					}
				} 
				else 
				{
                	hashSet[cdr.NtfsStreamsHash] = Unit.Instance;
				}
            }
			// Buffers this level's hashes so they can be routed after the loop, once any
			// HashFilter here has set filterLevel.
			var chunkHashes = new List<ChunkHash>();
			bool filterLevel = false;
			foreach (var fileRecord in await traverser.GetCloudFiles())
			{
				cancellationToken.ThrowIfCancellationRequested();

				chunkHashes.Add(fileRecord.FileHash);

				bool fileExist = true;
				// Check if the hash already exists
				var objectExists = await manager.coordinator.Container.ObjectExistsAsync(CloudCoordinator.HashToObjectName(fileRecord.FileHash), 
					true,
					cancellationToken);
				if (!objectExists)
				{
					EventLog.LogDebug(
						"CloudTraverser",
						string.Format(
							"IntegrityTest - Missing chunk {0} {1}",
							fileRecord.FileHash, 
							fileRecord.FileName));
					fileExist = false;
				}

				// Only the first HashFilter on a path starts a set. Example: HashFilter in /a sets
				// currentSet to its hash; /a's own hashes still go to hashSet because filterLevel
				// is true, while /a/b and below go to that filter's set.
				if (currentSet.IsDefault() && fileRecord.FileName == (Path.Component)hashFilterName) 
				{
					filterLevel     = true;
					currentSet      = fileRecord.FileHash;
					if (fileExist)
					{
						// The set is registered only when the filter object exists. Otherwise
						// currentSet still changes, and the ContainsKey checks drop every hash
						// below it.
						hashListSet[fileRecord.FileHash] = new ConcurrentDictionary<ChunkHash, Unit>();
					}
				}
				// Chunk lists are read only for existing non-compact files, and each listed chunk
				// is added whether or not its object exists.
				if (fileExist && !fileRecord.IsCompact)
				{
					var chunkList =	await manager.coordinator.ReadChunkList(fileRecord.FileHash, cancellationToken);
					foreach(var chunkHash in chunkList.ChunkHashes)
					{
						var fileHashExist = await manager.coordinator.Container.ObjectExistsAsync(
							CloudCoordinator.HashToObjectName(chunkHash), 
							true,
							cancellationToken);
						if (!fileHashExist)
						{
							EventLog.LogDebug(
								"CloudTraverser", 
								string.Format(
									"IntegrityTest - Missing chunk from chunklist {0} {1}",
									chunkHash,
									fileRecord.FileName));
						}
						chunkHashes.Add(chunkHash);
					}
				}
			}
			foreach(var ch in chunkHashes)
			{
				// At the filter's own level, filterLevel routes to hashSet, so the HashFilter file
				// and its siblings stay in the top set.
				if (currentSet.HasValue() && !filterLevel)
				{
					if (hashListSet.ContainsKey(currentSet))
					{
						hashListSet[currentSet][ch] = Unit.Instance;
					}
				}
				else
				{
					hashSet[ch] = Unit.Instance;
				}
			}
			chunkHashes.Clear();
			foreach (var cloudDirectory in await traverser.GetCloudDirectories())
			{
				var h = await cloudDirectory.DirectoryHash;

				// Subdirectory hashes follow the same routing. The child call starts with
				// filterLevel false and the possibly updated currentSet, so its contents go to the
				// filter set.
				if (currentSet.HasValue() && !filterLevel)
				{
					if (hashListSet.ContainsKey(currentSet))
					{
						hashListSet[currentSet][h] = Unit.Instance;
					}
				}
				else 
				{
					hashSet[h] = Unit.Instance;
				}
				await IntegrityTest(
					cloudDirectory,
					hashSet,
					hashListSet,
					currentSet,
					cancellationToken);
			}
		}
	}
}
