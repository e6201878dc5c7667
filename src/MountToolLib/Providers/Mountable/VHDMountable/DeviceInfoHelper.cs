using WelmeVio.IO;

namespace MountToolLib.Providers.Mountable.VHDMountable
{
  public static class DeviceInfoHelper
  {
    /// <summary>
    /// Whether a device names its disk number; uint.MaxValue stands for none.
    /// </summary>
    public static bool HasDeviceNumber(IDeviceInfo device)
    {
      return device != null && device.DeviceNumber != uint.MaxValue;
    }
  }
}
