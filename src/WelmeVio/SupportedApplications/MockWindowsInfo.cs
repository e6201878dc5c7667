/*
 * Subclasses WindowsInfo so the reported OS details can be overridden from configuration and from
 * write-only Pretend setters. The constructor reads the version, 64-bit, SBS, server and SKU
 * settings from configuration, using the real base-class values as defaults, except the SKU, which
 * stays unset when no value is found. The name, domain, OS-info and SKU getters return their
 * pretend value when it is not null and otherwise fall back to the base class. The version, 64-bit
 * and SBS getters return the stored value directly, and IsServer is worked out from the reported
 * version.
 */
namespace WelmeVio.SupportedApplications
{
    using WelmeVio.Config;

    public class MockWindowsInfo : WindowsInfo
    {
        public MockWindowsInfo()
        {
            // The base. prefix is needed because the override would return pretendVersion, which
            // is not yet assigned here; an absent key therefore keeps the real value.
            pretendVersion = ConfigHelper.GetPropertyAsEnum<WindowsVersion>("", "pretendVersion".ToLowerInvariant(), base.WindowsVersion);
            pretendIs64Bit = ConfigHelper.GetPropertyAsBool("", "pretendIs64Bit".ToLowerInvariant(), base.Is64Bit);
            pretendIsSBS = ConfigHelper.GetPropertyAsBool("", "pretendIsSBS".ToLowerInvariant(), base.IsSBS);
            pretendIsServer = ConfigHelper.GetPropertyAsBool("", "pretendIsServer".ToLowerInvariant(), base.IsServer);
            // The field is nullable, so when it stays null the WindowsSKUType getter defers to the
            // base class.
            pretendWindowsSKUType = ConfigHelper.GetPropertyAsEnumOrNull<WindowsSKUType>("", "PretendWindowsSKUType");
        }

        // Pretend ComputerName
        private string pretendComputerName;
        public override string ComputerName
        {
            get
            {
                // Only null falls back to the real computer name; an empty pretend name is
                // returned as it is.
                return this.pretendComputerName ?? base.ComputerName;
            }
        }

        /// <summary>
        /// Write-only; assigning null restores the real value.
        /// </summary>
        public string PretendComputerName
        {
            set { pretendComputerName = value; }
        }

        // Pretend UserName
        private string pretendUserName;
        public override string UserName
        {
            get
            {
                return this.pretendUserName ?? base.UserName;
            }
        }

        public string PretendUserName
        {
            set { pretendUserName = value; }
        }

        // Pretend DomainName
        private string pretendDomainName;
        public override string DomainName
        {
            get
            {
                return this.pretendDomainName ?? base.DomainName;
            }
        }
        public string PretendDomainName
        {
            set { pretendDomainName = value; }
        }

        // Pretend Version
        private WindowsVersion pretendVersion;
        public override WindowsVersion WindowsVersion
        {
            get
            {
                // No fallback: returns the value captured in the constructor or set later through
                // PretendVersion.
                return this.pretendVersion;
            }
        }
        public WindowsVersion PretendVersion
        {
            set
            {
                pretendVersion = value;
            }
        }

        // Pretend OSVersionInfo
        private OperatingSystemInfo? pretendOSVersionInfo;

        public override OperatingSystemInfo OSVersionInfo
        {
            get
            {
                return this.pretendOSVersionInfo ?? base.OSVersionInfo;
            }
        }

        public OperatingSystemInfo PretendOSVersionInfo
        {
            set
            {
                pretendOSVersionInfo = value;
            }
        }

        private WindowsSKUType? pretendWindowsSKUType;

        public override WindowsSKUType WindowsSKUType
        {
            get
            {
                return this.pretendWindowsSKUType ?? base.WindowsSKUType;
            }
        }

        /// <summary>
        /// The parameter is a non-nullable enum, so once this setter is used the SKU can no longer
        /// fall back to the base value.
        /// </summary>
        public WindowsSKUType PretendWindowsSKUType
        {
            set
            {
                pretendWindowsSKUType = value;
            }
        }

        private bool pretendIs64Bit;
        public override bool Is64Bit
        {
            get
            {
                // Returns the value from configuration, the real value captured at construction,
                // or whatever PretendIs64Bit last set; the base class is not read again.
                return pretendIs64Bit;
            }
        }
        public bool PretendIs64Bit
        {
            set
            {
                pretendIs64Bit = value;
            }
        }

        private bool pretendIsSBS;
        public override bool IsSBS
        {
            get
            {
                return pretendIsSBS;
            }
        }

        public bool PretendIsSBS
        {
            set
            {
                pretendIsSBS = value;
            }
        }

        private bool pretendIsServer;
        public override bool IsServer
        {
            get
            {
                // Reads this.WindowsVersion, so it follows PretendVersion; for example, pretending
                // Windows2016 makes IsServer true whatever the real machine is, and any version
                // not listed gives false.
                return this.WindowsVersion == WindowsVersion.Windows2003 ||
                    this.WindowsVersion == WindowsVersion.Windows2008 ||
                    this.WindowsVersion == WindowsVersion.Windows2008r2 ||
                    this.WindowsVersion == WindowsVersion.Windows2012 ||
                    this.WindowsVersion == WindowsVersion.Windows2012r2 ||
                    this.WindowsVersion == WindowsVersion.Windows2016 ||
                    this.WindowsVersion == WindowsVersion.Windows2019 ||
                    this.WindowsVersion == WindowsVersion.Windows2022;
            }
        }
    }
}
