/*
 * A backup destination that can be serialized and whose localized settings are loaded once by its
 * static constructor. Both constructors only forward to BackupDestination, and each overridden
 * member throws an Exception whenever it is called, so none of them returns a value.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;


using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

using WelmeVio.BA.BackupSchemes;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.BA.Notifications;
using WelmeVio.BA.BackupEngines;
using WelmeVio.DB;


namespace WelmeVio.BA.BackupDestinations
{
     // custom destination needs to go serializable to run as a service
    [Serializable]
    [ClassSetting(ClassSectionType.INSTANCE)]
    [IgnoreLocalizedSettings]
    public class CustomDestination : BackupDestination
    {
        [LocalizedSetting]
        protected static string lsName = "Custom destination - not implemented";

        /// <summary>
        /// Runs once before the type is first used, so lsName is filled from the localized settings
        /// before any instance reads it.
        /// </summary>
        static CustomDestination()
        {
            LocalizedSettings.Load(typeof(CustomDestination));
        }

        public CustomDestination(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
        }

        /// <summary>
        /// Serialization constructor; the serialized state is restored entirely by the base class.
        /// </summary>
        public CustomDestination(SerializationInfo info, StreamingContext context)
       : base(info, context)
        {

        }

        /// <summary>
        /// Throws on every call, as do the three property getters below.
        /// </summary>
        public override GenericMedium CreateTestGenericMedium()
        {
           throw new Exception("The method or operation is not implemented.");
        }

        public override DestinationType DestinationType
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public override string UI_DescriptionLong
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public override string UI_DescriptionShort
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

    }
}
