using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Data.Legacy.Utils.Security
{
   // This is defined in "wincrypt.h".
   // Certificate extension.
   [StructLayout( LayoutKind.Sequential )]
   internal struct CertificateExtension
   {
      // Points to a null-terminated character string that identifies the extension. Identifiers are 
      // dotted-decimal strings.
      public IntPtr pszObjId;

      // Specifies whether the extension is viewed as critical. If fCritical is TRUE, it is critical; otherwise,
      // it is not critical.
      // When an application encounters an extension that is marked as critical and the application does not recognize it,
      // the CertVerifyCertificateChainPolicy function returns the error message CERT_E_CRITICAL
      public int fCritical;

      // Specifies the number of bytes in the pbData variable.
      public int cbData;

      // Pointer to the bytes of the extension.
      public IntPtr pbData;
   }
}
