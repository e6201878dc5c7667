using WelmeVio.IO;

namespace MountToolLib
{
  /// <summary>
  /// One way of attaching and making virtual disk files (the Windows virtual disk API, Hyper-V's
  /// image management service, the RealSCSI driver); a mountable tries those available in turn.
  /// </summary>
  public interface IVHDAPI
  {
    bool IsVhdApiAvailable { get; }
    bool SupportsDifferencingToAVHD { get; }

    bool SupportsVHD(string vhd);
    bool SupportsVHD(string vhd, bool readOnly);

    IDriveSpecifier APIMountVHD(string vhdToMount, bool readOnly);
    void APIUnmountVHD(string vhdToUnmount, bool force);
    bool APIIsMounted(string mountedVHD, bool disableLogging);

    void APICreateFixedVHD(string filePath, ulong maxInternalSize);
    void APICreateDynamicVHD(string filePath, ulong maxInternalSize);
    void APICreateDifferencingVHD(string childVhd, string parentVhd);
    void APIMergeVHD(string sourcePath, string destinationPath);
    void APIReconnectVHD(string childPath, string parentPath, bool force);
    string APIGetParentVHD(string childPath);
    ulong APIGetVHDSize(string vhdPath);
  }
}
