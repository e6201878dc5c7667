/*
 * Records the live state of one cloud job run (start and finish times, transfer counters, the
 * files in flight, skip-step text and whether the cancel button is offered) and republishes itself
 * as the Activity's Detail after each change so the monitor sees the latest values. The engine
 * calls StartOrContinue first, then Progress, EnterSkipMode and LeaveSkipMode as work goes on, and
 * Finish at the end, while Cancel may come from another thread. Only the two cancel flags are read
 * and written under syncLock. Once Cancel has run, the skip-mode calls return early without
 * changing anything.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using WelmeVio.BA.Core;
using WelmeVio.Settings;
using WelmeVio.Activities;
using WelmeVio.Statistics;

namespace WelmeVio.BA.CloudCity
{
	[Serializable, WelmeVio.Activities.ActivityDetailDisplay("WelmeVio.BA.CloudCity.Controls.CloudCityEngineStatusDisplay, WelmeVio.BA.CloudCity")]
	[ClassSetting(ClassSectionType.Diagnostic)]
	[SettingContext("Dynamic text used when running a cloud job, and displayed in the monitor or the report", "MC_tm_mo_completejob.jpg")]
	public class CloudCityEngineStatus : SettingsBase, Logging.ILoggable, Replicator.ICloudStats, Replicator.ICopyStats, IGetCancelButtonEnabledProperty
	{
		public CloudCityEngineStatus(string executionKey)
		{
			this.executionKey = executionKey;
		}

		/// <summary>
		/// Deserialization constructor: restoring the fields is left entirely to the base class, so
		/// executionKey is not assigned here.
		/// </summary>
		public CloudCityEngineStatus(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public Logging.ILogCategory LogCategory
		{
			get { return new CloudCityLC(); }
		}

		[Setting]
		private readonly string executionKey;
		[Setting]
		private DateTime startTime;
		[Setting]
		private DateTime? finishTime;
		[Setting]
		private TransferStats2 transferStats = TransferStats2.Empty;
		[Setting]
		private bool cancelButtonEnabled;
		[Setting]
		private bool cancelRequested;
		[Setting]
		private string[] currentFilePaths = new string[0];
		[Setting]
		private bool isSkipStepMode;
		[Setting]
		private string skipStepName;
		[Setting]
		private string skipStepModeText;

		private readonly object syncLock = new object();

		public ulong FilesProcessed { get { return TransferStats.TotalFiles; } }
		public ulong FilesCopied { get { return TransferStats.TransferredFiles; } }
		/// <summary>
		/// Derived from the current stats, for example 10 files processed and 7 copied gives 3 not
		/// copied.
		/// </summary>
		public ulong FilesNotCopied { get { return FilesProcessed - FilesCopied; } }
		public ulong BytesProcessed { get { return TransferStats.TotalSize; } }
		public ulong BytesCopied { get { return TransferStats.TransferredSize; } }
		public ulong BytesNotCopied { get { return BytesProcessed - BytesCopied; } }
		public uint ChunksProcessed { get { return TransferStats.TotalChunks; } }
		public uint ChunksTransferred { get { return TransferStats.TransferredChunks; } }
		public DateTime StartTime { get { return startTime; } }
		/// <summary>
		/// Open-ended until Finish: while running it reads the current UTC time, matching
		/// startTime and finishTime, which are stored from UtcNow.
		/// </summary>
		public DateTime EndTime { get { return finishTime ?? DateTimeEx.UtcNow; } }
		public ulong NewOrChangedFiles { get { return TransferStats.NewOrChangedFiles; } }
		public ulong NewOrChangedSize { get { return TransferStats.NewOrChangedSize; } }
		public ulong ActualTransferredSize { get { return TransferStats.ActualTransferredSize; } }

		public ICloudLimiterRequestsStats RequestsStats { get; private set; }

		public void StartOrContinue(Activity a)
		{
			// Only the first call stamps the start, so a resumed run keeps its original start and
			// TimeElapsed covers the whole run.
			if (startTime == default(DateTime))
			{
				startTime = DateTimeEx.UtcNow;
			}

			// Clearing the finish makes EndTime and TimeElapsed follow the clock again after a
			// resume.
			finishTime = null;

			a.Detail = this;
		}

		public void EnterSkipMode(Activity a, string skipModeText, string skipStepName)
		{
			lock (syncLock)
			{
				// After a cancel the button must stay off, so skip mode is not entered at all and
				// the Detail is not republished.
				if (cancelRequested)
				{
					return;
				}

				cancelButtonEnabled = true;
			}

			this.isSkipStepMode = true;
			this.skipStepModeText = skipModeText;
			this.skipStepName = skipStepName;

			a.Detail = this;
		}

		public void LeaveSkipMode(Activity a, bool lastStep = false)
		{
			lock (syncLock)
			{
				if (cancelRequested)
				{
					return;
				}

				// On the last step the button is turned off; on any other step it stays available
				// so the step can be skipped.
				cancelButtonEnabled = !lastStep;
			}

			this.isSkipStepMode = false;
			this.skipStepModeText = null;
			this.skipStepName = null;

			a.Detail = this;
		}

		public void Progress(Activity a, string[] currentFilePaths, TransferStats2 transferStats, ICloudLimiterRequestsStats requestsStats)
		{
			this.currentFilePaths = currentFilePaths;
			this.transferStats = transferStats;

			lock (syncLock)
			{
				// Turns the button back off if it was switched on after a cancel, for example
				// through the CancelButtonEnabled setter.
				if (cancelButtonEnabled && cancelRequested)
				{
					cancelButtonEnabled = false;
				}
			}

			RequestsStats = requestsStats;
			a.Detail = this;
		}

		public void Finish(Activity a)
		{
			finishTime = DateTimeEx.UtcNow;
			// Goes through the locked setter so this change cannot interleave with Cancel or the
			// skip-mode calls.
			CancelButtonEnabled = false;
			a.Detail = this;
		}

		public void Cancel(Activity a)
		{
			lock (syncLock)
			{
				cancelRequested = true;
				cancelButtonEnabled = false;
			}

			a.Detail = this;
		}

		public string ExecutionKey { get { return executionKey; } }
		public TransferStats2 TransferStats { get { return transferStats; } }
		public IReadOnlyList<string> CurrentFilePaths { get { return currentFilePaths; } }
		/// <summary>
		/// While unfinished this measures against now, e.g. a start at 10:00 read at 10:05 gives
		/// five minutes; after Finish the value is fixed.
		/// </summary>
		public TimeSpan TimeElapsed { get { return (finishTime ?? DateTimeEx.UtcNow) - startTime; } }

		public bool CancelButtonEnabled
		{
			get
			{
				lock (syncLock)
				{
					return cancelButtonEnabled;
				}
			}
			set
			{
				lock (syncLock)
				{
					cancelButtonEnabled = value;
				}
			}
		}

		public bool IsSkipStepMode => isSkipStepMode;

		public string SkipStepModeText => skipStepModeText;

		public string SkipStepName => skipStepName;
	}
}
