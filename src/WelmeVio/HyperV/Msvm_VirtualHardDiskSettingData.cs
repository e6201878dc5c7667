/*
 * Wraps a WMI object for virtual hard disk settings, exposing its fields as typed read-only
 * properties with fixed fallbacks.
 */
using System;
using System.Management;

namespace WelmeVio.HyperV
{
	public class Msvm_VirtualHardDiskSettingData : WMIHyperVAPIObject<Msvm_VirtualHardDiskSettingData>
	{
		public Msvm_VirtualHardDiskSettingData()
			: base()
		{

		}

		public Msvm_VirtualHardDiskSettingData(ManagementObject wmiObject)
			: base(wmiObject)
		{

		}

		#region PROPERTIES SPECIFIC TO THIS WMI-OBJECT TYPE

		/// <summary>
		/// The as-cast gives null for a missing value or any other boxed type, such as a boxed int,
		/// so both cases fall back to 2.
		/// </summary>
		public ushort Type { get { return this.Dynamic.WMI_Type as ushort? ?? 2; } }
		public ushort Format { get { return this.Dynamic.WMI_Format as ushort? ?? 2; } }
		/// <summary>
		/// Missing or non-string paths come back as an empty string, never null.
		/// </summary>
		public string Path { get { return this.Dynamic.WMI_Path as string ?? string.Empty; } }
		public string ParentPath { get { return this.Dynamic.WMI_ParentPath as string ?? string.Empty; } }
		/// <summary>
		/// Zero here can mean unset or mistyped as well as a real zero.
		/// </summary>
		public ulong MaxInternalSize { get { return this.Dynamic.WMI_MaxInternalSize as ulong? ?? 0ul; } }
		public uint BlockSize { get { return this.Dynamic.WMI_BlockSize as uint? ?? 0u; } }
		public uint LogicalSectorSize { get { return this.Dynamic.WMI_LogicalSectorSize as uint? ?? 0u; } }
		public uint PhysicalSectorSize { get { return this.Dynamic.WMI_PhysicalSectorSize as uint? ?? 0u; } }
		public string VirtualDiskId { get { return this.Dynamic.WMI_VirtualDiskId as string ?? string.Empty; } }

		#endregion
	}
}
