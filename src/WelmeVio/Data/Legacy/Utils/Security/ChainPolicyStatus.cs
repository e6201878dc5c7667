using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Data.Legacy.Utils.Security
{
   // This is defined in "wincrypt.h".
   // Chain policy status.
   [StructLayout( LayoutKind.Sequential )]
   internal struct ChainPolicyStatus
   {
      // Specifies the size, in bytes, of the CERT_CHAIN_POLICY_STATUS structure.
      public int cbSize;

      // For the X509_CHAIN_POLICY verification type, the dwError member can return the following error codes:
      //
      //  • CERT_E_CN_NO_MATCH,
      //  • CERT_E_UNTRUSTEDROOT,
      //  • SEC_E_INVALID_TOKEN,
      //  • TRUST_E_BASIC_CONSTRAINTS,
      //  • TRUST_E_SUBJECT_NAME_MISMATCH.
      public int dwError;

      // Index of the chain that failed the verification check and set dwError, identifying the bad chain.
      public int lChainIndex;

      // Index of the element in the chain indicated by the lChainIndex member that failed the policy check and
      // set dwError, identifying the bad element.
      public int lElementIndex;

      // Used to return additional policy status information and is set to NULL if not used.
      public IntPtr pvExtraPolicyStatus;
   }
}
