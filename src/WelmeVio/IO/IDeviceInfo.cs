/*
 * Read-only device identity: an ID string, a device number and disk attributes.
 */
using System;

namespace WelmeVio.IO
{
    public interface IDeviceInfo
    {
        String DriveDeviceID { get; }
        uint DeviceNumber { get; }
        Volume.DISK_ATTRIBUTE DeviceAttributes { get; }
    }
}
