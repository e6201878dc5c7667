// Stands in for the RealimgTiny API of the RealSCSI virtual disk driver (a kernel driver and its
// library, which no package registry serves and which needs Windows). Here no driver is installed
// and none is bundled: the versions are 0, and every driver call answers
// ERROR_SERVICE_DOES_NOT_EXIST, so the mount tool falls back on the other mounting APIs.
namespace RealimgTiny
{
    using System;
    using System.ComponentModel;

    public static class RealimgTinyAPI
    {
        /// <summary>
        /// Receives the driver's trace messages.
        /// </summary>
        public delegate void TraceMessageDelegate(string message);

        /// <summary>
        /// The Win32 error every driver call answers: the driver's service does not exist.
        /// </summary>
        public const int DriverNotInstalled = 1060;

        private static TraceMessageDelegate trace;

        public static uint GetDriverVersion()
        {
            return 0;
        }

        public static uint GetAvailableDriverVersion()
        {
            return 0;
        }

        public static int InstallDriver()
        {
            return DriverNotInstalled;
        }

        public static int UninstallDriver()
        {
            return DriverNotInstalled;
        }

        public static int StartLogging(TraceMessageDelegate traceMessage)
        {
            trace = traceMessage;
            Trace("RealSCSI driver is not installed");
            return DriverNotInstalled;
        }

        public static void StopLoggingNow()
        {
            trace = null;
        }

        public static int GetMountedDisks(out RealimgTinyMountedDisk[] mountedDisks)
        {
            mountedDisks = new RealimgTinyMountedDisk[0];
            return DriverNotInstalled;
        }

        public static int Mount(RealimgTinyMountArgs args, out RealimgTinyMountedDisk mountedDisk)
        {
            mountedDisk = default(RealimgTinyMountedDisk);
            return Refuse("Mount", args.VHDPath);
        }

        public static int Unmount(RealimgTinyUnmountArgs args)
        {
            return Refuse("Unmount", args.VHDPath);
        }

        public static int CreateFixedVHD(RealimgTinyCreateFixedArgs args)
        {
            return Refuse("CreateFixedVHD", args.VHDPath);
        }

        public static int CreateDynamicVHD(RealimgTinyCreateDynamicArgs args)
        {
            return Refuse("CreateDynamicVHD", args.VHDPath);
        }

        public static int CreateDifferentialVHD(RealimgTinyCreateDifferentialArgs args)
        {
            return Refuse("CreateDifferentialVHD", args.VHDPath);
        }

        public static int Reconnect(string child, string parent)
        {
            return Refuse("Reconnect", child);
        }

        public static int Merge(string source)
        {
            return Refuse("Merge", source);
        }

        public static int GetParent(string child, ref string parent)
        {
            return Refuse("GetParent", child);
        }

        public static int IsValid(string vhd, ref bool result)
        {
            return Refuse("IsValid", vhd);
        }

        public static int GetPartitions(string vhdPath, out RealimgTinyPartition[] partitions)
        {
            partitions = new RealimgTinyPartition[0];
            return Refuse("GetPartitions", vhdPath);
        }

        private static int Refuse(string call, string vhd)
        {
            Trace(string.Format("{0} '{1}': RealSCSI driver is not installed", call, vhd));
            return DriverNotInstalled;
        }

        private static void Trace(string message)
        {
            TraceMessageDelegate handler = trace;
            if (handler != null) handler(message);
        }
    }

    public static class RealimgTinyErrors
    {
        /// <summary>
        /// The system's text for a Win32 error code the driver answered.
        /// </summary>
        public static string GetErrorString(int errorCode)
        {
            return new Win32Exception(errorCode).Message;
        }
    }
}
