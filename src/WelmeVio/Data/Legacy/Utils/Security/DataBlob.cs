using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Data.Legacy.Utils.Security
{
   // This is defined in "wincrypt.h".
   // Blob structure.
   [StructLayout( LayoutKind.Sequential )]
   internal struct DataBlob
   {
      // Specifies the number of bytes in the blob.
      public int cbData;

      // Pointer to a byte array containing the blob data.
      public IntPtr pbData;
   }
}
