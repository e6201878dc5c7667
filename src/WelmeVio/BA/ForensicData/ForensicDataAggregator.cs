using WelmeVio.BA.ForensicData.Collectors;
using WelmeVio.Config;
using WelmeVio.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelmeVio.BA.ForensicData
{
	/// <summary>
	/// Runs the registered <see cref="IForensicDataCollector"/>s of one execution, gathers their
	/// results into a <see cref="ForensicDataResult"/>, saves them as one zip and copies it to the
	/// destination. Collectors of the same serialization group run one after another in their run
	/// order; the others run side by side.
	/// </summary>
	public class ForensicDataAggregator : IDisposable
	{
		private readonly List<IForensicDataCollector> collectors = new List<IForensicDataCollector>();
		private readonly ForensicDataResult result;
		private readonly int collectorTimeoutMs;
		private Task[] running = new Task[0];

		public ForensicDataAggregator(string forensicsPathDestination, string executionKey)
		{
			result = new ForensicDataResult(forensicsPathDestination, executionKey);
			collectorTimeoutMs = ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "ForensicCollectionCollectorTimeoutMs", 5 * 60 * 1000);
		}

		public void Register(IForensicDataCollector collector)
		{
			collectors.Add(collector);
		}

		/// <summary>
		/// Starts every collector; WaitForCompletion waits for them.
		/// </summary>
		public void Start(CancellationToken cancellationToken)
		{
			List<Task> tasks = new List<Task>();
			foreach (var group in collectors.GroupBy(c => c.SerializationGroup))
			{
				if (group.Key == ForensicDataSerializationGroup.None)
				{
					foreach (IForensicDataCollector collector in group)
					{
						IForensicDataCollector one = collector;
						tasks.Add(Task.Run(() => Run(one, cancellationToken)));
					}
				}
				else
				{
					IForensicDataCollector[] ordered = group.OrderBy(c => c.RunOrder).ToArray();
					tasks.Add(Task.Run(() =>
					{
						foreach (IForensicDataCollector collector in ordered)
						{
							Run(collector, cancellationToken);
						}
					}));
				}
			}
			running = tasks.ToArray();
		}

		private void Run(IForensicDataCollector collector, CancellationToken cancellationToken)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				return;
			}
			try
			{
				collector.Result = collector.Collect(collectorTimeoutMs, cancellationToken);
			}
			catch (Exception e)
			{
				EventLog.LogError(ErrorLevel.DebugVerbose, nameof(ForensicDataAggregator), string.Empty, string.Format("Collector {0} failed", collector.ForensicDataType), e);
				collector.Result = ForensicDataCollectorResult.ErroredResult;
			}
			result.AddOrUpdate(collector.ForensicDataType, collector.Result);
		}

		/// <summary>
		/// False when the collectors did not all finish within the time they are given together,
		/// or the collection was cancelled.
		/// </summary>
		public bool WaitForCompletion(CancellationToken cancellationToken)
		{
			int timeoutMs = collectorTimeoutMs * Math.Max(1, collectors.Count);
			try
			{
				return Task.WaitAll(running, timeoutMs, cancellationToken);
			}
			catch (OperationCanceledException)
			{
				return false;
			}
		}

		/// <summary>
		/// The types whose collectors have not finished.
		/// </summary>
		public List<ForensicDataType> IncompleteResultTypes
		{
			get { return collectors.Where(c => c.Result == null).Select(c => c.ForensicDataType).ToList(); }
		}

		/// <summary>
		/// The types whose collectors finished without their data.
		/// </summary>
		public List<ForensicDataType> ErroredResultTypes
		{
			get { return collectors.Where(c => c.Result != null && !c.Result.Success).Select(c => c.ForensicDataType).ToList(); }
		}

		/// <summary>
		/// The zip the results were saved to; null until Save made one.
		/// </summary>
		public string ForensicsZipFilePath
		{
			get { return result.ForensicsZipFilePath; }
		}

		public bool HasError
		{
			get { return ErroredResultTypes.Any(); }
		}

		public void Save()
		{
			result.Save();
		}

		/// <summary>
		/// Copies the saved zip to the destination, then drops the oldest forensic files there
		/// beyond what is kept.
		/// </summary>
		public void CopyToDestinationAndApplyRetentionPolicy()
		{
			result.CopyToDestination();
			int deleted = ForensicDataCleaner.DeleteOldForensicFilesIfRequired(result.ForensicsPathDestination);
			if (deleted > 0)
			{
				EventLog.LogDebug(nameof(ForensicDataAggregator), string.Format("Deleted {0} old forensic files", deleted));
			}
		}

		public void Dispose()
		{
			result.Dispose();
		}
	}
}
