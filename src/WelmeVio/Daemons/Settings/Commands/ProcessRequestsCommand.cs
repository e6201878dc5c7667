using System;
using WelmeVio.Commands;
using WelmeVio.Daemons.Settings;

namespace WelmeVio.Daemons.Settings.Commands
{
  /// <summary>
  /// Processes the settings requests which are queued up
  /// </summary>
  [Serializable]
	public class ProcessRequestsCommand : SettingsDaemonCommand    
  {
    public ProcessRequestsCommand()
    {
    }

    /// <summary>
    /// The actual method that will be executed
    /// </summary>
    protected override void Execute()
    {
      // Runs when the settings daemon's queue pass finds pending requests.
      SettingsService.ProcessRequests();
    }
  }
}
