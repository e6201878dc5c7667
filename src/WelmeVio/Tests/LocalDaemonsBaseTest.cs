/*
 * Test base that starts in-process logging and settings daemons and points their proxies at them.
 * TFTD kills the daemons in reverse order.
 */
using System;

using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;

namespace WelmeVio.Tests
{
  [Serializable]
  public class LocalDaemonsBaseTest
  {

    private StandardLoggingCommandDaemon loggingDaemon;
    private SettingsCommandDaemon settingsDaemon;

    public virtual void TFSU()
    {
      loggingDaemon = StandardLoggingCommandDaemon.CreateInstanceAndStart();
      StandardLoggingDaemonProxy.SetInstance(new Daemons.SpecificDaemonCommandInvoker(loggingDaemon));

      settingsDaemon = SettingsCommandDaemon.CreateInstanceAndStart();
      SettingsDaemonProxy.SetInstance(new Daemons.SpecificDaemonCommandInvoker(settingsDaemon),
        false);
    }

    public virtual void TFTD()
    {
      // Uses the fields set by TFSU, so calling TFTD without TFSU throws NullReferenceException.
      settingsDaemon.Kill();
      loggingDaemon.Kill();
    }

  }

}
