/*
 * Base class for destinations that write backups to a directory on a local drive. The stored path
 * is resolved on every read: variables are translated and the result is sanitized. That resolved
 * path feeds the display text, the concurrency key, presence validation and the destination check.
 * The nested actions class checks the destination by creating the directory when it is absent,
 * then reporting success or failure for that path. Subclasses must supply the destination controls
 * and backup schemes, because the base versions throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed;
using WelmeVio.BA.BackupDestinations.Fixed.Controls;
using System.Threading.Tasks;
using WelmeVio.Traverser;
using Microsoft.Win32;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.BackupJobs;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable()]
    [ClassSetting(ClassSectionType.BackupDestination)]
    public abstract class LocalDirectory : FixedDestination, IBackupDestinationWithDestinationPath, IBackupDestinationForFileCatalogues, ICanValidateBackupPresence
    {
        /// <summary>
        /// dsToString and lsUnableToFindDirectoryShort are string.Format patterns with one
        /// argument. The first takes the raw path and the second takes the checked directory.
        /// </summary>
        [OptionallyLocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationFlags.Format)]
        private static string dsToString = "LocalDirectory: directory {0}";

        [OptionallyLocalizedSetting]
        private static string dsPath = "Path";

        [LocalizedSetting]
        private static string lsName = "Local directory";

        [LocalizedSetting]
        private static string lsDescriptionLong = "Directory on a local hard drive";

        [LocalizedSetting]
        private static string lsDescriptionShort = "Local directory";

        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationFlags.Format)]
        private static string lsUnableToFindDirectoryShort = "{0} - Unable to find the directory";

        /// <summary>
        /// Holds the raw, untranslated path as stored in settings. Read DestinationPath to get the
        /// resolved form.
        /// </summary>
        [Setting]
        protected string path;

      
        static LocalDirectory()
        {
            LocalizedSettings.Load(typeof(LocalDirectory));
        }

        /// <summary>
        /// Throws ArgumentNullException when howToTestOptions is null. The check runs on the
        /// property after the assignment.
        /// </summary>
        public LocalDirectory(BackupEngines.EngineCapabilities engineCapabilities, BackupEngines.IHowExecuteOptions howToTestOptions) : base(engineCapabilities)
        {
            HowToTestOptions = howToTestOptions;
            if (HowToTestOptions == null)
                throw new ArgumentNullException("howToTestOptions");
        }
      
        public LocalDirectory(SerializationInfo info, StreamingContext context) : base(info, context) { }
        
        /// <summary>
        /// Every get translates and sanitizes the path again, while the setter stores the value
        /// unchanged. A get can therefore return something different from what was set.
        /// </summary>
        public virtual string DestinationPath
        {
            get
            {
                string returnValue = path;
                returnValue = RequestTranslate(returnValue);
                returnValue = PathHandler.SanitizePath(returnValue);
                return returnValue;
            }
            set
            {
                path = value;
            }
        }

        /// <summary>
        /// Uses the volume root of the resolved path, so all destinations on one volume give the
        /// same value.
        /// </summary>
        public override string ConcurrencyPath
        {
            get { return Traverser.Path.FromString(DestinationPath).VolumeRoot.LogicalPath; }
        }

        public string DisplayPath
        {
            get
            {
                return this.DestinationPath;
            }
        }

        public sealed override WelmeVio.BA.BackupDestinations.DestinationType DestinationType
        {
            get { return BA.BackupDestinations.DestinationType.LocalDirectory; }
        }

        /// <summary>
        /// Reading and then writing DestinationPath stores the translated, sanitized form into
        /// path. This fixes the path's variables before the base replacement runs.
        /// </summary>
        public override void DoReplaceVariables()
        {
            DestinationPath = DestinationPath;
            base.DoReplaceVariables();
        }

        protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
        {
            LocalDirectoryOptionsControl optionsControl = new LocalDirectoryOptionsControl(this, options.ConnectionTesterInfo);
            optionsControl.SpaceDotValidationEnabled = options.SpaceDotValidationEnabled;
            return optionsControl;
        }

        public override string UI_Name
        {
            get
            {
                return lsName;
            }
        }

        public override string UI_DescriptionLong
        {
            get
            {
                return lsDescriptionLong;
            }
        }

        public override string UI_DescriptionShort
        {
            get
            {
                return lsDescriptionShort;
            }
        }

        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            throw new Exception("Not implemented in base class.");
        }

        /// <summary>
        /// Builds a test medium whose cache is limited by MaxCacheSize, with a fixed SizeOfCache of
        /// 200000000.
        /// </summary>
        public override GenericMedium CreateTestGenericMedium()
        {
            LocalDirectoryLocation result = new LocalDirectoryLocation();
            result.SetCache(new BackupCache());
            result.Cache.Type = BackupCacheType.MaxCacheSize;
            result.Cache.SizeOfCache = 200000000;
            return result;
        }

        public override BackupScheme[] GetBackupSchemes()
        {
            throw new Exception("Not implemented in base class.");
        }

        #region CActions class
        [Serializable()]
        protected class CActions : DestinationActions
        {
            private LocalDirectory dest;
            internal CActions(LocalDirectory dest) : base(dest) { this.dest = dest; }

            public override bool SupportsDestinationCheck
            {
                get { return true; }
            }

            public override WelmeVio.BA.BackupReporting.DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
            {
                if (checkArgs == null)
                    throw new ArgumentNullException("checkArgs");

                // Progress is reported at 20 before any work and at 100 at the end, both tagged
                // with the check mode.
                UpdateProgressForPAN(20, lsCheckingDestination, checkArgs.CheckMode);
                DestinationCheckSection result = new DestinationCheckSection();
                result.Status = BackupReportStatus.Success;
                string tempString = string.Empty;
                // Normalizes the path to exactly one trailing backslash. For example, C:\Backups\\
                // becomes C:\Backups\. A blank path is left unchanged.
                string destinationPath = string.IsNullOrWhiteSpace(dest.DestinationPath) ?
                   dest.DestinationPath :
                  dest.DestinationPath.TrimEnd('\\') + @"\";

                // Create backup destination throws error that it cannot be created if not present
                try
                {
                    // A failure to create the directory is recorded as Critical but does not end
                    // the check. The existence test below decides the outcome.
                    if (!Directory.Exists(destinationPath))
                        Directory.CreateDirectory(destinationPath);
                }
                catch (Exception e)
                {
                    result.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.LOCAL_DIR_CANNOT_CREATE_DIRECTORY, e.Message, Category));
                }

                // If the directory is still missing, whether or not creation failed, an
                // UltraCritical condition is added along with an unsuccessful entry naming the
                // path.
                if (!Directory.Exists(destinationPath))
                {
                    result.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.LOCAL_DIR_DOES_NOT_EXIST, tempString, Category));
                    result.AddUnsuccessful(string.Format(lsUnableToFindDirectoryShort, destinationPath));
                }
                else
                {
                    result.AddSuccessful(destinationPath);
                }
                
                UpdateProgressForPAN(100, lsCompleted, checkArgs.CheckMode);
                return result;
            }
        }
        #endregion
        public override string ToString()
        {
            return string.Format(dsToString, path);
        }

        public override IEnumerable<KeyValuePair<string, string>> DisplayDestinationDetails()
        {
            // Yields a single pair: the path label and the resolved path.
            yield return KeyValuePair.Create(dsPath, DestinationPath);
        }

        public Task<BackupPresenceCheckResult> ValidateBackupPresence(BackupSummary backupSummary)
        {
            // Runs synchronously and wraps the result in a completed task. The sequence number
            // comes from the summary's execution key.
            return Task.FromResult(ValidateBackupPresenceHelper.ValidateBackupPresence(DestinationPath, backupSummary, backupSummary.ExecutionKey.GetSequenceNumber()));
        }
    }
}
