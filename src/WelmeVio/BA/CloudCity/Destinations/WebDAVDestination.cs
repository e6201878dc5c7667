/*
 * Holds the settings for a WebDAV server destination: server URL, user name, password and the
 * choice to ignore SSL warnings. GetCloudProvider packs these into a WebDAVCloudProviderConfig for
 * the provider factory. The concurrency keys combine the destination type, container name and URL.
 * ExtractCloudError first checks for the WebDAV SSL exception, then unwinds to a WebException and
 * maps name-resolution failures. Both UI methods bind a WebDAVDestinationControl to this instance,
 * for the settings page and for the wizard.
 */
namespace WelmeVio.BA.CloudCity.Destinations {
  using System;
  using System.Runtime.Serialization;
  using WelmeVio.BA.BackupDestinations;
  using WelmeVio.BA.BackupEngines;
  using WelmeVio.BA.BackupReporting;
  using WelmeVio.BA.CloudCity.Destinations.Controls;
  using WelmeVio.BA.Help.Keys;
  using WelmeVio.Cloud;
  using WelmeVio.Cloud.Exceptions;
  using WelmeVio.Globalization;
  using WelmeVio.Help;
  using WelmeVio.Settings;
  using WelmeVio.Windows.Forms.Components;
  using System.Net;

  /// <summary>
  /// Class containing settings for WebDAV servers and providing direct access to the http-enabled service.
  /// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.Enhanced | ClassSectionType.SmartStorage)]
  public sealed class WebDAVDestination : CloudDestination, IWebDAVDestination
  {
      #region Constructors

      #region ctor
      /// <summary>
      /// ctor for serialization support
      /// </summary>
      public WebDAVDestination(EngineCapabilities capabilities) : base(capabilities)
      {
          // Both constructors make this call, so an instance built either way loads localized
          // settings for its runtime type, including lsContainerEntityName.
          LocalizedSettings.Load(this.GetType());
      }
      #endregion ctor

      #region ctor
      /// <summary>
      /// ctor for deserialization support
      /// </summary>
      /// <param name="info">The serialization info</param>
      /// <param name="context">The serialization context</param>
      public WebDAVDestination(SerializationInfo info, StreamingContext context)
          : base(info, context)
      {
          LocalizedSettings.Load(this.GetType());
      }
      #endregion ctor

      #endregion Constructors

#region Localized
    /// <summary>
    /// The name of the container entity
    /// </summary>
    [LocalizedSetting]
    static string lsContainerEntityName = "container";
#endregion Localized
#region Instance data
    [Setting]
    string _url;
    [Setting]
    string _user;
    /// <summary>
    /// The password is marked with EncryptedHiddenSetting rather than with the plain Setting
    /// attribute used for the URL and user.
    /// </summary>
    [EncryptedHiddenSetting]
    string _userPassword;
    /// <summary>
    /// Passed into the provider config by GetCloudProvider. The WebDAV SSL exception itself is
    /// mapped separately in ExtractCloudError.
    /// </summary>
    [Setting]
    bool _ignoreSSLWarnings;
    /// <summary>
    /// <see cref="BackupDestination.Seeding"/>
    /// this is obsolete but we should keep it copied to any new instance that will appear so the source manager can read it
    /// </summary>
    [ObsoleteSetting]
    SeedingProgress _seeding;
    #endregion Instance data
    #region IWebDAVDestination Members
    /// <summary>
    /// <see cref="IWebDAVDestination.Url"/>
    /// </summary>
    public string Url
    {
        get
        {
            // These accessors store and return values as given, with no trimming or checks.
            // GetCloudProvider reads the URL, user and flag fields directly.
            return _url;
        }
        set
        {
            _url = value;
        }
    }
    /// <summary>
    /// <see cref="IWebDAVDestination.IgnoreSSLWarnings"/>
    /// </summary>
    public bool IgnoreSSLWarnings
    {
        get
        {
            return _ignoreSSLWarnings;
        }
        set
        {
            _ignoreSSLWarnings = value;
        }
    }
    /// <summary>
    /// <see cref="IWebDAVDestination.UserName"/>
    /// </summary>
    public string UserName
    {
        get
        {
            return _user;
        }
        set
        {
            _user = value;
        }
    }
    /// <summary>
    /// <see cref="IWebDAVDestination.UserPassword"/>
    /// </summary>
    public string UserPassword
    {
        get
        {
            return _userPassword;
        }
        set
        {
            _userPassword = value;
        }
    }
    #endregion IWebDAVDestination Members
#region BackupDestination Members
    public sealed override DestinationType DestinationType
    {
        get { return DestinationType.Cloud_WebDAV; }
    }
    /// <summary>
    /// <see cref="BackupDestinations.ConcurrencyPath"/>
    /// </summary>
    public override string ConcurrencyPath
    {
      // Only the container name is used here. The server URL appears in ConcurrencyIdentifier but
      // not in this path.
      get { return ContainerName; }
    }
    /// <summary>
    /// <see cref="BackupDestinations.ConcurrencyIdentifier"/>
    /// </summary>
    public override string ConcurrencyIdentifier
    {
      get
      {
        // For container "backups" the result is "Cloud_WebDAV | backups | " followed by the URL.
        return string.Format(
          "{0} | {1} | {2}",
          DestinationType,
          ContainerName,
          Url);
      }
    }
    /// <summary>
    /// <see cref="BackupDestinations.SetupHelpLink"/>
    /// </summary>
    public string SetupHelpLink
    {
      get { return HelpFactory.GetHelpDictionary().Get( References.Main.setUpCloudDestination ); }
    }
    /// <summary>
    /// <see cref="BackupDestinations.UI_DescriptionLong"/>
    /// </summary>
    public override string UI_DescriptionLong
    {
        get
        {
            return CloudDestinationStrings.lsWebDAV_UI_DescriptionLong;
        }
    }
    /// <summary>
    /// <see cref="BackupDestinations.UI_DescriptionShort"/>
    /// </summary>
    public override string UI_DescriptionShort
    {
        get
        {
            return CloudDestinationStrings.lsWebDAV_UI_DescriptionShort;
        }
    }
    /// <summary>
    /// <see cref="BackupDestinations.UI_Name"/>
    /// </summary>
    public override string UI_Name
    {
        get
        {
            return CloudDestinationStrings.lsWebDAV_UI_Name;
        }
    }
    /// <summary>
    /// <see cref="Object.ToString"/>
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      // Shows only the container name, without the server URL.
      return ContainerName;
    }
#endregion BackupDestination Members
#region ICloudBackupDestination Members
    /// <summary>
    /// <see cref="ICloudBackupDestination.ContainerEntityName"/>
    /// </summary>
    public override string ContainerEntityName
    {
      get
      {
        // Returns the localized word for a container, "container" unless the localized settings
        // replace it.
        return lsContainerEntityName;
      }
    }

    /// <summary>
    /// <see cref="ICloudBackupDestination.ExtractCloudError(Exception)"/>
    /// </summary>
    public override BackupConditionEnum? ExtractCloudError(Exception e)
    {
        // The SSL check looks only at the exception passed in, before any unwrapping. A
        // WebDavSslException nested as an inner exception is not matched here.
        if (e is WebDavSslException)
        {
            return BackupConditionEnum.CLOUD_CITY_WEBDAV_SSL_CERTIFICATE_ERROR;
        }

        // Unwinds InnerException until a WebException is found, and returns null when the chain
        // ends without one.
        while (!(e is System.Net.WebException))
        {
            e = e.InnerException;
            if(e == null)
            {
                return null;
            }
        }

        // Only a name-resolution failure is mapped, to destination unreachable. Every other
        // WebException status returns null.
        if(e is System.Net.WebException webException &&
            webException.Status == WebExceptionStatus.NameResolutionFailure)
        {
            return BackupConditionEnum.CLOUD_CITY_DESTINATION_UNREACHABLE;
        }
        return null;
    }
    #endregion ICloudBackupDestination Members
    #region Abstract members
    protected override ICloudFileProviderAsync GetCloudProvider()
    {
        // Builds a new config on each call from the current URL, user, password and SSL flag. The
        // password is read through the UserPassword property, while the other values come straight
        // from the fields.
        return CloudFileProviderFactory.CreateWebDAVProviderAsync(new WebDAVCloudProviderConfig(_url, _user, UserPassword, _ignoreSSLWarnings));
    }
    protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
    {
      // The settings page and the wizard both bind a WebDAVDestinationControl to this instance.
      // Here it is wrapped as an expandable control with an empty string argument, while the
      // wizard uses the control unwrapped.
      var control = new WebDAVDestinationControl(this, options.ConnectionTesterInfo);
      return new ExpandableSettingControl[]
          {
              control.ToExpandableControl(String.Empty)
          };
    }
    protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
    {
        var control = new WebDAVDestinationControl(this, options.ConnectionTesterInfo);
        return control;
    }
    #endregion Abstract members
}
}
