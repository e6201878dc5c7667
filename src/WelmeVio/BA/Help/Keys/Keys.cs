/*
 * Groups the help-topic enums by area, each nested in its own class so that names such as overview
 * can repeat across areas. HelpDictionary uses their members as map keys, and every member
 * declared here has an entry in its constructor. Adding a member without a matching entry makes
 * the lookups return an empty string for it.
 */
namespace WelmeVio.BA.Help.Keys {
    public class Backup {
        public enum Main {
            backupTab, backupSchedules, exchangeBackups, hyperVBackups, systemProtection, newSystemProtection
        };
    }
    public class HyperV {
        public enum Main {
            configReporter, overview
        };
    }
    public class Manage {
        public enum Main {
            backupVerification, filesAndApplications, imagingOptions, manage, notifications, overview, replicationOptions, rsyncOptions, schedule, scripts, sqlServers, zipOptions
        };

        /// <summary>
        /// The trailing comma after sqlDirectory is allowed in C# and adds no member.
        /// </summary>
        public enum Destination {
            destination, localFileArchiving, localFileProtection, localNetwork, localSystemProtection, removable, removableFileArchiving, removableFileProtection, remoteHost, removableSystemProtection, sqlDirectory,
        };
    }
    public class MultiSiteManager {
        public enum Main {
            digitalCertificates, setupGuide, sslCertificateRegistrationResource, overview
        };
    }
    public class Notifications {
        public enum Main {
            centralizedMonitoring, monitoring, reporting
        };
    }
    public class Recover {
        public enum Main {
            fullVmRecovery, recoverAssistBuilder, recoverTab, systemRecovery
        };
    }
    public class References {
        public enum Main {
            backupSchedules, exchangeImpersonation, rsyncHostSetup, setUpCloudDestination, ransomwareProtection, cloudConnectionString
        };
    }
    public class Restore {
        public enum Main {
            hyperVServerRestore, sqlPointInTime, restoreTab
        };
    }
    public class Settings {
        public enum Main {
            prineRexMenu, backupUserIdentity, emailAddressList, emailServerSettings, networkPaths, proxySettings, windowsSettings, cryptoSafeGuardSettings, cloudBackupSettings
        };
    }
}
