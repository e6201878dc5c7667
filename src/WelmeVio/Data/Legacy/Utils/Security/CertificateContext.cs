using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Data.Legacy.Utils.Security
{
   // This is defined in "wincrypt.h".
   // Certificate context.
   [StructLayout( LayoutKind.Sequential )]
   internal struct CertificateContext
   {
      // Specifies the encoding type of the certificate.
      public int dwCertEncodingType;

      // Pointer to a byte array that contains the encoded certificate.
      public IntPtr pbCertEncoded;

      // Specifies a DWORD value that contains the number of bytes in the encoded certificate.
      public int cbCertEncoded;

      // Pointer to the CERT_INFO data structure that contains information about the certificate.
      public IntPtr pCertInfo;

      // The handle of the certificate store that contains the certificate context.
      public IntPtr hCertStore;
   }
}
