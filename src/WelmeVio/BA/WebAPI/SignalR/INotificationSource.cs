/*
 * Contract for a notification source that exposes only a read-only Name.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
  public interface INotificationSource
  {
    string Name { get; }
  }
}
