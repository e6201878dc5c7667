/*
 * Wraps a VDS disk object and caches its property block, read once at construction and refreshed
 * only by DeviceAttributes. The device number and the DriveDeviceID path come from the cached disk
 * name. Volumes are matched lazily on first access unless a pack volume list is given to the
 * constructor, and the match keeps only volumes that own an extent on this disk. Online state and
 * partition queries go through the VDS disk interfaces, with failures turned into false or an
 * empty array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
	/// <summary>
	/// Information and services for working with a physical disk.
	/// </summary>
	/// <remarks>
	/// A VDisk is a <see cref="VDSDisk"/>.
	/// </remarks>
	public class VDSDisk : IDeviceInfo
	{
		protected IVdsDisk disk = null;
		protected VDS_DISK_PROP props;
		protected UInt32 deviceNumber;
		protected List<VDS_VOLUME_PROP> volumes;

		public uint DeviceNumber { get { return deviceNumber; } }
		public String DriveDeviceID { get { return String.Format(@"\\.\PHYSICALDRIVE{0}", DeviceNumber); } }
		public VDS_DISK_STATUS Status { get { return props.Status; } }
		
		/// <summary>
		/// Built on first access from this disk's pack volumes when the two-argument constructor
		/// did not already fill it.
		/// </summary>
		public List<VDS_VOLUME_PROP> Volumes
		{
			get
			{
				if (volumes == null)
				{
					List<IVdsVolume> packVols = this.GetPackVolumes();

					MatchVolumes(packVols);
				}
				return volumes;
			}
		}


		public VDSDisk(IVdsDisk disk, List<IVdsVolume> packVols)
			: this(disk)
		{
			MatchVolumes(packVols);
		}

		public VDSDisk(IVdsDisk disk)
		{
			this.disk = disk;
			this.disk.GetProperties(out props);
			this.deviceNumber = Volume.GetDriveNum(props.pwszName);

		}

		public bool IsOnline
		{
			get
			{
				return props.Status == VDS_DISK_STATUS.VDS_DS_ONLINE;
			}
		}

		public Volume.DISK_ATTRIBUTE DeviceAttributes
		{
			get
			{
				// Re-reads the properties before testing, so IsOnline and Status reflect the
				// current disk state here and for later calls.
				disk.GetProperties(out props);
				Volume.DISK_ATTRIBUTE attr = Volume.DISK_ATTRIBUTE.None;
				if (!this.IsOnline)
					attr |= Volume.DISK_ATTRIBUTE.Offline;
				if (props.ulFlags.HasFlag(VDS_DISK_FLAG.VDS_DF_CURRENT_READ_ONLY))
					attr |= Volume.DISK_ATTRIBUTE.ReadOnly;

				return attr;
			}
		}

		public List<IVdsVolume> GetPackVolumes()
		{
			IVdsPack pack;
			this.disk.GetPack(out pack);
			return VDS.GetPackVolumes(pack);
		}

		public bool EnsureOnline()
		{
			if (this.IsOnline)
				return true;
			return SetOnline();
		}

		/// <summary>
		/// Any exception, including a failed cast to IVdsDisk2, makes this return false instead of
		/// propagating.
		/// </summary>
		public bool SetOnline()
		{
			try
			{
				IVdsDisk2 disk = (IVdsDisk2)this.disk;
				disk.SetSANMode(false);
				return true;
			}
			catch
			{
				return false;
			}

		}
		public bool Matches(int path, int target, int lun, int port)
		{
			String addr = props.pwszDiskAddress;
			
			// For example port 2, path 0, target 1, lun 3 gives "Port2Path0Target1Lun3", which
			// must equal the reported address exactly.
			String diskAddr = String.Format("Port{0}Path{1}Target{2}Lun{3}", port, path, target, lun);
			return addr == diskAddr;
		}


		public void MatchVolumes(List<IVdsVolume> packVols)
		{
			// Reads each pack volume's properties so they can be matched by id against this disk's
			// extents.
			List<VDS_VOLUME_PROP> volList = packVols.ConvertAll<VDS_VOLUME_PROP>((vol) => { VDS_VOLUME_PROP volProp; vol.GetProperties(out volProp); return volProp; });

			VDS_DISK_EXTENT[] extents = null;
			try
			{
				IntPtr tmp; uint count;
				// The extents come back as a native array of count structs, which is walked by
				// struct size and then freed with FreeCoTaskMem.
				disk.QueryExtents(out tmp, out count);

				IntPtr extentPtr = tmp;
				List<VDS_DISK_EXTENT> extentList = new List<VDS_DISK_EXTENT>();
				while (count > 0)
				{
					VDS_DISK_EXTENT extent = (VDS_DISK_EXTENT)Marshal.PtrToStructure(extentPtr, typeof(VDS_DISK_EXTENT));
					extentList.Add(extent);
					extentPtr = new IntPtr(extentPtr.ToInt64() + Marshal.SizeOf<VDS_DISK_EXTENT>(extent));
					count--;
				}
				Marshal.FreeCoTaskMem(tmp);

				extents = extentList.ToArray();
			}
			catch (StackOverflowException) { throw; }
			catch (Exception) { }

			// find all of match extents that are in our volList
			var allExtents = new List<VDS_DISK_EXTENT>(extents ?? new VDS_DISK_EXTENT[0]);
			// If the extent query failed, allExtents is empty and no volume matches. For example,
			// a pack with volumes A and B whose extents on this disk name only A yields just A.
			this.volumes = volList.FindAll((volProp) =>
			{
				// skip the need for looping if id is empty
				if (volProp.id == Guid.Empty)
					return false;

				return allExtents.Exists(extent => extent.volumeId == volProp.id);
			});
		}

		public VDS_PARTITION_PROP[] QueryPartitions()
		{
			IVdsAdvancedDisk advDisk = (IVdsAdvancedDisk)this.disk;
			VDS_PARTITION_PROP[] parts = null;
			// Starting at -1 means a failed query, where count stays unset, also returns an empty
			// array.
			int count = -1;
			try
			{
				advDisk.QueryPartitions(out parts, out count);
			}
			catch { }

			if (count == 0)
				return new VDS_PARTITION_PROP[0];
			if (count < 0)
				return new VDS_PARTITION_PROP[0];
			return parts;
		}


		public virtual void Dump()
		{
			System.Console.WriteLine("-> Disk Name=" + props.pwszName);
			System.Console.WriteLine("-> Disk Friendly=" + props.pwszFriendlyName);
			System.Console.WriteLine("-> Disk Address=" + props.pwszDiskAddress);
			System.Console.WriteLine("-> Disk Adaptor Name=" + props.pwszAdaptorName);
			System.Console.WriteLine("-> Disk Device Path=" + props.pwszDevicePath);

			System.Console.WriteLine("-> Disk Partition Style=" + props.PartitionStyle);

			System.Console.WriteLine("-> Disk Status={0}", props.Status);
			// Volumes are printed only when already matched, so dumping never triggers the lazy
			// volume lookup.
			if (this.volumes != null)
				foreach (var volume in this.Volumes)
				{
					System.Console.WriteLine("-> -> Volume Name={0}", volume.pwszName);
					System.Console.WriteLine("-> -> Volume Type={0}", volume.type);
					System.Console.WriteLine("-> -> Volume Size={0}", WelmeVio.Text.SimpleByteSizeFormatter.FormatSize(volume.ullSize));
					System.Console.WriteLine("-> -> Volume Health={0}", volume.health);
					System.Console.WriteLine("-> -> Volume Status={0}", volume.status);
					System.Console.WriteLine("-> -> Volume TransitionState={0}", volume.TransitionState);
					System.Console.WriteLine("-> -> Volume Flags={0}", volume.ulFlags);
					System.Console.WriteLine("-> -> Volume Recommended FS Type={0}", volume.RecommendedFileSystemType);
				}
		}
	}
}
