using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Data.Legacy.Utils.Security
{
   // This is defined in "wincrypt.h".
   /// <summary>
   /// Certificate extension.
   /// </summary>
   [StructLayout( LayoutKind.Sequential )]
   internal struct CERT_EXTENSION
   {
      /// <summary>
      /// Points to a null-terminated character string that identifies the extension.  Identifiers 
      /// are dotted-decimal strings.
      /// </summary>
      public IntPtr pszObjId;

      /// <summary>
      /// Specifies whether the extension is viewed as critical.  If fCritical is TRUE, it is critical;
      /// otherwise, it is not critical.
      /// </summary>
      /// <remarks>
      /// When an application encounters an extension that is marked as critical and the application
      /// does not recognize it, the CertVerifyCertificateChainPolicy function returns the error
      /// message <strong>CERT_E_CRITICAL</strong>.
      /// </remarks>
      public int fCritical;

      /// <summary>
      /// Value of the number of bytes in the pbData variable.
      /// </summary>
      public int ValuecbData;

      /// <summary>
      /// Value of the bytes of the extension.
      /// </summary>
      public IntPtr ValuepbData;
   }
}
