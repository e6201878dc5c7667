/*
 * Supplies lists of drive info for local drives, network drives, or all drives.
 */
using System.Collections.Generic;
using System.Management;

namespace WelmeVio.IO
{
    public interface IDriveInfoProvider
    {
        List<IDriveInfo> GetLocalDriveInfos();
        List<IDriveInfo> GetNetworkDriveInfos();
        List<IDriveInfo> GetAllDriveInfos();
    }
}
