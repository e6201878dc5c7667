/*
 * Defines one log category per area. Each category has a static display name marked as a localized
 * setting, and fixed string codes for the errors logged under it. The static constructors pass
 * each type to LocalizedSettings.Load on first use. Codes restart at "1" in each class, so a code
 * identifies an error only together with its Category.
 */
using System;

using WelmeVio.Logging;
using WelmeVio.Globalization;

namespace WelmeVio
{
  #region Activities

  [Serializable]
  public class ActivitiesLC : ILogCategory
  {

    [LocalizedSetting]
    static private string category = "Activities";

    /// <summary>
    /// Static field initializers run before this body, so the default name is already set when Load
    /// receives the type.
    /// </summary>
    static ActivitiesLC()
    {
      LocalizedSettings.Load(typeof(ActivitiesLC));
    }

    /// <summary>
    /// Returns the shared static name, so every instance of the class reports the same category.
    /// </summary>
    public string Category
    {
      get { return category; }
    }


    /// <summary>
    /// These are numbered from "1" within this class. The same values recur in the other
    /// categories, so keep them paired with Category when matching log entries.
    /// </summary>
    public readonly string ErrorOnActivitiesChanged = "1";
    public readonly string ErrorNullActivity = "2";
    public readonly string ErrorDuplicateActivity = "3";
    public readonly string ErrorInvalidActivity = "4";
    public readonly string ErrorOnActivityTreeChanged = "5";
    public readonly string ErrorOnActivityChanged = "6";

  }

  #endregion


  #region Communications

  [Serializable]
  public class CommunicationsLC : ILogCategory
  {

    [LocalizedSetting]
    static private string category = "Communications";

    static CommunicationsLC()
    {
      LocalizedSettings.Load(typeof(CommunicationsLC));
    }

    public string Category
    {
      get { return category; }
    }


    /// <summary>
    /// IOLC declares these same two names and values, so only Category tells their entries apart.
    /// </summary>
    public readonly string ErrorObtainingDirList = "1";
    public readonly string ErrorObtainingFileList = "2";

  }

  #endregion


  #region IO

  [Serializable]
  public class IOLC : ILogCategory
  {

    [LocalizedSetting]
    static private string category = "IO";

    static IOLC()
    {
      LocalizedSettings.Load(typeof(IOLC));
    }

    public string Category
    {
      get { return category; }
    }


    public readonly string ErrorObtainingDirList = "1";
    public readonly string ErrorObtainingFileList = "2";
    public readonly string ErrorAddingNetworkConnection = "3";
    public readonly string ErrorImpersonatingUser = "4";
    
  }

  #endregion


  #region Services

  [Serializable]
  public class ServicesLC : ILogCategory
  {

    [LocalizedSetting]
    static private string category = "Services";

    static ServicesLC()
    {
      LocalizedSettings.Load(typeof(ServicesLC));
    }

    public string Category
    {
      get { return category; }
    }


    public readonly string ErrorCommandInvocationCausedException = "1";
    public readonly string ErrorIncorrectCommandProcess = "2";
    public readonly string ErrorWaitingForProcess = "3";
    public readonly string ErrorDuringShell = "4";
    public readonly string ErrorRunningThread = "5";

  }

  #endregion


  #region Printing

  [Serializable]
  public class PrinterLC : ILogCategory
  {

    [LocalizedSetting]
    static private string category = "Printing";

    static PrinterLC()
    {
      LocalizedSettings.Load(typeof(PrinterLC));
    }

    public string Category
    {
      get { return category; }
    }


    public readonly string ErrorNoPrinterConnection = "Fake1992";
    
  }

  #endregion


  #region Settings

  [Serializable]
  public class SettingsLC : ILogCategory
  {

    [LocalizedSetting]
    static private string category = "Settings";

    static SettingsLC()
    {
      LocalizedSettings.Load(typeof(SettingsLC));
    }

    public string Category
    {
      get { return category; }
    }


    public readonly string ErrorSettingLocalizedMember = "1";
    public readonly string ErrorDuringLoad = "2";
    public readonly string ErrorDuringSave = "3";
    
  }

  #endregion


  #region Windows

  [Serializable]
  public class WindowsLC : ILogCategory
  {

    /// <summary>
    /// The category text is "UI Components" rather than the class name, and log entries show that
    /// text.
    /// </summary>
    [LocalizedSetting]
    static private string category = "UI Components";

    static WindowsLC()
    {
      LocalizedSettings.Load(typeof(WindowsLC));
    }

    public string Category
    {
      get { return category; }
    }


    public readonly string DateLabelsFailed = "1";
    
  }

  #endregion

}
