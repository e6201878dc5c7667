using System;
using System.Globalization;

namespace WelmeVio.SupportedApplications
{
    /// <summary>
    /// Names one operating system release: edition (SKU), version, service pack, server or client
    /// and Windows 10 release. Written and read as one comma-separated line
    /// (SKU,VERSION_MAJOR,VERSION_MINOR,SERVICE_PACK_MAJOR,SERVICE_PACK_MINOR,IS_SERVER,RELEASE_ID,BUILD_NUMBER),
    /// so a list of them can be kept in a setting.
    /// </summary>
    public sealed class OSIdentifier : IEquatable<OSIdentifier>
    {
        private static OSIdentifier currentOSId;

        public WindowsSKUType SKU { get; private set; }
        public int VersionMajor { get; private set; }
        public int VersionMinor { get; private set; }
        public int ServicePackMajor { get; private set; }
        public int ServicePackMinor { get; private set; }
        public bool IsServer { get; private set; }
        public string ReleaseId { get; private set; }
        public string BuildNumber { get; private set; }

        /// <summary>
        /// The system this process runs on, read once from WindowsInfo.
        /// </summary>
        public static OSIdentifier CurrentOSId
        {
            get
            {
                if (currentOSId == null)
                {
                    WindowsInfo info = WindowsInfo.Instance;
                    OperatingSystemInfo os = info.OSVersionInfo;
                    currentOSId = new OSIdentifier
                    {
                        SKU = info.WindowsSKUType,
                        VersionMajor = os.Version == null ? 0 : os.Version.Major,
                        VersionMinor = os.Version == null ? 0 : os.Version.Minor,
                        ServicePackMajor = os.ServicePackMajor,
                        ServicePackMinor = os.ServicePackMinor,
                        IsServer = info.IsServer,
                        ReleaseId = info.ReleaseId ?? string.Empty,
                        BuildNumber = os.BuildNumber ?? string.Empty
                    };
                }
                return currentOSId;
            }
        }

        /// <summary>
        /// A release given by edition, major version and release id; the other parts are zero or
        /// empty, and it is a client system unless isServer is given.
        /// </summary>
        public static OSIdentifier Create(WindowsSKUType sku, int versionMajor, string releaseId, bool isServer = false)
        {
            return new OSIdentifier
            {
                SKU = sku,
                VersionMajor = versionMajor,
                IsServer = isServer,
                ReleaseId = releaseId ?? string.Empty,
                BuildNumber = string.Empty
            };
        }

        /// <summary>
        /// Reads the form ToString writes; the SKU may be given by name or number. Throws a
        /// FormatException where the line has another number of parts or a part does not parse.
        /// </summary>
        public static OSIdentifier Parse(string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            string[] parts = value.Split(',');
            if (parts.Length != 8)
                throw new FormatException(string.Format("'{0}' has {1} parts, not 8", value, parts.Length));
            WindowsSKUType sku;
            if (!Enum.TryParse(parts[0].Trim(), true, out sku))
                throw new FormatException(string.Format("'{0}' is not a Windows SKU", parts[0]));
            return new OSIdentifier
            {
                SKU = sku,
                VersionMajor = int.Parse(parts[1].Trim(), CultureInfo.InvariantCulture),
                VersionMinor = int.Parse(parts[2].Trim(), CultureInfo.InvariantCulture),
                ServicePackMajor = int.Parse(parts[3].Trim(), CultureInfo.InvariantCulture),
                ServicePackMinor = int.Parse(parts[4].Trim(), CultureInfo.InvariantCulture),
                IsServer = bool.Parse(parts[5].Trim()),
                ReleaseId = parts[6].Trim(),
                BuildNumber = parts[7].Trim()
            };
        }

        public override string ToString()
        {
            return string.Join(",", SKU.ToString(), VersionMajor.ToString(CultureInfo.InvariantCulture),
                VersionMinor.ToString(CultureInfo.InvariantCulture), ServicePackMajor.ToString(CultureInfo.InvariantCulture),
                ServicePackMinor.ToString(CultureInfo.InvariantCulture), IsServer.ToString(), ReleaseId, BuildNumber);
        }

        public bool Equals(OSIdentifier other)
        {
            return !ReferenceEquals(other, null) && ToString() == other.ToString();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OSIdentifier);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public static bool operator ==(OSIdentifier a, OSIdentifier b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(OSIdentifier a, OSIdentifier b)
        {
            return !(a == b);
        }
    }
}
