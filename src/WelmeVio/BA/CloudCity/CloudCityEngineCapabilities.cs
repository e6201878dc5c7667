/*
 * Declares what the cloud engine offers: its selection types, a single backup method and mode, and
 * a few UI and open-file flags. The shown serialization constructor only calls the base
 * constructor. For that reason the selection list is built both in the default constructor and
 * after deserialization. The registry is therefore read again each time the object is created or
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.BA.Core;
using WelmeVio.BA.Properties;
using WelmeVio.Config;
using WelmeVio.Custom;
using WelmeVio.Settings;

namespace WelmeVio.BA.CloudCity
{
    [Serializable]
    [ClassSetting( ClassSectionType.HKCU_Software_WelmeVio ) ]
    public class CloudCityEngineCapabilities : EngineCapabilities
    {
        public CloudCityEngineCapabilities()
        {
            SetupSelections( GetSupportedSelectionTypes() );
        }

        public CloudCityEngineCapabilities( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }

        public override void OnDeserialization( Object sender )
        {
            base.OnDeserialization( sender );
            SetupSelections( GetSupportedSelectionTypes() );
        }

        private SelectionTypeEnum[] GetSupportedSelectionTypes()
        {
            List<SelectionTypeEnum> selectionTypes = new List<SelectionTypeEnum>();
            selectionTypes.Add( SelectionTypeEnum.BackupJob );
            selectionTypes.Add( SelectionTypeEnum.System_BareMetal );
            selectionTypes.Add( SelectionTypeEnum.VSS_Writers_Complete );
            selectionTypes.Add( SelectionTypeEnum.Exchange_InfoStore );
            selectionTypes.Add( SelectionTypeEnum.SQL_Database );
            selectionTypes.Add( SelectionTypeEnum.mySQL_Database );
            selectionTypes.Add( SelectionTypeEnum.Files_Local );
            // BackupSystemStateEnabled defaults to true. System_SystemState is appended last, and
            // only while the flag is on.
            if( ConfigHelper.GetPropertyAsBool( "", "BackupSystemStateEnabled", true ) )
            {
                selectionTypes.Add( SelectionTypeEnum.System_SystemState );
            }

            return selectionTypes.ToArray();
        }

        public override Boolean SupportsOpenFilesOptions => true;

        /// <summary>
        /// Each read returns a new one-element array, so callers cannot change the engine's values
        /// through it.
        /// </summary>
        public override BackupSchemes.BackupMethod[] BackupMethods =>
            new BackupSchemes.BackupMethod[] { BackupSchemes.BackupMethod.CloudCity };

        public override BackupSchemes.BackupMode[] BackupModes =>
            new BackupSchemes.BackupMode[] { BackupSchemes.BackupMode.Automatic };

        public override BackupSchemes.BackupMode DefaultBackupMode => BackupSchemes.BackupMode.Automatic;
        public override BackupSchemes.BackupMethod DefaultBackupMethod => BackupSchemes.BackupMethod.CloudCity;

        public override Boolean UI_SupportsEngineOptions => true;

        /// <summary>
        /// An empty string is returned for the file extension.
        /// </summary>
        public override String BackupFileExtension => String.Empty;

        public override bool SupportsAdvancedOpenFilesAddon => false;
    }
}
