using System.Linq;
using WelmeVio.IO;

namespace MountToolLib.Providers.Mountable.VHDMountable
{
  /**
   * Created specifically as a pass-through from observable type to
   * its base type. This is necessary because IDeviceInfo is missing
   * the serializable attribute. The assumption is that all implementations
   * of IDriveSpecifier are serializable.
   */
  public class DriveSpecifier : DeviceInfo, IDriveSpecifier
  {
    /// <summary>
    /// Adds no behaviour; it only gives DeviceInfo an IDriveSpecifier type.
    /// </summary>
    public DriveSpecifier(string deviceID, uint deviceNumber)
      : base(deviceID, deviceNumber)
    { }
  }
}
