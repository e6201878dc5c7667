/*
 * Job notification kinds with explicit values 0 to 3, which stay fixed whatever the member order.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
  public enum JobNotificationTypes
  {
    JobCreated = 0,
    JobDeleted = 1,
    JobModified = 2,
    JobActivityModified = 3,
  }
}
