/*
 * Value record for one virtual disk image, filled inside the assembly through internal setters.
 * WindowsDiskNumber is not stored: every read asks WmiWin32Volume for the disk that holds
 * VolumeId.
 */
using WelmeVio.Ralledex.Api;
using WelmeVio.WMI;

namespace WelmeVio.Ralledex
{
    public struct VdImageInfo : IVdImageInfo
    {
        public IFsId FsId { get; internal set; }
        public string Name { get; internal set; }
        public ulong Capacity { get; internal set; }
        public VdSectorSize SectorSize { get; internal set; }
        public bool IsConnected { get; internal set; }
        public AccessMode AccessMode { get; internal set; }
        public bool IsRemovable { get; internal set; }

        public string WindowsDiskName { get; internal set; }

        public string VolumeId { get; internal set; }

        public int WindowsDiskNumber
        {
            get
            {
                // Each read repeats the volume query, so callers needing the number often should
                // keep it.
                return this.GetDiskNumber();                
            }
        }


        private int GetDiskNumber()
        {
            int diskIndex = -1;
            int partIndex = -1;
           
            // Any exception is swallowed, and the method returns diskIndex as it stands, which is
            // -1 if nothing set it.
            try 
	        {	        
		        WmiWin32Volume wmiVol = new WmiWin32Volume(this.VolumeId);
                // Only the disk index is returned, and the partition index is discarded.
                wmiVol.GetDiskNumber(out diskIndex, out partIndex);
	        }
	        catch 
	        {
	        }

            return diskIndex;
        }
    }
}
