using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WelmeVio.Net
{
    /// <summary>
    /// Outcome of creating or deleting a share, with the Win32 / NERR codes of the share API.
    /// </summary>
    public enum ShareResult
    {
        Success = 0,
        AccessDenied = 5,
        InvalidParameter = 87,
        InvalidName = 123,
        UnknownDevDir = 2116,
        DuplicateShare = 2118,
        NetNameNotFound = 2310,
        NotSupported = 50,
        Failure = -1
    }

    /// <summary>
    /// A share of a server: its name and the local folder it shows.
    /// </summary>
    public class ShareInfo
    {
        public ShareInfo(string shareName, string sharePath, string remark)
        {
            ShareName = shareName;
            SharePath = sharePath;
            Remark = remark;
        }

        public string ShareName { get; private set; }
        public string SharePath { get; private set; }
        public string Remark { get; private set; }
    }

    /// <summary>
    /// Creates, deletes and lists the disk shares of this machine through the Windows share API
    /// (netapi32); where that API is missing nothing can be shared and the calls say so.
    /// </summary>
    public static class NetShare
    {
        private const uint STYPE_DISKTREE = 0;
        private const int MAX_PREFERRED_LENGTH = -1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHARE_INFO_2
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string shi2_netname;
            public uint shi2_type;
            [MarshalAs(UnmanagedType.LPWStr)] public string shi2_remark;
            public uint shi2_permissions;
            public int shi2_max_uses;
            public uint shi2_current_uses;
            [MarshalAs(UnmanagedType.LPWStr)] public string shi2_path;
            [MarshalAs(UnmanagedType.LPWStr)] public string shi2_passwd;
        }

        private static class Native
        {
            [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
            public static extern int NetShareAdd(string serverName, int level, ref SHARE_INFO_2 buffer, out uint parameterError);

            [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
            public static extern int NetShareDel(string serverName, string netName, int reserved);

            [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
            public static extern int NetShareEnum(string serverName, int level, out IntPtr buffer, int preferredMaximumLength, out int entriesRead, out int totalEntries, ref int resumeHandle);

            [DllImport("netapi32.dll")]
            public static extern int NetApiBufferFree(IntPtr buffer);
        }

        private static bool Missing(Exception e)
        {
            return e is DllNotFoundException || e is EntryPointNotFoundException;
        }

        private static ShareResult ToResult(int code)
        {
            return Enum.IsDefined(typeof(ShareResult), code) ? (ShareResult)code : ShareResult.Failure;
        }

        /// <summary>
        /// Shares the folder under the name, open to any number of users; the description says
        /// why where it fails.
        /// </summary>
        public static ShareResult CreateShare(string path, string shareName, string remark, out string failureDescription)
        {
            SHARE_INFO_2 info = new SHARE_INFO_2
            {
                shi2_netname = shareName,
                shi2_type = STYPE_DISKTREE,
                shi2_remark = remark,
                shi2_max_uses = -1,
                shi2_path = path
            };
            try
            {
                uint parameterError;
                int code = Native.NetShareAdd(null, 2, ref info, out parameterError);
                ShareResult result = ToResult(code);
                failureDescription = result == ShareResult.Success ? string.Empty : string.Format("Sharing {0} as {1} failed with error {2} ({3})", path, shareName, code, result);
                return result;
            }
            catch (Exception e) when (Missing(e))
            {
                failureDescription = "This system has no Windows share API to share " + path;
                return ShareResult.NotSupported;
            }
        }

        public static ShareResult DeleteShare(string shareName)
        {
            try
            {
                return ToResult(Native.NetShareDel(null, shareName, 0));
            }
            catch (Exception e) when (Missing(e))
            {
                return ShareResult.NotSupported;
            }
        }

        /// <summary>
        /// The disk and special shares of the server ("." or null for this machine); none where
        /// they cannot be read.
        /// </summary>
        public static List<ShareInfo> EnumerateNetShares(string serverName)
        {
            List<ShareInfo> shares = new List<ShareInfo>();
            string server = serverName == "." ? null : serverName;
            try
            {
                IntPtr buffer;
                int entriesRead, totalEntries, resume = 0;
                if (Native.NetShareEnum(server, 2, out buffer, MAX_PREFERRED_LENGTH, out entriesRead, out totalEntries, ref resume) != 0)
                {
                    return shares;
                }
                try
                {
                    int size = Marshal.SizeOf(typeof(SHARE_INFO_2));
                    for (int i = 0; i < entriesRead; i++)
                    {
                        SHARE_INFO_2 info = (SHARE_INFO_2)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(SHARE_INFO_2));
                        shares.Add(new ShareInfo(info.shi2_netname, info.shi2_path, info.shi2_remark));
                    }
                }
                finally
                {
                    Native.NetApiBufferFree(buffer);
                }
            }
            catch (Exception e) when (Missing(e))
            {
            }
            return shares;
        }
    }
}
