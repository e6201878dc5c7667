/*
 * Exposes selected Win32_ComputerSystem values from the base class's Dynamic object as typed
 * properties. Each getter reads one WMI_ member, casts it with as, and returns an empty string,
 * zero or false when that value is null or of another type, so callers never receive null.
 * PCSystemTypeEx is also gated by a Windows version check.
 */
using System.Management;

namespace WelmeVio.WMI
{
	//============================================================
	public class Win32_ComputerSystem : WMIDynamicObject<Win32_ComputerSystem>
	{
		//------------------------------------------------------------
		public Win32_ComputerSystem() : base() { }
		//------------------------------------------------------------
		public string Manufacturer { get { return Dynamic.WMI_Manufacturer as string ?? string.Empty; } }
		//------------------------------------------------------------
		public string Model { get { return Dynamic.WMI_Model as string ?? string.Empty; } }
		//------------------------------------------------------------
		public ushort PCSystemType { get { return Dynamic.WMI_PCSystemType as ushort? ?? default(ushort); } }
		//------------------------------------------------------------
		public ushort PCSystemTypeEx
		{
			get
			{
				// The property is read only when WindowsInfo reports support; otherwise 0 is
				// returned, the same value a missing property gives, so callers cannot tell the
				// two cases apart.
				if (SupportedApplications.WindowsInfo.Instance.IsPCSystemTypeExSupported)
					return Dynamic.WMI_PCSystemTypeEx as ushort? ?? default(ushort);
                else
				    return 0;
			}
		}
		//------------------------------------------------------------
		public bool PartOfDomain { get { return Dynamic.WMI_PartOfDomain as bool? ?? default(bool); } }
		//------------------------------------------------------------
		public string SystemType { get { return Dynamic.WMI_SystemType as string ?? string.Empty; } }
		//------------------------------------------------------------
		public uint NumberOfProcessors { get { return Dynamic.WMI_NumberOfProcessors as uint? ?? default(uint); } }
		//------------------------------------------------------------
		public uint NumberOfLogicalProcessors { get { return Dynamic.WMI_NumberOfLogicalProcessors as uint? ?? default(uint); } }
	}
}
