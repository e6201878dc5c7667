/*
 * Typed wrappers over Hyper-V WMI classes, where each property reads a value through members
 * supplied by the generic base class and converts it to a .NET type. Constructors that take a
 * ManagementObject pass it to the base, so a wrapper can be built empty or around an existing WMI
 * instance.
 */
namespace WelmeVio.HyperV
{
    /// <summary>
    /// Declares no constructors, so unlike the other wrappers here it gets only the implicit
    /// parameterless one.
    /// </summary>
    public class Msvm_KvpExchangeDataItem : WMIHyperVAPIObject<Msvm_KvpExchangeDataItem>
    {
        public string Data => _this.Wmi_Data;
        public string Name => _this.Wmi_Name;
        public ushort Source => _this.Wmi_Source;
    }
    public class Msvm_PlannedComputerSystem : CIM_ComputerSystem<Msvm_PlannedComputerSystem>
    {
        public Msvm_PlannedComputerSystem() : base()
        { }
        public Msvm_PlannedComputerSystem(System.Management.ManagementObject wmiObject) : base(wmiObject)
        { }
    }

    public class Msvm_ResourceAllocationSettingData : CIM_ResourceAllocationSettingData<Msvm_ResourceAllocationSettingData>
    {
        public Msvm_ResourceAllocationSettingData() : base() { }
        public Msvm_ResourceAllocationSettingData(System.Management.ManagementObject wmiObject) : base(wmiObject) { }

        /// <summary>
        /// The as-cast yields null, rather than throwing, when the value is missing or not a string
        /// array.
        /// </summary>
        public string[] Connection => Dynamic.WMI_Connection as string[];
        /// <summary>
        /// A direct cast, unlike the as-casts beside it, so a null value throws at runtime instead
        /// of giving a default.
        /// </summary>
        public ResourceType ResourceType => (ResourceType)Dynamic.WMI_ResourceType;
        public string ResourceSubType => Dynamic.WMI_ResourceSubType as string;
        public static readonly string ResourceSubType_MSVHD = "Microsoft Virtual Hard Disk";
    }

    public class Msvm_SecuritySettingData : WMIHyperVAPIObject<Msvm_SecuritySettingData>
    {
        public Msvm_SecuritySettingData() : base() { }
        public Msvm_SecuritySettingData(System.Management.ManagementObject wmiObject) : base(wmiObject) { }
        /// <summary>
        /// Each flag turns a missing or non-boolean value into false through as bool? and ??, so
        /// absent properties read as disabled.
        /// </summary>
        public bool ShieldingRequested => (Dynamic.WMI_ShieldingRequested as bool?) ?? false;
        public bool DataProtectionRequested => (Dynamic.WMI_DataProtectionRequested as bool?) ?? false;
        public bool KsdEnabled => (Dynamic.WMI_KsdEnabled as bool?) ?? false;
        public bool TpmEnabled => (Dynamic.WMI_TpmEnabled as bool?) ?? false;
        public bool EncryptStateAndVmMigrationTraffic => (Dynamic.WMI_EncryptStateAndVmMigrationTraffic as bool?) ?? false;
        public bool VirtualizationBasedSecurityOptOut => (Dynamic.WMI_VirtualizationBasedSecurityOptOut as bool?) ?? false;
    }
}
