using System;
using System.Collections;
using WelmeVio.Daemons.Settings.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Settings;
using WelmeVio.Preferences;

namespace WelmeVio.Daemons.Settings
{
  /// <summary>
  /// Summary description for SettingsDaemonProxy.
  /// </summary>
  [Serializable]
  public class SettingsDaemonProxy : FlexibleDaemonProxy
  {
    /// <summary>
    /// A null invoker passed to SetInstance clears this to null, so callers must handle a null
    /// Instance.
    /// </summary>
    private static SettingsDaemonProxy instance;

    protected bool redirected;
    protected bool noSponsorship;

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static SettingsDaemonProxy Instance
    {
      get
      {
        return instance;
      }
    }

    /// <summary>
    /// Sets the instance.
    /// </summary>
    /// <param name="commandInvoker">The command invoker.</param>
    /// <param name="redirected">if set to <c>true</c> [redirected].</param>
    public static SettingsDaemonProxy SetInstance(ICommandInvoker commandInvoker, bool redirected)
    {
      if (commandInvoker == null)
      {
        instance = null;
      }
      else
      {
        instance = new SettingsDaemonProxy(commandInvoker, redirected);
      }

      return instance;
    }

    /// <summary>
    /// This getter changes the proxy itself: once it has been read, every later command from this
    /// instance is built without sponsorship.
    /// </summary>
    public SettingsDaemonProxy WithNoSponsorship
    {
      get
      {
        noSponsorship = true;
        return this;
      }
    }

    public SettingsDaemonProxy(ICommandInvoker commandInvoker, bool redirected)
      : base(commandInvoker)
    {
      this.redirected = redirected;
    }

    /// <summary>
    /// Gets the default command daemon.
    /// </summary>
    public override CommandDaemon GetDefaultCommandDaemon()
    {
      return SettingsCommandDaemon.GetInstance();
    }

    /// <summary>
    /// Gets the service.
    /// </summary>
    /// <param name="daemonCommand">The daemon command.</param>
    public override object GetService(IDaemonCommand daemonCommand)
    {
      if (redirected)
      {

        // A redirected proxy passes the work to the shared Instance, which is switched permanently
        // to no sponsorship.
        return SettingsDaemonProxy.Instance.WithNoSponsorship;

      }
      // A proxy that is not redirected works directly on the daemon's own SettingsService.
      return ((SettingsCommandDaemon)daemonCommand.CommandDaemon).SettingsService;
    }

    protected override FlexibleParameterizedDaemonCommand BuildCommand(ParameterizedDaemonCommandOptions options, string serviceMethodName, CommandParameter[] parameters)
    {
      FlexibleParameterizedDaemonCommand command = base.BuildCommand(options, serviceMethodName, parameters);
      if (noSponsorship)
      {
        // An as-cast, so if WithNoSponsorship returns another type the command becomes null.
        return command.WithNoSponsorship as FlexibleParameterizedDaemonCommand;
      }

      return command;
    }

    /// <summary>
    /// Finds the sections.
    /// </summary>
    /// <param name="sectionNameFilter">The section name filter.</param>
    public virtual string[] FindSections(string sectionNameFilter)
    {
      return (string[])Invoke(
        ParameterizedDaemonCommandOptions.ExecuteImmediatelyDontRequest,
        "FindSections",
        new CommandParameter[] { new CommandParameter("sectionNameFilter", sectionNameFilter) }
      );
    }

    /// <summary>
    /// Finds the sections and data.
    /// </summary>
    /// <param name="sectionNameFilter">The section name filter.</param>
    public virtual KeysAndRawSectionData FindSectionsAndData(string sectionNameFilter)
    {
      return (KeysAndRawSectionData)Invoke(
        ParameterizedDaemonCommandOptions.ExecuteImmediatelyDontRequest,
        "FindSectionsAndData",
        new CommandParameter[] { new CommandParameter("sectionNameFilter", sectionNameFilter) }
      );
    }

    /// <summary>
    /// Load the data of a section from disk and block until the data are retrieved
    /// </summary>
    /// <param name="sectionName"></param>
    public virtual Hashtable LoadSections(string sectionName)
    {
      // A redirected proxy loads at once. Otherwise LoadSections runs through the asynchronous
      // path.
      var options = redirected ? ParameterizedDaemonCommandOptions.ExecuteImmediatelyDontRequest : ParameterizedDaemonCommandOptions.ExecuteAsynchDontRequest;

      return (Hashtable)Invoke(
        options,
        "LoadSections",
        new CommandParameter[] { new CommandParameter("sectionName", sectionName) }
      );
    }

    // Queues up a section save request.
    public virtual void SaveSections(string sectionName, Hashtable sectionData)
    {
      Invoke(
        ParameterizedDaemonCommandOptions.ExecuteImmediatelyDontRequest,
        "SaveSections",
        new CommandParameter[]
                {
                    new CommandParameter("sectionName", sectionName),
                    new CommandParameter("sectionData", sectionData),
                }
      );
    }

    public virtual void DeleteSection(string sectionName)
    {
      Invoke(
        ParameterizedDaemonCommandOptions.ExecuteImmediatelyDontRequest,
        "DeleteSection",
        new CommandParameter[] { new CommandParameter("sectionName", sectionName) }
      );
    }
  }
}
