using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WelmeVio.HyperV
{
	/// <summary>
	/// What a guest's rapid recovery from a backup asks of the host: a guest's configuration
	/// (the XML of hosts before 2016) read, copied under new ids and pointed at other files, or
	/// imported, checked and realized through WMI; a guest shut down or removed; the management
	/// service restarted to pick up registered configurations.
	/// </summary>
	public static partial class HyperVHelper
	{
		private const string ManagementServiceName = "vmms";

		/// <summary>
		/// The name a recovered guest gets; {0} is the name of the guest backed up.
		/// </summary>
		public static string RecoveredHyperVGuestNameFormat { get; set; } = "{0} (Recovered)";

		/// <summary>
		/// Where Hyper-V looks for the links to the guests' configurations it registers.
		/// </summary>
		public static string HyperVGuestConfigRegistrationFolder
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\Hyper-V\Virtual Machines"); }
		}

		/// <summary>
		/// Where Hyper-V looks for the links to the guests' checkpoint configurations.
		/// </summary>
		public static string HyperVGuestSnapshotsRegistrationFolder
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\Hyper-V\Snapshots"); }
		}

		public static void StopHyperVManagementService()
		{
			using (ServiceController service = new ServiceController(ManagementServiceName))
			{
				if (service.Status != ServiceControllerStatus.Stopped)
					service.Stop();
				service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(GuestOperationTimeoutMs));
			}
		}

		public static void StartHyperVManagementService()
		{
			using (ServiceController service = new ServiceController(ManagementServiceName))
			{
				if (service.Status != ServiceControllerStatus.Running)
					service.Start();
				service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(GuestOperationTimeoutMs));
			}
		}

		public static void RestartHyperVManagementService()
		{
			StopHyperVManagementService();
			StartHyperVManagementService();
		}

		/// <summary>
		/// Shuts the guest down through its integration services (forced when asked); true once
		/// it is off, false where it has no shutdown service or does not stop in time.
		/// </summary>
		public static bool ShutdowndGuest(string guestId, bool force)
		{
			Msvm_ComputerSystem guest = GetComputerSystemFromId(guestId).FirstOrDefault();
			if (guest == null)
				throw new ArgumentException(string.Format("No guest has the id {0}", guestId), "guestId");
			if (guest.EnabledState == Msvm_ComputerSystem.EnabledState_Disabled)
				return true;
			ManagementObject shutdown = guest.WMIObject.GetRelated("Msvm_ShutdownComponent").Cast<ManagementObject>().FirstOrDefault();
			if (shutdown == null)
				return false;
			shutdown.InvokeMethod("InitiateShutdown", new object[] { force, "Recovery of the guest from its backup" });
			DateTime until = DateTime.UtcNow.AddMilliseconds(GuestOperationTimeoutMs);
			while (DateTime.UtcNow < until)
			{
				guest = GetComputerSystemFromId(guestId).FirstOrDefault();
				if (guest == null || guest.EnabledState == Msvm_ComputerSystem.EnabledState_Disabled)
					return true;
				System.Threading.Thread.Sleep(1000);
			}
			return false;
		}

		/// <summary>
		/// Removes the guest (realized or planned) whose id (Name or InstanceID) is the one given;
		/// nothing where none has it.
		/// </summary>
		public static void DestroyGuest(string guestId)
		{
			Msvm_ConcreteJob job;
			uint result;
			Msvm_ComputerSystem guest = Msvm_ComputerSystem.Instances.FirstOrDefault(vm => IsGuest(guestId, vm.Name, vm.InstanceID));
			if (guest != null)
				result = Msvm_VirtualSystemManagementService.InstanceThrows.DestroySystem(guest, out job);
			else
			{
				Msvm_PlannedComputerSystem planned = Msvm_PlannedComputerSystem.Instances.FirstOrDefault(vm => IsGuest(guestId, vm.Name, vm.InstanceID));
				if (planned == null)
					return;
				result = Msvm_VirtualSystemManagementService.InstanceThrows.DestroySystem(planned, out job);
			}
			WaitForResult(result, job, "Removing guest " + guestId);
		}

		/// <summary>
		/// Imports the guest's configuration as a planned system, under a new id, its checkpoints
		/// from the folder given.
		/// </summary>
		public static Msvm_PlannedComputerSystem ImportSystemDefinition(string guestConfigurationFile, string snapshotFolder, bool generateNewSystemIdentifier = true)
		{
			Msvm_PlannedComputerSystem importedSystem;
			Msvm_ConcreteJob job;
			uint result = Msvm_VirtualSystemManagementService.InstanceThrows.ImportSystemDefinition(guestConfigurationFile, snapshotFolder, generateNewSystemIdentifier, out importedSystem, out job);
			WaitForResult(result, job, "Importing guest configuration " + guestConfigurationFile);
			return importedSystem;
		}

		/// <summary>
		/// Points the planned system's disks that stand in the maps (a file made during the
		/// backup at its moved copy first) at their mapped files, then has Hyper-V check it:
		/// false with the errors it reports.
		/// </summary>
		public static bool ValidatePlannedSystem(Msvm_PlannedComputerSystem plannedSystem, out IEnumerable<string> errors, IDictionary<string, string> guestFilesMap, IDictionary<string, string> guestFilesCreatedDuringBackupMap)
		{
			foreach (Msvm_StorageAllocationSettingData storage in plannedSystem.GetSettingData().StorageSettings.ToList())
			{
				string[] hostResource = storage.HostResource;
				string mapped;
				if (hostResource == null || hostResource.Length == 0)
					continue;
				if ((!guestFilesCreatedDuringBackupMap.TryGetValue(hostResource[0], out mapped) || string.IsNullOrEmpty(mapped))
					&& !guestFilesMap.TryGetValue(hostResource[0], out mapped))
					continue;
				hostResource[0] = mapped;
				storage.HostResource = hostResource;
				Msvm_VirtualSystemManagementService.InstanceThrows.ModifyResourceSettings(new[] { storage });
			}

			Msvm_ConcreteJob job;
			uint result = Msvm_VirtualSystemManagementService.InstanceThrows.ValidatePlannedSystem(plannedSystem, out job);
			if (result == IO.WMIHelper.ReturnValue_JobStarted && job != null)
				job.Wait(GuestOperationTimeoutMs);
			IList<string> jobErrors = new List<string>();
			if (result == 0 || (job != null && job.IsSuccessful()))
			{
				errors = jobErrors;
				return true;
			}
			if (job != null)
				job.GetErrors(out jobErrors);
			if (jobErrors.Count == 0)
				jobErrors.Add(string.Format("Validation of the planned guest {0} failed with code {1}", plannedSystem.Name, result));
			errors = jobErrors;
			return false;
		}

		/// <summary>
		/// Turns the planned system into a guest of the host.
		/// </summary>
		public static Msvm_ComputerSystem RealizePlannedSystem(Msvm_PlannedComputerSystem plannedSystem)
		{
			Msvm_ComputerSystem resultingSystem;
			Msvm_ConcreteJob job;
			uint result = Msvm_VirtualSystemManagementService.InstanceThrows.RealizePlannedSystem(plannedSystem, out resultingSystem, out job);
			if (result != 0)
				throw new ExternalException(string.Format("Realizing the planned guest {0} failed", plannedSystem.Name), (int)result);
			return resultingSystem;
		}

		/// <summary>
		/// Gives the planned system the name shown in Hyper-V Manager.
		/// </summary>
		public static void RenameGuest(Msvm_PlannedComputerSystem plannedSystem, string name)
		{
			Msvm_VirtualSystemSettingData settings = plannedSystem.GetSettingData();
			settings.ElementName = name;
			Msvm_ConcreteJob job;
			uint result = Msvm_VirtualSystemManagementService.InstanceThrows.ModifySystemSettings(settings, out job);
			WaitForResult(result, job, "Renaming guest " + plannedSystem.Name);
		}

		/// <summary>
		/// Gives the guest of the configuration file the name given.
		/// </summary>
		public static void RenameGuest(string guestConfigurationFile, string name)
		{
			XDocument configuration = XDocument.Load(guestConfigurationFile);
			XElement nameElement = configuration.Descendants("properties").Elements("name").FirstOrDefault();
			if (nameElement == null)
				throw new InvalidDataException(string.Format("{0} names no guest", guestConfigurationFile));
			nameElement.Value = name;
			configuration.Save(guestConfigurationFile);
		}

		/// <summary>
		/// The guest's id the configuration file holds (its global id, else its file name);
		/// Guid.Empty where it holds none.
		/// </summary>
		public static Guid GetGuestId(string guestConfigurationFile)
		{
			Guid id;
			XElement globalId = XDocument.Load(guestConfigurationFile).Descendants("global_id").FirstOrDefault();
			if (globalId != null && Guid.TryParse(globalId.Value, out id))
				return id;
			return Guid.TryParse(Path.GetFileNameWithoutExtension(guestConfigurationFile), out id) ? id : Guid.Empty;
		}

		/// <summary>
		/// The files and folders the configuration file names: its values that are full paths.
		/// </summary>
		public static IEnumerable<string> GetGuestPaths(string guestConfigurationFile)
		{
			return PathElements(XDocument.Load(guestConfigurationFile)).Select(e => e.Value.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
		}

		/// <summary>
		/// Points the paths of the configuration file that stand in the map at their mapped
		/// paths. With renamedDuringBackup, a mapped file that isn't there is taken at the name a
		/// file made during the backup was moved to, where that is there.
		/// </summary>
		public static void UpdateGuestPaths(string guestConfigurationFile, IDictionary<string, string> mappedPaths, bool renamedDuringBackup)
		{
			var map = new Dictionary<string, string>(mappedPaths, StringComparer.OrdinalIgnoreCase);
			XDocument configuration = XDocument.Load(guestConfigurationFile);
			foreach (XElement element in PathElements(configuration))
			{
				string mapped;
				if (!map.TryGetValue(element.Value.Trim(), out mapped) || string.IsNullOrEmpty(mapped))
					continue;
				if (renamedDuringBackup && !File.Exists(mapped) && File.Exists(GetNewNameForFileCreatedDuringBackup(mapped)))
					mapped = GetNewNameForFileCreatedDuringBackup(mapped);
				element.Value = mapped;
			}
			configuration.Save(guestConfigurationFile);
		}

		/// <summary>
		/// The name a file Hyper-V made during the backup is moved to beside itself, so the guest's
		/// own file of that name can take its place.
		/// </summary>
		public static string GetNewNameForFileCreatedDuringBackup(string path)
		{
			return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "-BackupSnapshot" + Path.GetExtension(path));
		}

		/// <summary>
		/// Copies the configuration file into the root folder as the configuration of the new id,
		/// every id of the map in it changed to its new id; returns the copy's path.
		/// </summary>
		public static string CopyGuestConfigWithNewId(Guid newGuestId, string guestConfigurationFile, bool isCreatedDuringBackupFile, Guid newConfigId, string rootDir, IDictionary<Guid, Guid> idMap)
		{
			string configuration = File.ReadAllText(guestConfigurationFile);
			foreach (KeyValuePair<Guid, Guid> ids in idMap)
				configuration = Regex.Replace(configuration, Regex.Escape(ids.Key.ToString("D")), ids.Value.ToString("D").ToUpper(), RegexOptions.IgnoreCase);
			string copy = Path.Combine(rootDir, newConfigId.ToString("D").ToUpper() + Path.GetExtension(guestConfigurationFile));
			File.WriteAllText(copy, configuration);
			return copy;
		}

		/// <summary>
		/// Whether the file is a guest configuration (.xml of hosts before 2016, .vmcx after).
		/// </summary>
		public static bool IsGuestConfigurationFile(string path)
		{
			string extension = Path.GetExtension(path ?? string.Empty).ToLowerInvariant();
			return extension == ".xml" || extension == ".vmcx";
		}

		/// <summary>
		/// Whether the file is the configuration of the guest with that id (named after it).
		/// </summary>
		public static bool IsGuestConfigurationFile(string guestId, string path)
		{
			return IsGuestConfigurationFile(path) && string.Equals(Path.GetFileNameWithoutExtension(path), guestId, StringComparison.OrdinalIgnoreCase);
		}

		private static IEnumerable<XElement> PathElements(XDocument configuration)
		{
			return configuration.Descendants().Where(e => !e.HasElements && IsFullPath(e.Value.Trim())).ToList();
		}

		private static bool IsFullPath(string value)
		{
			return value.Length > 2 && ((char.IsLetter(value[0]) && value[1] == ':' && value[2] == '\\') || value.StartsWith(@"\\"));
		}

		private static bool IsGuest(string guestId, string name, string instanceId)
		{
			return string.Equals(name, guestId, StringComparison.OrdinalIgnoreCase) || string.Equals(instanceId, guestId, StringComparison.OrdinalIgnoreCase);
		}

		private static void WaitForResult(uint result, Msvm_ConcreteJob job, string operation)
		{
			if (result == IO.WMIHelper.ReturnValue_JobStarted && job != null)
			{
				if (!job.Wait(GuestOperationTimeoutMs))
					throw new System.TimeoutException(operation + " timed out");
				if (!job.IsSuccessful())
					throw new ExternalException(operation + " failed: " + job.ErrorDescription, job.ErrorCode ?? -1);
			}
			else if (result != 0)
				throw new ExternalException(operation + " failed", (int)result);
		}
	}
}
