/*
 * Wraps three Hyper-V snapshot methods of a WMI service at two levels. The out-parameter overloads
 * call the WMI method through the dynamic _this, rebuild the job (and the snapshot) from the
 * returned WMIDynamicInvocationResult, and return the raw code. The parameterless wrappers call
 * those, wait on the job when the code is 4096, and raise an ExternalException for any other
 * nonzero code.
 */
using System;
using System.Management;
using WelmeVio.WMI;
using WelmeVio.IO;
using System.Runtime.InteropServices;

namespace WelmeVio.HyperV
{
	public class Msvm_VirtualSystemSnapshotService : WMIHyperVAPIObject<Msvm_VirtualSystemSnapshotService>
	{
		public Msvm_VirtualSystemSnapshotService() { }
		public Msvm_VirtualSystemSnapshotService(ManagementObject wmiObject) : base(wmiObject) { }

		public uint ApplySnapshot(Msvm_VirtualSystemSettingData snapshot, out Msvm_ConcreteJob job)
		{
			// 2 is returned when the dynamic call does not yield a WMIDynamicInvocationResult;
			// DestroySnapshot and CreateSnapshot use the same default.
			uint result = 2;
			job = null;
			dynamic invocationResult = _this.WMI_ApplySnapshot(Snapshot: snapshot.WMIObject.Path.Path, Job: out job);
			WMIDynamicInvocationResult invocation = invocationResult as WMIDynamicInvocationResult;

			if (invocation != null)
			{
				// The job is taken from the invocation result, replacing whatever the out argument
				// of the dynamic call left.
				job = Msvm_ConcreteJob.FromInvocationResult(invocation);
				result = invocation.Result.As<uint>();
			}

			return result;
		}

		public uint DestroySnapshot(Msvm_VirtualSystemSettingData affectedSnapshot, out Msvm_ConcreteJob job)
		{
			uint result = 2;
			job = null;
			dynamic invocationResult = _this.WMI_DestroySnapshot(AffectedSnapshot: affectedSnapshot.WMIObject.Path.Path, Job: out job);
			WMIDynamicInvocationResult invocation = invocationResult as WMIDynamicInvocationResult;

			if (invocation != null)
			{
				job = Msvm_ConcreteJob.FromInvocationResult(invocation);
				result = invocation.Result.As<uint>();
			}

			return result;
		}

		public uint CreateSnapshot(Msvm_ComputerSystem affectedSystem, string snapshotSettings, UInt16 snapshotType, out Msvm_VirtualSystemSettingData resultingSnapshot, out Msvm_ConcreteJob job)
		{
			uint result = 2;
			job = null;
			resultingSnapshot = null;

			// WMIClassScope is set by the base class from the detected API version; on the older
			// namespace this throws before any WMI call is made.
			if (Msvm_VirtualSystemSnapshotService.WMIClassScope != @"root\virtualization\v2")
				throw new ArgumentException(@"Method only valid for V2 scope - use Msvm_VirtualSystemManagementService.CreateVirtualSystemSnapshot()");

			dynamic invocationResult = _this.WMI_CreateSnapshot
			(
				 AffectedSystem: affectedSystem.WMIObject.Path.Path
				,SnapshotSettings: snapshotSettings
				,SnapshotType: snapshotType
				,ResultingSnapshot: out resultingSnapshot
				,Job: out job
			);
			WMIDynamicInvocationResult invocation = invocationResult as WMIDynamicInvocationResult;

			if (invocation != null)
			{
				job = Msvm_ConcreteJob.FromInvocationResult(invocation);
				resultingSnapshot = Msvm_VirtualSystemSettingData.FromInvocationResult(invocation);
				result = invocation.Result.As<uint>();
			}

			return result;
		}

		/// <summary>
		/// Shared by the three wrappers below; their messages show it in whole seconds, so 90000 ms
		/// prints 90 and 1500 ms prints 1.
		/// </summary>
		private static int Timeout
		{
			get { return HyperVHelper.GuestOperationTimeoutMs; }
		}

		public void ApplySnapshot(Msvm_VirtualSystemSettingData snapshot)
		{
			Msvm_ConcreteJob job;
			uint result = ApplySnapshot(snapshot, out job);

			// 4096 means the work was started as a job; once Wait reports completion within the
			// timeout, the code is treated as 0.
			if (result == WMI_ERROR_ASYNC_JOB_STARTED)
			{
				int timeout = Timeout;
				if (!Msvm_ConcreteJob.Wait(job, timeout))
					throw new TimeoutException($"Applying snapshot timed out after {timeout / 1000} seconds.");

				result = 0;
			}

			if (result != 0)
				throw new ExternalException("Failed applying virtial machine snapshot.", Convert.ToInt32(result));
		}

		public void DestroySnapshot(Msvm_VirtualSystemSettingData snapshot)
		{
			Msvm_ConcreteJob job;
			uint result = DestroySnapshot(snapshot, out job);

			if (result == WMI_ERROR_ASYNC_JOB_STARTED)
			{
				int timeout = Timeout;
				if (!Msvm_ConcreteJob.Wait(job, timeout))
					throw new TimeoutException($"Destroying snapshot timed out after {timeout / 1000} seconds.");

				result = 0;
			}

			if (result != 0)
				throw new ExternalException("Failed destroying virtial machine snapshot.", Convert.ToInt32(result));
		}

		public Msvm_VirtualSystemSettingData CreateSnapshot(Msvm_ComputerSystem snapshotThis)
		{
			Msvm_VirtualSystemSettingData snapshot;
			Msvm_ConcreteJob job;
			uint result = CreateSnapshot(snapshotThis, "", 2, out snapshot, out job);

			if (result == WMI_ERROR_ASYNC_JOB_STARTED)
			{
				int timeout = Timeout;
				if (!Msvm_ConcreteJob.Wait(job, timeout))
					throw new TimeoutException($"CreateSnapshot timeout after {timeout / 1000} seconds.");

				// For a job, the snapshot is the first Msvm_VirtualSystemSettingData related to
				// the finished job; if none is related, result stays 4096 and the exception below
				// reports that code.
				foreach (ManagementBaseObject mob in job.WMIObject.GetRelated(@"Msvm_VirtualSystemSettingData"))
				{
					snapshot = Msvm_VirtualSystemSettingData.FromWMIPath(mob.ToString());
					result = 0;
					break;
				}
			}

			if (result != 0)
				throw new ExternalException("Failed creating guest snapshot", Convert.ToInt32(result));

			return snapshot;
		}
	}
}
