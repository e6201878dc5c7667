/*
 * Wraps a Hyper-V virtual system management service object and exposes its WMI methods for
 * defining, destroying and modifying virtual systems, changing resource and system settings,
 * working with snapshots, and importing, validating and realizing planned systems. Each method
 * sends its arguments through a dynamic `_this.WMI_*` call, casts the reply to
 * WMIDynamicInvocationResult, and reads the result code, output paths and job from it. Many
 * methods branch on WMIScope and call a different WMI method, with different argument names,
 * depending on whether the scope equals Msvm_VirtualSystemManagementService_Scope_Max. The
 * low-level methods return uint codes and hand back the job. The convenience overloads wait on
 * that job, map its outcome to WMI_OK or an error code, and throw when the final code is not
 * WMI_OK.
 */
using WelmeVio.Collections;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Text;
using WelmeVio.WMI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace WelmeVio.HyperV
{
    /// <summary>
    /// All state comes from the wrapped WMI object and its WMIScope; the class keeps no fields of
    /// its own, so every call reads the scope again.
    /// </summary>
    public class Msvm_VirtualSystemManagementService : WMIHyperVAPIObject<Msvm_VirtualSystemManagementService>
    {
        public Msvm_VirtualSystemManagementService(): base()
        {
        }

        /// <summary>
        /// Wraps a ManagementObject that was already retrieved, so methods run against that
        /// specific service instance.
        /// </summary>
        public Msvm_VirtualSystemManagementService( ManagementObject wmiObject ) : base( wmiObject)
        {
        }

        #region Properties

        /// <summary>
        /// Milliseconds that the snapshot and rename wrappers pass to job.Wait. It is fetched from
        /// HyperVHelper on every access rather than cached. Their timeout messages divide it by
        /// 1000 with integer division, so 90000 gives "90 seconds" and 1500 gives "1 seconds".
        /// </summary>
        private static int Timeout
        {
            get
            {
                return HyperVHelper.GuestOperationTimeoutMs;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Method Reference for Msvm_VirtualSystemManagementService::GetSummaryInformation:
        /// This method returns summary information about virtual systems.
        /// </summary>
        /// <param name="settingData">
        /// Virtual system setting data for the virtual
        /// systems for which information is being requested. If this array is not specified, summary
        /// information is returned for all virtual systems on this host. If only an Instance ID is passed
        /// then a partial path input is supported. In this case, a conversion to an absolute path will be
        /// attempted but may see a failure if the current host node does not support the Instance ID
        /// namespace being passed.
        /// </param>
        /// <param name="requestedInformation">List of values that indicate which types of information are being requested.</param>
        /// <param name="summaryInformation">EmbeddedInstance object. Summary information about the virtual systems being queried.</param>
        public uint GetSummaryInformation(IEnumerable<Msvm_VirtualSystemSettingData> settingData, IEnumerable<uint> requestedInformation, out IEnumerable<Msvm_SummaryInformation> summaryInformation )
        {
            // Starts as null, so callers get null whenever the reply is not a
            // WMIDynamicInvocationResult.
            summaryInformation = null;
            // Placeholder for the SummaryInformation output argument slot; the real array is read
            // from OutArguments after the call.
            ManagementObject[] outSummaryInformation = new ManagementObject[0];

            // Both checks run before any WMI call. A null list raises ArgumentNullException and an
            // empty list raises ArgumentException.
            if (requestedInformation == null)
                throw new ArgumentNullException("requestedInformation");

            if (!requestedInformation.Any())
                throw new ArgumentException("Must not be empty.", "requestedInformation");

            // A null settingData is forwarded as null rather than as an empty array. Both
            // enumerables are materialized with ToArray before they reach the dynamic call.
            dynamic wmiResult = _this.WMI_GetSummaryInformation(
                SettingData: settingData == null ? null : settingData.ToArray(),
                RequestedInformation: requestedInformation.ToArray(),
                SummaryInformation: outSummaryInformation);

            uint result = 0;
            WMIDynamicInvocationResult invokeResult = wmiResult as WMIDynamicInvocationResult;
            if (invokeResult != null) 
            {
                outSummaryInformation = invokeResult.OutArguments["SummaryInformation"] as ManagementObject[];
                // Select is lazy, so a new Msvm_SummaryInformation wrapper is built over each
                // ManagementObject every time the caller enumerates summaryInformation, not here.
                summaryInformation = outSummaryInformation.Select(obj => new Msvm_SummaryInformation(obj));

              
                // Without an invocation result the method returns 0 and summaryInformation stays
                // null.
                result = invokeResult.Result.As<uint>();
            }
            return result;
        }


        public uint DefineSystem( Msvm_VirtualSystemSettingData systemSettings, IEnumerable<Msvm_ResourceAllocationSettingData> resourceSettings, Msvm_VirtualSystemSettingData referenceConfiguration, out Msvm_ComputerSystem computerSystem, out Msvm_ConcreteJob job)
        {
            // Defaults to 0, so a reply that is not an invocation result reads as a zero code with
            // both outputs left null.
            uint result = 0;
            computerSystem = null;
            job = null;
            
            dynamic wmiResult = null;

            // A null resourceSettings becomes an empty string array. Each setting is otherwise
            // sent as its ToString text, so two settings become a two-element string array.
            string[] rs = resourceSettings == null ? new string[0] : resourceSettings.Select(obj => obj.ToString()).ToArray();
            // The reference configuration is passed as its raw ManagementObject, or null when none
            // is given.
            ManagementObject mgmtReferenceConfiguration = (referenceConfiguration == null) ? null : referenceConfiguration.WMIObject;

            string resultObjectName;

            // The scope chooses both the WMI method and the name of the output argument that holds
            // the new system's path. resultObjectName keeps that name paired with the method for
            // the lookup below.
            if (WMIScope == Msvm_VirtualSystemManagementService_Scope_Max)
            {
                resultObjectName = "ResultingSystem";
                wmiResult = _this.WMI_DefineSystem(
                        SystemSettings: systemSettings.ToString(),
                        ResourceSettings: rs,
                        ReferenceConfiguration: mgmtReferenceConfiguration,
                        ResultingSystem: out computerSystem,
                        Job: ref job);
            } else {
                resultObjectName = "DefinedSystem";
                wmiResult = _this.WMI_DefineVirtualSystem(
                        SystemSettingData: systemSettings.ToString(),
                        ResourceSettingData: rs,
                        SourceSettings: mgmtReferenceConfiguration,
                        DefinedSystem: out computerSystem,
                        Job: out job);
            }

            WMIDynamicInvocationResult wmiInvokeResult = wmiResult as WMIDynamicInvocationResult;
            
            if (wmiInvokeResult != null) 
            {
                // Replaces whatever the dynamic call assigned to computerSystem with a wrapper
                // loaded from the returned path. The job is then rebuilt from the same invocation
                // result.
                computerSystem = WMIDynamicObject<Msvm_ComputerSystem>.FromWMIPath(wmiInvokeResult.OutArguments[resultObjectName].As<string>());
                job = CIM_ConcreteJob<Msvm_ConcreteJob>.FromInvocationResult(wmiInvokeResult);
                    result = wmiInvokeResult.Result.As<uint>();
            }

            return result;
        }


        public uint DestroySystem<T>( T affectedSystem, out Msvm_ConcreteJob job) where T : CIM_ComputerSystem<T>, new()
        {
            // Starts at WMI_ERROR_UNKNOWN instead of 0, so a reply that is not an invocation
            // result reads as an unknown error.
            uint result = WMI_ERROR_UNKNOWN;
            job = null;
            
            dynamic wmiResult = null;

            // A null affectedSystem is sent as an empty ManagementPath; otherwise the system's WMI
            // path is sent.
            var subject = (affectedSystem == null) ? new ManagementPath("") : affectedSystem.WMIObject.Path;

            // On Scope_Max the path goes to DestroySystem as AffectedSystem. Other scopes use
            // DestroyVirtualSystem with the ComputerSystem argument.
            if (WMIScope == Msvm_VirtualSystemManagementService_Scope_Max)
            {
                wmiResult = _this.WMI_DestroySystem(
                    AffectedSystem: subject,
                    Job: ref job);
            } else {
                wmiResult = _this.WMI_DestroyVirtualSystem(
                    ComputerSystem: subject,
                    Job: out job);
            }
            
            WMIDynamicInvocationResult wmiInvokeResult = wmiResult as WMIDynamicInvocationResult;
            
            if (wmiInvokeResult != null) 
            {
                job = CIM_ConcreteJob<Msvm_ConcreteJob>.FromInvocationResult(wmiInvokeResult);
                result = wmiInvokeResult.Result.As<uint>(WMI_ERROR_UNKNOWN);
            }

            return result;
        }


        /// <summary>
        /// Sends each setting as text through the protected overload, which waits on any job. It
        /// then loads one object of type T per returned path, so three returned paths yield three
        /// objects in the same order. Any code other than WMI_OK raises ExternalException with the
        /// code in the message and as its error code. A null resourceSettings fails in Select
        /// before any WMI call.
        /// </summary>
        public IEnumerable<T> ModifyResourceSettings<T>( IEnumerable<T> resourceSettings) where T : CIM_ResourceAllocationSettingData<T>, new()
        {
            IEnumerable<T> results = null;
            string[] resourceSettingStrings = resourceSettings.Select( rs => rs.ToString()).ToArray();

            string[] cimPaths = null;

            uint wmiResult = ModifyResourceSettings( resourceSettingStrings, out cimPaths);

            if (wmiResult == WMI_OK)
            {
                List<T> objectList = new List<T>();
                foreach (string cimPath in cimPaths)
                {
                    objectList.Add( WMIDynamicObject<T>.FromWMIPath( cimPath));
                }
                // The loaded objects are returned as a read-only list wrapped in
                // DisposableCollection.
                results = new DisposableCollection<T>( objectList.AsReadOnly());
            } else {
                throw new System.Runtime.InteropServices.ExternalException( String.Format( "Msvm_VirtualSystemManagementService.ModifyResourceSettings has failed with code {0}", wmiResult), (int)wmiResult);
            }

            return results;
        }

        /// <summary>
        /// Unlike the other modify calls, this one does not branch on WMIScope and always calls
        /// ModifySystemSettings. The job and code come from the invocation result, with
        /// WMI_ERROR_UNKNOWN when there is none.
        /// </summary>
        public uint ModifySystemSettings( Msvm_VirtualSystemSettingData systemSettings, out Msvm_ConcreteJob job)
        {
            uint result = WMI_ERROR_UNKNOWN;
            job = null;

            dynamic ret = _this.WMI_ModifySystemSettings(
                SystemSettings: systemSettings.ToString(),
                Job: out job);

            WMIDynamicInvocationResult invokeResult = ret as WMIDynamicInvocationResult;

            if (invokeResult != null) 
            {
                job = CIM_ConcreteJob<Msvm_ConcreteJob>.FromInvocationResult(invokeResult);
                result = invokeResult.Result.As<uint>();
            }

            return result;
        }

        /// <summary>
        /// Only for scopes other than Scope_Max, where it throws InvalidOperationException. This is
        /// the counterpart of ModifyResourceSettings, which refuses Scope_Min. Each setting is sent
        /// as its ToString text, and computerSystem is also sent as its ToString text rather than
        /// as a path.
        /// </summary>
        public uint ModifyVirtualSystemResources(Msvm_ComputerSystem computerSystem, IEnumerable<Msvm_ResourceAllocationSettingData> resourceSettings, out Msvm_ConcreteJob job)
        {
            if (WMIScope == Msvm_VirtualSystemManagementService_Scope_Max)
            {
                throw new InvalidOperationException("ModifyVirtualSystemResources() method is not supported on this system. Use ModifyResourceSettings() instead.");
            }

            dynamic ret = null;//uint32 ModifyVirtualSystemResources([IN] Msvm_ComputerSystem REF ComputerSystem, [IN] string ResourceSettingData[], [OUT] Msvm_ConcreteJob REF Job);
            string[] rs = resourceSettings.Select(rsetting => rsetting.ToString()).ToArray();

            ret = _this.WMI_ModifyVirtualSystemResources( ComputerSystem: computerSystem.ToString(), ResourceSettingData: rs, Job: out job);

            // Starts at WMI_OK, so a reply that is not an invocation result reports success.
            uint result = WMI_OK;

            WMIDynamicInvocationResult invokeResult = ret as WMIDynamicInvocationResult;

            if (invokeResult != null) 
            {
                result = invokeResult.Result.As<uint>(WMI_ERROR_UNKNOWN);
                // When the service starts a job, the job's outcome replaces the call's result. A
                // wait that returns false gives WMI_ERROR_TIMEOUT. Otherwise a job error code is
                // used as is, and only without one does IsSuccessful choose between WMI_OK and
                // WMI_FAILED.
                if (result == WMI_ERROR_ASYNC_JOB_STARTED)
                {
                    // The job is loaded from the path in RefArguments["Job"] rather than through
                    // FromInvocationResult as the other methods do. Wait is called without an
                    // explicit timeout.
                    job = WMIDynamicObject<Msvm_ConcreteJob>.FromWMIPath(invokeResult.RefArguments["Job"].As<string>());
                    if (!job.Wait())
                    {
                        result = WMI_ERROR_TIMEOUT;
                    } else {
                        if (job.ErrorCode.HasValue)
                        {
                            result = job.ErrorCode.Value;
                        } else {
                            result = job.IsSuccessful() ? WMI_OK : WMI_FAILED;
                        }
                    }
                }
            }

            return result;
        }
         
        /// <summary>
        /// True only on Scope_Max. ImportSystemDefinition, ImportSnapshotDefinitions,
        /// RealizePlannedSystem and ValidatePlannedSystem each check it first and throw
        /// NotSupportedException naming themselves when it is false.
        /// </summary>
        public bool SupportsImportSystemDefinition
        {
            get
            {
                return WMIScope == Msvm_VirtualSystemManagementService_Scope_Max;
            }
        }

        public uint ImportSystemDefinition(string systemDefinitionFilePath, string snapshotFolderPath, bool generateNewSystemIdentifier, out Msvm_PlannedComputerSystem importedSystem, out Msvm_ConcreteJob job)
        {
            if (! SupportsImportSystemDefinition)
                throw new NotSupportedException("ImportSystemDefinition");

            // Starts at WMI_OK, so without an invocation result the method reports success with
            // both outputs null.
            uint result = WMI_OK;//uint32 ImportSystemDefinition([IN(true)] string SystemDefinitionFile,[IN(true)] string SnapshotFolder,[IN] boolean GenerateNewSystemIdentifier,[OUT] Msvm_PlannedComputerSystem REF ImportedSystem,[OUT] Msvm_ConcreteJob REF Job);
            importedSystem = null;
            job = null;
            
            dynamic wmiResult = _this.WMI_ImportSystemDefinition(
                SystemDefinitionFile: systemDefinitionFilePath,
                SnapshotFolder: snapshotFolderPath,
                GenerateNewSystemIdentifier: generateNewSystemIdentifier,
                ImportedSystem: out importedSystem,
                Job: out job);

            WMIDynamicInvocationResult invokeResult = wmiResult as WMIDynamicInvocationResult;

            if (invokeResult != null) 
            {
                // The returned path is logged before use, which makes a blank path visible in
                // debug logs.
                string importedSystemPath = invokeResult.OutArguments["ImportedSystem"].As<string>();
                LoggingHelper.LogDebug(this, String.Format("ImportedSystem: '{0}'", importedSystemPath));

                // importedSystem is only replaced with a loaded wrapper when the path is
                // non-blank, so callers must handle a null planned system.
                if (!importedSystemPath.IsNullOrWhiteSpace())
                {
                    importedSystem = WMIDynamicObject<Msvm_PlannedComputerSystem>.FromWMIPath(importedSystemPath);
                }
                
                job = CIM_ConcreteJob<Msvm_ConcreteJob>.FromInvocationResult(invokeResult);
                result = invokeResult.Result.As<uint>();
            }

            return result;
        }

        public uint ImportSnapshotDefinitions(Msvm_PlannedComputerSystem plannedSystem, string snapshotFolderPath, out Msvm_VirtualSystemSettingData[] importedSnapshots, out Msvm_ConcreteJob job)
        {
            if (! SupportsImportSystemDefinition)
                throw new NotSupportedException("ImportSnapshotDefinitions");

            // Defaults to WMI_OK when the reply is not an invocation result, leaving
            // importedSnapshots and job null.
            uint result = WMI_OK;//uint32 ImportSnapshotDefinitions([IN] Msvm_PlannedComputerSystem REF PlannedSystem,[IN(true)] string SnapshotFolder,[OUT] Msvm_VirtualSystemSettingData REF ImportedSnapshots[],[OUT] Msvm_ConcreteJob REF Job);
            importedSnapshots = null;
            job = null;
            
            // plannedSystem is passed as the wrapper object itself, unlike RealizePlannedSystem
            // and ValidatePlannedSystem, which pass its WMI path.
            dynamic ret = _this.WMI_ImportSnapshotDefinitions(
                PlannedSystem: plannedSystem,
                SnapshotFolder: snapshotFolderPath,
                ImportedSnapshots: out importedSnapshots,
                Job: out job);

            WMIDynamicInvocationResult invokeResult = ret as WMIDynamicInvocationResult;

            if (invokeResult != null) 
            {
                // Each returned path is loaded as a settings object. A missing array is replaced
                // with an empty one.
                importedSnapshots = invokeResult.OutArguments["ImportedSnapshots"].As<String[]>(new String[0]).Select(s => WMIDynamicObject<Msvm_VirtualSystemSettingData>.FromWMIPath(s)).ToArray();
                // The job comes from the invocation result. The code is returned unchanged, so a
                // started job is reported to the caller rather than waited on.
                job = CIM_ConcreteJob<Msvm_ConcreteJob>.FromInvocationResult(invokeResult);
                result = invokeResult.Result.As<uint>();
            }

            return result;
        }

        public uint CreateSnapshot( Msvm_ComputerSystem affectedSystem, string snapshotSettings, out Msvm_VirtualSystemSettingData resultingSnapshot, out Msvm_ConcreteJob job)
        {
            // Starts at WMI_FAILED, so without an invocation result the caller sees a failure code
            // with null outputs.
            uint result = WMI_FAILED;
            job = null;
            resultingSnapshot = null;

            dynamic wmiResult = null;

            // Snapshots are only created through the non-Scope_Max method. On Scope_Max this
            // throws ArgumentException before any WMI call.
            if (WMIScope == Msvm_VirtualSystemManagementService_Scope_Max)
            {
                throw new ArgumentException("Not supported for V2");
            } else {

                //uint32 CreateVirtualSystemSnapshot([IN] Msvm_ComputerSystem REF SourceSystem,[IN(true)] string SnapshotSettingData,[OUT] Msvm_ConcreteJob REF Job);
                wmiResult = _this.WMI_CreateVirtualSystemSnapshot(
                  SourceSystem: affectedSystem.WMIObject.Path.Path,
                  SnapshotSettingData: snapshotSettings,
                  Job: out job);

                WMIDynamicInvocationResult invokeResult = wmiResult as WMIDynamicInvocationResult;

                if (invokeResult != null) 
                {
                    job = CIM_ConcreteJob<Msvm_ConcreteJob>.FromInvocationResult(invokeResult);
                    // resultingSnapshot is filled from the invocation result as well as the job,
                    // so a synchronous success can already carry the snapshot.
                    resultingSnapshot = Msvm_VirtualSystemSettingData.FromInvocationResult(invokeResult);

                    result = invokeResult.Result.As<uint>();
                }
            }

            return result;

        }

        /// <summary>
        /// Creates a snapshot with empty settings text and waits up to Timeout when a job is
        /// started. After a successful job it takes the first Msvm_VirtualSystemSettingData related
        /// to the job. If none is related, the code stays WMI_ERROR_ASYNC_JOB_STARTED and
        /// ExternalException is thrown. A synchronous WMI_OK returns the snapshot taken from the
        /// invocation result.
        /// </summary>
        public Msvm_VirtualSystemSettingData CreateSnapshot( Msvm_ComputerSystem snapshotThis)
        {
            Msvm_VirtualSystemSettingData resultingSnapshot = null;
            
            Msvm_ConcreteJob job;
            uint wmiResult = CreateSnapshot( snapshotThis, "", out resultingSnapshot, out job);
            
            if (wmiResult == WMI_ERROR_ASYNC_JOB_STARTED)
            {
                int timeout = Timeout;
                // A wait that returns false throws TimeoutException at once. With a Timeout of
                // 60000 the message reads "60 seconds".
                if (!job.Wait( timeout))
                {
                    throw new TimeoutException( String.Format("CreateSnapshot timeout after {0} seconds.", timeout / 1000));
                } else {
                    if (job.IsSuccessful())
                    {
                        // The loop takes only the first related settings object, converting it to
                        // a wrapper through its path string, and marks the call WMI_OK. The break
                        // skips any further matches.
                        foreach (ManagementObject relatedObject in job.WMIObject.GetRelated("Msvm_VirtualSystemSettingData"))
                        {
                            resultingSnapshot = WMIDynamicObject<Msvm_VirtualSystemSettingData>.FromWMIPath(relatedObject.ToString());
                            wmiResult = WMI_OK;
                            break;
                        }
                    } else {
                        // Job state, error code and description are logged before the failure
                        // collapses into WMI_FAILED, because that detail is not carried in the
                        // exception.
                        LoggingHelper.LogDebug(null, String.Format("CreateSnapshot failed. JobState: {0}, ErrorCode: {1}, ErrorDescription: '{2}'", job.JobState, job.ErrorCode, job.ErrorDescription));
                        wmiResult = WMI_FAILED; 
                    }
                }
            }

            if (wmiResult != WMI_OK)
            {
                // Convert.ToInt32 throws OverflowException for codes above int.MaxValue, so such a
                // code surfaces as OverflowException instead of ExternalException.
                throw new System.Runtime.InteropServices.ExternalException("Failed creating guest snapshot", Convert.ToInt32(wmiResult));
            }
            
            return resultingSnapshot;
        }
 
        /// <summary>
        /// Method Reference for Msvm_VirtualSystemManagementService::ModifySystemSettings:
        /// This method is used to modify the settings for a virtual system.
        /// </summary>
        /// <param name="guest">ComputerSystem</param>
        /// <param name="affectedSnapshot">Virtual system settings.</param>
        /// <param name="job">Reference to an instance of the appropriate concrete job subclass. May be NULL.</param>
        private uint ModifySystem(Msvm_ComputerSystem guest, Msvm_VirtualSystemSettingData affectedSnapshot, out Msvm_ConcreteJob job)
        {
            // Starts at WMI_FAILED, so a reply that is not an invocation result reads as a
            // failure.
            uint result = WMI_FAILED;
            job = null;
            
            dynamic ret = null;
            // On Scope_Max only the settings text is sent and guest is not used. Other scopes call
            // ModifyVirtualSystem, which also needs the guest's WMI path.
            if (WMIScope == Msvm_VirtualSystemManagementService_Scope_Max)
            {
                ret = _this.WMI_ModifySystemSettings(
                  SystemSettings: affectedSnapshot.ToString(),
                  Job: out job);

            } else {
                ret = _this.WMI_ModifyVirtualSystem(
                    ComputerSystem: guest.WMIObject.Path.Path,
                    SystemSettingData: affectedSnapshot.ToString(),
                    ModifiedSettingData: out affectedSnapshot,
                    Job: out job);
            }

            WMIDynamicInvocationResult invokeResult = ret as WMIDynamicInvocationResult;

            if (invokeResult != null) 
            {
                job = CIM_ConcreteJob<Msvm_ConcreteJob>.FromInvocationResult(invokeResult);
                result = invokeResult.Result.As<uint>();
            }

            return result;
        }

        /// <summary>
        /// Sets ElementName on the caller's snapshot object before sending it, so the object keeps
        /// the new name even if the call or job fails. A started job is waited on for up to
        /// Timeout, and any final code other than WMI_OK throws ExternalException.
        /// </summary>
        public void RenameSnapshot(Msvm_ComputerSystem guest, Msvm_VirtualSystemSettingData snapshot, String name)
        {
            snapshot.ElementName = name;

            Msvm_ConcreteJob job;
            uint waitResult = ModifySystem( guest, snapshot, out job);
            
            if (waitResult == WMI_ERROR_ASYNC_JOB_STARTED)
            {
                int timeout = Timeout;
                if (!job.Wait( timeout))
                {
                    throw new TimeoutException( String.Format("Renaming snapshot timed out after {0} seconds.", timeout / 1000));
                }
                // Only IsSuccessful decides the outcome here; the job's ErrorCode is not
                // consulted, unlike in ModifyVirtualSystemResources.
                waitResult = job.IsSuccessful() ? WMI_OK : WMI_FAILED;                
            }
            
            if (waitResult != WMI_OK)
            {
                throw new System.Runtime.InteropServices.ExternalException("Failed renaming virtual machine snapshot.", Convert.ToInt32(waitResult));
            }
        }
        
        /// <summary>
        /// Uses RemoveVirtualSystemSnapshot on every scope, passing the snapshot's WMI path string.
        /// The result starts at WMI_FAILED for replies that are not invocation results.
        /// </summary>
        public uint DestroySnapshot( Msvm_VirtualSystemSettingData affectedSnapshot, out Msvm_ConcreteJob job)
        {
            uint result = WMI_FAILED;
            job = null;
            
            dynamic wmiResult = _this.WMI_RemoveVirtualSystemSnapshot(
                  SnapshotSettingData: affectedSnapshot.WMIObject.Path.Path,
                  Job: out job);

            WMIDynamicInvocationResult invokeResult = wmiResult as WMIDynamicInvocationResult;

            if (invokeResult != null) 
            {
                job = CIM_ConcreteJob<Msvm_ConcreteJob>.FromInvocationResult(invokeResult);
                result = invokeResult.Result.As<uint>();
            }

            return result;
        }

        /// <summary>
        /// Follows the same wait-then-throw pattern as RenameSnapshot. A started job is waited on
        /// for up to Timeout, a wait that returns false throws TimeoutException, and any final code
        /// other than WMI_OK throws ExternalException.
        /// </summary>
        public void DestroySnapshot(Msvm_VirtualSystemSettingData snapshot)
        {
            Msvm_ConcreteJob job;
            
            uint wmiResult = this.DestroySnapshot(snapshot, out job);
            
            if (wmiResult == WMI_ERROR_ASYNC_JOB_STARTED)
            {
                int timeout = Timeout;
                if (!job.Wait( timeout))
                {
                    throw new TimeoutException( String.Format("Destroying snapshot timed out after {0} seconds.", timeout / 1000));
                }
                wmiResult = job.IsSuccessful() ? WMI_OK : WMI_FAILED;
            }

            if (wmiResult != WMI_OK)
            {
                throw new System.Runtime.InteropServices.ExternalException("Failed destroying virtial machine snapshot.", Convert.ToInt32(wmiResult));
            }
        }


        /// <summary>
        /// Method Reference for Msvm_VirtualSystemManagementService::RealizePlannedSystem:
        /// This method creates a ComputerSystem object from an existing PlannedComputerSystem object.
        /// The client must have write permissions to the PlannedComputerSystem and optionally write permission to the associated Msvm_VirtualSystemSettingData object in order to 
        /// delete those objects.
        /// </summary>
        /// <param name="plannedSystem">The planned virtual system to be realized into a virtual system.</param>
        /// <param name="resultingSystem">The virtual system that resulted from performing this method.</param>
        /// <param name="job">Reference to an instance of the appropriate concrete job subclass. May be NULL.</param>
        public uint RealizePlannedSystem(Msvm_PlannedComputerSystem plannedSystem, out Msvm_ComputerSystem resultingSystem, out Msvm_ConcreteJob job)
        {
            if (! SupportsImportSystemDefinition)
                throw new NotSupportedException("RealizePlannedSystem");

            uint result = WMI_ERROR_UNKNOWN;//uint32 RealizePlannedSystem( [IN] Msvm_PlannedComputerSystem REF PlannedSystem, [OUT] Msvm_ComputerSystem REF ResultingSystem, [OUT] Msvm_ConcreteJob REF Job );
            resultingSystem = null;
            job = null;

            dynamic ret = _this.WMI_RealizePlannedSystem(
                PlannedSystem: plannedSystem.WMIObject.Path,
                ResultingSystem: out resultingSystem,
                Job: out job);

            WMIDynamicInvocationResult invokeResult = ret as WMIDynamicInvocationResult;

            if (invokeResult != null) 
            {
                result = invokeResult.Result.As<uint>();
                // On the job path the code is worked out from the job. A successful wait yields
                // WMI_OK, or the job's error code or WMI_FAILED. A wait that returns false on a
                // job that is nonetheless complete yields its error code or WMI_ERROR_UNKNOWN, and
                // on an unfinished job yields WMI_ERROR_TIMEOUT.
                if (result == WMI_ERROR_ASYNC_JOB_STARTED)
                {
                    // Realizing a planned system may take a bit longer on the first time as communication pipes need to be initialized. Extending the timeout
                    job = CIM_ConcreteJob<Msvm_ConcreteJob>.FromInvocationResult( invokeResult);
                    // Wait is called without an argument here, not with Timeout.
                    if (job.Wait())
                    {
                        if (job.IsSuccessful())
                        {
                            result = WMI_OK;
                        } else {
                            result = job.ErrorCode.HasValue ? job.ErrorCode.Value : WMI_FAILED;
                        }
                    } else {
                          if (job.IsJobComplete()) 
                          {
                            result = job.ErrorCode.HasValue ? job.ErrorCode.Value : WMI_ERROR_UNKNOWN; 
                          } else {
                            result = WMI_ERROR_TIMEOUT;
                          }
                    }

                    if (result == WMI_OK)
                    {
                        // The new system is found through the Msvm_AffectedJobElement association
                        // from the finished job, limited to Msvm_ComputerSystem. The remaining
                        // GetRelated arguments are left null or false.
                        var relatedObjects = job.WMIObject.GetRelated( WMIDynamicObject<Msvm_ComputerSystem>.ClassName, WMIHelper.WMIClass_Msvm_AffectedJobElement, null, null, null, null, false, null);
                        // Only the first associated computer system is wrapped. If none is found,
                        // resultingSystem stays null even though the result is WMI_OK.
                        resultingSystem = relatedObjects.Cast<ManagementObject>().Select(o => new Msvm_ComputerSystem( o)).FirstOrDefault(); 
                    }
                }  else if ( result == WMI_OK) {
                    // A synchronous success returns the system through the ResultingSystem output
                    // path instead of through a job.
                    resultingSystem = WMIDynamicObject<Msvm_ComputerSystem>.FromWMIPath(invokeResult.OutArguments["ResultingSystem"].As<string>()); 
                }
            }

            return result;
        }

        /// <summary>
        /// Only validates; the code and job come straight from the invocation result and are not
        /// waited on, so callers must handle WMI_ERROR_ASYNC_JOB_STARTED themselves.
        /// </summary>
        public uint ValidatePlannedSystem(Msvm_PlannedComputerSystem plannedSystem, out Msvm_ConcreteJob job)
        {
            if (! SupportsImportSystemDefinition)
                throw new NotSupportedException("ValidatePlannedSystem");

            uint result = WMI_OK;// uint32 ValidatePlannedSystem( [IN] Msvm_PlannedComputerSystem REF PlannedSystem, [OUT] Msvm_ConcreteJob REF Job);
            job = null;
            
            dynamic wmiResult = _this.WMI_ValidatePlannedSystem(
                PlannedSystem: plannedSystem.WMIObject.Path,
                Job: out job);

            WMIDynamicInvocationResult invokeResult = wmiResult as WMIDynamicInvocationResult;

            if (invokeResult != null) 
            {
                job = CIM_ConcreteJob<Msvm_ConcreteJob>.FromInvocationResult(invokeResult);
                result = invokeResult.Result.As<uint>();
            }

            return result;
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Method Reference for Msvm_VirtualSystemManagementService::ModifyResourceSettings:
        /// This method is used to modify resource settings for a virtual system.
        /// For this release of Microsoft Hyper-V technology, this method is not supported unless WMIScope is "root\\virtualization\\v2".
        /// </summary>
        /// <param name="resourceSettings">Updated resource allocation setting data object(s). Note that only the first object is used in Version 1 of the Hyper-V APIs.</param>
        /// <param name="resultingResourceSettings">Resource setting data objects resulting from this method. For Version 1, the array is a single entry that is a copy of the input.</param>
        protected uint ModifyResourceSettings(string[] resourceSettings, out string[] resultingResourceSettings)
        {
            // Only Scope_Min is refused. Any other scope value goes on to call
            // ModifyResourceSettings.
            if (WMIScope == Msvm_VirtualSystemManagementService_Scope_Min)
            {
                throw new InvalidOperationException("ModifyResourceSettings() method is not supported on this system. Use ModifyVirtualSystemResources() instead.");
            }
            
            dynamic ret = null;

            resultingResourceSettings = null;

            // The job is declared inline as an out variable and is later replaced from the
            // invocation result.
            ret = _this.WMI_ModifyResourceSettings(
                ResourceSettings: resourceSettings,
                ResultingResourceSettings: out resultingResourceSettings,
                Job: out Msvm_ConcreteJob job);
            
            // Starts at WMI_OK, so without an invocation result the method reports success.
            uint result = WMI_OK;
            WMIDynamicInvocationResult invokeResult = ret as WMIDynamicInvocationResult;

            if (invokeResult != null) 
            {
			    result = invokeResult.Result.As<uint>();
                // The service may finish synchronously or hand back an async job; on the job path
                // the job's error code replaces the call result, a wait that ends before the job
                // finishes maps to WMI_ERROR_TIMEOUT, and a finished job without an error code
                // counts as success.
                if (result == WMI_ERROR_ASYNC_JOB_STARTED)
                {
                    job = CIM_ConcreteJob<Msvm_ConcreteJob>.FromInvocationResult( invokeResult);
                    if (!job.Wait())
                    {
                        result = WMI_ERROR_TIMEOUT;
                    } else if (job.ErrorCode.HasValue)
                    {
                        // The job's error code is converted to uint with Convert.ToUInt32 before
                        // replacing the call result.
                        result = Convert.ToUInt32( job.ErrorCode.Value);
                    } else {
                        result = WMI_OK;
                    }
                }
            }
            // The output array is overwritten only when the final code is WMI_OK. It is read from
            // ResultingResourceSettings, and a missing array is replaced with an empty one.
            // Callers such as the generic overload depend on this array to load the updated
            // objects.
            if (result == WMI_OK)
            {
                resultingResourceSettings = invokeResult.OutArguments["ResultingResourceSettings"].As<String[]>( new String[0]);
            }
            return result;
        }

        #endregion

     }
    
}
