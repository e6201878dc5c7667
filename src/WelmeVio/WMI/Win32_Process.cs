/*
 * Wraps a process record as typed read-only properties, each read from the base class's Dynamic
 * object by a WMI_-prefixed member name and converted with an as cast, so a null or differently
 * typed value yields an empty string or zero.
 */
namespace WelmeVio.WMI
{
    public class Win32_Process : WMIDynamicObject<Win32_Process>
    {
        public Win32_Process()
        {
            
        }

        public string Caption { get { return this.Dynamic.WMI_Caption as string ?? string.Empty; } }
        public string CommandLine { get { return this.Dynamic.WMI_CommandLine as string ?? string.Empty; } }
        public string Description { get { return this.Dynamic.WMI_Description as string ?? string.Empty; } }
        public string ExecutablePath { get { return this.Dynamic.WMI_ExecutablePath as string ?? string.Empty; } }

        /// <summary>
        /// The as ushort? cast gives null for any other numeric type, so a boxed int 5 would return
        /// 0.
        /// </summary>
        public ushort ExecutionState { get { return (this.Dynamic.WMI_ExecutionState as ushort?) ?? 0; } }
        
        public string Handle { get { return this.Dynamic.WMI_Handle as string ?? string.Empty; } }
        public string Name { get { return this.Dynamic.WMI_Name as string ?? string.Empty; } }

        public uint ProcessId { get { return (this.Dynamic.WMI_ProcessId as uint?) ?? 0; } }
        public uint SessionId { get { return (this.Dynamic.WMI_SessionId as uint?) ?? 0; } }
        public uint ThreadCount { get { return (this.Dynamic.WMI_ThreadCount as uint?) ?? 0; } }

    }

}
