using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.SupportedApplications;
using EventLog = WelmeVio.Logging.EventLog;

namespace WelmeVio.HelperApplications
{
    /// <summary>
    /// Runs Windows' diskpart.exe with a script written to a temporary file, for the disk and
    /// virtual disk jobs the program hands to it (mount points, online state, automount, vdisks,
    /// initializing a new disk). A script that diskpart reports as failed, or that does not end in
    /// time, throws a DiskPartException carrying diskpart's output.
    /// </summary>
    public static class DiskPart
    {
        /// <summary>
        /// How long a script that only changes settings may run.
        /// </summary>
        private const int DefaultTimeoutSeconds = 120;

        /// <summary>
        /// Whether disks here may be given a GUID partition table (not on Windows 2000 and XP).
        /// </summary>
        public static bool SupportsGPT()
        {
            WindowsInfo info = WindowsInfo.Instance;
            return !(info.Is2000 || info.IsXP);
        }

        /// <summary>
        /// Cleans the disk and gives it one primary partition over the whole disk, formatted with
        /// the file system, label and allocation unit size (bytes) given, on the next free letter.
        /// </summary>
        public static void InitializeWithSingleVolume(int diskNumber, string fileSystem, string label, int allocationUnitSize)
        {
            StringBuilder script = new StringBuilder();
            script.AppendLine(SelectDisk(diskNumber));
            script.AppendLine("online disk noerr");
            script.AppendLine("attributes disk clear readonly noerr");
            script.AppendLine("clean");
            script.AppendLine("create partition primary");
            script.AppendLine(string.Format(CultureInfo.InvariantCulture, "format fs={0} label=\"{1}\" unit={2} quick", fileSystem, label, allocationUnitSize));
            script.AppendLine("assign");
            DiskPartExecute(script.ToString(), 0);
        }

        /// <summary>
        /// Takes the drive letter away from its volume.
        /// </summary>
        public static void RemoveAssignedDriveLetter(char driveLetter)
        {
            DiskPartExecute(string.Format("select volume={0}\r\nremove letter={0} noerr\r\n", driveLetter), DefaultTimeoutSeconds);
        }

        /// <summary>
        /// Removes every drive letter and mount point of the volume mounted at the path.
        /// </summary>
        public static void RemoveMountPoints(string mountPath)
        {
            DiskPartExecute(string.Format("select volume=\"{0}\"\r\nremove all noerr\r\n", mountPath.TrimEnd('\\')), DefaultTimeoutSeconds);
        }

        /// <summary>
        /// Removes every drive letter and mount point of the volumes on the disk.
        /// </summary>
        public static void RemoveMountPoints(int diskNumber)
        {
            StringBuilder script = new StringBuilder();
            foreach (int partition in GetPartitionNumbers(diskNumber))
            {
                script.AppendLine(SelectDisk(diskNumber));
                script.AppendLine("select partition " + partition.ToString(CultureInfo.InvariantCulture));
                script.AppendLine("remove all noerr");
            }
            if (script.Length > 0)
                DiskPartExecute(script.ToString(), DefaultTimeoutSeconds);
        }

        /// <summary>
        /// Brings the disk online, writable, and with no drive letters or mount points on its
        /// volumes (so that the caller can mount them where it wants).
        /// </summary>
        public static void EnsureOnlineAndRemoveMountPoints(int diskNumber)
        {
            MakeDiskOnOrOffline(diskNumber, true, true);
            RemoveMountPoints(diskNumber);
        }

        public static void EnsureOnlineAndRemoveMountPoints(IDeviceInfo device)
        {
            EnsureOnlineAndRemoveMountPoints((int)device.DeviceNumber);
        }

        /// <summary>
        /// Brings the disk online or takes it offline; clearReadOnly also clears its read-only
        /// attribute.
        /// </summary>
        public static void MakeDiskOnOrOffline(int diskNumber, bool online, bool clearReadOnly)
        {
            StringBuilder script = new StringBuilder();
            script.AppendLine(SelectDisk(diskNumber));
            script.AppendLine(online ? "online disk noerr" : "offline disk noerr");
            if (clearReadOnly)
                script.AppendLine("attributes disk clear readonly noerr");
            DiskPartExecute(script.ToString(), DefaultTimeoutSeconds);
        }

        public static void MakeDiskOnOrOffline(IDeviceInfo device, bool online, bool clearReadOnly)
        {
            MakeDiskOnOrOffline((int)device.DeviceNumber, online, clearReadOnly);
        }

        /// <summary>
        /// Whether Windows mounts new volumes on letters by itself.
        /// </summary>
        public static void SetAutoMount(bool enable)
        {
            DiskPartExecute(enable ? "automount enable noerr\r\n" : "automount disable noerr\r\n", DefaultTimeoutSeconds);
        }

        public static void AttachVDisk(string vdiskPath)
        {
            DiskPartExecute(SelectVDisk(vdiskPath) + "attach vdisk\r\n", DefaultTimeoutSeconds);
        }

        public static void DetachVDisk(string vdiskPath)
        {
            DiskPartExecute(SelectVDisk(vdiskPath) + "detach vdisk\r\n", DefaultTimeoutSeconds);
        }

        /// <summary>
        /// Creates a virtual disk at childPath that records its changes against parentPath.
        /// </summary>
        public static void CreateDifferencingVDisk(string childPath, string parentPath)
        {
            DiskPartExecute(string.Format("create vdisk file=\"{0}\" parent=\"{1}\"\r\n", childPath, parentPath), DefaultTimeoutSeconds);
        }

        /// <summary>
        /// Runs the script; timeoutSeconds 0 waits as long as diskpart runs. Returns diskpart's
        /// output.
        /// </summary>
        public static string DiskPartExecute(string script, int timeoutSeconds)
        {
            string scriptPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "diskpart-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(scriptPath, script, Encoding.ASCII);
            try
            {
                EventLog.LogDebug("DiskPart", "Running script", script);
                ProcessStartInfo startInfo = new ProcessStartInfo(DiskPartPath, "/s \"" + scriptPath + "\"");
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                using (Process process = Process.Start(startInfo))
                {
                    StringBuilder output = new StringBuilder();
                    process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                    process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    if (!process.WaitForExit(timeoutSeconds > 0 ? timeoutSeconds * 1000 : -1))
                    {
                        try { process.Kill(); } catch (InvalidOperationException) { }
                        throw new DiskPartException(string.Format("DiskPart did not finish within {0} seconds", timeoutSeconds), output.ToString());
                    }
                    process.WaitForExit();
                    EventLog.LogDebug("DiskPart", "Script output", output.ToString());
                    if (process.ExitCode != 0)
                        throw new DiskPartException(string.Format("DiskPart failed with exit code {0}", process.ExitCode), output.ToString());
                    return output.ToString();
                }
            }
            finally
            {
                try { File.Delete(scriptPath); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        private static string DiskPartPath
        {
            get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "diskpart.exe"); }
        }

        private static string SelectDisk(int diskNumber)
        {
            return "select disk " + diskNumber.ToString(CultureInfo.InvariantCulture);
        }

        private static string SelectVDisk(string vdiskPath)
        {
            return string.Format("select vdisk file=\"{0}\"\r\n", vdiskPath);
        }

        /// <summary>
        /// The partition numbers diskpart lists for the disk ("Partition 1  Primary ...").
        /// </summary>
        private static int[] GetPartitionNumbers(int diskNumber)
        {
            string output = DiskPartExecute(SelectDisk(diskNumber) + "\r\nlist partition\r\n", DefaultTimeoutSeconds);
            var numbers = new System.Collections.Generic.List<int>();
            foreach (string line in output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] words = line.Trim().TrimStart('*').Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int number;
                if (words.Length > 1 && words[0] == "Partition" && int.TryParse(words[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    numbers.Add(number);
            }
            return numbers.ToArray();
        }
    }

    /// <summary>
    /// A diskpart script that failed; Output holds what diskpart wrote.
    /// </summary>
    [Serializable]
    public class DiskPartException : ApplicationException
    {
        public DiskPartException(string message, string output)
            : base(message + Environment.NewLine + output)
        {
            Output = output;
        }

        protected DiskPartException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public string Output { get; private set; }
    }
}
