using System;

namespace WelmeVio.Data.Legacy.Zip.Sfx
{
/// <summary>
/// Holds an extension, application and description. Each setter raises Changed, even when the new
/// value equals the old one.
/// </summary>
public class ExtensionAssociation : WelmeVio.Data.Zip.Sfx.INotifyChanges
{
  private string m_extension = String.Empty;
  private string m_application = String.Empty;
  private string m_description = String.Empty;

  /// <summary>
  /// This event is raised when one of the values is changed.
  /// </summary>
  event WelmeVio.Data.Zip.Sfx.ChangedEventHandler WelmeVio.Data.Zip.Sfx.INotifyChanges.Changed
  {
    add { this.ChangedStorage += value; }
    remove { this.ChangedStorage -= value; }
  }

  /// <summary>
  /// The values are stored as given, so a null argument replaces the empty-string default.
  /// </summary>
  public ExtensionAssociation( string extension, string application, string description )
  {
    m_extension = extension;
    m_application = application;
    m_description = description;
  }

  public string Extension
  {
    get
    {
      return m_extension;
    }

    set
    {
      m_extension = value;
      this.OnChanged();
    }
  }

  public string Application
  {
    get
    {
      return m_application;
    }

    set
    {
      m_application = value;
      this.OnChanged();
    }
  }

  public string Description
  {
    get
    {
      return m_description;
    }

    set
    {
      m_description = value;
      this.OnChanged();
    }
  }

  /// <summary>
  /// Raises Changed only when a listener is attached. The sender is this association, and the event
  /// arguments carry no data.
  /// </summary>
  private void OnChanged()
  {
    if( this.ChangedStorage != null ) // some change listeners are attached
      this.ChangedStorage( this, new EventArgs() ); // call each lister which should check if they changed	
  }


  //variables
  private WelmeVio.Data.Zip.Sfx.ChangedEventHandler ChangedStorage;
}
}
