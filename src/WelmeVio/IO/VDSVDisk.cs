/*
 * Adds virtual disk details to a VDS disk, reading the virtual disk properties once at
 * construction. Dump prints those properties first and then the base disk and volume information.
 */
using System;

namespace WelmeVio.IO
{
	public class VDSVDisk : VDSDisk, IDriveSpecifier
	{

		
		IVdsVDisk vdisk = null;
		VDS_VDISK_PROPERTIES vprops;

		public string VhdPath { get{ return vprops.pPath;} }
		public VDS_VDISK_STATE State { get { return vprops.State; } }
		public VDSVDisk(IVdsDisk disk, IVdsVDisk vdisk)
			: base(disk)
		{
			this.vdisk = vdisk;
			this.vdisk.GetProperties(out vprops);
		}

		public override void Dump()
		{
			System.Console.WriteLine("-> VDisk Id=" + vprops.Id);
			System.Console.WriteLine("-> VDisk Device Name=" + vprops.pDeviceName);
			System.Console.WriteLine("-> VDisk Path=" + vprops.pPath);
			System.Console.WriteLine("-> VDisk State=" + vprops.State);
			base.Dump();
		}
	
	}

}
