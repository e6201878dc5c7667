/*
 * Base for fixed media: each subclass reports IsPortable as false. ToString formats the optionally
 * localized dsToString with the runtime type name. With the default "{0}", the result is the plain
 * class name, for example FTPServerForFile.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable, ClassSetting(ClassSectionType.ClassInstance)]
    public abstract class FixedMediumLocation : GenericMedium
    {
        #region Consts
        [OptionallyLocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
        public static string dsToString = "{0}";
        #endregion

        #region Constructors
        public FixedMediumLocation()
        {
        }

        public FixedMediumLocation(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Runs before first use of the type and loads the type's localized settings.
        /// </summary>
        static FixedMediumLocation()
        {
            LocalizedSettings.Load(typeof(FixedMediumLocation));
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            return string.Format(dsToString, this.GetType().Name);
        }
        #endregion

        public override bool IsPortable
        {
            get
            {
                return false;
            }
        }
    }
}
