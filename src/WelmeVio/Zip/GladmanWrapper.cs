using System;
using System.Security.Cryptography;

namespace WelmeVio.Zip
{
    /// <summary>
    /// The AES engine of the zip code: one AES context per compressor thread, started before a
    /// zip or an encrypted restore and closed after it. The contexts are .NET's AES.
    /// </summary>
    public static class GladmanWrapper
    {
        private static readonly object engineLock = new object();
        private static Aes[] engines;
        private static bool hardwareAes;

        /// <summary>
        /// Notes whether the process may use the CPU's AES instructions (64-bit processes do).
        /// </summary>
        public static void CheckCPUVersion()
        {
            hardwareAes = Environment.Is64BitProcess;
        }

        public static bool HardwareAes
        {
            get { return hardwareAes; }
        }

        public static void start_gladman_engine(int threads)
        {
            lock (engineLock)
            {
                close_gladman_engine();
                engines = new Aes[Math.Max(1, threads)];
                for (int i = 0; i < engines.Length; i++)
                {
                    engines[i] = Aes.Create();
                    engines[i].Mode = CipherMode.ECB;
                    engines[i].Padding = PaddingMode.None;
                }
            }
        }

        public static void close_gladman_engine()
        {
            lock (engineLock)
            {
                if (engines == null)
                    return;
                foreach (Aes engine in engines)
                    engine.Dispose();
                engines = null;
            }
        }

        /// <summary>
        /// The AES context of a thread; the engine must have been started.
        /// </summary>
        internal static Aes Engine(int thread)
        {
            lock (engineLock)
            {
                if (engines == null || thread >= engines.Length)
                    throw new InvalidOperationException("The AES engine is not started for thread " + thread + ".");
                return engines[thread];
            }
        }
    }
}
