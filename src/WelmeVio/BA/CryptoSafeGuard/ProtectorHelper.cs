/*
 * Serializes all work on one protector instance, chosen by product edition: status queries,
 * adding, updating and deleting filters, start and stop, and two one-time maintenance steps. Each
 * such operation takes one shared lock and, while it runs, subscribes a delegate that forwards the
 * protector's log messages to the alternate log, tagged with the calling member's name. Paths
 * become filters in three steps: shares on this host are mapped back to their local folders,
 * remaining network paths expand to one path per resolved address, and local paths are rewritten
 * onto their volume name. Starting the protector first runs de-duplication and the whitelist
 * upgrade, each gated by a saved setting that is cleared only on success.
 */
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Net;
using WelmeVio.Preferences;
using WelmeVio.Software;
using WelmeVio.Text;
using WelmeVio.Traverser;
using ProtectorWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static WelmeVio.Net.NetShare;

namespace WelmeVio.BA.CryptoSafeGuard
{

    public static class ProtectorHelper
    {
        /// <summary>
        /// Guards every protector access in this class, for both instances GetInstance can return;
        /// the methods ending in Helper are only called while it is held.
        /// </summary>
        private static readonly object _protectLock = new object();
        public static Boolean Installed
        {
            get { 
                return IsInstalled(GetInstance());
            }
        }

        private static Boolean IsInstalled(ProtectorWrapper.Protector protector)
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            lock (_protectLock)
            {
                // The delegate is attached only while the lock is held, so two calls never forward
                // messages under each other's member name.
                Protector.LogEvent logger = ProtectorLogAdd(protector);

                try
                {
                    return protector.Installed;
                }
                catch (Exception e)
                {
                    // A failing query is logged and reported as not installed rather than thrown.
                    WelmeVio.Logging.EventLog.AlternateLog(nameof(CryptoSafeGuard), String.Format("IsInstalled() - {0}", e));
                    return false;
                }
                finally
                {
                    ProtectorLogRemove(protector, logger);
                }
            }
        }

        public static Boolean Started
        {
            get { 
                // Queries the live protector on each read; nothing is cached.
                return IsStarted(GetInstance());
            }
        }

        internal static Boolean IsStarted(ProtectorWrapper.Protector protector)
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            lock (_protectLock)
            {
                Protector.LogEvent logger = ProtectorLogAdd(protector);

                try
                {
                    return protector.Started;
                }
                catch (Exception e)
                {
                    WelmeVio.Logging.EventLog.AlternateLog(nameof(CryptoSafeGuard), String.Format("IsStarted() - {0}", e));
                    return false;
                }
                finally
                {
                    ProtectorLogRemove(protector, logger);
                }
            }
        }

        /// <summary>
        /// Maps a UNC path to a share on this machine onto the share's local folder, so the filter
        /// covers the real location. Example: share Backups at D:\Data and path \\host\Backups\Set1
        /// give a cut at 4 + 3 + 7 + 1 = 15, which leaves Set1, so the result is D:\Data\Set1. For
        /// \\host\Backups, of length 13, Math.Min keeps the cut at 13 and the result is D:\Data\.
        /// Remote servers and unmatched share names leave the path unchanged.
        /// </summary>
        private static String ReparentShareToLocal(String newPath)
        {
            if (PathHandler.IsNetworkPath(newPath))
            {
                var segments = newPath.Substring(2).Split(new[] { '\\' });
                var server = segments.First();
                // The whole hostname or its first label (the short name of a domain member) counts
                // as local; a name that is only part of the hostname does not.
                if (HostInfo.IsLocalHost(server) || String.Equals(HostInfo.Hostname, server, StringComparison.OrdinalIgnoreCase)
                    || String.Equals(HostInfo.Hostname.Split('.').First(), server, StringComparison.OrdinalIgnoreCase))
                {
                    // Shares of the local machine ('.'), matched by name without regard to case.
                    List<ShareInfo> shares = EnumerateNetShares(".");
                    foreach (var share in shares)
                    {
                        // Takes the share whose name is the segment after the server name, which
                        // starts after the two leading backslashes, the server name and a backslash
                        // (server.Length + 3); the + 1 skips the backslash after the share name, if
                        // there is one.
                        if (segments.Length > 1 && String.Equals(segments[1], share.ShareName, StringComparison.OrdinalIgnoreCase))
                        {
                            var localShare = share.SharePath.TrimEnd(new[] { '\\' }) + "\\";
                            newPath = localShare + newPath.Substring(Math.Min(newPath.Length, server.Length + 3 + share.ShareName.Length + 1));
                            break;
                        }
                    }
                }
            }
            return newPath;
        }
        /// <summary>
        /// One filter per form that EnumeratePaths yields, each with no flags and the given
        /// whitelist.
        /// </summary>
        private static List<ProtectorFilter> GetFilters(String path, List<String> whitelist)
        {
            var enumerablePaths = EnumeratePaths(path);

            List<ProtectorWrapper.ProtectorFilter> filters = new List<ProtectorWrapper.ProtectorFilter>();

            foreach (var enumeratedPath in enumerablePaths)
            {
                ProtectorFilter f = new ProtectorFilter()
                {
                    Flags = FilterFlags.NONE,
                    Path = enumeratedPath,
                    Whitelist = whitelist
                };
                filters.Add(f);
            }
            return filters;
        }

        private static List<ProtectorFilter> GetFilters(IEnumerable<String> paths, List<String> whitelist)
        {

            List<ProtectorFilter> filters = new List<ProtectorWrapper.ProtectorFilter>();

            foreach (var p in paths)
            {
               filters.AddRange(GetFilters(p,whitelist));

            }
            return filters;
        }

        /// <summary>
        /// Returns a flag per candidate, index-aligned with filters, set when any installed filter
        /// matches its path by ProtectorFilter.PathsMatch. Example: candidates [A, B] and installed
        /// [B'] matching B give [false, true]. Throws on an empty candidate list or a null
        /// installed list, so callers check for empty first.
        /// </summary>
        private static Boolean[] GetExistingFilters(IList<ProtectorFilter> filters, IReadOnlyList<ProtectorFilter> instanceFilters)
        {
            if ((filters.Count == 0) || (instanceFilters == null))
            {
                throw new InvalidOperationException($"{nameof(GetExistingFilters)} - invalid args");
            }

            Boolean[] exists = new Boolean[filters.Count];

            foreach (ProtectorFilter filter in instanceFilters)
            {
                for (Int32 filterIndex = 0; filterIndex < filters.Count; ++filterIndex)
                {
                    if (!exists[filterIndex] && ProtectorFilter.PathsMatch(filter, filters[filterIndex]))
                    {
                        exists[filterIndex] = true;
                    }
                }
            }

            return exists;
        }
        /// <summary>
        /// Yields the forms under which a path is filtered. Being an iterator, its lookups run only
        /// when GetFilters enumerates it, which is inside the lock. A network path still remote
        /// after reparenting yields one path per address resolved for its server, or, when none
        /// resolves, the UNC path itself. A local path that is not a volume GUID path is rewritten
        /// onto its volume name when one is found; other paths are yielded unchanged.
        /// </summary>
        private static IEnumerable<string> EnumeratePaths(String path)
        {
            string newPath = ReparentShareToLocal(path);

            if (PathHandler.IsNetworkPath(newPath))
            {
                var server = newPath.Substring(2).Split(new[] { '\\' }).First();
                // remotePath keeps its leading backslash: for \\srv\share\dir the server is srv
                // and remotePath is \share\dir, so each address gives \\address\share\dir.
                var remotePath = StringHelper.IsNullOrEmpty(server) ? String.Empty : newPath.Substring(server.Length + 2);

                var yieldedAddress = false;

                foreach (var address in HostInfo.GetAddresses(server))
                {
                    var fullPath = @"\\" + address + remotePath;
                    yieldedAddress = true;
                    yield return fullPath;
                }

                if (yieldedAddress) yield break;
            }
            else if (!PathHandler.IsVolumeGuidPath(newPath))
            {
                var fullPath = WelmeVio.Traverser.Path.FromString(newPath);
                var volumeName = WelmeVio.IO.Volume.GetVolumeName(fullPath.VolumeRoot.NormalPath);
                if (!String.IsNullOrEmpty(volumeName))
                {
                    // Replaces the volume root prefix with the volume name from GetVolumeName and
                    // keeps the rest of the path.
                    newPath = fullPath.Reparent(fullPath.VolumeRoot, WelmeVio.Traverser.Path.FromString(volumeName)).NormalPath;
                    yield return newPath;
                    yield break;
                }
            }
            yield return newPath;
        }


        public static void UpdateConfigurationFileProtectionNoWait(Boolean protect)
        {
            // Making this async because if we want to wait for it to finish
            // we need to make all the calling methods async. The exception
            // we get is if the value is in use on the backup protector. Hopefully
            // it will be ok later when we start the backup protector service
            // again.
            Task.Run(() =>
            {
                if (protect)
                {
                    ProtectConfigurationFiles();
                }
                else
                {
                    UnprotectConfigurationFiles();
                }
            });
        }

        private static void ProtectConfigurationFiles()
        {
            try
            {
                ProtectPaths(GetConfigurationFilePathsForProtection(), ProtectorAllowedApps.ConfigurationFiles);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex, $"{nameof(ProtectConfigurationFiles)} failed");
            }
        }

        private static void UnprotectConfigurationFiles()
        {
            try
            {
                UnprotectPaths(GetConfigurationFilePathsForProtection(), ProtectorAllowedApps.ConfigurationFiles);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex, $"{nameof(UnprotectConfigurationFiles)} failed");
            }
        }

        private static IEnumerable<string> GetConfigurationFilePathsForProtection()
        {
            var preferences = BasicPreferences.GetInstance();

            // Each of these 11 folders adds both itself and a folder\* wildcard, so 22 paths are
            // protected: the folder entry and its contents.
            var configurationFilePaths = new[] {
                preferences.CataloguesPath, preferences.ConfigurationPath, preferences.CryptoSafeGuardResultsPath,
                preferences.ForensicsPath, preferences.HistoryPath, preferences.JobsPath, preferences.LogsPath,
                preferences.ReportsPath, preferences.SummariesPath, preferences.VMRRPath, preferences.WebServicesPath
            };

            var paths = new List<string>();

            foreach (var path in configurationFilePaths)
            {
                paths.Add(path);
                paths.Add(System.IO.Path.Combine(path, "*"));
            }

            return paths;
        }

        private static Protector GetInstance()
        {
            // The classic instance is used unless the software reports IsKamino, in which case
            // InstanceER is used.
            return GetInstance(!Software.Software.Instance.IsKamino);
        }

        internal static Protector GetInstance(Boolean isClassic)
        {
            if (isClassic)
            {
                return Protector.Instance;
            }
            else
            {
                return Protector.InstanceER;
            }
        }

        /// <summary>
        /// CallerMemberName fills methodName with the calling member, e.g. ProtectPaths, so
        /// forwarded messages show which operation produced them. The returned delegate must be
        /// passed to ProtectorLogRemove, or it stays subscribed.
        /// </summary>
        private static Protector.LogEvent ProtectorLogAdd(ProtectorWrapper.Protector protector, [CallerMemberName] string methodName = "<unknown>")
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            var logDelegate = new Protector.LogEvent(
                (ProtectorWrapper.LogLevel logLevel, String msg) =>
                    WelmeVio.Logging.EventLog.AlternateLog(nameof(CryptoSafeGuard), $"{methodName} - {msg}")
                );

            protector.Log += logDelegate;

            return logDelegate;
        }

        private static void ProtectorLogRemove(ProtectorWrapper.Protector protector, Protector.LogEvent logDelegate)
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            // A null delegate is ignored, so the removal in a finally block does not throw for
            // that reason.
            if (logDelegate == null)
            {
                return;
            }

            protector.Log -= logDelegate;
        }
        
        public static ProtectPathResult ProtectPaths(IEnumerable<String> paths, List<String> whitelist)
        {
            return ProtectPaths(GetInstance(), paths, whitelist);
        }

        /// <summary>
        /// Adds or updates filters for every expanded path and reports which filters were new and
        /// which already existed. The existence check comes before AddOrUpdateFilters because the
        /// split must reflect the state before the update. Returns an empty result when no filters
        /// are produced or the protector reports failure, so a caller such as
        /// ProtectedDestinationAccessor then has nothing to revert.
        /// </summary>
        internal static ProtectPathResult ProtectPaths(ProtectorWrapper.Protector protector, IEnumerable<String> paths, List<String> whitelist)
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            var protectPathsResult = new ProtectPathResult();

            lock (_protectLock)
            {
                Protector.LogEvent loggingDelegate = ProtectorLogAdd(protector);

                try
                {
                    // Share, address and volume lookups run here, while the lock is held.
                    var filters = GetFilters(paths, whitelist);

                    if (filters.Count == 0)
                    {
                        // Nothing to classify, and GetExistingFilters would throw on an empty
                        // list.
                        return protectPathsResult;
                    }

                    // excluding filters, filters already exist work as they did so we don't need to track them in that way
                    Boolean[] existingFilters = GetExistingFilters(filters, protector.Filters);

                    if (!protector.AddOrUpdateFilters(filters))
                    {
                        EventLog.LogError(ErrorLevel.Error, "CryptoSafeGuard Protector", "",
                            $"Failed to add some protector filters ({String.Join(";", paths)} - {String.Join(";", whitelist)}). Check the log.");
                        // The result stays empty on failure, even though the message reports that
                        // only some filters failed.
                        return protectPathsResult;
                    }

                    // protector.AddOrUpdateFilters will update the Index, use this to populate our list of new and updated filters
                    for (int i = 0; i < filters.Count; i++)
                    {
                        // The flag from before the update decides the bucket: true goes to
                        // UpdatedFilters, false to AddedFilters.
                        if (existingFilters[i])
                        {
                            protectPathsResult.UpdatedFilters.Add(filters[i]);
                        }
                        else
                        {
                            protectPathsResult.AddedFilters.Add(filters[i]);
                        }
                    }

                    return protectPathsResult;
                }
                finally
                {
                    ProtectorLogRemove(protector, loggingDelegate);
                }
            }
        }

        public static void UnprotectPaths(IEnumerable<String> paths, List<String> whitelist)
        {
            UnprotectPaths(GetInstance(), paths, whitelist);
        }

        /// <summary>
        /// Deletes only candidates whose paths match a filter already installed; candidates without
        /// a match are skipped, and the protector is not called when none match. Failure is logged,
        /// not thrown.
        /// </summary>
        internal static void UnprotectPaths(ProtectorWrapper.Protector protector, IEnumerable<String> paths, List<String> whitelist)
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            lock (_protectLock)
            {
                Protector.LogEvent loggingDelegate = ProtectorLogAdd(protector);

                try
                {
                    var filters = GetFilters(paths, whitelist);

                    // Avoids the exception GetExistingFilters throws on an empty list.
                    if (filters.Count == 0)
                    {
                        return;
                    }

                    // we only delete filters we identified as being added by us
                    Boolean[] existingFilters = GetExistingFilters(filters, protector.Filters);
                    List<ProtectorFilter> deleteFilters = new List<ProtectorFilter>();

                    for (int i = 0; i < filters.Count; i++)
                    {
                        if (existingFilters[i])
                        {
                            deleteFilters.Add(filters[i]);
                        }
                    }

                    if (deleteFilters.Count == 0)
                    {
                        return;
                    }

                    if (!protector.DeleteFilters(deleteFilters))
                    {
                        EventLog.LogError(ErrorLevel.Error, "CryptoSafeGuard Protector", "",
                            $"Failed to delete some protector filters while unprotect ({String.Join(";", paths)}:{String.Join(";", whitelist)}). Check the log.");
                    }
                }
                finally
                {
                    ProtectorLogRemove(protector, loggingDelegate);
                }
            }
        }

        public static void DeleteFilters(IReadOnlyList<ProtectorFilter> filters)
        {
            DeleteFilters(GetInstance(), filters);
        }

        /// <summary>
        /// An empty list returns without calling the protector; a failed delete is logged, not
        /// thrown.
        /// </summary>
        internal static void DeleteFilters(ProtectorWrapper.Protector protector, IReadOnlyList<ProtectorFilter> filters)
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            lock (_protectLock)
            {
                Protector.LogEvent loggingDelegate = ProtectorLogAdd(protector);

                try
                {
                    if (filters.Count == 0)
                    {
                        return;
                    }

                    if (!protector.DeleteFilters(filters))
                    {
                        EventLog.LogError(ErrorLevel.Error, "CryptoSafeGuard Protector", "",
                            "Failed to delete some protector filters. Check the log.");
                    }

                }
                finally
                {
                    ProtectorLogRemove(protector, loggingDelegate);
                }
            }
        }

        public static Boolean StartBackupProtector()
        {
           return StartBackupProtector(GetInstance());
        }

        /// <summary>
        /// The two maintenance steps run before the started check, so they run on every call, even
        /// when the protector is already running. Both catch and log their own errors, so a
        /// maintenance failure does not block the start. The method returns the protector's own
        /// Start result, and false on any exception.
        /// </summary>
        internal static Boolean StartBackupProtector(ProtectorWrapper.Protector protector)
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            lock (_protectLock)
            {
                Protector.LogEvent loggingDelegate = ProtectorLogAdd(protector);

                try
                {
                    RemoveDuplicateFiltersHelper(protector);
                    UpgradeProtectorWhitelistsHelper(protector);
                    if (protector.Started)
                    {
                        WelmeVio.Logging.EventLog.AlternateLog(nameof(CryptoSafeGuard), $"{nameof(StartBackupProtector)} - Already started");
                        return true;
                    }

                    WelmeVio.Logging.EventLog.AlternateLog(nameof(CryptoSafeGuard), "Starting Backup Protector");
                    return protector.Start();
                }
                catch (Exception e)
                {
                    WelmeVio.Logging.EventLog.AlternateLog(nameof(CryptoSafeGuard), $"{nameof(StartBackupProtector)} - Exception occurred while starting - {e}");
                    return false;
                }
                finally
                {
                    ProtectorLogRemove(protector, loggingDelegate);
                }
            }
        }

        public static void StartBackupProtectorNoWait()
        {
            // Runs in the background; the start result is discarded.
            Task.Run(() => { StartBackupProtector(); });
        }

        public static Boolean StopBackupProtector()
        {
            return StopBackupProtector(GetInstance());
        }
        /// <summary>
        /// Stopping a protector that is already stopped counts as success; any exception gives
        /// false.
        /// </summary>
        internal static Boolean StopBackupProtector(ProtectorWrapper.Protector protector)
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            lock (_protectLock)
            {
                Protector.LogEvent loggingDelegate = ProtectorLogAdd(protector);

                try
                {
                    if (!protector.Started)
                    {
                        WelmeVio.Logging.EventLog.AlternateLog(nameof(CryptoSafeGuard), $"{nameof(StopBackupProtector)} - Already stopped");
                        return true;
                    }

                    WelmeVio.Logging.EventLog.AlternateLog(nameof(CryptoSafeGuard), "Stopping Backup Protector");
                    return protector.Stop();
                }
                catch (Exception e)
                {
                    WelmeVio.Logging.EventLog.AlternateLog(nameof(CryptoSafeGuard), $"{nameof(StopBackupProtector)} - Exception occurred while stopping - {e}");
                    return false;
                }
                finally
                {
                    ProtectorLogRemove(protector, loggingDelegate);
                }
            }
        }

        public static void StopBackupProtectorNoWait()
        {
            // Runs in the background; the stop result is discarded.
            Task.Run(() => { StopBackupProtector(); });
        }

        /// <summary>
        /// Locked entry point that runs only the de-duplication step, with logging attached.
        /// </summary>
        internal static void RemoveDuplicateFilters(ProtectorWrapper.Protector protector)
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            lock (_protectLock)
            {
                Protector.LogEvent loggingDelegate = ProtectorLogAdd(protector);
                try
                {
                    RemoveDuplicateFiltersHelper(protector);
                }
                finally
                {
                    ProtectorLogRemove(protector, loggingDelegate);
                }
            }
        }

        /// <summary>
        /// Runs only while the DeDuplicatingRequired setting is set. It removes each installed
        /// filter whose path matches an earlier one and keeps the first of each group. The flag is
        /// cleared and saved only when deletion succeeded, so a failure is retried on the next
        /// start. With fewer than two filters the flag is cleared without changes.
        /// </summary>
        private static void RemoveDuplicateFiltersHelper(ProtectorWrapper.Protector protector)
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            try
            {
                var preferences = CryptoSafeGuardSettings.GetInstance();

                if (!preferences.DeDuplicatingRequired)
                {
                    // we have already done this
                    return;
                }

                var removalOk = true;
                var filters = protector.Filters;

                if (filters.Count >= 2)
                {
                    // Example: installed [A, B, A', B'] with A' matching A and B' matching B. Pass
                    // 0 marks index 2, pass 1 marks index 3, passes 2 and 3 are skipped, and
                    // filtersToRemove becomes [A', B'].
                    Boolean[] exists = new Boolean[filters.Count];
                    List<ProtectorFilter> filtersToRemove = new List<ProtectorFilter>();

                    // this is O(N^2) which is a bit stink but will probably never need to optimized
                    for (Int32 filterIndex1 = 0; filterIndex1 < filters.Count; ++filterIndex1)
                    {
                        if (exists[filterIndex1])
                        {
                            // filter already identified as a duplicate
                            continue;
                        }

                        for (Int32 filterIndex2 = filterIndex1 + 1; filterIndex2 < filters.Count; ++filterIndex2)
                        {
                            if (!exists[filterIndex2] && ProtectorFilter.PathsMatch(filters[filterIndex1], filters[filterIndex2]))
                            {
                                filtersToRemove.Add(filters[filterIndex2]);
                                exists[filterIndex2] = true; 
                            }
                        }

                        exists[filterIndex1] = true;
                    }

                    if (filtersToRemove.Count != 0)
                    {
                        if (!protector.DeleteFilters(filtersToRemove))
                        {
                            removalOk = false;
                            EventLog.LogError(ErrorLevel.Error, "CryptoSafeGuard Protector", "", "Failed to delete some protector filters while removing duplicates. Check the log.");
                        }
                    }
                }

                if (removalOk)
                {
                    preferences.DeDuplicatingRequired = false;
                    preferences.Save();
                }
            }
            catch(Exception e)
            {
                EventLog.LogError(WelmeVio.Logging.ErrorLevel.Error, "CryptoSafeGuard", "", "Failed to remove duplicate filter(s)", e);
            }
        }

        /// <summary>
        /// Locked entry point that runs only the whitelist upgrade, with logging attached.
        /// </summary>
        internal static void UpgradeProtectorWhitelists(ProtectorWrapper.Protector protector)
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            lock (_protectLock)
            {
                Protector.LogEvent loggingDelegate = ProtectorLogAdd(protector);
                try
                {
                    UpgradeProtectorWhitelistsHelper(protector);
                }
                finally
                {
                    ProtectorLogRemove(protector, loggingDelegate);
                }
            }
        }

        /// <summary>
        /// Merges into every installed filter's whitelist the apps GetWhitelistUpgrades lists for
        /// versions above the saved one, up to the target. Example: saved version 0 covers versions
        /// 1 and 2 and adds vm-instant-boot.exe and ZipRestoreFileNameMapper.exe. A negative saved
        /// version makes GetWhitelistUpgrades throw; the catch logs it and the version is not
        /// saved. The initial -1 shows in the log only when reading the settings fails.
        /// </summary>
        private static void UpgradeProtectorWhitelistsHelper(ProtectorWrapper.Protector protector)
        {
            if (protector == null)
            {
                throw new ArgumentNullException(nameof(protector));
            }

            int whitelistConfigVersion = -1;
            // Versions 3 and 4 in ProtectorAllowedApps lie above this target, so their apps are
            // not merged here.
            int targetWhitelistConfigVersion = 2;

            try
            {
                var preferences = CryptoSafeGuardSettings.GetInstance();
                whitelistConfigVersion = preferences.ProtectorWhitelistVersion;

                if (whitelistConfigVersion >= targetWhitelistConfigVersion)
                {
                    // nothing to do
                    return;
                }

                WelmeVio.Logging.EventLog.LogDebug(nameof(ProtectorHelper), String.Empty, $"Upgrading protector whitelist from version {whitelistConfigVersion} to {targetWhitelistConfigVersion}");

                var updateOk = true;
                var additionalWhitelist = ProtectorAllowedApps.GetWhitelistUpgrades(whitelistConfigVersion, targetWhitelistConfigVersion);

                // With no upgrade apps or no installed filters nothing is changed, yet updateOk
                // stays true and the version is still saved as upgraded.
                if (additionalWhitelist.Count != 0)
                {
                    var filters = protector.Filters;

                    if (filters.Count != 0)
                    {
                        List<ProtectorFilter> upgradesFilters = new List<ProtectorFilter>();

                        // update existing filters
                        foreach (var filter in filters)
                        {
                            // Union keeps existing names and appends only missing ones with an
                            // exact, case-sensitive match, e.g. [a.exe, vm-instant-boot.exe] gains
                            // only ZipRestoreFileNameMapper.exe.
                            filter.Whitelist = filter.Whitelist.Union(additionalWhitelist).ToList();
                            upgradesFilters.Add(filter);
                        }

                        if (!protector.AddOrUpdateFilters(upgradesFilters))
                        {
                            updateOk = false;
                            EventLog.LogError(ErrorLevel.Error, "CryptoSafeGuard Protector", "", "Failed to update some protector filters. Check the log.");
                        }
                    }
                }

                if (updateOk)
                {
                    // if there is a partial failure we leave it so we retry the next time too - probably indicates file corruption
                    preferences.ProtectorWhitelistVersion = targetWhitelistConfigVersion;
                    preferences.Save();
                }
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Error, nameof(ProtectorHelper), String.Empty, $"Error upgrading protector whitelist version from {whitelistConfigVersion} to {targetWhitelistConfigVersion}", e);
            }
        }
    }
}
