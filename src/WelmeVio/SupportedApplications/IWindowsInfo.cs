namespace WelmeVio.SupportedApplications
{
    /// <summary>
    /// The facts about the running Windows that reports and the system info service read.
    /// </summary>
    public interface IWindowsInfo
    {
        WindowsVersion WindowsVersion { get; }
        OperatingSystemInfo OSVersionInfo { get; }
        bool Is64Bit { get; }
        bool IsSBS { get; }
        bool IsServer { get; }
        bool IsCoreOnly { get; }
    }
}
