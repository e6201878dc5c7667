/*
 * Opens and closes Ralledex backup containers. Mount attaches the file system with a password,
 * checks its health and repairs it if needed, connects the named virtual disk image and mounts its
 * Windows volume at a path; it undoes these steps if any of them fails. EnsureVDExists creates,
 * connects and NTFS-formats the image when none exists yet. DetachFileSystem disconnects every
 * connected image of a file system and then detaches it. Each step builds its own RalledexFS
 * command object, and failed results are logged through LogSLResultIFError. The last two methods
 * read Ralledex configuration lists and defaults into enum values.
 */
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Ralledex;
using WelmeVio.Ralledex.Api;
using WelmeVio.Text;
using WelmeVio.WMI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using static WelmeVio.Config.ConfigHelper;
using Diagnostics = System.Diagnostics;
using WelmeVio.HelperApplications;

namespace WelmeVio.RalledexDestination
{
    /// <summary>
    /// Wraps the Ralledex calls used to open a backup container: attach, check and repair, connect
    /// or create the virtual disk, mount, and detach. Failures are logged through this class's own
    /// logger.
    /// </summary>
    public sealed class RalledexDestinationHelper : LoggingBaseEx
    {
        /// <summary>
        /// Shared instance that the static-style entry points and the loader capability use, so
        /// failures from any instance are logged through one logger.
        /// </summary>
        static private RalledexDestinationHelper _defaultInstance = new RalledexDestinationHelper();

        public RalledexDestinationHelper() { }
        public static RalledexDestinationHelper Default { get { return _defaultInstance; } }

        /// <summary>
        /// Thin wrapper that returns only success; fsInfo is whatever the Ralledex call filled in,
        /// even on failure, so callers should read it only when the result is true.
        /// </summary>
        public bool GetFileSystemInfo(IFsId fsId, out RalledexFileSystemInfo fsInfo)
        {
            bool result = false;
            RalledexCommandResult slResult = new RalledexFS().GetFileSystemInfo(fsId, out fsInfo);
            result = slResult.Successfull;

            if (!result)
            {
                LogSLResultIFError(slResult, "Cannot get file system information for '{0}'.", fsId.ToString());
            }

            return result;
        }

        /// <summary>
        /// A file system counts as attached only when the info query succeeds and returns a valid
        /// id. fsId is replaced by the id from that query, so callers get the id Ralledex reports
        /// rather than one built from the path.
        /// </summary>
        public bool IsAttached(string path, out IFsId fsId)
        {
            // A fresh command object per call; no Ralledex state is kept in this class between
            // calls.
            RalledexFS sm = new RalledexFS();
            fsId = new FsId(path);
            RalledexFileSystemInfo fsi;
            bool result = sm.GetFileSystemInfo(fsId, out fsi).Successfull && fsi.FsId.IsValid;
            // Assigned even when the query failed, so on a false result fsId holds whatever the
            // failed query left in fsi.
            fsId = fsi.FsId;

            return result;
        }

        /// <summary>
        /// Goes through Default rather than this instance, which only changes nothing because
        /// IsAttached uses no instance state.
        /// </summary>
        public bool IsAttached(string path)
        {
            IFsId nil;
            return Default.IsAttached(path, out nil);
        }

        public IFsId AttachFileSystem(string path, IFsAttributes fsa)
        {
            RalledexFS sm = new RalledexFS();
            RalledexCommandResult slResult = null;
            IFsId fsId;

            // A file system that is already attached is reused with the id Ralledex reports, and
            // no second Attach is issued.
            if (!IsAttached(path, out fsId))
            {
                slResult = sm.Attach(path, fsa);
                Default.LogSLResultIFError(slResult, "Failed attaching file system '{0}'.", path);
                fsId = slResult.FileSystemId;
                // The attach failure is logged before the exception is thrown, so callers that
                // catch it still leave a trace in the log.
                if (!slResult.Successfull)
                {
                    // The invalid-password case is turned into an ExternalException carrying that
                    // error code; Mount relies on this code to set its invalidPassword flag
                    // instead of treating it as a general failure.
                    if (slResult.Errors.ContainsKey(RalledexErrorCodes.ERROR_INVALID_PASSWORD.ToString()))
                    {
                        throw new ExternalException(slResult.ErrorMessages(), RalledexErrorCodes.ERROR_INVALID_PASSWORD);
                    }
                    else
                    {
                        throw new InvalidOperationException(slResult.ErrorMessages(), slResult.Exception);
                    }

                }
            }

            // Runs on both newly attached and already attached file systems, so an unhealthy
            // container is never handed on; CheckAndRepair detaches it itself when a Ralledex
            // command fails.
            if (!CheckAndRepair(fsId))
            {
                throw new InvalidOperationException(string.Format("File system '{0}' needs repair.", path));
            }

            return fsId;
        }

        /// <summary>
        /// Returns true when health is OK, or after a started check has stopped scanning or
        /// repairing. Returns false for any other unhealthy state. The file system is detached only
        /// when the last Ralledex command failed.
        /// </summary>
        public bool CheckAndRepair(IFsId fsId)
        {
            bool result = true;
            RalledexFS sm = new RalledexFS();
            RalledexCommandResult slResult = null;
            RalledexFileSystemInfo fsInfo;
            // Location may be null for ids not built from a path; the id's string form is then
            // used in log messages.
            string path = fsId.Location ?? fsId.ToString();

            slResult = sm.GetFileSystemInfo(fsId, out fsInfo);
            Default.LogSLResultIFError(slResult, "Failed getting details for file system '{0}'.", path);
            // A failed first query skips this block and falls through to the detach step below; a
            // healthy file system skips it with result still true.
            if (slResult.Successfull && fsInfo.HealthState != HealthState.Healthy)
            {
                if (fsInfo.HealthState == HealthState.NeedsRepair)
                {
                    Default.LogError(ErrorLevel.Critical, "", "File system needs repair", string.Format("File system '{0}' needs repair.", fsId.ToString()));
                    // Starts the integrity check with both flags set to true; its progress is then
                    // followed by polling the health state below.
                    slResult = sm.Check(fsId, true, true);
                    Default.LogSLResultIFError(slResult, "Failed starting health check for file system '{0}'.", path);
                    if (slResult.Successfull)
                    {
                        // Poll interval in milliseconds from configuration, 1000 when not set.
                        int syncOpCheckInterval = GetPropertyAsInt("Ralledex", "OperationProgressCheckInterval", 1000); //default 1s
                        int syncOpSleepInterval = syncOpCheckInterval;
                        bool synchronousOperationInProgress = true;
                        do
                        {
                            // Up to three attempts per poll. Sleeps double after each failure:
                            // with the 1000 ms default, the waits are 1000, 2000 and 4000 ms, so
                            // about 7 s pass before the check is given up as failed.
                            for (int retries = 0; retries < 3; retries++)
                            {
                                slResult = sm.GetFileSystemInfo(fsId, out fsInfo);
                                Default.LogSLResultIFError(slResult, "Failed getting details for file system '{0}'.", path);
                                if (slResult.Successfull)
                                    break;
                                else
                                {
                                    Thread.Sleep(syncOpSleepInterval);
                                    syncOpSleepInterval *= 2;
                                }
                            }
                            // Three failed queries end the wait; slResult stays unsuccessful, so
                            // the block below detaches the file system and returns false.
                            if (!slResult.Successfull)
                                break;

                            // Only CheckingIntegrity and BeingRepaired keep the loop going; any
                            // other state ends the wait and result stays true whatever that state
                            // is.
                            synchronousOperationInProgress = fsInfo.HealthState == HealthState.CheckingIntegrity || fsInfo.HealthState == HealthState.BeingRepaired;
                            if (synchronousOperationInProgress)
                                Default.LogDebug(string.Format("File system check/repair status: \"{0}\" ({1}), Stage {2} of {3}, Progress: {4}{5}",
                                                fsInfo.OperationProgressInfo.OperationDescription,
                                                fsInfo.OperationProgressInfo.OperationId,
                                                fsInfo.OperationProgressInfo.OperationStage,
                                                fsInfo.OperationProgressInfo.TotalOperationStages,
                                                fsInfo.OperationProgressInfo.OperationProgress,
                                                fsInfo.OperationProgressInfo.OperationProgressIsPercentage ? "%" : ""));
                            else
                                Default.LogDebug(string.Format("File system health state is {0}.", fsInfo.HealthState));

                            if (synchronousOperationInProgress)
                            {
                                // The backoff doubling from failed retries is reset, so each
                                // normal poll waits the configured interval again.
                                syncOpSleepInterval = syncOpCheckInterval;
                                Thread.Sleep(syncOpSleepInterval);
                            }
                        }
                        while (synchronousOperationInProgress);
                    }
                }
                else
                {
                    // States other than Healthy and NeedsRepair are refused without detaching,
                    // since the info query itself succeeded.
                    result = false;
                    Default.LogError(ErrorLevel.Error, "", string.Format("File system health state is {0}. The file system cannot be used in this state.", fsInfo.HealthState));
                }
            }

            // slResult holds the last command issued, so this covers a failed first query, a
            // failed check start and a failed poll alike.
            if (!slResult.Successfull)
            {
                result = false;
                slResult = sm.Detach(fsId);
                Default.LogSLResultIFError(slResult, "Failed detaching file system '{0}'.", path);
            }

            return result;
        }

        /// <summary>
        /// Makes sure the default image exists, is connected and has a volume. diskIndex and volume
        /// are filled only on a true result; otherwise they stay -1 and null.
        /// </summary>
        public bool EnsureVDExists(IFsId fsId, IVdAttributes vdAttributes, out int diskIndex, out WmiWin32Volume volume)
        {
            bool result = false;
            diskIndex = -1;
            volume = null;

            base.LogDebug("Checking virtual disk image", string.Format("EnsureVDExists({0}) - start", fsId?.Id));
            // An absent or invalid id returns false at once, before any Ralledex call.
            if (fsId == null || !fsId.IsValid)
            {
                return result;
            }

            RalledexCommandResult slResult = null;
            RalledexFS sm = new RalledexFS();
            IList<IVdImageInfo> imageInfo;
            // Only images named RalledexVirtualDiskImageName are considered; the first match is
            // used.
            slResult = sm.ListVirtualDiskImages(fsId, out imageInfo, img => img.Name == RalledexDestination.RalledexVirtualDiskImageName);
            Default.LogSLResultIFError(slResult, "Cannot get a list of Ralledex virtual disk images.");
            if (slResult.Successfull)
            {
                if (imageInfo.Any())
                {
                    IVdImageInfo imgInfo = imageInfo.First();
                    // An image that is already connected is used as listed; otherwise it is
                    // connected and listed again so that disk number and volume id reflect the
                    // connected state.
                    if (!imgInfo.IsConnected)
                    {
                        slResult = sm.ConnectVirtualDiskImage(fsId, vdAttributes);
                        Default.LogSLResultIFError(slResult, "Cannot connect virtual disk image '{0}' in file system {1}.", RalledexDestination.RalledexVirtualDiskImageName, fsId.Id);
                        if (slResult.Successfull)
                        {
                            slResult = sm.ListVirtualDiskImages(fsId, out imageInfo, img => img.Name == RalledexDestination.RalledexVirtualDiskImageName);
                            if (imageInfo.Any())
                            {
                                imgInfo = imageInfo.First();
                            }
                        }
                    }

                    // After a connect, slResult is the result of the second listing, so a failed
                    // re-list ends here in the error branch.
                    if (slResult.Successfull && imageInfo.Any())
                    {
                        diskIndex = imgInfo.WindowsDiskNumber;
                        volume = new WmiWin32Volume(imgInfo.VolumeId);
                        result = true;
                        //Log warning if the sector size in the configuration does not match the actual image sector size
                        if (imgInfo.SectorSize != vdAttributes.SectorSize)
                        {
                            LogEvent(EventLevel.Warning, "Wrong sector size in virtual disk image",
                                        string.Format("The actual virtual disk sector size {0} does not match the configured size ({1}).",
                                        imgInfo.SectorSize, vdAttributes.SectorSize));
                        }
                    }
                    else
                    {
                        LogError(ErrorLevel.Error, "", "Cannot connect or access virtual disk image",
                            string.Format("Cannot connect or access virtual disk image '{0}' in file system '{1}'.",
                                vdAttributes.Name, fsId));
                    }
                }
                else
                {
                    LogError(ErrorLevel.Critical, "", "Virtual disk image not found",
                                string.Format("Ralledex virtual disk image '{0}' is not found in file system '{1}'.", RalledexDestination.RalledexVirtualDiskImageName, fsId));
                    // No image exists yet: the file system is queried first, and the image is
                    // created only when that query succeeds.
                    RalledexFileSystemInfo fsInfo;

                    slResult = sm.GetFileSystemInfo(fsId, out fsInfo);
                    Default.LogSLResultIFError(slResult, "Cannot get file system details for file system {0}.", fsId.Id);
                    if (slResult.Successfull)
                    {
                        slResult = sm.CreateVirtualDiskImage(fsId, vdAttributes);
                        Default.LogSLResultIFError(slResult, "Cannot create Ralledex virtual disk image '{0}' in file system {1}.", RalledexDestination.RalledexVirtualDiskImageName, fsId.Id);
                        if (slResult.Successfull)
                        {
                            slResult = sm.ConnectVirtualDiskImage(fsId, vdAttributes);
                            Default.LogSLResultIFError(slResult, "Cannot connect virtual disk image '{0}' in file system {1}.", RalledexDestination.RalledexVirtualDiskImageName, fsId.Id);
                        }
                        // Also false when creation failed, since slResult then still holds the
                        // create result.
                        if (slResult.Successfull)
                        {
                            slResult = sm.ListVirtualDiskImages(fsId, out imageInfo, img => img.Name == RalledexDestination.RalledexVirtualDiskImageName);
                            if (slResult.Successfull && imageInfo.Any())
                            {
                                result = true;
                                IVdImageInfo imgInfo = imageInfo.First();
                                try
                                {
                                    WmiWin32Volume vol = new WmiWin32Volume(imgInfo.VolumeId);
                                    // The new volume is formatted NTFS with 512-byte clusters,
                                    // quick format passed as true, and labelled with the default
                                    // volume name.
                                    vol.Format(Win32VolumeFileSystem.NTFS, true, clusterSize: 512u, label: RalledexDestination.DefaultVolumeName);
                                    // Waits a fixed 2 s after formatting before the disk number
                                    // and volume are handed out.
                                    Thread.Sleep(2000); //give it some time - Windows disk partitioning is asynchronous
                                    diskIndex = imgInfo.WindowsDiskNumber;
                                    volume = vol;
                                }
                                catch (Exception ex)
                                {
                                    result = false;
                                    LogError(ErrorLevel.Error, "", "Volume format failed", ex, string.Format("Failed formatting volume '{0}'.", imgInfo.VolumeId));
                                }
                            }
                            // Reached when the listing after connect failed, found no image, or
                            // the format threw; the new image is then deleted so the next call
                            // starts over by creating it.
                            if (!result)
                            {
                                diskIndex = -1;
                                LogError(ErrorLevel.Error, "", "Volume format failed", string.Format("Cannot format volume '{0}' in file system {1}.", vdAttributes.Name, fsId.ToString()));
                                slResult = sm.DeleteVirtualDiskImage(fsId, vdAttributes);
                                Default.LogSLResultIFError(slResult, "Cannot delete virtual disk image '{0}' in file system {1}.", vdAttributes.Name, fsId.ToString());
                                if (slResult.Successfull)
                                {
                                    LogDebug("Successfully deleted virtual disk image", string.Format("Successfully deleted virtual disk image '{0}' in file system {1}.", vdAttributes.Name, fsId.ToString()));
                                }
                                result = false;
                            }
                        }

                    }
                }
            }

            // fsId cannot be null here because null returned earlier.
            base.LogDebug("Checking virtual disk image", string.Format("EnsureVDExists({0}) = {1}", fsId.Id, result));
            return result;
        }

        /// <summary>
        /// Unlike EnsureVDExists, this looks the image up by vdAttributes.Name and never creates
        /// one. The result is true only when a connected image with a volume id was found.
        /// </summary>
        public bool ConnectDiskImage(IFsId fsId, IVdAttributes vdAttributes, out WmiWin32Volume volume)
        {
            volume = null;
            RalledexCommandResult slResult = null;
            RalledexFS sm = new RalledexFS();
            IList<IVdImageInfo> imageInfo;
            IVdImageInfo imgInfo = null;
            slResult = sm.ListVirtualDiskImages(fsId, out imageInfo, img => img.Name == vdAttributes.Name);
            LogSLResultIFError(slResult, "Cannot get a list of Ralledex virtual disk images.");
            if (slResult.Successfull && imageInfo.Any())
            {
                imgInfo = imageInfo.First();
                if (!imgInfo.IsConnected)
                {
                    // Cleared so that a failed connect or re-list leaves no stale, unconnected
                    // image info to build a volume from.
                    imgInfo = null;
                    slResult = sm.ConnectVirtualDiskImage(fsId, vdAttributes);
                    LogSLResultIFError(slResult, "Cannot connect virtual disk image '{0}' in file system {1}.", vdAttributes.Name, fsId.ToString());
                    if (slResult.Successfull)
                    {
                        slResult = sm.ListVirtualDiskImages(fsId, out imageInfo, img => img.Name == vdAttributes.Name);
                        if (slResult.Successfull && imageInfo.Any())
                        {
                            imgInfo = imageInfo.First();
                        }
                    }
                }


                if (imgInfo != null && imgInfo.IsConnected)
                {
                    volume = new WmiWin32Volume(imgInfo.VolumeId);
                }
            }

            return volume != null;
        }

        /// <summary>
        /// Returns true when nothing needed disconnecting, including when the listing failed or
        /// found no image; false only when a disconnect was attempted and failed.
        /// </summary>
        public bool DisconnectDiskImage(IFsId fsId, IVdAttributes vdAttributes)
        {
            bool result = true;
            RalledexCommandResult slResult = null;
            RalledexFS sm = new RalledexFS();
            IList<IVdImageInfo> imageInfo;
            slResult = sm.ListVirtualDiskImages(fsId, out imageInfo, img => img.Name == vdAttributes.Name);
            LogSLResultIFError(slResult, "Cannot get a list of Ralledex virtual disk images.");
            if (slResult.Successfull && imageInfo.Any())
            {
                IVdImageInfo imgInfo = imageInfo.First();
                if (imgInfo.IsConnected)
                {
                    slResult = sm.DisconnectVirtualDiskImage(fsId, vdAttributes);
                    LogSLResultIFError(slResult, "Cannot disconnect virtual disk image '{0}' in file system {1}.", vdAttributes.Name, fsId.ToString());
                    result = slResult.Successfull;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when the volume answers at mountPath afterwards (already mounted there or
        /// newly added); a null volume gives false.
        /// </summary>
        public bool MountVolume(WmiWin32Volume volume, string mountPath)
        {
            if (volume == null)
            {
                return false;
            }

            // An existing mount point at mountPath is left as is; mount points elsewhere are
            // removed only when a new one has to be added.
            if (!volume.GetVolumeMountPoints().Any(mp => mp == mountPath))
            {
                int diskIndex = -1;
                int partitionIndex = -1;
                try
                {
                    // Mount points on the volume's whole disk are removed first; a failure there
                    // is logged as critical and the new mount point is still added.
                    if (volume.GetDiskNumber(out diskIndex, out partitionIndex))
                    {
                        DiskPart.RemoveMountPoints(diskIndex);
                    }
                }
                catch (Exception ex)
                {
                    LogError(ErrorLevel.Critical, "", string.Format("Cannot remove all mount points for disk {0} using DiskPart.", diskIndex), ex);
                }
                // Exceptions from AddMountPoint are not caught here and reach the caller; Mount
                // logs them and returns false.
                volume.AddMountPoint(mountPath);
            }

            return true;
        }

        public void DetachFileSystem(string path)
        {
            RalledexFS sm = new RalledexFS();
            RalledexCommandResult slResult = null;
            // The id is built from the path, and images are matched to it with SameId.
            IFsId fsId = new FsId(path);

            IList<IVdImageInfo> imageInfo;
            slResult = sm.ListVirtualDiskImages(out imageInfo);
            LogSLResultIFError(slResult, "Cannot get the list of virtual disk images.");

            // Every connected image of this file system is disconnected, not only the default one,
            // so the detach is not blocked by images still in use.
            foreach (IVdImageInfo vdimage in imageInfo.Where(vdimage => vdimage.FsId.SameId(fsId) && vdimage.IsConnected))
            {
                VdAttributes vda = new VdAttributes(vdimage.Name);
                // Force disconnect comes from configuration per call, false when not set.
                vda.ForceDisconnect = GetPropertyAsBool("Ralledex", "VDForceDisconnect", false);
                base.LogDebug("Disconnecting virtual disk image",
                                string.Format("Disconnecting virtual disk image '{0}' in file system '{1}'.", vdimage.Name, vdimage.FsId.ToString()));
                slResult = sm.DisconnectVirtualDiskImage(vdimage.FsId, vda);
                LogSLResultIFError(slResult, "Cannot disconnect virtual disk image '{0}' in file system '{1}'.", vdimage.Name, vdimage.FsId.ToString());
            }

            base.LogDebug("Detaching file system", string.Format("Detaching file system '{0}'", fsId.ToString()));
            // Detach is tried even when listing or disconnecting failed; only a failed detach
            // throws.
            slResult = sm.Detach(fsId);
            Default.LogSLResultIFError(slResult, "Cannot detach file system '{0}'.", path);
            if (!slResult.Successfull)
            {
                throw new InvalidOperationException(slResult.ErrorMessages(), slResult.Exception);
            }
        }

        /// <summary>
        /// Image size is the Ralledex minimum. Removable may stay null when not configured, and
        /// sector size defaults to 512 bytes.
        /// </summary>
        public IVdAttributes GetDefaultVDAttributes()
        {
            IVdAttributes vdAttributes = new VdAttributes(RalledexDestination.RalledexVirtualDiskImageName);
            vdAttributes.VDiskSize = RalledexLimits.MinVirtualDiskImageSizeBytes;
            vdAttributes.Removable = GetPropertyAsEnumOrNull<VdRemovable>("Ralledex", "VDRemovable");
            vdAttributes.SectorSize = GetPropertyAsEnum<VdSectorSize>("Ralledex", "VDSectorSize", VdSectorSize.Sector512B);

            return vdAttributes;
        }

        /// <summary>
        /// Overload for callers that do not need to know whether the password was rejected.
        /// </summary>
        public bool Mount(string path, string password, ref string mountPath) { bool invPassw; return Mount(path, password, ref mountPath, out invPassw); }
        public bool Mount(string path, string password, ref string mountPath, out bool invalidPassword)
        {
            bool result = false;
            invalidPassword = false;

            // A null mount path becomes the empty string before being passed to MountVolume.
            if (mountPath == null)
            {
                mountPath = string.Empty;
            }

            IFsId fsId;
            IFsAttributes fsAttributes = new FsAttributes();
            fsAttributes.Password = password;
            IVdAttributes vdAttributes = GetDefaultVDAttributes();
            try
            {
                fsId = AttachFileSystem(path, fsAttributes);
                WmiWin32Volume volume;
                result = ConnectDiskImage(fsId, vdAttributes, out volume);
                if (result)
                {
                    result = MountVolume(volume, mountPath);
                }
                // Unwinds a partial mount: the image is disconnected and the file system detached,
                // so a failed Mount leaves the container detached. An exception from
                // DetachFileSystem is logged by the general catch below.
                if (!result)
                {
                    DisconnectDiskImage(fsId, vdAttributes);
                    DetachFileSystem(path);
                }
            }
            catch (ExternalException ex)
            {
                if (ex.ErrorCode == RalledexErrorCodes.ERROR_INVALID_PASSWORD)
                {
                    invalidPassword = true;
                }
            }
            catch (Exception ex)
            {
                LogUnhandledException("", ex);
            }

            return result;
        }

        /// <summary>
        /// Does nothing for a successful result. Otherwise it logs one error holding the formatted
        /// message, Ralledex error messages and every exception in the inner chain.
        /// </summary>
        public void LogSLResultIFError(RalledexCommandResult slResult, string message, params object[] args)
        {
            if (!slResult.Successfull)
            {
                StringBuilder msg = new StringBuilder();

                if (!message.IsNullOrEmpty())
                {
                    // A format string whose placeholders do not match args would throw; the raw
                    // message and the formatting error are logged instead, so the Ralledex error
                    // still reaches the log.
                    try
                    {
                        msg.AppendFormat(message, args);
                    }
                    catch (Exception fmtEx)
                    {
                        msg.AppendLine(message);
                        msg.AppendFormat("Message formatting failed: {0}\n", fmtEx.Message);
                        msg.AppendLine();
                    }
                }
                msg.Append(slResult.ErrorMessages());
                msg.AppendLine();
                // Walks the whole inner exception chain, so the root cause from the Ralledex layer
                // also reaches the log.
                for (Exception ex = slResult.Exception; ex != null; ex = ex.InnerException)
                {
                    msg.AppendLine(ex.Message);
                    if (ex is ExternalException) msg.AppendFormat("Error code: {0}", ((ExternalException)ex).ErrorCode);
                    // Native code is added only when it differs from ErrorCode, to avoid printing
                    // the same number twice.
                    if (ex is Win32Exception && ((Win32Exception)ex).NativeErrorCode != ((Win32Exception)ex).ErrorCode) msg.AppendFormat("Native error code: {0}", ((Win32Exception)ex).NativeErrorCode);
                    msg.AppendFormat("{0}\r\nStack trace:\r\n{1}", ex.Message, ex.StackTrace ?? "Stack trace is not available.");
                }
                base.LogError(ErrorLevel.Error, "1", "Data container operation failed.", msg.ToString());
            }
        }

        /// <summary>
        /// Returns the configured list when the setting is non-empty, otherwise defaultValues.
        /// Entries that do not parse are skipped, so a list with no valid entries yields an empty
        /// result rather than the defaults; duplicates are kept in order.
        /// </summary>
        public IEnumerable<TEnum> GetSupportedValues<TEnum>(IEnumerable<TEnum> defaultValues, string configParameterName) where TEnum : struct
        {
            List<TEnum> encryptions = new List<TEnum>();
            string configParamStringValue = GetProperty("Ralledex", configParameterName, string.Empty);
            if (configParamStringValue.IsNullOrEmpty())
            {
                encryptions.AddRange(defaultValues);
            }
            else
            {
                foreach (string str in configParamStringValue.Split(RalledexDestinationConfig.ConfigListSeparators, StringSplitOptions.RemoveEmptyEntries))
                {
                    TEnum e;
                    if (RalledexHelper.RalledexStringToEnum<TEnum>(str, out e))
                    {
                        encryptions.Add(e);
                    }
                }
            }
            return encryptions;
        }

        /// <summary>
        /// Falls back to defaultValue when the setting is missing, empty or does not parse as a
        /// TEnum.
        /// </summary>
        public TEnum GetConfiguredDefaultValue<TEnum>(string configParameterName, TEnum defaultValue) where TEnum : struct
        {
            TEnum v;
            if (!RalledexHelper.RalledexStringToEnum<TEnum>(GetProperty("Ralledex", configParameterName, string.Empty), out v))
            {
                v = defaultValue;
            }
            return v;
        }
    }
}
