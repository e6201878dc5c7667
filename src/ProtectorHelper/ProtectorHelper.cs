/*
 * Registers path filters, each with a process whitelist, on a singleton protector, and starts or
 * stops that protector around a backup. ProtectPath first rewrites a UNC path that names this
 * machine into the local folder behind the share. It then adds one filter per address of a remote
 * host, or a single filter on the volume-name form of the path when no remote filter was added.
 * The start and stop methods attach a log handler only for the length of the call, do nothing when
 * the protector is already in the wanted state, and turn exceptions into a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Net;
using WelmeVio.Text;
using WelmeVio.Traverser;

namespace ProtectorHelper
{
    public static class ProtectorHelper
    {
        #region Properties

        /// <summary>
        /// Read from the singleton on every access, so it reflects starts and stops made elsewhere.
        /// </summary>
        public static bool Started { get { return ProtectorWrapper.Protector.Instance.Started; } }

        #endregion Properties

        #region private static method

        /// <summary>
        /// Returns the path unchanged unless it is a UNC path whose machine is this host and whose
        /// second segment names a local share; then the \\host\share prefix is replaced by the
        /// share's local folder.
        /// </summary>
        private static string ReparentShareToLocal(string newPath)
        {
            if (newPath.StartsWith(@"\\"))
            {
                // Skipping the two leading backslashes makes segments[0] the machine name and
                // segments[1] the share name, if there is one.
                string[] segments = newPath.Substring(2).Split('\\');
                string machineName = segments.First();
                // The hostname check is a whole-name match, on the full name or its first label (the
                // short name of a domain member), so a machine name that is only part of this host's
                // name does not count as local.
                if (HostInfo.IsLocalHost(machineName) || string.Equals(HostInfo.Hostname, machineName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(HostInfo.Hostname.Split('.').First(), machineName, StringComparison.OrdinalIgnoreCase))
                {
                    // Shares are listed on "." (this machine) and the first whose name matches
                    // wins; with no match the path is returned as given.
                    IEnumerable<NetShare.ShareInfo> shares = NetShare.EnumerateNetShares(".");
                    foreach (NetShare.ShareInfo share in shares)
                    {
                        // The share name must equal the path segment right after the machine name.
                        int matchIndex = (segments.Length > 1 && string.Equals(segments[1], share.ShareName, StringComparison.OrdinalIgnoreCase))
                            ? machineName.Length + 3 : -1;
                        if (matchIndex >= 0)
                        {
                            // matchIndex is where the share name starts (two backslashes, the
                            // machine name, one backslash), and restIndex skips the name and the
                            // backslash after it. For \\HOST\data\docs\a.txt: matchIndex 4+3=7 and
                            // restIndex 7+4+1=12, leaving docs\a.txt, so a share on D:\Data gives
                            // D:\Data\docs\a.txt.
                            int restIndex = (matchIndex + share.ShareName.Length) + 1;
                            // Trimming the folder's trailing backslash avoids a doubled separator;
                            // a bare \\HOST\data (length 11, restIndex 12) yields the folder with
                            // only a trailing backslash.
                            newPath = share.SharePath.TrimEnd('\\') + @"\" +
                                      (restIndex < newPath.Length ? newPath.Substring(restIndex) : string.Empty);
                            break;
                        }
                    }
                }
            }
            return newPath;
        }

        #endregion static private method

        /// <summary>
        /// Exposed method to call PROTECTOR's protect binding method on PROTECTOR WRAPPER
        /// </summary>
        /// <param name="path">The path to protect</param>
        /// <param name="whitelist">The List of processes to whitelist on path</param>
        public static bool ProtectPath(string path, List<string> whitelist)
        {
            bool result = false;
            string newPath = path;
            // Reparenting comes first so a share on this host goes through the local-path branch
            // below rather than through network addresses.
            newPath = ReparentShareToLocal(newPath);

            #region check unc/remotes

            if (newPath.StartsWith(@"\\"))
            {
                string machineName = newPath.Substring(2).Split('\\').First();

                // remotePath keeps its leading backslash, e.g. \share\dir from \\HOST\share\dir,
                // so it can be appended directly to \\address.
                string remotePath = StringHelper.IsNullOrEmpty(machineName) ? string.Empty : newPath.Substring(machineName.Length + 2);
                // One filter is added for each address HostInfo returns for the machine; result
                // becomes true once any AddFilter succeeds, and later failures don't reset it.
                foreach (string address in HostInfo.GetAddresses(machineName))
                {
                    string protectedPath = @"\\" + address + remotePath;
                    ProtectorWrapper.ProtectorFilter bindRet = new ProtectorWrapper.ProtectorFilter
                    {
                        Flags = 0,
                        Path = protectedPath,
                        Whitelist = whitelist
                    };
                    if (ProtectorWrapper.Protector.Instance.AddFilter(bindRet))
                    {
                        result = true;
                    }
                }
            }

            #endregion check unc/remotes

            // Runs for local paths, and also for a UNC path when no address filter was added.
            if (!result)
            {
                Path parsedPath = Path.FromString(newPath);
                // The volume root is swapped for the volume name when one is found; otherwise the
                // path is filtered as written.
                string volumeName = Volume.GetVolumeName(parsedPath.VolumeRoot.NormalPath);
                if (!String.IsNullOrEmpty(volumeName))
                {
                    newPath = parsedPath.Reparent(parsedPath.VolumeRoot, Path.FromString(volumeName)).NormalPath;
                }
                result = ProtectorWrapper.Protector.Instance.AddFilter(new ProtectorWrapper.ProtectorFilter { Flags = 0, Path = newPath, Whitelist = whitelist });
            }

            return result;
        }

        /// <summary>
        /// Starts the protector during a backup
        /// </summary>

        /// <returns>true on success</returns>
        public static bool StartBackupProtector()
        {
            ProtectorWrapper.Protector protector = ProtectorWrapper.Protector.Instance;

            // Forwards the protector's messages to the alternate event log, prefixed with this
            // method's name; the level argument is not used.
            ProtectorWrapper.Protector.LogEvent logHander = new ProtectorWrapper.Protector.LogEvent((logLevel, msg) =>
            {
                EventLog.AlternateLog("CryptoSafeGuard", string.Format("StartBackupProtector - {0}", msg));
            });

            // The handler is removed in finally on every exit, including the early return and the
            // exception, so handlers don't pile up on the singleton across calls.
            protector.Log += logHander;
            try
            {
                // A call while already running counts as success and does not call Start.
                if (Started)
                {
                    EventLog.AlternateLog("CryptoSafeGuard", "StartBackupProtector - Already started");
                    return true;
                }
                return protector.Start();
            }
            catch (Exception e)
            {
                EventLog.AlternateLog("CryptoSafeGuard", string.Format("StartBackupProtector - Exception occurred while starting - {0}", e));
                return false;
            }
            finally
            {
                protector.Log -= logHander;
            }
        }

        /// <summary>
        /// Stops the protector after a backup
        /// </summary>

        /// <returns>true on success</returns>
        public static bool StopBackupProtector()
        {
            ProtectorWrapper.Protector protector = ProtectorWrapper.Protector.Instance;

            ProtectorWrapper.Protector.LogEvent logHander = new ProtectorWrapper.Protector.LogEvent((logLevel, msg) =>
            {
                EventLog.AlternateLog("CryptoSafeGuard", string.Format("StopBackupProtector - {0}", msg));
            });

            protector.Log += logHander;
            try
            {
                // When already stopped, returns true without calling Stop.
                if (!Started)
                {
                    EventLog.AlternateLog("CryptoSafeGuard", "StopBackupProtector - Already stopped");
                    return true;
                }
                return protector.Stop();
            }
            catch (Exception e)
            {
                // An exception from Stop is logged with its details and reported as false instead
                // of reaching the caller.
                EventLog.AlternateLog("CryptoSafeGuard", string.Format("StopBackupProtector - Exception occurred while stopping - {0}", e));
                return false;
            }
            finally
            {
                protector.Log -= logHander;
            }
        }
    }
}
