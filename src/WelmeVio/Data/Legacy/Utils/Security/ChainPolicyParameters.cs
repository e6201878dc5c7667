using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Data.Legacy.Utils.Security
{
   // This is defined in "wincrypt.h".
   // Chain policy parameters.
   [StructLayout( LayoutKind.Sequential )]
   internal struct ChainPolicyParameters
   {
      // Specifies the size, in bytes, of the CERT_CHAIN_POLICY_PARA structure. 
      public int cbSize;

      // dwFlags can take the following values:
      //
      // - CERT_CHAIN_POLICY_IGNORE_ALL_REV_UNKNOWN_FLAGS
      // - CERT_CHAIN_POLICY_IGNORE_CTL_NOT_TIME_VALID_FLAG
      // - CERT_CHAIN_POLICY_IGNORE_CTL_SIGNER_REV_FLAG
      // - CERT_CHAIN_POLICY_IGNORE_END_REV_UNKNOWN_FLAG
      // - CERT_CHAIN_POLICY_IGNORE_INVALID_BASIC_CONSTRAINTS_FLAG
      // - CERT_CHAIN_POLICY_IGNORE_INVALID_NAME_FLAG
      // - CERT_CHAIN_POLICY_IGNORE_INVALID_POLICY_FLAG 
      // - CERT_CHAIN_POLICY_IGNORE_NOT_TIME_NESTED_FLAG
      // - CERT_CHAIN_POLICY_IGNORE_NOT_TIME_VALID_FLAG
      // - CERT_CHAIN_POLICY_IGNORE_WRONG_USAGE_FLAG
      // - CERT_CHAIN_POLICY_TRUST_TESTROOT_FLAG
      // - CERT_CHAIN_POLICY_IGNORE_PEER_TRUST_FLAG
      public int dwFlags;

      // This member is reserved for future use and must be set to NULL.
      public IntPtr pvExtraPolicyPara;
   }
}
