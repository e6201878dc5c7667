/*
 * Builds a lookup from enum members of several types to lowercased help-topic paths, then turns a
 * stored path into a full support-redirect URL. It fills a format template with the product ID,
 * the build name, the language code and the version number. The constructor must run first,
 * because it reads the product and build names from two singletons and fills the map that both
 * enum lookups read. Get and the enum overload of GetSupportArticleURL differ only in which
 * template they fill, so the path lands in either a link or an article query parameter. The string
 * overload skips the map and only lowercases the given path.
 */
using System;
using System.Collections.Generic;
using WelmeVio.BA.Help.Keys;
using WelmeVio.Custom;
using WelmeVio.Software;

namespace WelmeVio.BA.Help {
    /// <summary>
    /// Contains a Dictionary of Contexts names mapped to Web URLs or Help file topics
    /// </summary>
    public class HelpDictionary {

        /// <summary>
        /// Top-level help keys. Their underlying values (home = 0, overview = 1) repeat in other
        /// Main enums, but they never collide in the map, because a boxed enum compares equal only
        /// to a value of the same enum type.
        /// </summary>
        public enum Main {
            home, overview
        };

        /// <summary>
        /// Format template whose placeholders are, in order: source, build, language, version and
        /// the mapped path, which goes into the link parameter.
        /// </summary>
        private const string SUPPORT_URL = "https://www.vendor.example/support/redirector.php?source={0}&build={1}&lang={2}&version={3}&link={4}";
        /// <summary>
        /// Same as SUPPORT_URL except that the fifth placeholder fills an article parameter instead
        /// of link.
        /// </summary>
        private const string SUPPORT_ARTICLE_URL = "https://www.vendor.example/support/redirector.php?source={0}&build={1}&lang={2}&version={3}&article={4}";
        /// <summary>
        /// Keyed by Enum so that members of different enum types can share one map.
        /// Keys.HyperV.Main.overview and Keys.Manage.Main.overview stay separate entries even
        /// though both have the value 5 or 1 within their own enum.
        /// </summary>
        private Dictionary<Enum, string> helpMap;
        /// <summary>
        /// These four values are captured once in the constructor and reused in every URL built
        /// afterwards, so later changes to the singletons are not seen by an existing instance.
        /// </summary>
        private string versionNumber;
        private string languageCode;
        private string source;
        private string build;

        /// <summary>
        /// Being private, it blocks parameterless construction, so every instance goes through the
        /// public constructor that fills helpMap and the URL fields.
        /// </summary>
        private HelpDictionary() { }
        /// <summary>
        /// Does no checking of versionNum or langCode. Whatever is passed, including null, is later
        /// inserted into every URL as it is, and string.Format writes null as an empty string.
        /// </summary>
        public HelpDictionary(string versionNum, string langCode) {
            versionNumber = versionNum;
            languageCode = langCode;
            // Read at construction time, so these singletons must already be set up before the
            // first HelpDictionary is created.
            source = Software.Software.Instance.ProductID;
            build = CustomBuild.Instance.Name;
            // Dictionary.Add throws ArgumentException on a repeated key. Listing the same enum
            // member twice below would therefore make the constructor itself fail.
            helpMap = new Dictionary<Enum, string>();

            //Set up the Keys:
            helpMap.Add( Main.home                                                 , makeSupportUrl( "home.htm"                                 ) );
            // Each value passes through makeSupportUrl, so the stored path is the lowercased form
            // of the literal. Paths already in lowercase, like this one, come out unchanged.
            helpMap.Add( Main.overview                                             , makeSupportUrl( "getting-started/prinerex-overview.htm") );
            helpMap.Add( Keys.Backup.Main.backupTab                                , makeSupportUrl( "prinerex/backup/backup-tab.htm"       ) );
            helpMap.Add( Keys.Backup.Main.backupSchedules                          , makeSupportUrl( "prinerex/backup/backup-schedules.htm" ) );
            helpMap.Add( Keys.Backup.Main.exchangeBackups                          , makeSupportUrl( "prinerex/backup/exchange-backups.htm" ) );
            helpMap.Add( Keys.Backup.Main.hyperVBackups                            , makeSupportUrl( "prinerex/backup/hyper-v-backups.htm"  ) );
            helpMap.Add( Keys.Backup.Main.systemProtection                         , makeSupportUrl( "prinerex/backup/system-protection.htm") );
            // Unlike its neighbours, this value carries no folder or .htm suffix. The same
            // template still wraps it, giving link=learn_new_system_protection.
            helpMap.Add( Keys.Backup.Main.newSystemProtection                      , makeSupportUrl( "learn_new_system_protection"              ) );
            helpMap.Add( Keys.HyperV.Main.configReporter                           , makeSupportUrl( "prinerex/hyper-v/config-reporter.htm" ) );
            helpMap.Add( Keys.HyperV.Main.overview                                 , makeSupportUrl( "prinerex/hyper-v/overview.htm"        ) );
            helpMap.Add( Keys.Manage.Main.backupVerification                       , makeSupportUrl( "prinerex/manage/backup-verification.htm"  ) );
            helpMap.Add( Keys.Manage.Main.filesAndApplications                     , makeSupportUrl( "prinerex/manage/files-and-applications.htm"  ) );
            helpMap.Add( Keys.Manage.Main.imagingOptions                           , makeSupportUrl( "prinerex/manage/imaging-options.htm"  ) );
            helpMap.Add( Keys.Manage.Main.manage                                   , makeSupportUrl( "prinerex/manage/manage.htm"  ) );
            helpMap.Add( Keys.Manage.Main.notifications                            , makeSupportUrl( "prinerex/manage/notifications.htm"  ) );
            helpMap.Add( Keys.Manage.Main.overview                                 , makeSupportUrl( "prinerex/manage/overview.htm"  ) );
            helpMap.Add( Keys.Manage.Main.replicationOptions                       , makeSupportUrl( "prinerex/manage/replication-options.htm"  ) );
            helpMap.Add( Keys.Manage.Main.rsyncOptions                             , makeSupportUrl( "prinerex/manage/rsync-options.htm"  ) );
            helpMap.Add( Keys.Manage.Main.schedule                                 , makeSupportUrl( "prinerex/manage/schedule.htm"  ) );
            helpMap.Add( Keys.Manage.Main.scripts                                  , makeSupportUrl( "prinerex/manage/scripts.htm"  ) );
            helpMap.Add( Keys.Manage.Main.sqlServers                               , makeSupportUrl( "prinerex/manage/sql-servers.htm"  ) );
            helpMap.Add( Keys.Manage.Main.zipOptions                               , makeSupportUrl( "prinerex/manage/zip-options.htm"  ) );
            helpMap.Add( Keys.Manage.Destination.destination                       , makeSupportUrl( "prinerex/manage/destination/destination.htm"                        ) );
            helpMap.Add( Keys.Manage.Destination.localFileArchiving                , makeSupportUrl( "prinerex/manage/destination/local-file-archiving.htm"               ) );
            helpMap.Add( Keys.Manage.Destination.localFileProtection               , makeSupportUrl( "prinerex/manage/destination/local-file-protection.htm"              ) );
            helpMap.Add( Keys.Manage.Destination.localNetwork                      , makeSupportUrl( "prinerex/manage/destination/local-network.htm"                      ) );
            helpMap.Add( Keys.Manage.Destination.localSystemProtection             , makeSupportUrl( "prinerex/manage/destination/local-system-protection.htm"            ) );
            helpMap.Add( Keys.Manage.Destination.removable                         , makeSupportUrl( "prinerex/manage/destination/removable.htm"                          ) );
            helpMap.Add( Keys.Manage.Destination.removableFileArchiving            , makeSupportUrl( "prinerex/manage/destination/removable-file-archiving.htm"           ) );
            helpMap.Add( Keys.Manage.Destination.removableFileProtection           , makeSupportUrl( "prinerex/manage/destination/removable-file-protection.htm"          ) );
            helpMap.Add( Keys.Manage.Destination.remoteHost                        , makeSupportUrl( "prinerex/manage/destination/remote-host.htm"                        ) );
            helpMap.Add( Keys.Manage.Destination.removableSystemProtection         , makeSupportUrl( "prinerex/manage/destination/removable-system-protection.htm"        ) );
            helpMap.Add( Keys.Manage.Destination.sqlDirectory                      , makeSupportUrl( "prinerex/manage/destination/sql-directory.htm"                      ) );
            helpMap.Add( Keys.MultiSiteManager.Main.digitalCertificates            , makeSupportUrl( "multisite-manager/digital-certificates.htm"                             ) );
            helpMap.Add( Keys.MultiSiteManager.Main.setupGuide                     , makeSupportUrl( "multisite-manager/setup-guide.htm"                                      ) );
            helpMap.Add( Keys.MultiSiteManager.Main.sslCertificateRegistrationResource , makeSupportUrl( "multisite-manager/ssl-certificate-registration-resource.htm"      ) );
            helpMap.Add( Keys.MultiSiteManager.Main.overview                       , makeSupportUrl( "multisite-manager/overview.htm"                                         ) );
            helpMap.Add( Keys.Notifications.Main.monitoring                        , makeSupportUrl( "prinerex/notifications/monitoring.htm"                ) );
            helpMap.Add( Keys.Notifications.Main.reporting                         , makeSupportUrl( "prinerex/notifications/reporting.htm"                 ) );
            helpMap.Add( Keys.Recover.Main.fullVmRecovery                          , makeSupportUrl( "prinerex/recover/full-vm-recovery.htm"                ) );
            helpMap.Add( Keys.Recover.Main.recoverAssistBuilder                    , makeSupportUrl( "prinerex/recover/recoverassist-builder.htm"           ) );
            helpMap.Add( Keys.Recover.Main.recoverTab                              , makeSupportUrl( "prinerex/recover/recover-tab.htm"                     ) );
            helpMap.Add( Keys.Recover.Main.systemRecovery                          , makeSupportUrl( "prinerex/recover/system-recovery.htm"                 ) );
            helpMap.Add( Keys.References.Main.backupSchedules                      , makeSupportUrl( "references/backup-schedules.htm"                          ) );
            helpMap.Add( Keys.References.Main.exchangeImpersonation                , makeSupportUrl( "references/exchange-impersonation.htm"                    ) );
            helpMap.Add( Keys.References.Main.rsyncHostSetup                        , makeSupportUrl( "references/rsync-host-setup.htm"                          ) );
            helpMap.Add( Keys.References.Main.setUpCloudDestination                , makeSupportUrl( "references/set-up-cloud-destination.htm"                  ) );
            helpMap.Add( Keys.References.Main.ransomwareProtection                 , makeSupportUrl( "references/ransomware-protection.htm"                     ) );
            helpMap.Add( Keys.References.Main.cloudConnectionString                , makeSupportUrl( "references/cloud-connection-string.htm"                     ) );
            // This Notifications key points into the remote folder rather than notifications. Its
            // position in the list has no effect, since lookups go by key alone.
            helpMap.Add( Keys.Notifications.Main.centralizedMonitoring             , makeSupportUrl( "prinerex/remote/centralized-monitoring-setup.htm"     ) );
            helpMap.Add( Keys.Restore.Main.hyperVServerRestore                     , makeSupportUrl( "prinerex/restore/hyper-v-server-restore.htm"          ) );
            helpMap.Add( Keys.Restore.Main.restoreTab                              , makeSupportUrl( "prinerex/restore/restore-tab.htm"                     ) );
            helpMap.Add( Keys.Restore.Main.sqlPointInTime                          , makeSupportUrl( "prinerex/restore/sql-point-in-time.htm"               ) );
            helpMap.Add( Keys.Settings.Main.prineRexMenu                       , makeSupportUrl( "prinerex/settings/prinerex-menu.htm"              ) );
            helpMap.Add( Keys.Settings.Main.backupUserIdentity                     , makeSupportUrl( "prinerex/settings/backup-user-identity.htm"           ) );
            helpMap.Add( Keys.Settings.Main.emailAddressList                       , makeSupportUrl( "prinerex/settings/email-address-list.htm"             ) );
            helpMap.Add( Keys.Settings.Main.emailServerSettings                    , makeSupportUrl( "prinerex/settings/email-server-settings.htm"          ) );
            helpMap.Add( Keys.Settings.Main.networkPaths                           , makeSupportUrl( "prinerex/settings/network-paths.htm"                  ) );
            helpMap.Add( Keys.Settings.Main.proxySettings                          , makeSupportUrl( "prinerex/settings/proxy-settings.htm"                 ) );
            helpMap.Add( Keys.Settings.Main.windowsSettings                        , makeSupportUrl( "prinerex/settings/windows-settings.htm"               ) );
            helpMap.Add( Keys.Settings.Main.cryptoSafeGuardSettings                , makeSupportUrl( "prinerex/settings/cryptosafeguard-settings.htm"       ) );
            helpMap.Add( Keys.Settings.Main.cloudBackupSettings                    , makeSupportUrl( "prinerex/settings/cloud-settings.htm"                 ) );
        }

        /// <summary>
        /// Only lowercases the input with invariant culture rules, so results do not depend on the
        /// user's locale. A null input throws NullReferenceException, which reaches the constructor
        /// or the caller of the string overload.
        /// </summary>
        private string makeSupportUrl( string input ) {
            return input.ToLowerInvariant();
        }

        /// <summary>
        /// Returns the full link-style URL for a known key, or an empty string for a key that has
        /// no entry. Callers can test for string.Empty instead of catching an exception.
        /// </summary>
        public string Get(Enum key) {

            //See if the key exists.  If so, return the url it maps to.
            string helpKey;
            // TryGetValue avoids the KeyNotFoundException an indexer would throw, but a null key
            // still throws ArgumentNullException.
            if (helpMap.TryGetValue(key, out helpKey)) {
                // Example: Keys.Manage.Main.schedule maps to "prinerex/manage/schedule.htm", so
                // the result ends in "&version=" followed by versionNumber, then
                // "&link=prinerex/manage/schedule.htm". The path is inserted without URL-encoding.
                return string.Format( SUPPORT_URL, source, build, languageCode, versionNumber, helpKey );
            }
            else {
                //We didn't find a mapping for the specified key, so return an empty string
                return string.Empty;
            }
        }
        /// <summary>
        /// Same lookup as Get, but the stored path is placed in the article parameter of
        /// SUPPORT_ARTICLE_URL.
        /// </summary>
        public string GetSupportArticleURL( Enum key ) {
            //See if the key exists.  If so, return the url it maps to.
            string helpKey;
            if ( helpMap.TryGetValue( key, out helpKey ) ) {
                // Example: Keys.References.Main.rsyncHostSetup yields a URL ending in
                // "&article=references/rsync-host-setup.htm".
                return String.Format( SUPPORT_ARTICLE_URL, source, build, languageCode, versionNumber, helpKey );
            }
            else {
                //We didn't find a mapping for the specified key, so return an empty string
                return string.Empty;
            }
        }
        /// <summary>
        /// Builds an article URL from a caller-supplied path without consulting helpMap, so this
        /// overload never returns an empty string for an unknown topic.
        /// </summary>
        public string GetSupportArticleURL( string articleUrl ) {
            // The path is lowercased first, just like the stored entries. For example,
            // "Guides/Setup.htm" becomes "article=guides/setup.htm".
            return String.Format( SUPPORT_ARTICLE_URL, source, build, languageCode, versionNumber, makeSupportUrl( articleUrl ) );
        }
    }
}
