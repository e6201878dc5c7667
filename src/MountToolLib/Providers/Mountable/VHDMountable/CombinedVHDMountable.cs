/*
 * Puts two VHD backends, MSAPIMountable for the OS API and RealSCSIMountable for the RealSCSI
 * driver, behind one mountable and creator interface, picks one of them in the constructor into
 * `mounted`, and forwards most calls to it. Setters for SourcePath, ExposedPath and
 * MountViaDifferencingVhd write to every backend that exists, so a later switch finds the same
 * configuration. Mount runs DoMount up to three times. DoMount, CreateDifferencing and the three
 * Create methods catch failures and ask ShouldFallbackOnRealSCSI whether the exception qualifies.
 * If it does, they record a five-minute avoidance window and repeat the call on the driver
 * backend. Only DoMount also switches `mounted` to the driver afterwards.
 */
namespace MountToolLib.Providers.Mountable.VHDMountable
{
    using System;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Threading;
    using WelmeVio;
    using WelmeVio.HelperApplications;
    using WelmeVio.IO;
    using WelmeVio.Logging;
    using WelmeVio.Settings;
    using WelmeVio.SupportedApplications;
    using WelmeVio.Traverser;

    /// <summary>
    /// Combined approach is trying to select
    /// compatible provider in runtime
    /// 
    /// WARNING!!!: It  breaks Single Responsibility
    /// Principle, in a sense that whenever some
    /// problem happens it attempts to use alternative
    /// approach to fix the situation. Thus it
    /// implicitly changes internal state
    /// to something fundamentally different.
    /// </summary>
    [ClassSetting(ClassSectionType.VHDMountable)]
    [Serializable]
    public class CombinedVHDMountable : 
        APIMountable, 
        IVHDMountableInfo,
        IVHDCreator
    {
        /// <summary>
        /// OS-API backend. The default constructor always creates it, and GetParent and SelectedAPI
        /// read it directly whichever backend is selected.
        /// </summary>
        [NonSetting]
        MSAPIMountable msapi = null;

        /// <summary>
        /// Driver backend. It is created only when the registry allows RealSCSI, which is why
        /// ShouldFallbackOnRealSCSI refuses a fallback while it is null.
        /// </summary>
        [NonSetting]
        RealSCSIMountable realSCSI = null;

        /// <summary>
        /// The selected backend that property reads and forwarded calls go to. It is the only
        /// backend field marked as a setting.
        /// </summary>
        [Setting]
        IVHDMountableInfo mounted = null;

        /// <summary>
        /// Runs base cleanup first. Then, only while disposing with UnmountOnDisposal set and a VHD
        /// still mounted, it unmounts through the selected backend. A failure there is logged
        /// rather than thrown, so disposal still completes.
        /// </summary>
        protected override void Cleanup()
        {
            base.Cleanup();

            if (Disposing && UnmountOnDisposal && IsMounted)
            {
                try
                {
                    Unmount(ForceUnmountOnDisposal);
                }
                catch (Exception e)
                {
                    LogError(ErrorLevel.Error, "", string.Format("Failed unmounting '{0}'.", SourcePath), e);
                }
            }
        }

        /// <summary>
        /// True when either OS-API variant is enabled. Both flags are static on MSAPIMountable, so
        /// no instance is needed.
        /// </summary>
        bool AllowMSAPI 
        {
            get
            {
                return MSAPIMountable.AllowWin7 || MSAPIMountable.AllowMSAPIHyperV;
            }
        }

        bool AllowRealSCSI 
        {
            get
            {
                return RealSCSIMountable.AllowRealSCSI;
            }
        }

        /// <summary>
        /// Runtime type name of the selected backend, with the MSAPI variant appended. For example
        /// it gives "MSAPIMountable (Hyper-V)" or "RealSCSIMountable".
        /// </summary>
        public string SelectedAPI 
        { 
            get 
            {
                var mountedType = mounted.GetType();
                var result = new StringBuilder(mountedType.Name);
                if (mountedType == typeof(MSAPIMountable))
                {
                    result.AppendFormat(" ({0})", (msapi.IsWin7API ? "Win7" : "Hyper-V") );
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Read only by Cleanup. ForceUnmountOnDisposal below is passed there as the force flag of
        /// Unmount.
        /// </summary>
        public bool UnmountOnDisposal { get; set; }

        public bool ForceUnmountOnDisposal { get; set; }
  
        /// <summary>
        /// Guards the window start and duration below, so ShouldAvoidMSAPI never pairs a start from
        /// one update with a duration from another.
        /// </summary>
        [NonSetting]
        private object lockMe = new object();

        /// <summary>
        /// Start of the MSAPI avoidance window. Together with the zero duration below, it means no
        /// window is open.
        /// </summary>
        [NonSetting]
        DateTime avoidMsapiFrom = DateTime.MinValue;

        [NonSetting]
        TimeSpan avoidMsapiForHowLong = TimeSpan.Zero;

        /// <summary>
        /// The OS-API instance is always created first. Its availability is only logged here, and
        /// the actual choice is made further down.
        /// </summary>
        public CombinedVHDMountable()
        {
            msapi = new MSAPIMountable();
            if (!AllowMSAPI || !msapi.IsApiAvailable)
            {
                if (!AllowMSAPI)
                {
                    logDebug("MSAPI (VHD) is disabled");
                }
                else
                {
                    logDebug("MSAPI (VHD) is not available");
                }
            }

            // When the registry disallows the driver, realSCSI stays null, and every later
            // fallback is refused.
            if (AllowRealSCSI)
            {
                realSCSI = new RealSCSIMountable();
            }
            else
            {
                logDebug("RealSCSI API is disabled");
            }

            if (msapi == null && realSCSI == null)
            {
                msapi = new MSAPIMountable();
            }

            if (AllowRealSCSI)
            {
                // The driver is chosen up front when the OS API is disabled, is unavailable while
                // the driver is installed, or a recent failure opened an avoidance window; a fresh
                // instance starts with an empty window, so that case does not apply here.
                if (!AllowMSAPI || (!msapi.IsApiAvailable && RealSCSIWrapper.IsDriverInstalled()) || ShouldAvoidMSAPI)
                {
                    if (realSCSI == null)
                    {
                        realSCSI = new RealSCSIMountable();
                    }
                    mounted = realSCSI;
                
                    logDebug(string.Format("RealSCSI v{0} (VHD) selected", realSCSI.DriverVersion));
                    return;
                }
            }

            // Default choice: the OS backend, selected even if IsApiAvailable reported it
            // unusable when no allowed driver is installed, so failures surface on first use.
            if (msapi == null)
            {
                msapi = new MSAPIMountable();
            }
            mounted = msapi;
            logDebug("MSAPI (VHD) selected"); 
        }

        /// <summary>
        /// Deserialization constructor. Unlike the default constructor, it creates no backend
        /// itself.
        /// </summary>
        public CombinedVHDMountable(SerializationInfo info, StreamingContext context)
            :
            base(info, context)
        {
        }

        public bool IsMergeSupported
        {
            get
            {
                return mounted.IsMergeSupported;
            }
        }

        public bool IsAssignRequired
        {
            get
            {
                return mounted.IsAssignRequired;
            }
        }

        /// <summary>
        /// Reads from the selected backend but writes to every existing backend, so after a DoMount
        /// fallback the driver already points at the same VHD.
        /// </summary>
        public override string SourcePath
        {
            get
            {
                return mounted.SourcePath;
            }
            set
            {
                if (msapi != null)
                {
                    msapi.SourcePath = value;
                }

                if (realSCSI != null)
                {
                    realSCSI.SourcePath = value;
                }
            }
        }

        public override string MountedVhd
        {
            get
            {
                return mounted.MountedVhd;
            }
        }

        public IMountablePartition[] GetMountableVolumes()
        {
            return mounted.GetMountableVolumes();
        }

        /// <summary>
        /// Same pattern as SourcePath: reads come from the selected backend, and writes go to every
        /// existing backend.
        /// </summary>
        public override bool MountViaDifferencingVhd
        {
            get
            {
                return mounted.MountViaDifferencingVhd;
            }
            set
            {
                if (msapi != null)
                {
                    msapi.MountViaDifferencingVhd = value;
                }

                if (realSCSI != null)
                {
                    realSCSI.MountViaDifferencingVhd = value;
                }
            }
        }

        public void Reconnect(string child, string parent)
        {
            mounted.Reconnect(child, parent);
        }

        public void Merge(string source, string destination)
        {
            mounted.Merge(source, destination);
        }

        /// <summary>
        /// Always asks the OS backend, even when the driver is selected. It returns null only when
        /// no OS backend exists.
        /// </summary>
        public string GetParent(string child)
        {
            if (msapi == null)
            {
                return null;
            }
            return msapi.GetParent(child);
        }

        /// <summary>
        /// Tries the selected backend first. On a qualifying failure it opens the avoidance window
        /// and repeats the call on the driver, without changing `mounted`.
        /// </summary>
        public override void CreateDifferencing(string child, string parent)
        {
            try
            {
                mounted.CreateDifferencing(child, parent);
            }
            catch (Exception e)
            {
                EventLog.LogUnhandledException("CombinedVHDMountable", "1", e);
                if (ShouldFallbackOnRealSCSI(e))
                {
                    logDebug(string.Format("CreateDifferencing child:{0}; parent:{1} fell back on RealSCSI", child, parent));
                    AvoidMSAPIFromNow(TimeSpan.FromMinutes(5));
                    realSCSI.CreateDifferencing(child, parent);
                }
                else
                {
                    // A bare rethrow keeps the original exception and stack trace for callers.
                    throw;
                }
            }
        }

        /// <summary>
        /// Probes a fresh MSAPIMountable instead of msapi. True if either allowed backend is
        /// usable; for example, with the OS API disabled but the driver allowed and installed, the
        /// result is still true.
        /// </summary>
        public bool IsApiAvailable
        {
            get
            {
                return (AllowMSAPI && new MSAPIMountable().IsApiAvailable) 
                    || 
                        (AllowRealSCSI && RealSCSIWrapper.IsDriverInstalled());
            }
        }

        protected override void MountVHD(bool readOnly)
        {
            throw new Exception("MountVHD not implemented");
        }

        /// <summary>
        /// Up to three DoMount attempts, two seconds apart. A fallback to the driver happens inside
        /// a single attempt and does not use up an extra one.
        /// </summary>
        public void Mount(bool readOnly)
        {
            RetryAction(DoMount, readOnly, 3);
        }

        /// <summary>
        /// Same pattern as SourcePath: writes go to both backends when they exist, and reads come
        /// from the selected one.
        /// </summary>
        public override string ExposedPath
        {
            get
            {
                return mounted.ExposedPath;
            }
            set
            {
                if (msapi != null)
                {
                    ((IMountable)msapi).ExposedPath = value;
                }

                if (realSCSI != null)
                {
                    realSCSI.ExposedPath = value;
                }
            }
        }

        public uint VHDPartitions
        {
            get
            {
                return mounted.VHDPartitions;
            }
        }

        /// <summary>
        /// Only works when the selected backend derives from APIMountable. Otherwise it throws
        /// instead of returning a size.
        /// </summary>
        public override ulong GetVHDSize(string vhdPath)
        {
            APIMountable api = mounted as APIMountable;
            if (api == null)
            {
                throw new Exception("API is not available to perform GetVHDSize");
            }
            else
            {
                return api.GetVHDSize(vhdPath);
            }
        }

        /// <summary>
        /// Refuses when the driver is already selected or does not exist. Otherwise it accepts the
        /// listed exception types, where an InvalidVHDException wrapping a VHDMountingException
        /// gets its own log line. Any exception matching none of the checks returns false, so the
        /// caller rethrows it.
        /// </summary>
        bool ShouldFallbackOnRealSCSI(Exception e)
        {
            if (mounted is RealSCSIMountable)
            {
                logDebug("RealSCSI mountable is already selected");
                return false;
            }

            if (realSCSI == null)
            {
                logDebug("RealSCSI is null");
                return false;
            }

            if (e is InvalidVHDException && e.InnerException is VHDMountingException)
            {
                logDebug("InvalidVHDException and VHDMountingException encountered");
                return true;
            }

            if (e is VHDMountingException)
            {
                logDebug("VHDMountingException encountered");
                return true;
            }

            if (e is NonNTFSVHDException)
            {
                logDebug("NonNTFSVHDException encountered");
                return true;
            }

            if (e is MSAPIException)
            {
                logDebug("MSAPIException encountered");
                return true;
            }

            if (e is NotSupportedException)
            {
                logDebug("NotSupportedException encountered");
                return true;
            }

            return false;
        }

        void logDebug(string message)
        {
            EventLog.AlternateLog("CombinedVHDMountable", message);
        }

        /// <summary>
        /// True only inside an open window: the elapsed span must be strictly positive and shorter
        /// than the duration. For example, a 5-minute window started 3 minutes ago gives true, and
        /// at 6 minutes it gives false. With the initial zero duration, no span is shorter, so the
        /// result is false.
        /// </summary>
        bool ShouldAvoidMSAPI
        {
            get
            {
                // Avoiding the OS API only makes sense when both backends exist to choose between.
                if (realSCSI == null || msapi == null)
                {
                    return false;
                }

                bool result;
                bool lockTaken=false;
                try
                {
                    Monitor.Enter(lockMe, ref lockTaken);
                    TimeSpan span = DateTimeEx.SafeSubtract(DateTimeEx.Now, avoidMsapiFrom);
                    result = span > TimeSpan.Zero && span < avoidMsapiForHowLong;
                } finally
                {
                    if (lockTaken)
                        Monitor.Exit(lockMe);                    
                }

                return result;
            }
        }

        /// <summary>
        /// Restarts the window from now and replaces any earlier start and duration.
        /// </summary>
        void AvoidMSAPIFromNow(TimeSpan forHowLong)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(lockMe, ref lockTaken);
                avoidMsapiFrom = DateTimeEx.Now;
                avoidMsapiForHowLong = forHowLong;
            } finally
            {
                if (lockTaken)
                    Monitor.Exit(lockMe);
            }
        }

        /// <summary>
        /// A success through the selected backend marks the VHD as mounted. A qualifying failure
        /// switches to the driver. If the driver mount also throws, `mounted` stays unchanged and
        /// the exception reaches RetryAction.
        /// </summary>
        void DoMount(bool readOnly)
        {
            try
            {
                mounted.Mount(readOnly);
                isMounted = true;
            }
            catch (Exception e)
            {
                EventLog.LogUnhandledException("CombinedVHDMountable", "1", e);
                if (ShouldFallbackOnRealSCSI(e))
                {
                    logDebug("Mount() fell back on RealSCSI");
                    AvoidMSAPIFromNow(TimeSpan.FromMinutes(5));
                    try
                    {
                        // Best-effort force unmount of the backend that failed. Its errors are
                        // swallowed so they cannot stop the driver attempt.
                        mounted.Unmount(true);
                    }
                    catch // ignore on purpose
                    {
                    }
                    realSCSI.Mount(readOnly);
                    isMounted = true;
                    // Assigned only after the driver mount succeeds, so Unmount, DriveDeviceID and
                    // the other forwarders then reach the disk that is actually mounted.
                    mounted = realSCSI;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The attempt counter advances only in the catch, and a success breaks out of the loop.
        /// With 3 attempts: fail, wait 2 s, fail, wait 2 s, then the third failure is rethrown.
        /// With 0 attempts the action never runs.
        /// </summary>
        void RetryAction<T>(Action<T> action, T parameter, uint retryAttempts)
        {            
            for (uint attempt = 1; attempt <= retryAttempts; )
            {
                try
                {
                    LogDebug(string.Format("Action invocation attempt #{0}...", attempt));
                    action(parameter);
                    LogDebug(string.Format("Action invocation attempt #{0} finished successfully", attempt));
                    break;
                }
                catch (Exception e)
                {
                    LogDebug(string.Format("Action invocation attempt #{0} has failed: {1}", attempt, e.Message), e.StackTrace);
                    if (attempt == retryAttempts)
                    {
                        throw;
                    }
                    attempt++;
                    Thread.Sleep(2 * 1000);
                }
            }
        }

        /// <summary>
        /// A selected backend that does not derive from BaseMountable is taken as reporting
        /// accurately.
        /// </summary>
        public override bool DoesStatusReflectReality()
        {
            if (!(mounted is BaseMountable))
            {
                return true;
            }

            return ((BaseMountable)mounted).DoesStatusReflectReality();
        }

        /// <summary>
        /// Unmounts whichever backend is selected, which is the driver after a DoMount fallback.
        /// isMounted is cleared only if that call returns normally.
        /// </summary>
        public override void Unmount(bool force)
        {
            mounted.Unmount(force);
            isMounted = false;
        }

        public string DriveDeviceID
        {
            get
            {
                return mounted.DriveDeviceID;
            }
        }

        public uint DeviceNumber
        {
            get
            {
                return mounted.DeviceNumber;
            }
        }

        /// <summary>
        /// The size is rounded once here, so the selected backend and the driver fallback receive
        /// the same value.
        /// </summary>
        public void CreateFixedVHD(string filePath, ulong vhdSize)
        {
            vhdSize = StorageInfo.RoundUpToBlockSize(vhdSize, StorageInfo.BlockSize512);

            var creator = mounted as IVHDCreator;
            if (creator != null)
            {
                try
                {
                    creator.CreateFixedVHD(filePath, vhdSize);
                }
                catch (Exception e)
                {
                    EventLog.LogUnhandledException("CombinedVHDMountable", "1", e);
                    if (ShouldFallbackOnRealSCSI(e))
                    {
                        logDebug(string.Format("CreateFixedVHD filePath:{0}; maxInternalSize:{1} fell back on RealSCSI",
                            filePath, vhdSize));
                        AvoidMSAPIFromNow(TimeSpan.FromMinutes(5));
                        realSCSI.CreateFixedVHD(filePath, vhdSize);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                // Thrown when the selected backend cannot create VHDs. In that case no driver
                // fallback is attempted.
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Same flow as CreateFixedVHD, but it creates a dynamic VHD.
        /// </summary>
        public void CreateDynamicVHD(string filePath, ulong vhdSize)
        {
            vhdSize = StorageInfo.RoundUpToBlockSize(vhdSize, StorageInfo.BlockSize512);

            var creator = mounted as IVHDCreator;
            if (creator != null)
            {
                try
                {
                    creator.CreateDynamicVHD(filePath, vhdSize);
                }
                catch (Exception e)
                {
                    EventLog.LogUnhandledException("CombinedVHDMountable", "1", e);
                    if (ShouldFallbackOnRealSCSI(e))
                    {
                        logDebug(string.Format("CreateDynamicVHD filePath:{0}; maxInternalSize:{1} fell back on RealSCSI",
                            filePath, vhdSize));
                        AvoidMSAPIFromNow(TimeSpan.FromMinutes(5));
                        realSCSI.CreateDynamicVHD(filePath, vhdSize);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Same fallback flow as the Create methods, with no size to round.
        /// </summary>
        public void CreateSinglePartition(string vhdFilePath)
        {
            var creator = mounted as IVHDCreator;
            if (creator != null)
            {
                try
                {
                    creator.CreateSinglePartition(vhdFilePath);
                }
                catch (Exception e)
                {
                    EventLog.LogUnhandledException("CombinedVHDMountable", "2", e);
                    if (ShouldFallbackOnRealSCSI(e))
                    {
                        logDebug(string.Format("CreateSinglePartition(vhdFilePath='{0}') fell back on RealSCSI", vhdFilePath));
                        AvoidMSAPIFromNow(TimeSpan.FromMinutes(5));
                        realSCSI.CreateSinglePartition(vhdFilePath);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }
    }
}
