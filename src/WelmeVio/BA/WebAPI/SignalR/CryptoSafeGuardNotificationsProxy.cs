/*
 * Relays ransomware-scan progress and CryptoSafeGuard job status changes to connected clients.
 * When subscribed, it listens for job status events from two sources and for changes to the
 * activity list. Each added activity that holds a ransomware-scan sub-activity gets a detail
 * handler. That handler records runtime info for the job and broadcasts a run-status change, but
 * only when the scan's last action is a starting or final state. Removed activities have the
 * handler detached again.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
	using System;
	using System.Diagnostics.CodeAnalysis;

	using WelmeVio.Activities;
	using WelmeVio.BA.BackupEngines;
	using WelmeVio.BA.CryptoSafeGuard;
	using WelmeVio.BA.WebAPI.Controllers;
	using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;
	using WelmeVio.Config;

	[ExcludeFromCodeCoverage]
	class CryptoSafeGuardNotificationsProxy : NotificationsProxy, INotificationSource
	{
		public static CryptoSafeGuardNotificationsProxy Instance = new CryptoSafeGuardNotificationsProxy();
		/// <summary>
		/// The same fixed client id is passed to both SubscribeToList and UnsubscribeFromList.
		/// </summary>
		static readonly Guid activityServiceClientId = new Guid("9EC8F0CA-101C-43F5-94AB-639B77973672");

		CryptoSafeGuardNotificationsProxy()
		{
		}

		string INotificationSource.Name { get { return "CryptoSafeGuardNotificationsSource"; } }

		protected override void Subscribe()
		{
			// Both event sources feed one handler, so each raise from either source produces its
			// own broadcast.
			NotificationHandler.Instance.CryptoSafeGuardJobStatusChanged += OnCryptoSafeGuardJobStatusChanged;
			ProductConfig.CryptoSafeGuardJobStatusChanged += OnCryptoSafeGuardJobStatusChanged;

			ActivityService.GetInstance().SubscribeToList(activityServiceClientId, OnActivitiesChanged);
		}

		protected override void Unsubscribe()
		{
			NotificationHandler.Instance.CryptoSafeGuardJobStatusChanged -= OnCryptoSafeGuardJobStatusChanged;
			ProductConfig.CryptoSafeGuardJobStatusChanged -= OnCryptoSafeGuardJobStatusChanged;

			ActivityService.GetInstance().UnsubscribeFromList(activityServiceClientId, OnActivitiesChanged);
		}

		void OnActivitiesChanged(object sender, ActivitiesChangedEventArgs e)
		{
			Activity activity = e.ChangedActivity;

			if (e.ActivityAdded)
			{
				Activity ransomwareScanSubActivity = GetRansomwareScanSubActivity(activity);

				if (ransomwareScanSubActivity != null)
				{
					ransomwareScanSubActivity.ActivityDetailChanged += OnActivityDetailChanged;
				}
			}
			else
			{
				// Detaching mirrors the attach in the added branch, so a removed activity stops
				// forwarding scan details.
				Activity ransomwareScanSubActivity = GetRansomwareScanSubActivity(activity);

				if (ransomwareScanSubActivity != null)
				{
					ransomwareScanSubActivity.ActivityDetailChanged -= OnActivityDetailChanged;
				}
			}
		}

		Activity GetRansomwareScanSubActivity(Activity activity)
		{
			ActivityCollection collection = activity as ActivityCollection;

			// Only an ActivityCollection with sub-activities is searched; any other activity
			// yields null, which both callers ignore.
			if (collection == null || !activity.HasSubActivities)
			{
				return null;
			}

			return collection[BackupEngine.RansomwareScanKey];
		}

		void OnActivityDetailChanged(object sender, ActivityEventArgs args)
		{
			CryptoSafeGuardStatus cryptoSafeGuardStatus = args.SafeActivity.Detail as CryptoSafeGuardStatus;

			if (cryptoSafeGuardStatus == null)
			{
				return;
			}

			RansomwareScannerAction lastAction = cryptoSafeGuardStatus.LastAction;
			
			// Intermediate scan actions are dropped here, so only starting and final actions
			// update runtime info or reach clients.
			if (!lastAction.IsStartingState() && !lastAction.IsFinalState())
			{
				return;
			}

			CryptoSafeGuardRuntimeInfoForJob cryptoSafeGuardRuntimeInfoForJob = GetCryptoSafeGuardRuntimeInfoForJob(cryptoSafeGuardStatus);

			// Always update CryptoSafeGuardRunStatusInfo for job to ensure we have latest info available
			CryptoSafeGuardRuntimeInfo.Instance.SetCryptoSafeGuardRuntimeInfoForJob(cryptoSafeGuardRuntimeInfoForJob);
			
			NotifyClients(CryptoSafeGuardNotificationTypes.CryptoSafeGuardRunStatusChanged, new CryptoSafeGuardRunStatusInfo(cryptoSafeGuardRuntimeInfoForJob));
		}

		void OnCryptoSafeGuardJobStatusChanged(object sender, CryptoSafeGuardJobStatusChangedEventArgs args)
		{
			NotifyClients(CryptoSafeGuardNotificationTypes.CryptoSafeGuardJobStatusChanged, MapperHelper.Map<CryptoSafeGuardJobStatusInfo>(args));
		}

		CryptoSafeGuardRuntimeInfoForJob GetCryptoSafeGuardRuntimeInfoForJob(CryptoSafeGuardStatus cryptoSafeGuardStatus)
		{
			// A final last action maps to NotScanning and a starting one to Scanning; intermediate
			// actions never get this far because of the earlier filter.
			var runStatus = cryptoSafeGuardStatus.LastAction.IsFinalState() ? CryptoSafeGuardRunStatus.NotScanning : CryptoSafeGuardRunStatus.Scanning;

			return new CryptoSafeGuardRuntimeInfoForJob
			{
				RunStatus = runStatus,
				JobId = cryptoSafeGuardStatus.JobKey,
				JobName = cryptoSafeGuardStatus.JobName,
				JobType = cryptoSafeGuardStatus.JobType,
				ScanStartDateTime = cryptoSafeGuardStatus.StartTime,
				ExecutionKey = cryptoSafeGuardStatus.ExecutionKey
			};
		}
	}
}
