/*
 * Describes one volume's backup: the volume, its VHD, parent and reverse child paths, options and
 * diff type. It can also give those paths under a virtual base directory in place of the real one.
 * Each virtual property gives back the stored path unchanged unless both base directories and that
 * path are set.
 */
using System;
using WelmeVio.Lazarus;
using Lazarus;

namespace WelmeVio.Lazarus
{
    public class VolumeBackupInfo
    {
        public string Volume;
        public string BaseDirectory;
        public string VirtualBaseDirectory;
        public string VHD;
        public string Parent;
        public BackupOptions Options;
        public global::Lazarus.LazarusWrapper.DiffType DiffType;
        public string ReverseChild;
        public string VirtualVHD
        {
            get
            {
                // Replace swaps every case-sensitive match, so "D:\B\a.vhd" with BaseDirectory
                // "D:\B" and VirtualBaseDirectory "X:\V" becomes "X:\V\a.vhd".
                if ((string.IsNullOrEmpty(VirtualBaseDirectory)) || (string.IsNullOrEmpty(BaseDirectory)) || (string.IsNullOrEmpty(VHD))) return VHD;
                else return VHD.Replace(BaseDirectory, VirtualBaseDirectory);
            }
        }
        public string VirtualParent
        {
            get
            {
                // Same mapping as VirtualVHD, applied to Parent.
                if ((string.IsNullOrEmpty(VirtualBaseDirectory)) || (string.IsNullOrEmpty(BaseDirectory)) || (string.IsNullOrEmpty(Parent))) return Parent;
                else return Parent.Replace(BaseDirectory, VirtualBaseDirectory);
            }
        }
        public string VirtualReverseChild
        {
            get
            {
                // Same mapping, applied to ReverseChild.
                if ((string.IsNullOrEmpty(VirtualBaseDirectory)) || (string.IsNullOrEmpty(BaseDirectory)) || (string.IsNullOrEmpty(ReverseChild))) return ReverseChild;
                else return ReverseChild.Replace(BaseDirectory, VirtualBaseDirectory);
            }
        }
        public bool IsHidden { get; set; }
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public string VSSOverride = string.Empty;
    }
}
