/*
 * Declares a serializable QuikStor cartridge medium that adds nothing to PortableMedium. Both
 * constructors only pass their arguments to the base.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.BA.Help.Keys;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Settings;

using Manage = WelmeVio.BA.Help.Keys.Manage;
using System.Security.Cryptography;
using GP = WelmeVio.BA.Properties.Resources;

namespace WelmeVio.BA.BackupDestinations.Portable
{
  /// <summary>
  /// Represents a QuikStorCartridge type medium.
  /// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.DestinationBackup)]
  public class QuikStorCartridge : PortableMedium
  {
    #region Construction

    /// <summary>
    /// Initializes the <see cref="QuikStorCartridge"/>.
    /// </summary>
    public QuikStorCartridge( string label )
      : base( label )
    { }

    /// <summary>
    /// Deserialization constructor; all state is restored by the base class.
    /// </summary>
    public QuikStorCartridge( SerializationInfo info, StreamingContext context )
      : base( info, context )
    { }

    #endregion
  }
}
