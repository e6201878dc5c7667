/*
 * Holds an email address and whether one was requested, saved together.
 */
namespace WelmeVio.BA.Marketing {
  public interface IAttributionSettings {
    void SaveSettings(string emailAddress, bool emailAddressRequested);
    string EmailAddress { get; set; }
    bool EmailAddressRequested { get; set; }
  }
}
