/*
 * Sets the process-wide COM security defaults by P/Invoking CoInitializeSecurity, using private
 * enums that mirror the native authentication level, impersonation level and capability flag
 * values. InitializeSecurity has to run before any VSS backup components are created, and COM
 * accepts this call only once per process, so a later second call fails.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.VSSInterop
{
    public static class ComSecurity
    {
        [DllImport( "ole32.dll" )]
        static extern int CoInitializeSecurity( IntPtr pVoid, int cAuthSvc, IntPtr asAuthSvc, IntPtr pReserved1, RpcAuthnLevel level, RpcImpLevel impers, IntPtr pAuthList, EoAuthnCap dwCapabilities, IntPtr pReserved3 );


        /// <summary>
        /// Passes -1 so COM chooses the authentication services itself, with packet privacy,
        /// impersonation and static cloaking; the returned HRESULT is discarded.
        /// </summary>
        public static void InitializeSecurity()
        {
            // Needed for proper usage of VSS (otherwise creating backup components fails with "Unexpected error")
            CoInitializeSecurity( IntPtr.Zero, -1, IntPtr.Zero, IntPtr.Zero, RpcAuthnLevel.PktPrivacy, RpcImpLevel.Impersonate, IntPtr.Zero, EoAuthnCap.StaticCloaking, IntPtr.Zero );
        }


        private enum RpcAuthnLevel
        {
            Default = 0,
            None = 1,
            Connect = 2,
            Call = 3,
            Pkt = 4,
            PktIntegrity = 5,
            PktPrivacy = 6
        }


        private enum RpcImpLevel
        {
            Default = 0,
            Anonymous = 1,
            Identify = 2,
            Impersonate = 3,
            Delegate = 4
        }


        private enum EoAuthnCap
        {
            None = 0x00,
            MutualAuth = 0x01,
            StaticCloaking = 0x20,
            DynamicCloaking = 0x40,
            AnyAuthority = 0x80,
            MakeFullSIC = 0x100,
            Default = 0x800,
            SecureRefs = 0x02,
            AccessControl = 0x04,
            AppID = 0x08,
            Dynamic = 0x10,
            RequireFullSIC = 0x200,
            AutoImpersonate = 0x400,
            NoCustomMarshal = 0x2000,
            DisableAAA = 0x1000
        }
    }
}
