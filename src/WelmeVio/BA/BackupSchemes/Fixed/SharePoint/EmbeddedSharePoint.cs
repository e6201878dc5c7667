/*
 * Supplies a SharePoint-based embedded backup scheme with a persisted cache setting. When asked
 * for a runtime instance, it reuses the parent if that already targets a SharePoint directory
 * location. Otherwise it returns a reconfigured copy aimed at a new one.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed.Sharepoint;
using WelmeVio.Custom;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Fixed.SharePoint
{
    [Serializable]
    [ClassSetting(ClassSectionType.Complex)]
    public class EmbeddedSharePoint : EmbeddedScheme
    {
        /// <summary>
        /// Persisted through the Setting attribute; only the parameterless constructor assigns it,
        /// with a SharePointCache.
        /// </summary>
        [Setting()]
        private BackupCache cache;

        #region Constructor
        public EmbeddedSharePoint()
            : base()
        {
            cache = new SharePointCache();
        }
        /// <summary>
        /// Assigns no cache itself, leaving the field to whatever deserialization restores.
        /// </summary>
        public EmbeddedSharePoint(SerializationInfo info, StreamingContext context) : base(info,context) { }
        #endregion
        #region Accessors
        public BackupCache Cache
        {
            get
            {
                return cache;
            }
        }
        #endregion

        #region Overrides
        public override RuntimeInstance GetRuntimeInstance(RuntimeInstance parentInstance)
        {
            // Returns the same parent object, not a copy, so callers share it.
            if (parentInstance.LinkedGenericMedium is SharePointDirectoryLocation)
            {
                return parentInstance;
            }
            // Works on a clone so the parent stays unchanged; the clone gets an empty path,
            // automatic method and merge mode.
            RuntimeInstance runtimeInstance = parentInstance.Clone();
            runtimeInstance.BackupPath = "";
            runtimeInstance.Method = BackupMethod.Automatic;
            runtimeInstance.Mode = BackupMode.Merge;
            SharePointDirectoryLocation sharePoint = new SharePointDirectoryLocation();
            runtimeInstance.LinkedGenericMedium = sharePoint;
            return runtimeInstance;
        }

        public override bool ConfigureRunNow(bool showUI, out RunNowConfiguration runNowConfiguration)
        {
            throw new Exception("We have not implemented the Run Now for the Embedded SQL engine yet!");
        }
        #endregion
    }
}
