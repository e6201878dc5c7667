using System;
using System.Diagnostics;
using System.IO;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// The program's log: one line a message, with its time and level, in LordaRio.log in the log
    /// folder; a FileAndConsole line goes to the console too.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new object();

        public static string LogFolder = Path.Combine(Path.GetTempPath(), "LordaRio");

        public static void Log(LogType type, string text)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, type, text);
            Trace.WriteLine(line);
            if (type == LogType.FileAndConsole)
            {
                Console.WriteLine(line);
            }
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(Path.Combine(LogFolder, "LordaRio.log"), line + Environment.NewLine);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
        }
    }
}
