/*
 * Wraps one Hyper-V virtual system settings object from WMI and reads its properties through the
 * base class's dynamic accessor, defaulting to empty strings. Related settings are found by
 * walking the settings-data component association from this object, and VirtualDiskPaths chooses
 * which related class to read by Windows version, taking the first path of each. Parent and
 * snapshot references arrive as WMI path strings and are turned back into wrappers through
 * FromWMIPath. A creation time is taken first from the element name, then from the CreationTime
 * property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.SupportedApplications;
using WelmeVio.Text;
using WelmeVio.WMI;


namespace WelmeVio.HyperV
{
	public class Msvm_VirtualSystemSettingData : WMIHyperVAPIObject<Msvm_VirtualSystemSettingData>
	{
		public Msvm_VirtualSystemSettingData()
		{
		}

		public Msvm_VirtualSystemSettingData(ManagementObject wmiObject) : base(wmiObject)
		{
		}

		/// <summary>
		/// Both this and StorageSettings are lazy: each enumeration calls GetComponents again
		/// rather than reusing a cached list.
		/// </summary>
		public IEnumerable<Msvm_ResourceAllocationSettingData> Components => GetComponents<Msvm_ResourceAllocationSettingData>();

		public IEnumerable<Msvm_StorageAllocationSettingData> StorageSettings => GetComponents<Msvm_StorageAllocationSettingData>();

		public IEnumerable<string> VirtualDiskPaths
		{
			get
			{
				// When the host reports Windows2008r2, paths come from storage allocation
				// HostResource; on any other version they come from resource allocation
				// Connection.
				if (WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows2008r2)
				{
					return GetVirtualDiskPathsFromStorageSettings();
				}

				return GetVirtualDiskPathsFromComponents();
			}
		}

		public bool HasParent
		{
			get
			{
				// Any exception while reading Parent is swallowed and reported as having no
				// parent.
				try
				{
					return !StringHelper.IsNullOrWhiteSpace(Parent);
                }
                catch
                {
                }
				return false;
			}
		}

		public Msvm_VirtualSystemSettingData ParentSettings
		{
			get
			{
				Msvm_VirtualSystemSettingData result = null;
				string parent = Parent;
				// The result stays null when Parent is empty or whitespace.
				if (!StringHelper.IsNullOrWhiteSpace(parent))
				{
					result = WMIDynamicObject<Msvm_VirtualSystemSettingData>.FromWMIPath(parent);
				}
				return result;
			}
		}

		/// <summary>
		/// Each string property returns String.Empty when the underlying value is absent or not a
		/// string, so callers need no null checks; ContainerRuntimeType instead yields null when
		/// the value is not a byte.
		/// </summary>
		public string ConfigurationDataRoot => Dynamic.WMI_ConfigurationDataRoot as string ?? String.Empty;

		public string ConfigurationFile => Dynamic.WMI_ConfigurationFile as string ?? String.Empty;

		public string ConfigurationID => Dynamic.WMI_ConfigurationID as string ?? String.Empty;

		public byte? ContainerRuntimeType => Dynamic.WMI_ContainerRuntimeType as byte?;

		public string CreationTime => Dynamic.WMI_CreationTime as string ?? String.Empty;

		public string SnapshotDataRoot => Dynamic.WMI_SnapshotDataRoot as string ?? String.Empty;

		public string SuspendDataRoot => Dynamic.WMI_SuspendDataRoot as string ?? String.Empty;

		public string SwapFileDataRoot => Dynamic.WMI_SwapFileDataRoot as string ?? String.Empty;

		public string LogDataRoot => Dynamic.WMI_LogDataRoot as string ?? String.Empty;

		public string RecoveryFile => Dynamic.WMI_RecoveryFile as string ?? String.Empty;

		public string VirtualSystemIdentifier => Dynamic.WMI_VirtualSystemIdentifier as string ?? String.Empty;

		public string VirtualSystemSubType => Dynamic.WMI_VirtualSystemSubType as string ?? String.Empty;

		public string VirtualSystemType => Dynamic.WMI_VirtualSystemType as string ?? String.Empty;

		public string Parent => Dynamic.WMI_Parent as string ?? String.Empty;

		/// <summary>
		/// Known VirtualSystemType values, separating realized and planned systems from the
		/// snapshot kinds, including the replica ones.
		/// </summary>
		public static readonly string SystemType_RealizedSystem = "Microsoft:Hyper-V:System:Realized";

		public static readonly string SystemType_PlannedSystem = "Microsoft:Hyper-V:System:Planned";

		public static readonly string SystemType_RealizedSnapshot = "Microsoft:Hyper-V:Snapshot:Realized";

		public static readonly string SystemType_RecoverySnapshot = "Microsoft:Hyper-V:Snapshot:Recovery";

		public static readonly string SystemType_PlannedSnapshot = "Microsoft:Hyper-V:Snapshot:Planned";

		public static readonly string SystemType_MissingSnapshot = "Microsoft:Hyper-V:Snapshot:Missing";

		public static readonly string SystemType_StandardReplicaSnapshot = "Microsoft:Hyper-V:Snapshot:Replica:Standard";

		public static readonly string SystemType_ApplicationConsistentReplicaSnapshot = "Microsoft:Hyper-V:Snapshot:Replica:ApplicationConsistent";

		public static readonly string SystemType_PlannedFailoverReplicaSnapshot = "Microsoft:Hyper-V:Snapshot:Replica:PlannedFailover";

		public Msvm_SecuritySettingData GetSecuritySettingData()
		{
			ManagementObjectCollection related = WMIObject.GetRelated(WMIDynamicObject<Msvm_SecuritySettingData>.ClassName);
			// Returns the first related security settings object, or null when the association
			// yields none.
			return (from Msvm_SecuritySettingData o in (from ManagementObject o in related
														select new Msvm_SecuritySettingData(o)).Cast<Msvm_SecuritySettingData>()
					select o).FirstOrDefault();
		}

		public DateTime? DetermineCreationTime()
		{
			try
			{
				// Takes the first parenthesised group that contains a hyphen, such as "(A-B)".
				// Hyphens and brackets become spaces, so " A B " is parsed with the current
				// culture as a local time.
				string dateText = Regex.Match(ElementName, "\\([^\\(\\)]+-.*?\\)").Value;
				if (!StringHelper.IsNullOrEmpty(dateText))
				{
					dateText = dateText.Replace('-', ' ').Replace('(', ' ').Replace(')', ' ');
					DateTime value;
					if (DateTime.TryParse(dateText, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out value))
					{
						return new Nullable<DateTime>(value);
					}
				}
				// Falls back to the CreationTime property only when the name gives no parsable
				// time.
				DateTime dateTime = CreationTimeToDateTime(CreationTime);
				// A value equal to the constant built here, converted to local time, counts as no
				// creation time, and the method then returns null.
				if (!dateTime.Equals(new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime()))
				{
					return new Nullable<DateTime>(dateTime);
				}
			}
			catch (Exception exception)
			{
				// Parse or WMI errors are logged, and the method returns null instead of throwing.
				EventLog.LogError(ErrorLevel.Error, "Msvm_VirtualSystemSettingData", "", "Error determining checkpoint creation time", exception);
			}
			return null;
		}

		public static DateTime CreationTimeToDateTime(string creationTime)
		{
			if (StringHelper.IsNullOrEmpty(creationTime))
			{
				return DateTime.MinValue;
			}
			DateTime result;
			// Only the part before the first '.' is parsed, as exactly yyyyMMddHHmmss read as UTC.
			// With AssumeUniversal and no AdjustToUniversal, the result comes back as local time,
			// and any failure gives DateTime.MinValue.
			if (DateTime.TryParseExact(creationTime.Split(new char[]
			{
				'.'
			}).FirstOrDefault<string>(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out result))
			{
				return result;
			}
			return DateTime.MinValue;
		}

		public static Msvm_VirtualSystemSettingData FromInvocationResult(WMIDynamicInvocationResult invocationResult)
		{
			Msvm_VirtualSystemSettingData result = null;
			if (invocationResult != null)
			{
				object snapshotValue;
				// The snapshot path is looked up first among the out arguments, then among the ref
				// arguments.
				if (!invocationResult.OutArguments.TryGetValue("ResultingSnapshot", out snapshotValue))
				{
					invocationResult.RefArguments.TryGetValue("ResultingSnapshot", out snapshotValue);
				}
				string snapshotPath = snapshotValue.As<string>();
				// The result stays null when the invocation result is null or the path is empty or
				// whitespace.
				if (!StringHelper.IsNullOrWhiteSpace(snapshotPath))
				{
					result = WMIDynamicObject<Msvm_VirtualSystemSettingData>.FromWMIPath(snapshotPath);
				}
			}
			return result;
		}

		private IEnumerable<T> GetComponents<T>() where T : WMIDynamicObject<T>, new()
		{
			// Queries the component association with this object in the GroupComponent role and
			// the results in the PartComponent role. Because typeof(T).Name is used as the related
			// class, T's name must match the WMI class name.
			ManagementObjectCollection related = WMIObject.GetRelated(typeof(T).Name, WMIHelper.WMIClass_Msvm_VirtualSystemSettingDataComponent, null, null, WMIHelper.WMIProperty_Msvm_VirtualSystemSettingDataComponent_PartComponent, WMIHelper.WMIProperty_Msvm_VirtualSystemSettingDataComponent_GroupComponent, false, null);
			return from ManagementObject o in related
				   select WMIDynamicObject<T>.NewInstance(o);
		}

		private IEnumerable<string> GetVirtualDiskPathsFromStorageSettings()
		{
			using (IEnumerator<Msvm_StorageAllocationSettingData> enumerator = StorageSettings.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Msvm_StorageAllocationSettingData o = enumerator.Current;
					// Only the first HostResource entry is yielded, and settings with a null or
					// empty array are skipped.
					string[] hostResource = o.HostResource;
					if (hostResource != null && hostResource.Length != 0)
					{
						yield return hostResource[0];
					}
				}
				yield break;
			}
		}

		private IEnumerable<string> GetVirtualDiskPathsFromComponents()
		{
			using (IEnumerator<Msvm_ResourceAllocationSettingData> enumerator = Components.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Msvm_ResourceAllocationSettingData o = enumerator.Current;
					// Applies the same filtering over Connection, yielding the first entry of each
					// non-empty array.
					string[] connection = o.Connection;
					if (connection != null && connection.Length != 0)
					{
						yield return connection[0];
					}
				}
				yield break;
			}
		}
	}
}
