/*
 * Serializable portable medium identified by a label; both constructors pass straight to
 * PortableMedium, the second one for deserialization.
 */
using WelmeVio.BA.BackupSchemes.Portable;
using System;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupDestinations.Portable
{
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Manual)]
    [Serializable]
    public class HardDrive : PortableMedium
    {
        #region Constructors
        public HardDrive(string label) : base( label )
        { }

        public HardDrive(SerializationInfo info, StreamingContext context) : base( info, context )
        { }
        #endregion

    }
}
