using System;
using WelmeVio.IO;

namespace MountToolLib.Providers.Mountable.VHDMountable
{
  /// <summary>
  /// A disk device a mount became: its device id ("\\.\PhysicalDrive3"), its number and its
  /// attribute flags.
  /// </summary>
  [Serializable]
  public class DeviceInfo : IDeviceInfo
  {
    public DeviceInfo(string deviceID, uint deviceNumber, Volume.DISK_ATTRIBUTE deviceAttributes = Volume.DISK_ATTRIBUTE.None)
    {
      this.DriveDeviceID = deviceID;
      this.DeviceNumber = deviceNumber;
      this.DeviceAttributes = deviceAttributes;
    }

    /// <summary>
    /// The disk with this number, its device id not known.
    /// </summary>
    public DeviceInfo(uint deviceNumber)
      : this(null, deviceNumber)
    { }

    public string DriveDeviceID { get; private set; }
    public uint DeviceNumber { get; private set; }
    public Volume.DISK_ATTRIBUTE DeviceAttributes { get; private set; }
  }
}
