using System;
using System.Windows.Forms;

using WelmeVio.Activities;
using WelmeVio.Config;
using WelmeVio.Globalization;

namespace WelmeVio.BA.Activities.Controls
{
	/// <summary>
	/// Ticks every second and publishes a UTC-based elapsed value to a callback
	/// while an activity is running, with anchors from the executor.
	/// </summary>
	public sealed class RunningTimeTracker : IDisposable
	{
		[LocalizedSetting]
		private static string lsJobDurationLabelText = "Job duration:";

		[LocalizedSetting]
		private static string lsStepDurationLabelText = "Step duration:";

		/// <summary>
		/// Read once on first use; a missing, zero or negative setting becomes 10 minutes.
		/// </summary>
		private static readonly Lazy<TimeSpan> heartbeatStalenessThreshold = new Lazy<TimeSpan>(() =>
		{
			int minutes = ConfigHelper.RegistryOnly.GetPropertyAsInt(
				"",
				"ExecutorHeartbeatStalenessMinutes",
				10
				);
			if (minutes <= 0)
			{
				minutes = 10;
			}
			return TimeSpan.FromMinutes(minutes);
		});

		// Test-only knob: if >0, RecordExecutorRunningTime() is silently dropped for
		// the first N seconds after the first heartbeat is recorded, giving tests a
		// deterministic window of pure UI-fallback operation.
		private static readonly Lazy<int> testSuppressExecutorHeartbeatSeconds = new Lazy<int>(() =>
		{
			int value = ConfigHelper.RegistryOnly.GetPropertyAsInt(
				"",
				"TestSuppressExecutorHeartbeatSeconds",
				0
				);
			return value < 0 ? 0 : value;
		});

		// Test-only knob: if >0 and the UI ticker is running,
		// RecordExecutorRunningTime() stops the UI ticker and defers its restart
		// by this many seconds, modeling UI-side clock drift relative to the executor.
		private static readonly Lazy<int> testUIHeartbeatDelaySeconds = new Lazy<int>(() =>
		{
			int value = ConfigHelper.RegistryOnly.GetPropertyAsInt(
				"",
				"TestUIHeartbeatDelaySeconds",
				0
				);
			return value < 0 ? 0 : value;
		});

		static RunningTimeTracker()
		{
			LocalizedSettings.Load(typeof(RunningTimeTracker));
		}

		public static string GetLabelText(bool isRoot)
		{
			return isRoot ? lsJobDurationLabelText : lsStepDurationLabelText;
		}

		/// <summary>
		/// One-second UI ticker that advances the shown time between executor reports.
		/// </summary>
		private readonly Timer ticker;
		private readonly Action<TimeSpan> onValueChanged;
		private readonly Action onStopped;

		// Last running time reported by the executor, and when it was recorded.
		private TimeSpan lastExecutorRunningTime = TimeSpan.Zero;
		private DateTime lastHeartbeatAt = DateTimeEx.Now;

		private DateTime startDateTime;
		private bool isRunning;
		private TimeSpan lastDisplayed = TimeSpan.Zero;
		private bool firstHeartbeatReceived;
		private DateTime firstHeartbeatAt;

		public RunningTimeTracker(Action<TimeSpan> onValueChanged, Action onStopped = null)
		{
			if (onValueChanged == null)
			{
				throw new ArgumentNullException("onValueChanged");
			}

			this.onValueChanged = onValueChanged;
			this.onStopped = onStopped;

			this.ticker = new Timer { Interval = 1000 };
			this.ticker.Tick += this.Ticker_Tick;
		}

		private WelmeVio.Activities.Activity boundActivity;

		public void BindToActivity(WelmeVio.Activities.Activity activity)
		{
			if (activity == null)
			{
				throw new ArgumentNullException("activity");
			}
			this.boundActivity = activity;

			this.startDateTime = activity.StartDateTime;
			// A missing start time counts as now, so elapsed starts near zero.
			if (this.startDateTime == default(DateTime))
			{
				this.startDateTime = DateTimeEx.Now;
			}

			// The stored first-heartbeat time starts the test suppression window, even before any
			// executor report arrives.
			this.isRunning = !activity.HasEnded;

			// Restart the staleness clock from now.
			this.lastHeartbeatAt = DateTimeEx.Now;

			// Give the test-suppress window in RecordExecutorRunningTime()
			// an anchor timestamp.
			if (!this.firstHeartbeatReceived)
			{
				this.firstHeartbeatReceived = true;
				this.firstHeartbeatAt = DateTimeEx.Now;
			}

			if (!this.isRunning)
			{
				// Seed the display with the stored elapsed time of the ended activity.
				if (activity.StartDateTime != default(DateTime))
				{
					// Ended activities show end minus start, floored at zero.
					this.lastExecutorRunningTime = NonNegativeElapsed(activity.StartDateTime, activity.EndDateTime);
				}
			}

			this.Recompute(false);
			if (this.isRunning && !this.ticker.Enabled)
			{
				this.ticker.Start();
			}
		}

		/// <summary>
		/// Reacts to activity status changes. For the bound activity the tracker stops
		/// once it or all of its sub-activities have ended; for any other activity,
		/// only its end stops a still-running tracker.
		/// </summary>
		public void NotifyActivityStatusChanged(Activity activity)
		{
			if (activity == null || this.boundActivity == null)
			{
				return;
			}

			if (activity.Guid != this.boundActivity.Guid)
			{
				if (activity.HasEnded && this.isRunning)
				{
					this.isRunning = false;
					this.ticker.Stop();
					this.Recompute(true);
					this.onStopped?.Invoke();
				}
				return;
			}

			// The activity counts as terminal once it has ended or all of its
			// sub-activities have.
			bool allSubsEnded = AllSubActivitiesEnded(activity);
			bool isTerminal = activity.HasEnded || allSubsEnded;
			bool wasRunning = this.isRunning;
			this.isRunning = !isTerminal;

			if (wasRunning && !this.isRunning)
			{
				// Without a real end time, fall back to the latest sub-activity end.
				bool trulyTerminated = activity.HasEnded;
				DateTime fencePoint = trulyTerminated
					? activity.EndDateTime
					: LatestSubActivityEndDateTime(activity);
				this.lastExecutorRunningTime = NonNegativeElapsed(
					activity.StartDateTime,
					fencePoint
					);
				this.ticker.Stop();
				this.Recompute(trulyTerminated);
				this.onStopped?.Invoke();
			}
		}

		/// <summary>
		/// An activity with no sub-activities never counts as terminal through this rule.
		/// </summary>
		private static bool AllSubActivitiesEnded(Activity activity)
		{
			ActivityCollection box = activity as ActivityCollection;
			if (box == null || box.NumSubActivities == 0)
			{
				return false;
			}
			foreach (Activity sub in box)
			{
				if (!sub.HasEnded)
				{
					return false;
				}
			}
			return true;
		}

		// Pick the latest sub-activity End (or activity Start if no sub
		// end times are set), comparing in UTC like NonNegativeElapsed.
		private static DateTime LatestSubActivityEndDateTime(Activity activity)
		{
			ActivityCollection box = activity as ActivityCollection;
			if (box == null)
			{
				return activity.StartDateTime;
			}

			DateTime latest = activity.StartDateTime;
			DateTime latestUtc = latest.ToUniversalTime();
			foreach (Activity sub in box)
			{
				if (!sub.HasEnded)
				{
					continue;
				}
				if (sub.EndDateTime.ToUniversalTime() > latestUtc)
				{
					latest = sub.EndDateTime;
					latestUtc = latest.ToUniversalTime();
				}
			}

			return latest;
		}

		/// <summary>
		/// Negative spans from clock skew or a missing end become zero.
		/// </summary>
		private static TimeSpan NonNegativeElapsed(DateTime start, DateTime end)
		{
			TimeSpan span = end.ToUniversalTime() - start.ToUniversalTime();
			return span < TimeSpan.Zero ? TimeSpan.Zero : span;
		}

		public void RecordExecutorRunningTime(TimeSpan executorRunningTime)
		{
			var now = DateTimeEx.Now;

			// Test-only: drop this heartbeat for the configured first N seconds
			// after the first one was recorded.
			if (this.firstHeartbeatReceived &&
				testSuppressExecutorHeartbeatSeconds.Value > 0 &&
				(now - this.firstHeartbeatAt) < TimeSpan.FromSeconds(testSuppressExecutorHeartbeatSeconds.Value))
			{
				return;
			}

			this.lastExecutorRunningTime = executorRunningTime;
			this.lastHeartbeatAt = now;
			if (!this.firstHeartbeatReceived)
			{
				this.firstHeartbeatReceived = true;
				this.firstHeartbeatAt = now;
			}

			this.Recompute(false);

			// Test-only UI-clock-drift input, only while the ticker is running.
			int delaySeconds = testUIHeartbeatDelaySeconds.Value;
			// Needs the ticker running, so a second heartbeat during the delay adds no extra
			// timer.
			if (delaySeconds > 0 && this.ticker.Enabled)
			{
				this.ticker.Stop();
				var deferredTimer = new Timer { Interval = delaySeconds * 1000 };
				deferredTimer.Tick += (timerSender, timerArgs) =>
				{
					var seenTimer = (Timer)timerSender;
					seenTimer.Stop();
					seenTimer.Dispose();
					if (this.isRunning)
					{
						this.ticker.Start();
					}
				};
				deferredTimer.Start();
			}
		}

		private void Ticker_Tick(object sender, EventArgs e)
		{
			if (!this.isRunning)
			{
				return;
			}

			// Once no heartbeat has been seen for the threshold, the display freezes instead of
			// counting on.
			if ((DateTimeEx.Now - this.lastHeartbeatAt) > heartbeatStalenessThreshold.Value)
			{
				return;
			}

			this.Recompute();
		}

		/// <summary>
		/// Example: 90 s since start and executor reading 80 s show 90 s; with reading 120 s show
		/// 120 s.
		/// </summary>
		private void Recompute(bool ignoreLastDisplayed = false)
		{
			TimeSpan value;
			if (this.isRunning)
			{
				// While running, show the larger of the elapsed time since start
				// and the last executor reading.
				DateTime start = this.startDateTime;
				TimeSpan elapsed = start == default(DateTime)
					? TimeSpan.Zero
					: DateTimeEx.UtcNow - start.ToUniversalTime();

				value = elapsed > this.lastExecutorRunningTime ? elapsed : this.lastExecutorRunningTime;
			}
			else
			{
				value = this.lastExecutorRunningTime;
			}

			// The shown value never decreases unless explicitly allowed.
			if (!ignoreLastDisplayed && value < this.lastDisplayed)
			{
				value = this.lastDisplayed;
			}
			this.lastDisplayed = value;

			this.onValueChanged(value);
		}

		public void Dispose()
		{
			this.boundActivity = null;
			this.ticker.Dispose();
		}
	}
}
