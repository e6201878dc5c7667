/*
 * Migrates from version 3 by launching UpgraderV3.exe from the installation path. It stores its
 * completion flag in the PrineRexRegistry it is given and reports settings as available only when
 * the supplied PrineRexV3 says it is installed.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.Serialization;
using WelmeVio.Preferences;
using WelmeVio.VBUtils.SupportedApplications.PrineRexV3;
using WelmeVio.Settings;

namespace WelmeVio.PrineRex.Setup
{
    [Serializable]
    [ClassSetting(ClassSectionType.Registry)]
    public class PrineRexV3Migrator : PrineRexMigrator
    {
        [NonSetting]
        protected PrineRexRegistry prineRexRegistry;
        [NonSetting]
        private PrineRexV3 v3;

        public override bool HasMigrated
        {
            get
            {
                // Reads the completion flag from the registry, passing false to
                // GetMigrationWizardV3Completed.
                return prineRexRegistry.GetMigrationWizardV3Completed(false);
            }
            set
            {
                prineRexRegistry.MigrationWizardV3Completed = value;
            }
        }

        public override bool HasSettingsAvailable
        {
            get { return v3.IsInstalled; }
        }

        public PrineRexV3Migrator(PrineRexV3 v3, PrineRexRegistry prineRexRegistry)
        {
            this.prineRexRegistry = prineRexRegistry;
            this.v3 = v3;
        }

        /// <summary>
        /// This constructor sets neither prineRexRegistry nor v3. An instance built this way has no
        /// registry or V3 object for the properties to use.
        /// </summary>
        public PrineRexV3Migrator(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override void StartMigrator()
        {
            // Process.Start launches the upgrader and returns without waiting for it to exit.
            Process.Start(
                Path.Combine(
                    BasicPreferences.GetInstance().InstallationPath,
                    "UpgraderV3.exe"));
        }
    }
}
