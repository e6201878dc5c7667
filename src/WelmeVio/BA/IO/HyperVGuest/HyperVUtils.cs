/*
 * Decides whether Hyper-V handling applies to a backup job. IsHyperV checks the OS flag first,
 * then a WMI server-feature query. If that query finds nothing or throws, it falls back to whether
 * a VSS Hyper-V writer is present. CheckIfEngineSupportsVSSBackupAndHypeVRoleIsInstalled checks
 * the job, the OS and the engine's VSS writer support in turn. It then accepts either a Hyper-V
 * selection found by IsHyperVSelected or a positive IsHyperV.
 */
using System.Management;

using WelmeVio.Logging;
using WelmeVio.SupportedApplications;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSelections;
using WelmeVio.VSSInterop;
using WelmeVio.Replicator.ClusterSharedVolume;
using WelmeVio.IO;

namespace WelmeVio.BA.IO.HyperVGuest
{
    public class HyperVUtils
    {
        public static bool IsHyperV()
        {
            if (WindowsInfo.Instance.SupportsHyperV == false)
            {
                return false;
            }

            // Any exception from the WMI query is swallowed, so a failed query counts the same as
            // an empty one and the writer check decides.
            try
            {
                if (DetectHyperVRoleUsingWMI())
                {
                    return true;
                }
            }
            catch
            {
                // allow method to fail silently;
            }

            return Replicator.VssFactory.VssApplicationSupport.HasHyperVWriter;
        }

        public static bool IsHyperVSelected(BackupJob job)
        {
            if (job != null)
            {
                // Selections that do not implement IVssSelectionsCollection cannot hold a Hyper-V
                // selection, so a null result of the as-cast means false.
                IVssSelectionsCollection selectionsCollection = job.Selections as IVssSelectionsCollection;
                if (selectionsCollection == null)
                {
                    return false;
                }

                VssSelections vssSelections = selectionsCollection.VssSelections;
                if (vssSelections == null)
                {
                    return false;
                }

                // With no active VSS selections there is nothing for the cluster shared volume
                // check to inspect.
                if (vssSelections.HasActiveSelections == false)
                {
                    return false;
                }
                
                return  ClusterSharedVolumeCollection.IsHyperVSelected((IVssBackupSelections)vssSelections);
            }

            return false;
        }

        public static bool CheckIfEngineSupportsVSSBackupAndHypeVRoleIsInstalled(BackupJob job)
        {
            if(job == null)
            {
                return false;
            }
            
            if (WindowsInfo.Instance.SupportsHyperV == false)
            {
                return false;
            }

            EngineCapabilities caps = job.BackupEngine.EngineCapabilities;
            // The engine must support at least one of the two VSS writer selection types; lacking
            // both, the answer is false whatever is installed.
            if ((caps.SupportsSelection(SelectionTypeEnum.VSS_Writers_Complete) == false) && (caps.SupportsSelection(SelectionTypeEnum.VSS_Writers_Granular) == false))
            {
                return false;
            }

            // An existing Hyper-V selection is accepted before role detection, which may run a WMI
            // query.
            if (IsHyperVSelected(job))
            {
                return true;
            }
            
            return HyperVUtils.IsHyperV();
        }



        private static bool DetectHyperVRoleUsingWMI()
        {
            // Build the query
            string wmiQuery = "select * FROM " + WMIHelper.WMIClass_Win32_ServerFeature + " where ID=20";

            // run the query
            var result = WMIHelper.QueryWMI(wmiQuery);
            // Any returned row counts; the rows themselves are not inspected.
            if (result.Count > 0)
            {
                // Hyper-V role is installed
                return true;
            }

            return false;
        }
    }
}
