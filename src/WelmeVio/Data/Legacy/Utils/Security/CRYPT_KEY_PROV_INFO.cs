using System;
using System.Runtime.InteropServices;

namespace WelmeVio.Data.Legacy.Utils.Security
{
   // This is defined in "wincrypt.h".
   /// <summary>
   /// Cryptographic provider parameters.
   /// </summary>
   [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
   internal struct CRYPT_KEY_PROV_INFO
   {
      /// <summary>
      /// Key container name.
      /// </summary>
      [MarshalAs( UnmanagedType.LPWStr )]
      public string pwszContainerName;

      /// <summary>
      /// Cryptographic service provider (CSP) name.
      /// </summary>
      [MarshalAs( UnmanagedType.LPWStr )]
      public string pwszProvName;

      /// <summary>
      /// Number that specifies the type of cryptographic provider to acquire.
      /// </summary>
      public int dwProvType;

      /// <summary>
      /// Bit flags that indicate various properties of the key container.
      /// </summary>
      public int dwFlags;

      /// <summary>
      /// Number of optional cryptographic provider parameters that are provided in the rgProvParam member.
      /// </summary>
      public int cProvParam;

      /// <summary>
      /// Pointer to an array of cryptographic provider parameters.
      /// </summary>
      public IntPtr rgProvParam;

      /// <summary>
      /// Number identifying the type of key pair in the container.
      /// </summary>
      public int dwKeySpec;
   }
}
