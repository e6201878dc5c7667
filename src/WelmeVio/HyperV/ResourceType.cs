/*
 * Models a resource-type code as an enum-like class: each public static readonly field is one
 * named ushort value, and conversions from ushort return those shared instances. Field
 * initializers create most instances. The static constructor then assigns the eight storage, port
 * and controller members, whose codes depend on a Windows version check. It also uses reflection
 * to give every public static ResourceType field its field name and register it in a value-keyed
 * dictionary. ToString, GetHashCode and the ushort conversion all read that dictionary, so they
 * rely on the static constructor having finished.
 */
#pragma warning disable 1591

namespace WelmeVio.HyperV
{
    /// <summary>
    ///     Specifies the type of a virtual machine resource. Values within the reserved ranges are mapped to
    ///     DMTF_reserved or Vendor_Reserved.
    /// </summary>

    public class ResourceType
    {
        /// <summary>
        ///     Initializes a new instance of the ResourceType class.
        /// </summary>
        public ResourceType()
        {
            this._value = 0;
        }

        /// <summary>
        ///     Initializes a new instance of the ResourceType class.
        /// </summary>
        public ResourceType(ushort value) : this()
        {
            // Collapses reserved codes to the start of their range so they share one registered
            // instance, e.g. 100 becomes 30 (DMTF_reserved) and 40000 becomes 32768
            // (Vendor_Reserved), while 0 to 29 pass through unchanged.
            if (value >= DMTF_reserved_Range_Min && value <= DMTF_reserved_Range_Max)
                this._value = ResourceType.DMTF_reserved_Range_Min;
            else if (value >= Vendor_Reserved_Range_Min && value <= Vendor_Reserved_Range_Max)
                this._value = ResourceType.Vendor_Reserved_Range_Min;
            else
                this._value = value;
        }

        #region enum values

        /// <summary>
        /// Raw code after range collapsing, so it is never above 32768 for any instance built
        /// through these constructors.
        /// </summary>
        private ushort _value;

        /// <summary>
        /// Maps each registered code to its named instance; filled by the static constructor and
        /// read by ToString and the ushort conversion.
        /// </summary>
        private static System.Collections.Generic.Dictionary<ushort, ResourceType> _values;

        /// <summary>
        /// Together with 0 to 29, these two ranges cover every ushort value, which is what lets
        /// every code map to some registered instance.
        /// </summary>
        private const ushort DMTF_reserved_Range_Min = 30;
        private const ushort DMTF_reserved_Range_Max = 32767;
        private const ushort Vendor_Reserved_Range_Min = 32768;
        private const ushort Vendor_Reserved_Range_Max = 65535;

        public static readonly ResourceType Unknown = new ResourceType(0);

        public static readonly ResourceType Other = new ResourceType(1);

        public static readonly ResourceType Computer_System = new ResourceType(2);

        public static readonly ResourceType Processor = new ResourceType(3);

        public static readonly ResourceType Memory = new ResourceType(4);

        public static readonly ResourceType IDE_Controller = new ResourceType(5);

        public static readonly ResourceType Parallel_SCSI_HBA = new ResourceType(6);

        public static readonly ResourceType FC_HBA = new ResourceType(7);

        public static readonly ResourceType iSCSI_HBA = new ResourceType(8);

        public static readonly ResourceType IB_HCA = new ResourceType(9);

        public static readonly ResourceType Ethernet_Adapter = new ResourceType(10);

        public static readonly ResourceType Other_Network_Adapter = new ResourceType(11);

        public static readonly ResourceType IO_Slot = new ResourceType(12);

        public static readonly ResourceType IO_Device = new ResourceType(13);

        public static readonly ResourceType Diskette_Drive = new ResourceType(14);

        public static readonly ResourceType CD_Drive = new ResourceType(15);

        public static readonly ResourceType DVD_drive = new ResourceType(16);

        /// <summary>
        /// Left unassigned here because the static constructor picks their codes, which differ
        /// between its two branches.
        /// </summary>
        public static readonly ResourceType Disk_Drive;
        public static readonly ResourceType Tape_Drive;
        public static readonly ResourceType Storage_Extent;
        public static readonly ResourceType Other_Storage_Device;
        public static readonly ResourceType Serial_port;
        public static readonly ResourceType Parallel_port;
        public static readonly ResourceType USB_controller;
        public static readonly ResourceType Graphics_controller;

        public static readonly ResourceType Firewire_Controller = new ResourceType(25);

        public static readonly ResourceType Partitionable_Unit = new ResourceType(26);

        public static readonly ResourceType Base_Partitionable_Unit = new ResourceType(27);

        public static readonly ResourceType Power_Supply = new ResourceType(28);

        public static readonly ResourceType Cooling_Device = new ResourceType(29);

        public static readonly ResourceType DMTF_reserved = new ResourceType(30);

        public static readonly ResourceType Vendor_Reserved = new ResourceType(32768);

        #endregion enum values

        /// <summary>
        ///     Gets a System.String representing the name of the current value.
        /// </summary>
        public string Name
        {
            get { return this._name; }
        }

        /// <summary>
        ///     Gets the underlying value (of type System.UInt16) of the current value.
        /// </summary>
        /// <value>
        ///     The underlying value (of type System.UInt16) of the current value.
        /// </value>
        public ushort Value
        {
            get { return this._value; }
        }

        /// <summary>
        /// Stays empty until the static constructor copies in the field name, and stays empty for
        /// instances built directly with a constructor.
        /// </summary>
        private string _name = string.Empty;

        static ResourceType()
        {
            // When this check passes, disk, tape, storage extent and other storage take 17 to 20
            // ahead of the ports and controllers; the else branch uses the other order, so
            // Disk_Drive is 17 here but 22 there.
            if (SupportedApplications.WindowsInfo.Instance.IsServerPost2008R2 || !SupportedApplications.WindowsInfo.Instance.PreWindows8)
            {
                Disk_Drive = new ResourceType(17);
                Tape_Drive = new ResourceType(18);
                Storage_Extent = new ResourceType(19);
                Other_Storage_Device = new ResourceType(20);
                Serial_port = new ResourceType(21);
                Parallel_port = new ResourceType(22);
                USB_controller = new ResourceType(23);
                Graphics_controller = new ResourceType(24);
            }
            else
            {
                Serial_port = new ResourceType(17);
                Parallel_port = new ResourceType(18);
                USB_controller = new ResourceType(19);
                Graphics_controller = new ResourceType(20);
                Storage_Extent = new ResourceType(21);
                Disk_Drive = new ResourceType(22);
                Tape_Drive = new ResourceType(23);
                Other_Storage_Device = new ResourceType(24);
            }

            // C# runs the field initializers above before this body, so every field read below
            // already holds an instance.
            ResourceType._values = new System.Collections.Generic.Dictionary<ushort, ResourceType>();
            System.Reflection.FieldInfo[] fields =
                typeof (ResourceType).GetFields(System.Reflection.BindingFlags.Static
                                                | System.Reflection.BindingFlags.Public
                                                | System.Reflection.BindingFlags.GetField);

            // Only fields of type ResourceType are registered; if two fields shared a code, the
            // later one would overwrite the earlier dictionary entry.
            foreach (System.Reflection.FieldInfo field in
                System.Linq.Enumerable.Where(fields, f => f.FieldType == typeof (ResourceType)))
            {
                ResourceType value = field.GetValue(null) as ResourceType;
                if (value != null)
                {
                    // The field name becomes Name and the result of ToString, e.g. the instance
                    // for code 10 gets Ethernet_Adapter.
                    value._name = field.Name;
                    ResourceType._values[value.Value] = value;
                }
            }
        }

        /// <summary>
        ///     Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes the text from ToString, which depends only on Value, so instances that Equals
            // treats as equal hash alike.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        ///     Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        public override bool Equals(object obj)
        {
            bool equal = false;
            // The is check already rejects null; equality compares codes only, so a directly
            // constructed instance equals the registered one with the same code.
            if (obj is ResourceType && obj != null)
                equal = ((ResourceType) obj).Value == this.Value;
            return equal;
        }

        /// <summary>
        ///     Returns a System.String containing the name of the current value.
        /// </summary>
        public override string ToString()
        {
            // Falls back to the number as text when the code has no registered instance.
            string strValue = this.Value.ToString();
            ResourceType value;
            if (ResourceType._values.TryGetValue(this._value, out value))
                strValue = value.Name;
            return strValue;
        }

        /// <summary>
        ///     Defines an implicit conversion of a System.UInt16 to a ResourceType.
        /// </summary>
        public static implicit operator ResourceType(ushort value)
        {
            ResourceType enumValue;
            // Known codes return the shared instance. Other codes go through the constructor's
            // range collapsing and are looked up again, e.g. 500 becomes 30 and returns
            // DMTF_reserved. Because 0 through 30 and 32768 are all registered, every ushort
            // resolves to an instance.
            if (!ResourceType._values.TryGetValue(value, out enumValue))
            {
                enumValue = new ResourceType(value);
                ResourceType._values.TryGetValue(enumValue.Value, out enumValue);
            }
            return enumValue;
        }

        /// <summary>
        ///     Defines an implicit conversion of a ResourceType to an integral value.
        /// </summary>
        public static implicit operator ushort(ResourceType value)
        {
            // Returns the collapsed code, so a value converted in and back out can differ, e.g.
            // 500 comes back as 30; value must not be null.
            return value._value;
        }
    }
}

#pragma warning restore 1591
