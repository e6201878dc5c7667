/*
 * Broadcasts job create, modify and delete notifications when the job list changes, mapping every
 * item in the change to the web model. It is a singleton that listens only after it has been
 * subscribed through Start.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
	using System.Linq;

	using WelmeVio.BA.BackupJobs;
	using WelmeVio.BA.WebAPI.Helpers;
	using WelmeVio.BA.WebAPI.Models;
	
	class JobDetailsProxy : NotificationsProxy, INotificationSource
    {
	    static readonly JobDetailsProxy _instance;

	    static JobDetailsProxy()
	    {
		    _instance = new JobDetailsProxy();
	    }
	    JobDetailsProxy()
	    {
	    }

	    public static JobDetailsProxy Instance
	    {
		    get
		    {
			    return _instance;
		    }
	    }

	    #region Overrides of NotificationsProxy
	    protected override void Subscribe()
	    {
		    NotificationHandler.Instance.JobListChanged += OnJobListChanged;
	    }
	    protected override void Unsubscribe()
	    {
		    NotificationHandler.Instance.JobListChanged -= OnJobListChanged;
	    }
	    #endregion
		string INotificationSource.Name { get { return "JobNotificationsSource"; } }

		private void OnJobListChanged(object sender, ListChangedEventArgs<BackupJobs.BackupJob> listChangedEventArgs)
		{
			// Each job is mapped with a container that holds all items from the same change, and
			// the whole list goes out in one notification.
			var jobs = listChangedEventArgs.Items.Select(job => MapperHelper.Map<Models.BackupJob>(job, new BackupJobsContainer(listChangedEventArgs.Items))).ToList();

			// Change types other than the three listed send nothing.
			switch (listChangedEventArgs.ChangeType)
			{
				case DataListChangeType.ItemAdded:
					NotifyClients(JobNotificationTypes.JobCreated, jobs);
					break;
				case DataListChangeType.ItemChanged:
					NotifyClients(JobNotificationTypes.JobModified, jobs);
					break;
				case DataListChangeType.ItemDeleted:
					NotifyClients(JobNotificationTypes.JobDeleted, jobs);
					break;
			}
		}
	}
}
