using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace WelmeVio.SupportedApplications
{
    /// <summary>
    /// What the running operating system is: its version, edition (SKU), product type and
    /// bitness. The version comes from RtlGetVersion, which does not report a lower version to
    /// programs without a compatibility manifest; where that is not available (not Windows) the
    /// runtime's OSVersion is used and the version is Other.
    /// </summary>
    public class WindowsInfo : IWindowsInfo
    {
        private const byte VER_NT_WORKSTATION = 1;
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        private static WindowsInfo instance;
        private static readonly object instanceLock = new object();

        private OperatingSystemInfo osVersionInfo;
        private WindowsVersion windowsVersion;
        private WindowsSKUType windowsSKUType;

        [DllImport("ntdll.dll", CharSet = CharSet.Unicode)]
        private static extern int RtlGetVersion(ref OSVERSIONINFO versionInfo);

        [DllImport("kernel32.dll")]
        private static extern bool GetProductInfo(int osMajorVersion, int osMinorVersion, int spMajorVersion, int spMinorVersion, out uint productType);

        public static WindowsInfo Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new WindowsInfo();
                    }
                    return instance;
                }
            }
        }

        public WindowsInfo()
        {
            osVersionInfo = ReadOSVersionInfo();
            windowsVersion = ToWindowsVersion(osVersionInfo);
            windowsSKUType = (WindowsSKUType)osVersionInfo.SKU;
        }

        private static bool IsWindowsNT
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        private static OperatingSystemInfo ReadOSVersionInfo()
        {
            OperatingSystemInfo info = new OperatingSystemInfo();
            OperatingSystem os = Environment.OSVersion;
            info.Version = os.Version;
            info.BuildNumber = os.Version.Build.ToString();
            info.CSDVersion = os.ServicePack;
            info.OSName = os.VersionString;
            info.OSType = OSType.WindowsNT;
            if (os.Platform == PlatformID.Win32Windows)
            {
                info.OSType = os.Version.Minor == 0 ? OSType.Windows95 : OSType.Windows98;
            }
            if (!IsWindowsNT)
            {
                return info;
            }

            OSVERSIONINFO native = new OSVERSIONINFO();
            native.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFO));
            if (RtlGetVersion(ref native) == 0)
            {
                info.Version = new Version(native.dwMajorVersion, native.dwMinorVersion, native.dwBuildNumber);
                info.BuildNumber = native.dwBuildNumber.ToString();
                info.CSDVersion = native.szCSDVersion;
                info.ServicePackMajor = (ushort)native.wServicePackMajor;
                info.ServicePackMinor = (ushort)native.wServicePackMinor;
                info.SuiteMask = (ushort)native.wSuiteMask;
                info.ProductType = native.wProductType;
            }
            // GetProductInfo exists from Vista on; earlier systems have no SKU.
            uint sku;
            if (info.Version.Major >= 6 && GetProductInfo(info.Version.Major, info.Version.Minor, info.ServicePackMajor, info.ServicePackMinor, out sku))
            {
                info.SKU = sku;
            }
            string productName = ReadCurrentVersionValue("ProductName");
            if (!string.IsNullOrEmpty(productName))
            {
                info.OSName = productName;
            }
            return info;
        }

        private static string ReadCurrentVersionValue(string name)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey))
                {
                    return key == null ? null : key.GetValue(name) as string;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static WindowsVersion ToWindowsVersion(OperatingSystemInfo info)
        {
            Version v = info.Version;
            PlatformID platform = Environment.OSVersion.Platform;
            if (platform == PlatformID.Win32Windows)
            {
                if (v.Minor == 0) return WindowsVersion.Windows95;
                if (v.Minor == 10) return WindowsVersion.Windows98;
                return WindowsVersion.WindowsME;
            }
            if (platform != PlatformID.Win32NT)
            {
                return WindowsVersion.Other;
            }
            bool workstation = info.ProductType == VER_NT_WORKSTATION;
            switch (v.Major)
            {
                case 4:
                    return WindowsVersion.WindowsNT;
                case 5:
                    if (v.Minor == 0) return WindowsVersion.Windows2000;
                    if (v.Minor == 1)
                    {
                        return ((wSuiteMaskType)info.SuiteMask & wSuiteMaskType.VER_SUITE_PERSONAL) != 0 ? WindowsVersion.WindowsXPHome : WindowsVersion.WindowsXP;
                    }
                    // 5.2 is Server 2003, and also XP x64 on a workstation.
                    return workstation ? WindowsVersion.WindowsXP : WindowsVersion.Windows2003;
                case 6:
                    switch (v.Minor)
                    {
                        case 0: return workstation ? WindowsVersion.WindowsVista : WindowsVersion.Windows2008;
                        case 1: return workstation ? WindowsVersion.Windows7 : WindowsVersion.Windows2008r2;
                        case 2: return workstation ? WindowsVersion.Windows8 : WindowsVersion.Windows2012;
                        case 3: return workstation ? WindowsVersion.Windows8Point1 : WindowsVersion.Windows2012r2;
                    }
                    return WindowsVersion.Unknown;
                case 10:
                    // Windows 11 and Servers 2019 and 2022 still report 10.0; the build tells them apart.
                    if (workstation)
                    {
                        return v.Build >= 22000 ? WindowsVersion.Windows11 : WindowsVersion.WindowsTen;
                    }
                    if (v.Build >= 20348) return WindowsVersion.Windows2022;
                    if (v.Build >= 17763) return WindowsVersion.Windows2019;
                    return WindowsVersion.Windows2016;
            }
            return WindowsVersion.Unknown;
        }

        private bool IsWindowsNTAtLeast(int major, int minor)
        {
            Version v = OSVersionInfo.Version;
            return IsWindowsNT && (v.Major > major || (v.Major == major && v.Minor >= minor));
        }

        public virtual WindowsVersion WindowsVersion
        {
            get { return windowsVersion; }
        }

        public virtual OperatingSystemInfo OSVersionInfo
        {
            get { return osVersionInfo; }
        }

        public virtual WindowsSKUType WindowsSKUType
        {
            get { return windowsSKUType; }
        }

        public virtual string ComputerName
        {
            get { return Environment.MachineName; }
        }

        public virtual string UserName
        {
            get { return Environment.UserName; }
        }

        public virtual string DomainName
        {
            get { return Environment.UserDomainName; }
        }

        /// <summary>
        /// DOMAIN\user of the account this process runs as.
        /// </summary>
        public string FullUserName
        {
            get { return DomainName + @"\" + UserName; }
        }

        /// <summary>
        /// The machine's DNS name, with its domain where it has one.
        /// </summary>
        public string FullMachineName
        {
            get
            {
                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                return string.IsNullOrEmpty(properties.DomainName) ? properties.HostName : properties.HostName + "." + properties.DomainName;
            }
        }

        /// <summary>
        /// The Windows 10 release, e.g. "1809"; empty where the registry has none.
        /// </summary>
        public string ReleaseId
        {
            get { return ReadCurrentVersionValue("ReleaseId") ?? string.Empty; }
        }

        public virtual bool Is64Bit
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public virtual bool IsSBS
        {
            get
            {
                wSuiteMaskType suite = (wSuiteMaskType)OSVersionInfo.SuiteMask;
                return (suite & (wSuiteMaskType.VER_SUITE_SMALLBUSINESS | wSuiteMaskType.VER_SUITE_SMALLBUSINESS_RESTRICTED)) != 0;
            }
        }

        public virtual bool IsServer
        {
            get { return IsWindowsNT && OSVersionInfo.ProductType != 0 && OSVersionInfo.ProductType != VER_NT_WORKSTATION; }
        }

        public bool IsWorkstationOS
        {
            get { return IsWindowsNT && OSVersionInfo.ProductType == VER_NT_WORKSTATION; }
        }

        /// <summary>
        /// A Server Core install: a core SKU, or a server whose InstallationType says so.
        /// </summary>
        public bool IsCoreOnly
        {
            get
            {
                return WindowsSKU.CoreInstalls.Contains(WindowsSKUType) ||
                    (IsServer && string.Equals(ReadCurrentVersionValue("InstallationType"), "Server Core", StringComparison.OrdinalIgnoreCase));
            }
        }

        public bool Is2000
        {
            get { return WindowsVersion == WindowsVersion.Windows2000; }
        }

        public bool IsXP
        {
            get { return WindowsVersion == WindowsVersion.WindowsXP || WindowsVersion == WindowsVersion.WindowsXPHome; }
        }

        public bool IsXPHome
        {
            get { return WindowsVersion == WindowsVersion.WindowsXPHome; }
        }

        public bool PreVista
        {
            get { return IsWindowsNT && !IsWindowsNTAtLeast(6, 0); }
        }

        public bool PreWindows7
        {
            get { return IsWindowsNT && !IsWindowsNTAtLeast(6, 1); }
        }

        public bool PreWindows8
        {
            get { return IsWindowsNT && !IsWindowsNTAtLeast(6, 2); }
        }

        public bool Version10OrLater
        {
            get { return IsWindowsNTAtLeast(10, 0); }
        }

        public bool IsServerPost2008R2
        {
            get { return IsServer && IsWindowsNTAtLeast(6, 2); }
        }

        public bool IsServer2016OrLater
        {
            get { return IsServer && IsWindowsNTAtLeast(10, 0); }
        }

        /// <summary>
        /// Hyper-V runs on 64-bit servers from 2008 and on 64-bit clients from Windows 8.
        /// </summary>
        public bool SupportsHyperV
        {
            get { return Is64Bit && (IsServer ? IsWindowsNTAtLeast(6, 0) : IsWindowsNTAtLeast(6, 2)); }
        }

        /// <summary>
        /// Cluster shared volumes came with Server 2008 R2.
        /// </summary>
        public bool SupportsHyperVCSV
        {
            get { return IsServer && IsWindowsNTAtLeast(6, 1); }
        }

        /// <summary>
        /// ocsetup.exe ships from Vista up to Windows 7 / Server 2008 R2; later systems use DISM.
        /// </summary>
        public bool SupportsOCSetup
        {
            get { return IsWindowsNTAtLeast(6, 0) && PreWindows8; }
        }

        /// <summary>
        /// Win32_ComputerSystem has PCSystemTypeEx from Windows 8 / Server 2012.
        /// </summary>
        public bool IsPCSystemTypeExSupported
        {
            get { return IsWindowsNTAtLeast(6, 2); }
        }

        /// <summary>
        /// wbadmin's block-level incremental images exist from Vista / Server 2008.
        /// </summary>
        public bool IsIncrementalImagingSupported
        {
            get { return IsWindowsNTAtLeast(6, 0); }
        }

        /// <summary>
        /// "wbadmin delete backup" exists on servers from 2008 R2.
        /// </summary>
        public bool SupportsWbadminDelete
        {
            get { return IsServer && IsWindowsNTAtLeast(6, 1); }
        }
    }
}
