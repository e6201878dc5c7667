using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace WelmeVio.HyperV
{
	public static partial class HyperVHelper
	{
		/// <summary>
		/// How long a guest operation (a checkpoint taken, renamed or removed) may run.
		/// </summary>
		public static int GuestOperationTimeoutMs { get; set; } = (int)TimeSpan.FromMinutes(10).TotalMilliseconds;

		/// <summary>
		/// The guests whose id (the Name of their computer system, as the Hyper-V writer's
		/// component names them) is the one given.
		/// </summary>
		public static IEnumerable<Msvm_ComputerSystem> GetComputerSystemFromId(string guestId)
		{
			return Msvm_ComputerSystem.Instances.Where(vm => string.Equals(vm.Name, guestId, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The checkpoints (realized snapshots) of the guest with that id.
		/// </summary>
		public static IEnumerable<Msvm_VirtualSystemSettingData> GetSnapshots(string guestId)
		{
			return Msvm_VirtualSystemSettingData.Instances.Where(settings =>
				string.Equals(settings.VirtualSystemIdentifier, guestId, StringComparison.OrdinalIgnoreCase)
				&& settings.VirtualSystemType == Msvm_VirtualSystemSettingData.SystemType_RealizedSnapshot);
		}

		/// <summary>
		/// Takes a checkpoint of the guest; null when no guest has that id.
		/// </summary>
		public static Msvm_VirtualSystemSettingData CreateGuestSnapshot(string guestId)
		{
			Msvm_ComputerSystem guest = GetComputerSystemFromId(guestId).FirstOrDefault();
			return guest == null ? null : Msvm_VirtualSystemSnapshotService.Instance.CreateSnapshot(guest);
		}

		/// <summary>
		/// Gives the guest's checkpoint the name shown in Hyper-V Manager.
		/// </summary>
		public static void RenameGuestSnapshot(string guestId, Msvm_VirtualSystemSettingData snapshot, string name)
		{
			snapshot.ElementName = name;
			Msvm_ConcreteJob job;
			uint result = Msvm_VirtualSystemManagementService.Instance.ModifySystemSettings(snapshot, out job);
			if (result == IO.WMIHelper.ReturnValue_JobStarted && !Msvm_ConcreteJob.Wait(job, GuestOperationTimeoutMs))
				throw new TimeoutException(string.Format("Renaming the checkpoint of guest {0} timed out", guestId));
			if (result != 0 && result != IO.WMIHelper.ReturnValue_JobStarted)
				throw new ExternalException(string.Format("Failed renaming the checkpoint of guest {0}", guestId), Convert.ToInt32(result));
		}

		/// <summary>
		/// Removes the checkpoint; the guest only names it in the error.
		/// </summary>
		public static void DeleteGuestSnapshot(Msvm_VirtualSystemSettingData snapshot, Msvm_ComputerSystem guest)
		{
			try
			{
				Msvm_VirtualSystemSnapshotService.Instance.DestroySnapshot(snapshot);
			}
			catch (ExternalException e)
			{
				throw new ExternalException(string.Format("Failed removing checkpoint {0} of guest {1}", snapshot.ElementName, guest == null ? "(unknown)" : guest.Name), e);
			}
		}
	}
}
