/*
 * Event data whose only payload is a settable flag telling whether installation succeeded.
 */
using System;

namespace WelmeVio.Setup
{
  [Serializable]
  public class InstallUIEventArgs : EventArgs
  {

    private bool installSuccessful;
    public bool InstallSuccessful
    {
      get { return installSuccessful; }
      set { installSuccessful = value; }
    }

  }
}
