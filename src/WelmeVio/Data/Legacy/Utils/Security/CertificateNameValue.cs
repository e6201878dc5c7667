using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Data.Legacy.Utils.Security
{
   // This is defined in "wincrypt.h".
   // Certificate name value.
   [StructLayout( LayoutKind.Sequential )]
   internal struct CertificateNameValue
   {
      // Specifies the type of value stored in pbData. This can be one of the following:
      //
      //   - CERT_RDN_ANY_TYPE
      //   - CERT_RDN_BMP_STRING
      //   - CERT_RDN_ENCODED_BLOB
      //   - CERT_RDN_GENERAL_STRING
      //   - CERT_RDN_GRAPHIC_STRING
      //   - CERT_RDN_IA5_STRING
      //   - CERT_RDN_ISO646_STRING
      //   - CERT_RDN_NUMERIC_STRING
      //   - CERT_RDN_OCTET_STRING 
      //   - CERT_RDN_PRINTABLE_STRING
      //   - CERT_RDN_T61_STRING
      //   - CERT_RDN_TELETEX_STRING 
      //   - CERT_RDN_UNICODE_STRING
      //   - CERT_RDN_UNIVERSAL_STRING
      //   - CERT_RDN_UTF8_STRING
      //   - CERT_RDN_VIDEOTEX_STRING
      //   - CERT_RDN_VISIBLE_STRING
      public int dwValueType;

      // Specifies the number of bytes in the pbData member.
      public int cbData;

      // Pointer to an array of bytes that contain the encoded data.
      public IntPtr pbData;
   }
}
