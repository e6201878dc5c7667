/*
 * Looks up Volume Shadow Copy snapshot properties, either for a wbadmin backup version or as the
 * newest snapshot on the system. DetectFromImageBackupVersion finds the version's snapshot ID
 * through WbadminWrapper and passes it to DetectFromImageBackup, which queries VSS.
 * DetectFromImageBackup and GetMostRecentSnapshot log query errors through EventLog.AlternateLog
 * and return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Replicator;
using WelmeVio.Logging;
using WelmeVio.VSSInterop;
using WelmeVio.Preferences;
using WelmeVio.Data;

namespace WelmeVio.BA.WinImage
{
    public class VssApplicationSupport
    {
        public static IVssSnapshotProperties DetectFromImageBackupVersion(string targetPath, string ourVersionID, string machineName)
        {
            // Trailing backslashes are removed, so E:\ is passed to wbadmin and logged as E:.
            targetPath = targetPath.TrimEnd('\\');

            IVssSnapshotProperties rtrnprops = null;

            WbadminWrapper wrapper = new WbadminWrapper(OperatingSystem.Autodetect, null, string.Empty);
            foreach (BackupVersion rbv in wrapper.GetVersions(targetPath, machineName))
            {
                // Ordinal, case-sensitive comparison; only the first matching version is used
                // because of the break below.
                if (rbv.VersionID == ourVersionID)
                {
                    rtrnprops = DetectFromImageBackup(rbv.SnapshotID);
                    break;
                }
            }
            if (rtrnprops != null)
            {
                string lsMessage = string.Format("Detected VSS snapshot '{0}' in {1} for backup version '{2}'", rtrnprops.SnapshotId, targetPath, ourVersionID);
                Logging.EventLog.AlternateLog("DetectFromImageBackupVersion", lsMessage);
            }
            else
            {
                string lsMessage = string.Format("No matching VSS snapshot found in {0} for backup version '{1}'", targetPath, ourVersionID);
                Logging.EventLog.AlternateLog("DetectFromImageBackupVersion", lsMessage);
            }
            return rtrnprops;
        }

        /// <summary>
        /// Returns null for Guid.Empty without opening a query; otherwise the using block disposes
        /// the query on both the success and the error path.
        /// </summary>
        public static IVssSnapshotProperties DetectFromImageBackup(Guid snapshotID)
        {
            if (snapshotID == Guid.Empty) // e.g. after error detecting the VSS snapshot
            {
                return null;
            }

            using (IVssQuery query = VssFactory.CreateForQuery())
            {
                try
                {
                    return query.GetSnapshotProperties(snapshotID);
                }
                catch (Exception ex)
                {
                    EventLog.AlternateLog("DetectFromImageBackup", string.Format("Error detecting VSS snapshot '{0}' - {1}", snapshotID, ex.Message));
                    return null;
                }
            }
        }

        public static IVssSnapshotProperties GetMostRecentSnapshot()
        {
            List<IVssSnapshotProperties> rtrnprops;
            try
            {
                using (IVssQuery query = VssFactory.CreateForQuery())
                {
                    // ToList enumerates every snapshot while the query is still open, before the
                    // using block disposes it.
                    rtrnprops = query.QuerySnapshots().ToList();
                }
            }
            catch (Exception ex)
            {
                EventLog.AlternateLog("GetMostRecentSnapshot", string.Format("Error detecting VSS snapshot - {0}", ex.Message));
                return null;
            }

            if (rtrnprops.Count == 0)
                return null;

            // Newest CreationTimestamp first; OrderByDescending is stable, so among equal
            // timestamps the one the query listed first is returned.
            rtrnprops = rtrnprops.OrderByDescending(x => x.CreationTimestamp).ToList();
            return rtrnprops[0];
        }

    }
}
