/*
 * A job-level, serializable local-directory destination for the CryptoSafeGuard engine. It reuses
 * LocalDirectory for construction and deserialization, and supplies a stress medium for tests. Its
 * concurrency path is a random temporary path and it offers a single manual backup scheme built
 * from the engine capabilities. Its name, both descriptions and ToString all return the same "N/A"
 * text, and it supplies no wizard control.
 */
using System;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupEngines.CryptoSafeGuard
{
    [Serializable]
    [ClassSetting(ClassSectionType.Job)]
    public class CryptoSafeGuardDestination : LocalDirectory
    {
        public CryptoSafeGuardDestination(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
            : base(engineCapabilities, howToTestOptions)
        {
        }

        /// <summary>
        /// Deserialization constructor; restoring the state is left entirely to LocalDirectory.
        /// </summary>
        public CryptoSafeGuardDestination(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override GenericMedium CreateTestGenericMedium()
        {
            return new Stress.StressMedium();
        }

        /// <summary>
        /// Computed anew on every read from GetRandomTempFilePath with "CSGD01"; nothing is cached,
        /// so a caller needing the same path twice must keep the first result.
        /// </summary>
        public override string ConcurrencyPath
        {
            get
            {
                return WelmeVio.Traverser.Path.GetRandomTempFilePath("CSGD01").LogicalPath;
            }
        }

        /// <summary>
        /// Exactly one scheme is offered, built from the engineCapabilities field of the base
        /// class.
        /// </summary>
        public override WelmeVio.BA.BackupSchemes.BackupScheme[] GetBackupSchemes()
        {
            return new BackupSchemes.BackupScheme[]
            {
                new BackupSchemes.Fixed.CryptoSafeGuard.CryptoSafeGuardManualScheme(this.engineCapabilities)
            };
        }

        #region Localized Settings

        /// <summary>
        /// Static, so one localized value is shared by every instance and returned by all four text
        /// members below.
        /// </summary>
        [LocalizedSetting]
        private static string lsNotApplicable = "N/A";

        #endregion

        #region Overrided

        public override string UI_DescriptionLong
        {
            get
            {
                return lsNotApplicable;
            }
        }

        public override string UI_DescriptionShort
        {
            get
            {
                return lsNotApplicable;
            }
        }

        public override string UI_Name
        {
            get
            {
                return lsNotApplicable;
            }
        }

        public override string ToString()
        {
            return lsNotApplicable;
        }


        #endregion

        #region UI

        /// <summary>
        /// Null means this destination supplies no settings container for the wizard.
        /// </summary>
        protected internal override WelmeVio.Windows.Forms.Components.SettingContainer UIGetWizardControl(GetWizardControlOptions options)
        {
            return null;
        }

        #endregion
    }
}
