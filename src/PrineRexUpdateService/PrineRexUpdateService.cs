/*
 * Runs as a Windows service whose only real work is triggered by custom command 128. On that
 * command it stops the BA service, migrates v4 settings when they exist and have not been migrated
 * yet, upgrades legacy licence keys, and then starts the BA service again. OnStart and OnStop only
 * write to the event log. If the BA service cannot be stopped, Migrate does nothing further. Once
 * it has stopped, a try/finally makes StartBAService run even when the migration throws.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using WelmeVio.BA.ServiceProcess;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.WebServices;
using WelmeVio.PrineRex.Setup;
using WelmeVio.Licensing;
using System.Collections.Generic;
using WelmeVio.Preferences;
using WelmeVio.Logging;

namespace PrineRexUpdateService
{    
    public partial class PrineRexUpdateService : ServiceBase
    {        
        private const string SERVICE_EVENT_LOG_NAME = "PrineRexUpdateService";

        /// <summary>
        /// Assigned only in UpgradeKeys and replaced on each call that finds keys to upgrade.
        /// </summary>
        ActivationProcess activator;

        /// <summary>
        /// The set of commands that the update service will accept
        /// </summary>
        public enum CustomCommands
        {
            /// <summary>
            /// Windows only passes values 128–255 to OnCustomCommand, so 128 is the lowest usable
            /// command number.
            /// </summary>
            Migrate = 128
        }

        public PrineRexUpdateService()
        {
            InitializeComponent();            
        }

        protected override void OnStart(string[] args)
        {
            WelmeVio.Logging.EventLog.AlternateLog(SERVICE_EVENT_LOG_NAME, "Service started");            
        }

        protected override void OnStop()
        {            
            WelmeVio.Logging.EventLog.AlternateLog(SERVICE_EVENT_LOG_NAME, "Service stopped");
        }
        
        /// <summary>
        /// Checks for any outstanding upgrades and links them to the
        /// current product.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            // Any other value is only logged and is otherwise ignored.
            if (command == (int) CustomCommands.Migrate) {              
            
                Migrate();
            
            } else {

                WelmeVio.Logging.EventLog.AlternateLog(SERVICE_EVENT_LOG_NAME, "Unknown command: " + command.ToString());
            }
           
        }        

        private bool StopBAService() {
            
            bool stopped;

            try {

                // Only timeouts and InvalidOperationException are caught below. Any other
                // exception leaves this method before Migrate's try/finally begins, so no restart
                // is attempted.
                stopped = BAService.StopPrineRexService();

                if (stopped) {

                    WelmeVio.Logging.EventLog.AlternateLog("Migrate", "Stopped BA service");

                } else {

                    WelmeVio.Logging.EventLog.AlternateLog("Migrate", "The BA service cannot be stopped - skipping upgrade");
                }

                return stopped;

            } catch (System.ServiceProcess.TimeoutException ex) {

                WelmeVio.Logging.EventLog.AlternateLog("Migrate", "Timed out waiting for BA service to stop: " + ex.ToString());
                return false;

            } catch (InvalidOperationException ex) {

                WelmeVio.Logging.EventLog.AlternateLog("Migrate", "PrineRex service not found: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns false on a timeout or a missing service. Migrate ignores this result, so a
        /// failed restart shows up only in the event log.
        /// </summary>
        private bool StartBAService() {

            try {

                WelmeVio.Logging.EventLog.AlternateLog("Migrate", "StartBAService - starting service");
                BAService.StartPrineRexService();

                WelmeVio.Logging.EventLog.AlternateLog("StartBAService", "Started BA service");

            } catch (System.ServiceProcess.TimeoutException ex) {

                WelmeVio.Logging.EventLog.AlternateLog("StartBAService", "Timed out waiting for BA service to start: " + ex.ToString());
                return false;

            } catch (InvalidOperationException ex) {

                WelmeVio.Logging.EventLog.AlternateLog("StartBAService", "PrineRex service not found: " + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attempts to migrate v4 settings if they are available and have not already been
        /// migrated.
        /// </summary>
        private void Migrate()
        {
            WelmeVio.Logging.EventLog.AlternateLog("Migrate", "Starting migration");

            // A false result skips the whole migration. The BA service is not restarted, because
            // the service was reported as not stopped.
            if (StopBAService())
            {
                WelmeVio.Logging.EventLog.AlternateLog("Migrate", "Stopped BA service");

                try
                {
                // Run the migrator
                PrineRexRegistry registry = new PrineRexRegistry();
                // V4 data is looked up under the machine-wide common application data folder.
                V4DataFinder finder = new V4DataFinder(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                PrineRexV4Migrator migrator = new PrineRexV4Migrator(registry, finder);

                // Skip if we've upgraded already
                if (migrator.HasMigrated)
                {
                    // HasMigrated is checked before HasSettingsAvailable, so a machine that has
                    // already migrated is skipped even if v4 settings still exist.
                    WelmeVio.Logging.EventLog.AlternateLog("Migrate", "V4 migration already complete - skipping");
                }
                else if (!migrator.HasSettingsAvailable)
                {
                    WelmeVio.Logging.EventLog.AlternateLog("Migrate", "No previous settings detected - skipping");
                }
                else
                {
                    WelmeVio.Logging.EventLog.AlternateLog("Migrate", "Performing migration");
                    migrator.PerformUpgrade();
                    // The flag is set only after PerformUpgrade returns. If the upgrade throws,
                    // the flag stays unset and the next Migrate command tries again.
                    migrator.HasMigrated = true;

                    // Reloads the settings held by the BasicPreferences instance after the
                    // migration has written new ones.
                    BasicPreferences.GetInstance().LoadSettings();
                }

                WelmeVio.Logging.EventLog.AlternateLog("Migrate", "Upgrading keys");
                // Runs whether or not migration happened, including when it was skipped as already
                // done or as having no settings.
                UpgradeKeys();
                }
                finally
                {
                // Start the PrineRex service manually
                WelmeVio.Logging.EventLog.AlternateLog("Migrate", "Starting BA service");
                // Reached on every path out of the try above, including a failed migration or key
                // upgrade.
                StartBAService();
                }
            }
        }

        /// <summary>
        /// Collects the product keys of legacy products and activates them together against the
        /// current BA product suite.
        /// </summary>
        private void UpgradeKeys()
		{

            // Skip key upgrade for beta version
            BetaVersion beta = BetaVersion.Instance;
            // This check sits outside the try below, so an exception thrown here is not caught by
            // this method.
            if (beta.IsBetaVersion)
            {
                WelmeVio.Logging.EventLog.AlternateLog("UpgradeKeys", "Skipping upgrade keys for beta version");
                return;
            }

			try
			{
                
                List<string> upgrades = new List<string>();

                // Retrieve the legacy products that we need to upgrade
                LicenceControlController lcc = new LicenceControlController();
                foreach (WelmeVio.Licensing.Product p in lcc.LegacyProducts)
                {
                    upgrades.Add(p.ProductKey);
                }

                // With no legacy products it returns early, and no ActivationProcess is created.
                if (upgrades.Count == 0)
                {
                    WelmeVio.Logging.EventLog.AlternateLog("UpgradeKeys", "No keys to upgrade");
                    return;
                }

                activator = new ActivationProcess(BALicenseManager.CurrentBAProductSuite);
                // The order is to clear products, add every key, set the extra attributes, then
                // call Activate once for all keys.
                activator.ClearProducts();

                foreach (string upgrade in upgrades)
                {
                    activator.AddProduct(upgrade);
                }

                activator.SetAdditionalAttributes();

                if (activator.Activate())
                {
                    WelmeVio.Logging.EventLog.AlternateLog("UpgradeKeys", "Upgraded keys successfully");
                    
                }
                else
                {
                    WelmeVio.Logging.EventLog.AlternateLog("UpgradeKeys", "Failed to upgrade keys");
                }

			}
			catch (Exception ex)
			{
                // Every exception is logged and swallowed here, so Migrate goes on to its finally
                // block either way.
                WelmeVio.Logging.EventLog.AlternateLog("UpgradeKeys", "Failed to upgrade keys: " + ex.ToString());               
			}
		}
	}

}
