/*
 * A capabilities subclass that only supplies the backup file extension ".bkf". Every other
 * capability stays at its EngineCapabilities default, and no selection types are set up.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Settings;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Win32;
using Microsoft.Win32;
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Settings;
using WelmeVio.Security.UserRights;
using WelmeVio.Traverser;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupEngines
{
    [ClassSetting(ClassSectionType.TemplateOptional)]
    [Serializable]
    public class TestEngineCapabilities : EngineCapabilities
    {
        public TestEngineCapabilities()
        {
            
        }

        public TestEngineCapabilities(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            
        }

        /// <summary>
        /// Overrides the base getter, which throws, so this class can be asked for its extension.
        /// </summary>
        public override string BackupFileExtension 
        {  
            get
            {
                return ".bkf";
            }
        }
    }
}
