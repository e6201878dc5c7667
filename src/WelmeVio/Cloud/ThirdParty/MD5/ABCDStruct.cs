using System.Runtime.InteropServices;

namespace WelmeVio.Cloud.ThirdParty.MD5
{
    /// <summary>
    /// Represents the four buffers the MD5 class uses as it calculates
    /// a hash value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ABCDStruct
    {
        /// <summary>
        /// Sequential layout keeps A, B, C, D in this order in memory.
        /// </summary>
        public uint A;
        public uint B;
        public uint C;
        public uint D;
    }
}
