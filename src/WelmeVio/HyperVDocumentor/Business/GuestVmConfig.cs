/*
 * Holds the settings of one guest virtual machine and fills them from a ConfigFileMapper by key
 * name. Both constructors run Initialise, so the settings objects and lists behind the getter-only
 * properties exist before anything is read. The mapper must be set, through the constructor or the
 * ConfigMapper property, before SelfPopulate is called. SelfPopulate reads single values directly
 * and hands list-shaped data to HyperVConfigFileUtility.PopulateMemberList. GetSnapshotConfig then
 * searches the snapshots that SelfPopulate loaded.
 */
namespace WelmeVio.HyperVDocumentor.Business
{
    using System;
    using System.Collections.Generic;
    using WelmeVio.HyperVDocumentator.Utility;
    using WelmeVio.SupportedApplications;

    public class GuestVmConfig
    {
        #region Fields

        private ConfigFileMapper _mapper;
        private string _parentGuid;
        private string _snapshotRootLocation;
        private string _guidID;
        private string _name;
        private string _machineNotes;
        private BiosSettingDef _biosSetting;
        private MemorySettingDef _memorySetting;
        private ProcessorSettingDef _processorSetting;
        private List<StorageControllerDef> _storageControllers;
        private List<NetworkAdapterDef> _networkAdapters;
        private List<SerialPortDef> _serialPorts;
        private List<SnapshotDef> _snapshots;
        private List<IntegrationServicesDef> _integrationServices;
        private StartActionEnum _autoStartAction;
        private StopActionEnum _autoStopAction;
        /// <summary>
        /// Stays "0" when SelfPopulate skips reading the delay because WindowsInfo reports
        /// IsServerPost2008R2.
        /// </summary>
        private string _autoStartDelay = "0";
        private int _snapShotCount;

        #endregion //Fields

        #region Constructor

        public GuestVmConfig()
        {
            Initialise();
        }

        public GuestVmConfig(ConfigFileMapper mapper)
        {
            Initialise();
            ConfigMapper = mapper;
        }

        #endregion //Constructor

        #region Public Methods

        /// <summary>
        /// The lists are not cleared first: boot devices and snapshots are added with Add, so a
        /// second call appends another copy of them.
        /// </summary>
        public void SelfPopulate()
        {
            if (null == ConfigMapper)
            {
                throw new ApplicationException("GuestVmConfig requires an instance of ConfigFileMapper in order to self populate.");
            }

            Name = ConfigMapper.GetValue<string>("Name");
            MachineNotes = ConfigMapper.GetValue<string>("MachineNotes");

            BiosSetting.NumLockOnBoot = ConfigMapper.GetValue<bool>("BiosSetting.NumLockOnBoot");
            // Order numbers come from each device's position in the sorted sequence, starting at
            // 0, so devices A, B and C get 0, 1 and 2.
            int index = 0;
            foreach (string device in ConfigMapper.GetSortedValues<string>("BiosSetting.BootOrder"))
            {
                BootDeviceDef bootDevice = new BootDeviceDef {BootDeviceName = device, BootDeviceOrder = index};
                BiosSetting.BootOrder.Add(bootDevice);
                index++;
            }

            MemorySetting.Memory = ConfigMapper.GetValue<int>("MemorySetting.Memory");
            //ProcessorSetting
            ProcessorSetting.LimiteProcessorFunctionality = ConfigMapper.GetValue<bool>("ProcessorSetting.LimiteProcessorFunctionality", false);
            ProcessorSetting.NumOfProcessors = ConfigMapper.GetValue<int>("ProcessorSetting.NumOfProcessors");
            ProcessorSetting.RelativeWeight = ConfigMapper.GetValue<int>("ProcessorSetting.RelativeWeight");
            // The stored value goes through integer division by 1000, so 50000 becomes 50 and
            // 12345 becomes 12; the reserve on the next line is scaled the same way.
            ProcessorSetting.VirtualMachineLimitPercent = ConfigMapper.GetValue<int>("ProcessorSetting.VirtualMachineLimitPercent") / 1000;
            ProcessorSetting.VirtualMachineReservePercent = ConfigMapper.GetValue<int>("ProcessorSetting.VirtualMachineReservePercent") / 1000;
            //Storage Controllers
            HyperVConfigFileUtility.PopulateMemberList(StorageControllers, ConfigMapper.GetValues<StorageControllerDef>(StorageControllerTypeEnum.SCSI.ToString(), null));
            // Controllers are appended one type at a time, in this order: SCSI, then SCSI without
            // drive, then IDE, then VFD, so the list is grouped in that order.
            HyperVConfigFileUtility.PopulateMemberList(StorageControllers, ConfigMapper.GetValues<StorageControllerDef>(StorageControllerTypeEnum.SCSI_NoDrive.ToString(), null));
            HyperVConfigFileUtility.PopulateMemberList(StorageControllers, ConfigMapper.GetValues<StorageControllerDef>(StorageControllerTypeEnum.IDE.ToString(), null));
            HyperVConfigFileUtility.PopulateMemberList(StorageControllers, ConfigMapper.GetValues<StorageControllerDef>(StorageControllerTypeEnum.VFD.ToString(), null));
            //Network Controllers
            HyperVConfigFileUtility.PopulateMemberList(NetworkAdapters, ConfigMapper.GetValues<NetworkAdapterDef>("NetworkAdapters", null));
            // Legacy adapters go into the same list, after the standard ones.
            HyperVConfigFileUtility.PopulateMemberList(NetworkAdapters, ConfigMapper.GetValues<NetworkAdapterDef>("LegacyNetworkAdapters", null));
            //Serial Ports
            HyperVConfigFileUtility.PopulateMemberList(SerialPorts, ConfigMapper.GetValues<SerialPortDef>("SerialPorts"));
            //Integration Services
            HyperVConfigFileUtility.PopulateMemberList(IntegrationServices, ConfigMapper.GetValues<IntegrationServicesDef>("IntegrationServices"));
            //Automatic Start Action
            AutoStartAction = ConfigMapper.GetValue<StartActionEnum>("AutoStartAction");
            //Automatic Start Delay
            if (!WindowsInfo.Instance.IsServerPost2008R2) AutoStartDelay = ConfigMapper.GetValue<string>("AutoStartDelay");
            //Automatic Stop Action
            AutoStopAction = ConfigMapper.GetValue<StopActionEnum>("AutoStopAction");
            //Snapshots
            SnapShotCount = ConfigMapper.GetValue<int>("SnapShotCount");
            //ID
            GuidID = ConfigMapper.GetValue<string>("GuidId");
            //ParentGuid
            ParentGuid = ConfigMapper.GetValue("ParentGUID", "");
            if (null == ParentGuid)
            {
                ParentGuid = ConfigMapper.GetValue<string>("ParentGUID");
            }

            // GuidID must already be read because it is passed into this lookup; reading it later
            // would pass the previous value, which is null on a fresh instance.
            SnapshotRootLocation = ConfigMapper.GetValue("SnapshotRootLocation", "", GuidID);

            // Snapshot entries are loaded only when the count is positive; with 0 the Snapshots
            // list is left as it was.
            if (SnapShotCount > 0)
            {
                List<SnapshotDef> sorted = ConfigMapper.GetValues<SnapshotDef>("Snapshots", null);

                // Sorts in ascending SnapshotNodeNumber order, so node numbers 3, 1, 2 end up as
                // 1, 2, 3.
                sorted.Sort(delegate(SnapshotDef def1, SnapshotDef def2) {
                    return def1.SnapshotNodeNumber.CompareTo(def2.SnapshotNodeNumber);
                });

                // Takes the first SnapShotCount entries of the sorted list; the list must hold at
                // least that many, or the indexer throws ArgumentOutOfRangeException. With a count
                // of 2 and node numbers 1, 2 and 3, only nodes 1 and 2 are kept.
                for (int i = 0; i < SnapShotCount; i++)
                {
                    Snapshots.Add(sorted[i]);
                    DiagnosticHelperUtility.WriteTraceLine("Imported snapshot stub:");
                }
            }
        }

        /// <summary>
        /// Returns the first loaded snapshot whose SnapshotId equals the argument under ordinal,
        /// case-sensitive string comparison. Returns null when none matches or when nothing has
        /// been loaded.
        /// </summary>
        public SnapshotDef GetSnapshotConfig(string snapshotGuidID)
        {
            if (Snapshots.Count > 0)
            {
                SnapshotDef result = Snapshots.Find(delegate(SnapshotDef def) {
                    return def.SnapshotId == snapshotGuidID;
                });
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates the settings objects and lists exposed by the getter-only properties; since
        /// those properties have no setters, these instances are the ones callers add to for the
        /// object's lifetime.
        /// </summary>
        private void Initialise()
        {
            _biosSetting = new BiosSettingDef();
            _memorySetting = new MemorySettingDef();
            _processorSetting = new ProcessorSettingDef();
            _storageControllers = new List<StorageControllerDef>();
            _serialPorts = new List<SerialPortDef>();
            _integrationServices = new List<IntegrationServicesDef>();
            _snapshots = new List<SnapshotDef>();
            _networkAdapters = new List<NetworkAdapterDef>();
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string MachineNotes
        {
            get { return _machineNotes; }
            set { _machineNotes = value; }
        }

        public BiosSettingDef BiosSetting
        {
            get { return _biosSetting; }
        }

        public MemorySettingDef MemorySetting
        {
            get { return _memorySetting; }
        }

        public ProcessorSettingDef ProcessorSetting
        {
            get { return _processorSetting; }
        }

        public List<StorageControllerDef> StorageControllers
        {
            get { return _storageControllers; }
        }

        public List<NetworkAdapterDef> NetworkAdapters
        {
            get { return _networkAdapters; }
        }

        public List<SerialPortDef> SerialPorts
        {
            get { return _serialPorts; }
        }

        public List<IntegrationServicesDef> IntegrationServices
        {
            get { return _integrationServices; }
        }

        public StopActionEnum AutoStopAction
        {
            get { return _autoStopAction; }
            set { _autoStopAction = value; }
        }

        public StartActionEnum AutoStartAction
        {
            get { return _autoStartAction; }
            set { _autoStartAction = value; }
        }

        public string AutoStartDelay
        {
            get { return _autoStartDelay; }
            set { _autoStartDelay = value; }
        }

        public int SnapShotCount
        {
            get { return _snapShotCount; }
            set { _snapShotCount = value; }
        }

        public string GuidID
        {
            get { return _guidID; }
            set { _guidID = value; }
        }

        public List<SnapshotDef> Snapshots
        {
            get { return _snapshots; }
        }

        /// <summary>
        /// Set by the second constructor or assigned directly; SelfPopulate throws
        /// ApplicationException while it is null.
        /// </summary>
        public ConfigFileMapper ConfigMapper
        {
            get { return _mapper; }
            set { _mapper = value; }
        }

        public string SnapshotRootLocation
        {
            get { return _snapshotRootLocation; }
            set { _snapshotRootLocation = value; }
        }

        public string ParentGuid
        {
            get { return _parentGuid; }
            set { _parentGuid = value; }
        }

        #endregion
    }
}
