namespace WelmeVio.WMI
{
    public class Win32_Processor : WMIDynamicObject<Win32_Processor>
    {
        public Win32_Processor()
        {
            
        }

        /// <summary>
        /// Architecture of the processor, which can be one of the following values:
        /// 
        /// 0- x86
        /// 
        /// 1- MIPS
        /// 
        /// 2- Alpha
        /// 
        /// 3- PowerPC
        /// 
        /// 6- Intel Itanium-based
        /// 
        /// 9- x64
        /// </summary>
        public ushort Architecture { get { return (this.Dynamic.WMI_Architecture as ushort?) ?? 0; } }

        /// <summary>
        /// Processor Family Types
        /// 
        /// WMI documentation: http://msdn.microsoft.com/en-us/library/aa394373.aspx
        /// 
        /// Microsoft documentation:  http://msdn.microsoft.com/en-US/library/windows/desktop/aa394373(v=vs.85).aspx
        /// </summary>
        public ushort Family { get { return (this.Dynamic.WMI_Family as ushort?) ?? 0; } }

        /// <summary>
        /// Gets  the enumeration value for the X processorType where x is the
        /// named field associated with the value.
        /// </summary>
        public ProcessorTypes ProcessorType { get { return (ProcessorTypes) ((this.Dynamic.WMI_ProcessorType as ushort?) ?? (ushort) ProcessorTypes.Unknown); } }
        /// <summary>
        /// A missing or non-uint value reads as 0.
        /// </summary>
        public uint NumberOfCores { get { return (this.Dynamic.WMI_NumberOfCores as uint?) ?? 0; } }

        public uint NumberOfEnabledCore
        {
            get
            {
                // Reading this member may throw where the system does not provide it, so it is
                // guarded.
                try
                {
                    return (this.Dynamic.WMI_NumberOfEnabledCore as uint?) ?? 0;
                }
                catch
                {
                    // Only an exception falls back to the total core count; a missing value still
                    // gives 0.
                    return NumberOfCores; // fallback to this - should really work which is really what one should use it for.
                }
            }
        }

        public uint NumberOfLogicalProcessors { get { return (this.Dynamic.WMI_NumberOfLogicalProcessors as uint?) ?? 0; } }


        /// <summary>
        /// Numbers match the raw ProcessorType values; a value outside this list is cast through
        /// unchanged rather than rejected.
        /// </summary>
        public enum ProcessorTypes
        {
            Other = 1,
            /// <summary>
            /// Also the value used when ProcessorType is missing, rather than 0.
            /// </summary>
            Unknown = 2,
            CentralProcessor = 3,
            MathProcessor = 4,
            DSPProcessor = 5,
            VideoProcessor = 6
        }
    }

}
