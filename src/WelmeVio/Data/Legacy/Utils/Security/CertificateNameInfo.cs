using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Data.Legacy.Utils.Security
{
   // This is defined in "wincrypt.h".
   // Certificate name information.
   [StructLayout( LayoutKind.Sequential )]
   internal struct CertificateNameInfo
   {
      // Specifies the number of relative distinguished name (RDN) structures in the array pointed to by rgRDN.
      public int cRDN;

      // Pointer to an array of RDN structures.
      public IntPtr rgRDN;
   }
}
