/*
 * Empty Hyper-V settings-data type derived from the WMI ManagementObject class.
 */
using System.Management;

namespace WelmeVio.HyperV
{
  public class CIM_VirtualSystemSettingData : ManagementObject
  {
    public CIM_VirtualSystemSettingData()
    { }
  }
}
