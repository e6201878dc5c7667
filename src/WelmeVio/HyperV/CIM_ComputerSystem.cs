/*
 * Wraps a Hyper-V WMI computer-system object and reads its properties through dynamic WMI_
 * members, turning them into typed values with defaults. State changes go through
 * RequestStateChange, which turns the dynamic invocation result into a job and an integer return
 * code. Settings and snapshots are found by walking WMI association classes from the wrapped
 * ManagementObject.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using System.Management;


namespace WelmeVio.HyperV
{
	public class CIM_ComputerSystem<T> : WMIHyperVAPIObject<T>
		where T : WelmeVio.WMI.WMIDynamicObject<T>, new()
	{
		public const ushort EnabledState_Unknown = 0;

		public const ushort EnabledState_Other = 1;

		public const ushort EnabledState_Enabled = 2;

		public const ushort EnabledState_Disabled = 3;

		public CIM_ComputerSystem()
		{
		}

		public CIM_ComputerSystem(ManagementObject wmiObject)
			: base(wmiObject)
		{
		}

		public string Name => ((dynamic)this).WMI_Name as string ?? string.Empty;

		public DateTime? InstallDate
		{
			get
			{
				string installDate = ((dynamic)this).WMI_InstallDate as string;
				// A missing or blank value yields null instead of a conversion error; otherwise
				// the DMTF datetime string is converted.
				if (string.IsNullOrWhiteSpace(installDate))
				{
					return null;
				}
				return ManagementDateTimeConverter.ToDateTime(installDate);
			}
		}

		public ushort EnabledState => ((dynamic)this).WMI_EnabledState as ushort? ?? 0;

		public ushort? HealthState => ((dynamic)this).WMI_HealthState as ushort?;

		public ushort? FailOverReplicationState => ((dynamic)this).WMI_FailOverReplicationState as ushort?;

		public IList<string> StatusDescription => ((dynamic)this).WMI_StatusDescriptions as IList<string>;

		public IList<ushort> OperationalStatus => ((dynamic)this).WMI_OperationalStatus as IList<ushort>;

		public int RequestStateChange(WmiComputerSystemRequestedState requestedState, out Msvm_ConcreteJob job, TimeSpan timeout)
		{
			job = null;
			// Starts at 65535, so a call that does not return an invocation result reports 65535
			// rather than 0.
			int result = ushort.MaxValue;
			object returnValue = ((dynamic)this).WMI_RequestStateChange(RequestedState: requestedState, Job: out job);
			if (returnValue is WelmeVio.WMI.WMIDynamicInvocationResult invocationResult)
			{
				// Replaces whatever the dynamic call put in the out parameter with a job built
				// from the invocation result.
				job = CIM_ConcreteJob<Msvm_ConcreteJob>.FromInvocationResult(invocationResult);
				// 65535 is passed to As as the fallback, matching the initial value.
				result = Convert.ToInt32(ReflectionExtensions.As<uint>(invocationResult.Result, 65535u));
			}
			return result;
		}

		public Msvm_SecuritySettingData GetSecuritySettingData()
		{
			// Yields null when no settings data is associated.
			return GetSettingData()?.GetSecuritySettingData();
		}

		public Msvm_VirtualSystemSettingData GetSettingData()
		{
			// Uses Msvm_SettingsDefineState with this object as ManagedElement and the related
			// object as SettingData; only the first match is kept, or null if there is none.
			return ((IEnumerable<Msvm_VirtualSystemSettingData>)WMIObject.GetRelated(WelmeVio.WMI.WMIDynamicObject<Msvm_VirtualSystemSettingData>.ClassName, WelmeVio.IO.WMIHelper.WMIClass_Msvm_SettingsDefineState, (string)null, (string)null, WelmeVio.IO.WMIHelper.WMIProperty_Msvm_SettingsDefineState_SettingData, WelmeVio.IO.WMIHelper.WMIProperty_Msvm_SettingsDefineState_ManagedElement, false, (EnumerationOptions)null).Cast<ManagementObject>().Select((ManagementObject o) => new Msvm_VirtualSystemSettingData(o))).FirstOrDefault();
		}

		public IList<Msvm_VirtualSystemSettingData> GetSnapshots()
		{
			// Finds related objects in the Dependent role, with this object as Antecedent; returns
			// an empty list when there are none.
			return ((IEnumerable<Msvm_VirtualSystemSettingData>)WMIObject.GetRelated(WelmeVio.WMI.WMIDynamicObject<Msvm_VirtualSystemSettingData>.ClassName, WelmeVio.IO.WMIHelper.WMIClass_Msvm_SnapshotOfVirtualSystem, (string)null, (string)null, WelmeVio.IO.WMIHelper.WMIProperty_Dependent, WelmeVio.IO.WMIHelper.WMIProperty_Antecedent, false, (EnumerationOptions)null).Cast<ManagementObject>().Select((ManagementObject o) => new Msvm_VirtualSystemSettingData(o))).ToList();
		}

		protected static void UpdateScope()
		{
			// Refreshes the shared Msvm_ComputerSystem scope first. When both API version flags
			// are set, the scope for T is then pinned to the v2 namespace.
			WMIHyperVAPIObject<Msvm_ComputerSystem>.UpdateScope();
			if ((WelmeVio.IO.WMIHelper.HyperVAPIVersion & WelmeVio.IO.HyperVAPIVersion.V1AndV2) == WelmeVio.IO.HyperVAPIVersion.V1AndV2)
			{
				WMIHyperVAPIObject<T>.WMIClassScope = "root\\virtualization\\v2";
			}
		}
	}
}
