using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Data.Legacy.Utils.Security
{
   // This is defined in "wincrypt.h".
   // Chain parameters.
   [StructLayout( LayoutKind.Sequential )]
   internal struct ChainParameters
   {
      // Specifies the size, in bytes, of the CERT_CHAIN_PARA structure.
      public int cbSize;

      // Specifies the type of usage. 
      public int RequestedUsagedwType;

      // Specifies the number of OIDs in the array of OIDs specified by rgpszUsageIdentifier.
      public int RequestedUsagecUsageIdentifier;

      // Pointer to an array of pointers to object identifier (OID) strings specifying the uses required
      public IntPtr RequestedUsagergpszUsageIdentifier;
   }
}
