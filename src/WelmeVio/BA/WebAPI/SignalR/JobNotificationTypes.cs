/*
 * Kinds of job notification; clients receive each name as a string.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
	public enum JobNotificationTypes
	{
		JobListRefreshNeeded,
		JobCreated,
		JobModified,
		JobDeleted,
		JobActivityModified
	}
}
