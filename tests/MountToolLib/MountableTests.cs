using System;
using System.Collections.Generic;
using MountToolLib;
using MountToolLib.Providers.Mountable;
using Xunit;

namespace WelmeVio.Tests.MountToolLib
{
	public class MountableTests
	{
		/// <summary>
		/// A mountable whose "reality" is set by the test; it records what the reality check did.
		/// </summary>
		[Serializable]
		class RecordingMountable : BaseMountable, IMountable
		{
			public bool ReallyMounted;
			public Exception UnmountFails;
			public readonly List<string> Calls = new List<string>();

			public RecordingMountable(bool recordedMounted)
			{
				isMounted = recordedMounted;
			}

			public override bool DoesStatusReflectReality() { return isMounted == ReallyMounted; }

			public override void Mount(bool readOnly, bool allowNoPartitions)
			{
				Calls.Add("Mount");
				isMounted = ReallyMounted = true;
			}

			public override void Unmount(bool force)
			{
				Calls.Add("Unmount(" + force + ")");
				if (UnmountFails != null) throw UnmountFails;
				isMounted = ReallyMounted = false;
			}

			protected override void MountOnStatusMismatch() { Mount(false, false); }

			public string SourcePath { get { return "x.vhd"; } }
			public string ExposedPath { get; set; }
		}

		[Fact]
		public void ReconcilingFollowsTheMismatchPolicy()
		{
			// a new mountable unmounts on a mismatch, and a failing unmount is swallowed
			var unmount = new RecordingMountable(true) { ReallyMounted = false, UnmountFails = new InvalidOperationException("busy") };
			Assert.Equal(ActionOnMountStatusMismatch.Unmount, unmount.ActionOnMountStatusMismatch);
			unmount.EnsureStatusReflectsReality();
			Assert.Equal(new[] { "Unmount(True)" }, unmount.Calls);

			// matching reality to a recorded "mounted" mounts it again
			var remount = new RecordingMountable(true) { ReallyMounted = false, ActionOnMountStatusMismatch = ActionOnMountStatusMismatch.MatchRealityToStatus };
			remount.EnsureStatusReflectsReality();
			Assert.Equal(new[] { "Mount" }, remount.Calls);
			Assert.True(remount.DoesStatusReflectReality());

			// matching the status to reality only changes the record
			var record = new RecordingMountable(false) { ReallyMounted = true, ActionOnMountStatusMismatch = ActionOnMountStatusMismatch.MatchStatusToReality };
			record.EnsureStatusReflectsReality();
			Assert.Empty(record.Calls);
			Assert.True(record.IsMounted);

			// nothing happens where the record is right
			var fine = new RecordingMountable(true) { ReallyMounted = true };
			fine.EnsureStatusReflectsReality();
			Assert.Empty(fine.Calls);
		}

		[Fact]
		public void AFailingUnmountIsThrownUnlessThePolicyIsUnmount()
		{
			var m = new RecordingMountable(false)
			{
				ReallyMounted = true,
				ActionOnMountStatusMismatch = ActionOnMountStatusMismatch.MatchRealityToStatus,
				UnmountFails = new InvalidOperationException("busy")
			};
			Assert.Throws<InvalidOperationException>(() => m.EnsureStatusReflectsReality());
		}

		[Fact]
		public void AServiceWrapperLetsAHandlerTakeTheMount()
		{
			var inner = new RecordingMountable(false);
			var replacement = new RecordingMountable(true);
			var wrapper = new ServiceMountablePartitionLike(inner);
			EventHandler<ExposeMountableEventArgs> take = (s, e) =>
			{
				Assert.Same(inner, e.Mountable);
				Assert.True(e.ReadOnly);
				e.Mountable = replacement;
				e.IsHandled = true;
			};

			MountToolConfiguration.Instance.ExposeMountableRequested += take;
			try
			{
				wrapper.Mount(true, false);
			}
			finally
			{
				MountToolConfiguration.Instance.ExposeMountableRequested -= take;
			}
			// the handler mounted it: the wrapper now stands for the handler's mountable
			Assert.Empty(inner.Calls);
			Assert.True(wrapper.IsMounted);

			// with no handler, the wrapped mountable mounts itself
			var plain = new ServiceMountablePartitionLike(inner);
			plain.Mount(false, false);
			Assert.Equal(new[] { "Mount" }, inner.Calls);
			Assert.Equal(IMountableTaskIdHelper.FakeId, plain.TaskId);
		}

		[Serializable]
		class ServiceMountablePartitionLike : ServiceMountableBase
		{
			public ServiceMountablePartitionLike(IMountable inner) : base(inner, null) { }
		}

		[Fact]
		public void TheMountToolKeepsWhatIsMounted()
		{
			var service = new MountToolService();
			var a = new RecordingMountable(false);
			var b = new RecordingMountable(false);
			service.Mount(a, false, true);
			service.Mount(b, false, true);
			Assert.Equal(new IMountable[] { a, b }, service.CurrentMountList);

			// a mountable that no longer is mounted drops off the list when reality is checked
			b.ReallyMounted = false;
			service.EnsureStatusReflectsReality();
			Assert.Equal(new IMountable[] { a }, service.CurrentMountList);

			// an unmount that fails leaves it on the list
			a.UnmountFails = new InvalidOperationException("busy");
			Assert.Throws<InvalidOperationException>(() => service.Unmount(a, false));
			Assert.Equal(new IMountable[] { a }, service.CurrentMountList);
		}
	}
}
