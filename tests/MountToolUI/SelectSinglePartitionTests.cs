using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MountToolLib;
using MountToolUI.SelectSinglePartition;
using WelmeVio.IO;
using Xunit;
using static WelmeVio.Tests.MountToolUITests.PrivateFields;

namespace WelmeVio.Tests.MountToolUITests
{
	public class SelectSinglePartitionTests
	{
		/// <summary>A mountable the picker only looks at: mounting and checking it do nothing.</summary>
		abstract class Mountable : IMountable
		{
			public abstract bool IsMounted { get; }
			public abstract string SourcePath { get; }
			public string OriginalSourceString { get { return SourcePath; } }
			public string ExposedPath { get; set; }
			public string WorkingDirectory { get; set; }
			public ActionOnMountStatusMismatch ActionOnMountStatusMismatch { get; set; }
			public void Mount(bool readOnly, bool allowNoPartitions) { }
			public void Unmount(bool force) { }
			public void ClearIsMounted() { }
			public bool DoesStatusReflectReality() { return true; }
			public void EnsureStatusReflectsReality() { }
		}

		/// <summary>A partition of the attached disk, as the mount tool lists them.</summary>
		class Partition : Mountable, IMountablePartition
		{
			public uint PartitionIndex { get; set; }
			public ulong Size { get; set; }
			public string VolumeName { get; set; }
			public override bool IsMounted { get { return false; } }
			public override string SourcePath { get { return @"\\?\Volume{" + PartitionIndex + @"}\"; } }
		}

		/// <summary>An attached disk whose volumes appear one after another.</summary>
		class Disk : Mountable, IVHDMountable
		{
			public readonly List<IMountablePartition> Volumes = new List<IMountablePartition>();
			public uint VHDPartitions { get; set; }
			public IMountablePartition[] GetMountableVolumes() { return Volumes.ToArray(); }
			public override bool IsMounted { get { return true; } }
			public override string SourcePath { get { return "disk.vhd"; } }
		}

		/// <summary>
		/// A disk with several volumes: the picker names the target letter, lists the volumes by
		/// partition number and keeps looking while the disk has more than it found; OK stays off
		/// until a volume is chosen, and the chosen one is what the mount takes.
		/// </summary>
		[Fact]
		public void TheVolumesAreOfferedInPartitionOrderUntilAllAreThere()
		{
			Disk disk = new Disk { VHDPartitions = 3 };
			disk.Volumes.Add(new Partition { PartitionIndex = 3, VolumeName = "Data", Size = 2UL << 30 });
			disk.Volumes.Add(new Partition { PartitionIndex = 1, VolumeName = "System", Size = 100UL << 20 });

			using (SelectSinglePartitionForm picker = new SelectSinglePartitionForm())
			{
				picker.Init(disk, new DriveLetter('F'));
				ListView list = (ListView)picker.SinglePartitionImpl;
				Timer detecting = Field<Timer>(picker, "timerDetecting");

				Assert.Equal("Choose the volume to mount to target Drive F:", picker.Title);
				Assert.Equal(new[] { "1", "3" }, list.Items.Cast<ListViewItem>().Select(item => item.Text));
				Assert.Equal("System", list.Items[0].SubItems[1].Text);
				Assert.True(detecting.Enabled);
				Assert.False(picker.OKButtonEnabled);

				// the third volume appears: the list takes it and the search stops
				disk.Volumes.Add(new Partition { PartitionIndex = 2, VolumeName = "Recovery", Size = 500UL << 20 });
				picker.GetType().GetMethod("timerDetecting_Tick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(picker, new object[] { detecting, EventArgs.Empty });
				Assert.Equal(new[] { "1", "2", "3" }, list.Items.Cast<ListViewItem>().Select(item => item.Text));
				Assert.False(detecting.Enabled);

				// as the user clicks a row of the shown list
				picker.Show();
				list.Items[2].Selected = true;
				Assert.True(picker.OKButtonEnabled);
				Assert.Same(disk.Volumes[0], picker.SinglePartitionImpl.SelectedPartition);
			}
		}
	}
}
