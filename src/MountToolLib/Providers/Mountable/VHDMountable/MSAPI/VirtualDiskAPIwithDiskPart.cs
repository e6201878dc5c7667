/*
 * Attaches and detaches disks through DiskPart first, falling back to the base class
 * implementation, while creating a differencing disk tries the base class first and DiskPart
 * second. Failures are logged and a final failure is reported as MSAPIException, except that a
 * TimeoutException during attach is rethrown unchanged.
 */
using System;
using WelmeVio.IO;
using WelmeVio.HelperApplications;
using WelmeVio.Logging;

namespace MountToolLib.Providers.Mountable.VHDMountable.MSAPI
{
    public class VirtualDiskAPIwithDiskPart : VirtualDiskAPI
    {
        /// <summary>
        /// DiskPart detaches first and the mount state is re-checked; if the disk is still
        /// attached, the base class gets a try. Any exception along the way, including the
        /// MSAPIException raised when the disk is still attached after both tries, lands in the
        /// outer catch. That catch makes one more base class attempt and throws only if it also
        /// fails, wrapping the first error.
        /// </summary>
        public override void APIUnmountVHD(string vhdToUnmount, bool force)
        {
            try
            {
                DiskPart.DetachVDisk(vhdToUnmount);
                if (APIIsMounted(vhdToUnmount, true))
                {
                    try
                    {
                        EventLog.AlternateLog("Win7APIwithDiskPart", String.Format("Failed to unmount with DiskPart: {0}", vhdToUnmount));
                        // Errors from the fallback are swallowed here; the re-check below decides
                        // whether the unmount failed.
                        base.APIUnmountVHD(vhdToUnmount, force);
                    }
                    catch { }
                }

                if (APIIsMounted(vhdToUnmount, true))
                {
                    EventLog.LogDebug("VirtualDiskAPIwithDiskPart", String.Format("Failed to unmount the VHD: {0}", vhdToUnmount));
                    throw new MSAPIException("Failed to unmount", null);
                }
                else
                    EventLog.LogDebug("VirtualDiskAPIwithDiskPart", String.Format("Unmounted VHD {0}", vhdToUnmount));
            }
            catch (Exception ex)
            {
                EventLog.LogError(WelmeVio.Logging.ErrorLevel.Warning, "VirtualDiskAPIwithDiskPart", "", "Failed to unmount", ex);
                try
                {
                    base.APIUnmountVHD(vhdToUnmount, force);
                }
                catch
                {
                    throw new MSAPIException("Failed to unmount", ex);
                }
            }
        }

        /// <summary>
        /// DiskPart attach runs only when the disk does not already report as mounted. Errors other
        /// than TimeoutException are only logged, so the base class mount still runs and supplies
        /// the returned drive specifier, and its failure is what fails the mount.
        /// </summary>
        public override IDriveSpecifier APIMountVHD(string vhdToMount, bool readOnlyIGNORED)
        {
            try
            {
                if (!APIIsMounted(vhdToMount, false)) {
                    DiskPart.AttachVDisk(vhdToMount);
                    EventLog.LogDebug("VirtualDiskAPIwithDiskPart", String.Format("Mounted '{0}'", vhdToMount));
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(WelmeVio.Logging.ErrorLevel.Warning, "VirtualDiskAPIwithDiskPart", "", "Failed to mount", ex);
                if (ex is System.TimeoutException)
                    throw;
            }
            return base.APIMountVHD(vhdToMount, readOnlyIGNORED);
        }

        /// <summary>
        /// Errors from the base class attempt are discarded, so only a DiskPart failure reaches the
        /// caller, wrapped in MSAPIException.
        /// </summary>
        public override void APICreateDifferencingVHD(string childVhd, string parentVhd)
        {
            try
            {
                base.APICreateDifferencingVHD(childVhd, parentVhd);
                return;
            }
            catch { }

            try
            {
                EventLog.LogDebug("VirtualDiskAPIwithDiskPart", String.Format("Falling back on DiskPart to create differencing VHD '{0}' based on '{1}'", childVhd, parentVhd));
                DiskPart.CreateDifferencingVDisk(childVhd, parentVhd);
            }
            catch (Exception ex)
            {
                EventLog.LogError(WelmeVio.Logging.ErrorLevel.Warning, "VirtualDiskAPIwithDiskPart", "", String.Format("DiskPart failed to create differencing VHD '{0}' based on '{1}'", childVhd, parentVhd), ex);
                throw new MSAPIException("Failed to create difference", ex);
            }
        }
    }
}
