/*
 * Holds the container, account and access key for Azure storage.
 */
namespace WelmeVio.BA.WebAPI.Models
{
  public class Azure
  {
    public string Container { get; set; }
    public string Account { get; set; }
    public string AccessKey { get; set; }
  }
}
