using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace WelmeVio.IO
{
    /// <summary>
    /// Runs the Windows device console (devcon.exe, looked for beside the program, then on the
    /// path) to rescan the hardware, remove a device and list tape drives. Where devcon cannot be
    /// started, nothing is rescanned or removed and no tape drive is listed.
    /// </summary>
    public static class Devcon
    {
        private const string DevconFileName = "devcon.exe";

        /// <summary>
        /// Asks Windows to look for new or removed hardware.
        /// </summary>
        public static bool Rescan()
        {
            List<string> output;
            return Run("rescan", out output);
        }

        /// <summary>
        /// Removes the device with the given id; "@" before an instance id removes that instance.
        /// </summary>
        public static bool Remove(string deviceId)
        {
            List<string> output;
            return Run("remove \"" + deviceId + "\"", out output);
        }

        /// <summary>
        /// The names of the tape drives present, as devcon lists them ("instance id: name").
        /// </summary>
        public static string[] FindTapeDrives()
        {
            List<string> output;
            List<string> drives = new List<string>();
            if (!Run("find =TapeDrive", out output))
            {
                return drives.ToArray();
            }
            foreach (string line in output)
            {
                // Device lines read "ID : Name"; the closing line ("1 matching device(s) found.")
                // has no colon.
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    drives.Add(line.Substring(colon + 1).Trim());
                }
            }
            return drives.ToArray();
        }

        private static bool Run(string arguments, out List<string> output)
        {
            output = new List<string>();
            FileRoutines.CopyFileFromParentIfDoesntExist(DevconFileName);
            string beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DevconFileName);
            ProcessStartInfo startInfo = new ProcessStartInfo(File.Exists(beside) ? beside : DevconFileName, arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        output.Add(line);
                    }
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Win32Exception)
            {
                // devcon.exe is not there (or not a program this system runs).
                return false;
            }
        }
    }
}
