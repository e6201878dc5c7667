namespace WelmeVio.IO {
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;


    [Serializable()]
    public class MimeType {
        // function declaraions for calling unmanaged code
        [DllImport("urlmon.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int FindMimeFromData(IntPtr pBC,
            [MarshalAs(UnmanagedType.LPWStr)] string pwzUrl, 
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 3)] 
            byte[] pBuffer, 
            int cbSize,
            [MarshalAs(UnmanagedType.LPWStr)] string pwzMimeProposed, 
            int dwMimeFlags,
            out IntPtr ppwzMimeOut, 
            int dwReserved);

        /// <summary>
        /// Stays null when detection fails and no type is proposed; FullType then reports the
        /// octet-stream default.
        /// </summary>
        private String mimeType = null;

        /// <summary>
        /// Returns the entire MIME Type.
        /// </summary>
        public String FullType {
            get {
                if (mimeType != null) {
                    return mimeType;
                } else {
                    return "application/octet-stream"; // a reasonable default
                }
            }
        }

        /// <summary>
        /// Returns the primary type portion of the MIME type string.
        /// </summary>
        public String PrimaryType {
            get {
                return FullType.Split('/')[0];
            }
        }

        /// <summary>
        /// Returns the sub-type protion of the MIME type string.
        /// </summary>
        public String SubType {
            get {
                // Throws IndexOutOfRangeException when the type has no slash, such as a proposed
                // type without one.
                return FullType.Split('/')[1];
            }
        }

        public MimeType(string filename) : this(filename, null) { }

        /// <summary>
        /// Create a MimeType for the specified file name.
        /// </summary>
        /// <param name="filename">The filename to open</param>
        /// <param name="proposedMimeType">What you think this file should be. This can dramatically affect results.</param>
        public MimeType(string filename, string proposedMimeType) {
            this.mimeType = MimeTypeFrom(filename, proposedMimeType);
        }

        public MimeType(byte[] data) : this(data, null) {}

        /// <summary>
        /// Create a MimeType from the byte[] array.
        /// </summary>
        /// <param name="data">Byte array containing a byte stream</param>
        /// <param name="proposedMimeType">What you think this file should be. This can dramatically affect results.</param>
        public MimeType(byte[] data, string proposedMimeType) {
            this.mimeType = MimeTypeFrom(data, proposedMimeType);
        }

        /// <summary>
        /// Throws FileNotFoundException before opening, so a missing file never reaches detection.
        /// </summary>
        private static string MimeTypeFrom(string file, string proposedMimeType) {
            // This implementation will only look at the first 4K of the file
            if (!File.Exists(file))
                throw new FileNotFoundException(file + " not found");

            // Caps the read at 4096 bytes; a 10000-byte file gives a 4096-byte buffer, a 100-byte
            // file a 100-byte buffer.
            int len = (int)new FileInfo(file).Length;
            if (len > 4096)
                len = 4096;

            byte[] buffer = new byte[len];
            using (FileStream fs = File.OpenRead(file)) {
                // One Read call may return fewer bytes than asked; any unread tail stays
                // zero-filled.
                fs.Read(buffer, 0, len);
            }

            return MimeTypeFrom(buffer, proposedMimeType);
        }

        /// <summary>
        /// Returns detection output when the call succeeds, otherwise the proposed type, or
        /// null if none was given.
        /// </summary>
        private static string MimeTypeFrom(byte[] dataBytes, string mimeProposed) {
            if (dataBytes == null)
                throw new ArgumentNullException("dataBytes");

            String mimeType = null;
            IntPtr suggested = System.IntPtr.Zero;
            IntPtr filepath = System.IntPtr.Zero;
            IntPtr mimeTypePtr = System.IntPtr.Zero;

            // Check if user provided us with a Proposed (suggested) MIME type...
            if (mimeProposed != null && mimeProposed.Length > 0)
                mimeType = mimeProposed;

            // Passing a null URL makes the result depend only on the bytes and the proposed type.
            int retVal = FindMimeFromData(IntPtr.Zero, null, dataBytes, dataBytes.Length, mimeProposed, 0, out mimeTypePtr, 0);
            if (retVal == 0x0 && mimeTypePtr != System.IntPtr.Zero) // S_OK == 0x0
                return Marshal.PtrToStringUni(mimeTypePtr); // looks like we got one...
            else // Something went wrong...
                return mimeType; // Return proposed type because FindMimeFromData failed
        }
    }
}
