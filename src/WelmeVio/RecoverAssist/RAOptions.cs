/*
 * Wraps a native build-options object from ra.dll: the constructor creates it, and most methods
 * forward to a single native call with that pointer. Settings cover source and target type and
 * path, USB mode, and the download, eject and erase flags; read-only queries report source and
 * target OS details, the version found on the target, drive checks and the planned operation. Enum
 * values cross the boundary as plain ints, version pairs are unpacked by MakeVersion, and a
 * seconds count becomes a DateTime. RABuilder.StartHidden passes the pointer from Instance to the
 * native run, so the options must not be disposed before that call.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.RecoverAssist
{
    public class RAOptions : IDisposable
    {
        // Inner variables
        bool disposed;
        /// <summary>
        /// Native options pointer from CBuildOptions_Create; IntPtr.Zero after Dispose.
        /// </summary>
        private IntPtr instance;

        // External calls
        [DllImport("ra.dll")]
        private static extern IntPtr CBuildOptions_Create();

        [DllImport("ra.dll")]
        private static extern void CBuildOptions_Delete(IntPtr instance);

        /// <summary>
        /// Enum-typed settings cross as int; the public wrappers cast to and from BuildSourceType,
        /// BuildTargetType and BuildUSBMode.
        /// </summary>
        [DllImport("ra.dll")]
        private static extern void CBuildOptions_SetSourceType(IntPtr instance, int type);

        [DllImport("ra.dll")]
        private static extern int CBuildOptions_GetSourceType(IntPtr instance);
        
        [DllImport("ra.dll")]
        private static extern void CBuildOptions_SetSourcePath(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)]String path);

        /// <summary>
        /// The returned BSTR is converted to a String by the marshaller, which also frees the
        /// native string.
        /// </summary>
        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern String CBuildOptions_GetSourcePath(IntPtr instance);

        [DllImport("ra.dll")]
        private static extern void CBuildOptions_SetTargetType(IntPtr instance, int type);

        [DllImport("ra.dll")]
        private static extern int CBuildOptions_GetTargetType(IntPtr instance);

        [DllImport("ra.dll")]
        private static extern void CBuildOptions_SetTargetPath(IntPtr instance, 
            [MarshalAs(UnmanagedType.LPWStr)]String path);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern String CBuildOptions_GetTargetPath(IntPtr instance);

        [DllImport("ra.dll")]
        private static extern void CBuildOptions_SetUSBMode(IntPtr instance, int mode);

        [DllImport("ra.dll")]
        private static extern int CBuildOptions_GetUSBMode(IntPtr instance);

        /// <summary>
        /// bool arguments use default marshalling as a four-byte Win32 BOOL, while bool results in
        /// this class are read as a single byte via I1.
        /// </summary>
        [DllImport("ra.dll")]
        private static extern void CBuildOptions_SetDownloadDrivers(IntPtr instance, bool download);
        
        /// <summary>
        /// Without an EntryPoint the method name is the export name, so this exact spelling must
        /// match the native export.
        /// </summary>
        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_GetDDownloadDrivers(IntPtr instance);

        [DllImport("ra.dll")]
        private static extern void CBuildOptions_SetDownloadApps(IntPtr instance, bool download);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_GetDownloadApps(IntPtr instance);

        [DllImport("ra.dll")]
        private static extern void CBuildOptions_SetEjectMedia(IntPtr instance, bool eject);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_GetEjectMedia(IntPtr instance);

        [DllImport("ra.dll")]
        private static extern void CBuildOptions_SetEraseMedia(IntPtr instance, bool erase);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_GetEraseMedia(IntPtr instance);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_CheckOptions(IntPtr instance);

        // Source properties

        [DllImport("ra.dll")]
        private static extern int CBuildOptions_GetSourceVersion(IntPtr instance);

        /// <summary>
        /// Version and build come from separate exports and are combined by GetSourceVersion
        /// through MakeVersion.
        /// </summary>
        [DllImport("ra.dll")]
        private static extern int CBuildOptions_GetSourceBuild(IntPtr instance);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern String CBuildOptions_GetSourceName(IntPtr instance);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_IsSourceArch64(IntPtr instance);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_IsSourceServer(IntPtr instance);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_IsSourceCore(IntPtr instance);

        // Target checking functions

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_CheckTarget(IntPtr instance);

        [DllImport("ra.dll")]
        private static extern int CBuildOptions_GetTargetOSVersion(IntPtr instance);

        [DllImport("ra.dll")]
        private static extern int CBuildOptions_GetTargetOSBuild(IntPtr instance);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern String CBuildOptions_GetTargetOSName(IntPtr instance);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_IsTargetOSArch64(IntPtr instance);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_IsTargetOSServer(IntPtr instance);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_IsTargetOSCore(IntPtr instance);

        /// <summary>
        /// Returns a 64-bit seconds count, converted to DateTime by GetTargetRATime.
        /// </summary>
        [DllImport("ra.dll")]
        private static extern Int64 CBuildOptions_GetTargetRATime(IntPtr instance);

        [DllImport("ra.dll")]
        private static extern int CBuildOptions_GetTargetRAVersion(IntPtr instance);

        [DllImport("ra.dll")]
        private static extern int CBuildOptions_GetTargetRABuild(IntPtr instance);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_GetTargetRAIsLicensed(IntPtr instance);

        /// <summary>
        /// path is passed as a wide string; the result is read as a one-byte bool.
        /// </summary>
        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_RemoveMedia(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)]String path);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CBuildOptions_CheckDrive(IntPtr instance);

        /// <summary>
        /// Operation and reason are returned as ints and cast to BuildTargetOperation and
        /// BuildTargetOpReason by the wrappers.
        /// </summary>
        [DllImport("ra.dll")]
        private static extern int CBuildOptions_GetTargetOperation(IntPtr instance);

        [DllImport("ra.dll")]
        private static extern int CBuildOptions_GetTargetOpReason(IntPtr instance);

        [DllImport("ra.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern String CBuildOptions_GetTargetDriveLetter(IntPtr instance);

        // Properties        
        public IntPtr Instance {get {return instance;}}

        // Methods
        public void SetSourceType(BuildSourceType type)
        {
            // Casting the enum to int passes its underlying value; no range check happens on this
            // side.
            CBuildOptions_SetSourceType(instance, (int)type);
        }
        public BuildSourceType GetSourceType()
        {
            // Casting an unexpected native int to the enum does not throw; the result is simply an
            // undefined BuildSourceType value.
            return (BuildSourceType)CBuildOptions_GetSourceType(instance);
        }
        public void SetSourcePath(String path)
        {
            // A null path reaches native code as a null pointer.
            CBuildOptions_SetSourcePath(instance, path);
        }
        public String GetSourcePath()
        {
            return CBuildOptions_GetSourcePath(instance);
        }
        public void SetTargetType(BuildTargetType type)
        {
            CBuildOptions_SetTargetType(instance, (int)type);
        }
        public BuildTargetType GetTargetType()
        {
            return (BuildTargetType)CBuildOptions_GetTargetType(instance);
        }
        public void SetTargetPath(String path)
        {
            CBuildOptions_SetTargetPath(instance, path);
        }
        public String GetTargetPath()
        {
            return CBuildOptions_GetTargetPath(instance);
        }
        public void SetUSBMode(BuildUSBMode mode)
        {
            CBuildOptions_SetUSBMode(instance, (int)mode);
        }
        public BuildUSBMode GetUSBMode()
        {
            return (BuildUSBMode)CBuildOptions_GetUSBMode(instance);
        }
        public void SetDownloadDrivers(bool download)
        {
            CBuildOptions_SetDownloadDrivers(instance, download);
        }
        public bool GetDDownloadDrivers()
        {
            return CBuildOptions_GetDDownloadDrivers(instance);
        }
        public void SetDownloadApps(bool download)
        {
            CBuildOptions_SetDownloadApps(instance, download);
        }
        public bool GetDownloadApps()
        {
            return CBuildOptions_GetDownloadApps(instance);
        }
        public void SetEjectMedia(bool eject)
        {
            CBuildOptions_SetEjectMedia(instance, eject);
        }
        public bool GetEjectMedia()
        {
            return CBuildOptions_GetEjectMedia(instance);
        }
        public void SetEraseMedia(bool erase)
        {
            CBuildOptions_SetEraseMedia(instance, erase);
        }
        public bool GetEraseMedia()
        {
            return CBuildOptions_GetEraseMedia(instance);
        }
        /// <summary>
        /// Returns the native CheckOptions result as is; this wrapper adds no checks of its own.
        /// </summary>
        public bool CheckOptions()
        {
            return CBuildOptions_CheckOptions(instance);
        }

        // Returns a Version object which will map the input parameters correctly, as the 
        // Core library returns encoded groups of two bytes here
        public static Version MakeVersion(int major, int build)
        {
            // Each int holds two 16-bit parts, high half then low half. Example: major 0x000A0002
            // (655362) and build 0x00050007 (327687) give Version 10.2.5.7. The ushort casts keep
            // each part in 0..65535, so a negative int still yields non-negative components, as
            // the Version constructor requires.
            return new Version(
                (ushort)(major >> 16),
                (ushort)major,
                (ushort)(build >> 16),
                (ushort)build);
        }
        public Version GetSourceVersion()
        {
            int source_version = CBuildOptions_GetSourceVersion(instance);
            int source_build = CBuildOptions_GetSourceBuild(instance);
            return MakeVersion(source_version, source_build);
        }
        public String GetSourceName()
        {
            return CBuildOptions_GetSourceName(instance);
        }
        public bool IsSourceArch64()
        {
            return CBuildOptions_IsSourceArch64(instance);
        }
        public bool IsSourceServer()
        {
            return CBuildOptions_IsSourceServer(instance);
        }
        public bool IsSourceCore()
        {
            return CBuildOptions_IsSourceCore(instance);
        }
        public bool CheckTarget()
        {
            return CBuildOptions_CheckTarget(instance);
        }
        public Version GetTargetOSVersion()
        {
            // Same packing as the source version: the high and low 16 bits of each int become two
            // components.
            int version = CBuildOptions_GetTargetOSVersion(instance);
            int build = CBuildOptions_GetTargetOSBuild(instance);
            return MakeVersion(version, build);
        }
        public Version GetTargetRAVersion()
        {
            // Target RA version and build, unpacked the same way.
            int version = CBuildOptions_GetTargetRAVersion(instance);
            int build = CBuildOptions_GetTargetRABuild(instance);
            return MakeVersion(version, build);
        }
        public bool GetTargetRAIsLicensed()
        {
            return CBuildOptions_GetTargetRAIsLicensed(instance);
        }
        public String GetTargetOSName()
        {
            return CBuildOptions_GetTargetOSName(instance);
        }
        public bool IsTargetOSArch64()
        {
            return CBuildOptions_IsTargetOSArch64(instance);
        }
        public bool IsTargetOSServer()
        {
            return CBuildOptions_IsTargetOSServer(instance);
        }
        public bool IsTargetOSCore()
        {
            return CBuildOptions_IsTargetOSCore(instance);
        }
        public DateTime GetTargetRATime()
        {
            // The native value counts seconds from the base instant built on the next line.
            long seconds_from_1970 = CBuildOptions_GetTargetRATime(instance);
            // The result has DateTimeKind.Unspecified; no time zone conversion is applied.
            DateTime dt = new DateTime(1970,1,1,0,0,0,0);
            // Example: 86400 seconds yields exactly one day after the base. AddSeconds throws
            // ArgumentOutOfRangeException if the result falls outside the DateTime range.
            return dt.AddSeconds(System.Convert.ToDouble(seconds_from_1970));
        }
        public bool RemoveMedia(String path)
        {
            // Result is read as a one-byte bool via the I1 return attribute.
            return CBuildOptions_RemoveMedia(instance, path);
        }
        public bool CheckDrive()
        {
            return CBuildOptions_CheckDrive(instance);
        }
        public BuildTargetOperation GetTargetOperation()
        {
            return (BuildTargetOperation)CBuildOptions_GetTargetOperation(instance);
        }
        public BuildTargetOpReason GetTargetOpReason()
        {
            return (BuildTargetOpReason)CBuildOptions_GetTargetOpReason(instance);
        }
        public String GetTargetDriveLetter()
        {
            // Drive letter arrives as a BSTR and is returned as given, with no formatting here.
            return CBuildOptions_GetTargetDriveLetter(instance);
        }

        #region IDisposable Interface

        public RAOptions()
        {
            // If native creation returns IntPtr.Zero, every later call passes zero and Dispose
            // skips the delete.
            instance = CBuildOptions_Create();
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running after explicit disposal.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is not read; explicit and finalizer paths both delete the native object.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (instance != IntPtr.Zero)
                {
                    CBuildOptions_Delete(instance);
                    // Zeroing the pointer also makes Instance report IntPtr.Zero afterward.
                    instance = IntPtr.Zero;
                }
                disposed = true;
            }
        }
        ~RAOptions()
        {
            // Finalizer fallback releases the native options object when Dispose was never called.
            Dispose(false);
        }
        #endregion
    }
}
