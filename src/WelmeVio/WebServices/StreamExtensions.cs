namespace WelmeVio.WebServices
{
    using System;
    using System.IO;

    /// <summary>
    /// Stream helpers for the TCP channels.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads what has arrived: one read that waits for data, then further reads while
        /// dataAvailable says more is waiting. An empty result means the other side closed.
        /// </summary>
        public static MemoryStream ReadAllAvailable(this Stream stream, Func<bool> dataAvailable)
        {
            var result = new MemoryStream();
            var buffer = new byte[8192];
            do
            {
                int read = stream.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                {
                    break;
                }

                result.Write(buffer, 0, read);
            }
            while (dataAvailable());

            result.Position = 0;
            return result;
        }
    }

    /// <summary>
    /// Thrown where the code meets a case it holds impossible (a broken assumption).
    /// </summary>
    [Serializable]
    public class CustomAssertion : Exception
    {
        public CustomAssertion(string message)
            : base(message)
        {
        }
    }
}
