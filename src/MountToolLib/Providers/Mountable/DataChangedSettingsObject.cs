/*
 * Settings-backed base class adding a persisted switch for data-changed notifications.
 * OnDataChanged forwards to the configured data-changed actor only while the switch is on;
 * subclasses call it after changing state and may override the property to route the switch
 * elsewhere.
 */
using System;
using WelmeVio.Settings;
using System.Runtime.Serialization;
using WelmeVio.Globalization;

namespace MountToolLib.Providers.Mountable
{
  [Serializable]
  [ClassSetting( ClassSectionType.Volatile | ClassSectionType.Configuration | ClassSectionType.State )]
  public class DataChangedSettingsObject : SettingsBase
  {
    #region Event Notification Wrappers
    /// <summary>
    /// Defaults to true, so new objects notify until the switch is turned off.
    /// </summary>
    [Setting]
    protected bool _enableDataChangedNotifications = true;
    protected DataChangedSettingsObject() { }
    public DataChangedSettingsObject(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    public virtual bool EnableDataChangedNotifications 
    {
      get { return _enableDataChangedNotifications; }
      set { _enableDataChangedNotifications = value; }
    }

    protected virtual void OnDataChanged()
    {
      if( _enableDataChangedNotifications )
        MountToolConfiguration.GetDataChangedActor().DataChangedAction();
    }
    #endregion
  }
}
