using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.PrineRex.Setup
{
    /// <summary>
    /// Base of the migrators that take over the settings of an older installation: whether that
    /// migration has run, whether there is anything to migrate, what the UI is asked before it
    /// runs, and how the migrator program is started. Its own state is kept as settings.
    /// </summary>
    [Serializable]
    public abstract class PrineRexMigrator : SettingsBase
    {
        protected PrineRexMigrator()
        {
        }

        protected PrineRexMigrator(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public abstract bool HasMigrated { get; set; }

        public abstract bool HasSettingsAvailable { get; }

        /// <summary>
        /// The question put to the UI before the migrator runs; without details of the older
        /// installation by default.
        /// </summary>
        protected virtual RunMigratorUIEventArgs GetMigratorUIEventArgs()
        {
            return new RunMigratorUIEventArgs();
        }

        protected abstract void StartMigrator();
    }
}
