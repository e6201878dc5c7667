using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace WelmeVio.Security.UserRights
{
    /// <summary>
    /// Reads, grants and takes away an account's rights (SERights names such as SeBatchLogonRight)
    /// in the local security policy, through the LSA policy calls of advapi32. A failure throws a
    /// Win32Exception.
    /// </summary>
    public static class GrantUserRights
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public uint Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        private const uint STATUS_OBJECT_NAME_NOT_FOUND = 0xC0000034;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint LsaOpenPolicy(IntPtr systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, LSA_AccessPolicy desiredAccess, out IntPtr policyHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint LsaAddAccountRights(IntPtr policyHandle, byte[] accountSid, LSA_UNICODE_STRING[] userRights, uint countOfRights);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint LsaRemoveAccountRights(IntPtr policyHandle, byte[] accountSid, bool allRights, LSA_UNICODE_STRING[] userRights, uint countOfRights);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint LsaEnumerateAccountRights(IntPtr policyHandle, byte[] accountSid, out IntPtr userRights, out uint countOfRights);

        [DllImport("advapi32.dll")]
        private static extern uint LsaFreeMemory(IntPtr buffer);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);

        /// <summary>The local name of the Everyone group (it differs by language).</summary>
        public static string EveryoneGroupName
        {
            get { return new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).Value; }
        }

        public static void AddRightsToAccount(string accountName, string right)
        {
            using (var policy = new Policy(LSA_AccessPolicy.POLICY_CREATE_ACCOUNT | LSA_AccessPolicy.POLICY_LOOKUP_NAMES))
            {
                Check(LsaAddAccountRights(policy.Handle, Sid(accountName), new[] { ToLsaString(right) }, 1));
            }
        }

        public static void RemoveRightsFromAccount(string accountName, string right)
        {
            using (var policy = new Policy(LSA_AccessPolicy.POLICY_LOOKUP_NAMES))
            {
                Check(LsaRemoveAccountRights(policy.Handle, Sid(accountName), false, new[] { ToLsaString(right) }, 1));
            }
        }

        /// <summary>Whether the account itself holds the right (not through a group).</summary>
        public static bool AccountHasRights(string accountName, string right)
        {
            using (var policy = new Policy(LSA_AccessPolicy.POLICY_LOOKUP_NAMES))
            {
                IntPtr rights;
                uint count;
                uint status = LsaEnumerateAccountRights(policy.Handle, Sid(accountName), out rights, out count);
                if (status == STATUS_OBJECT_NAME_NOT_FOUND)
                    return false;
                Check(status);
                try
                {
                    int size = Marshal.SizeOf(typeof(LSA_UNICODE_STRING));
                    return Enumerable.Range(0, (int)count)
                        .Select(i => (LSA_UNICODE_STRING)Marshal.PtrToStructure(new IntPtr(rights.ToInt64() + i * size), typeof(LSA_UNICODE_STRING)))
                        .Any(s => string.Equals(Marshal.PtrToStringUni(s.Buffer, s.Length / 2), right, StringComparison.OrdinalIgnoreCase));
                }
                finally
                {
                    LsaFreeMemory(rights);
                }
            }
        }

        private static byte[] Sid(string accountName)
        {
            var sid = (SecurityIdentifier)new NTAccount(accountName).Translate(typeof(SecurityIdentifier));
            var bytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bytes, 0);
            return bytes;
        }

        private static LSA_UNICODE_STRING ToLsaString(string text)
        {
            return new LSA_UNICODE_STRING
            {
                Buffer = Marshal.StringToHGlobalUni(text),
                Length = (ushort)(text.Length * UnicodeEncodingSize),
                MaximumLength = (ushort)((text.Length + 1) * UnicodeEncodingSize)
            };
        }

        private const int UnicodeEncodingSize = 2;

        private static void Check(uint status)
        {
            if (status != 0)
                throw new Win32Exception(LsaNtStatusToWinError(status));
        }

        /// <summary>An open handle to this machine's LSA policy.</summary>
        private sealed class Policy : IDisposable
        {
            public readonly IntPtr Handle;

            public Policy(LSA_AccessPolicy access)
            {
                var attributes = new LSA_OBJECT_ATTRIBUTES { Length = Marshal.SizeOf(typeof(LSA_OBJECT_ATTRIBUTES)) };
                Check(LsaOpenPolicy(IntPtr.Zero, ref attributes, access, out Handle));
            }

            public void Dispose()
            {
                LsaClose(Handle);
            }
        }
    }
}
