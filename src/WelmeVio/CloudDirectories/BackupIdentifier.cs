/*
 * Identifies a backup by computer name, job id and a third component. The third component is a job
 * sequence number, or a backup label when the number equals the factory's not-in-use marker, -1.
 * ToString joins the three parts with slashes, and both hashing and the == operator compare
 * through that string. The factory builds identifiers from raw values or from a
 * machine-name/job-key pair, mapping null to empty strings. It can also parse a stored third
 * component according to a container version.
 */
using System;
using WelmeVio.Text;

namespace WelmeVio.CloudDirectories
{
    public class BackupIdentifier : IEquatable<BackupIdentifier>
    {
        public readonly string ComputerName;
        public readonly string JobId;
        public readonly int JobSequenceNumber;
        public readonly DateTime StartTime;     // In UTC
        public readonly DateTime EndTime;       // In UTC
        /// <summary>
        /// Counts toward identity only when JobSequenceNumber is the not-in-use marker. Otherwise
        /// ToString and equality carry it but ignore it.
        /// </summary>
        public readonly string BackupLabel;
        /// <summary>
        /// Example: sequence 5 gives "5", and sequence -1 with label "daily" gives "daily".
        /// </summary>
        public string ThirdIdComponent
        {
            get
            {
                if (JobSequenceNumber == BackupIdentifierFactory.JobSequenceNumberNotInUse)
                {
                    return BackupLabel;
                }
                return JobSequenceNumber.ToString();
            }
        }

        /// <summary>
        /// Sets EndTime equal to StartTime, for callers that only know when the backup began.
        /// </summary>
        public BackupIdentifier(string computerName, string jobId, int jobSequenceNumber, DateTime startTime, string backupLabel = "")
            : this(computerName, jobId, jobSequenceNumber, startTime, startTime, backupLabel)
        { }

        public BackupIdentifier(string computerName, string jobId, int jobSequenceNumber, DateTime startTime, DateTime endTime, string backupLabel = "")
        {
            ComputerName = computerName;
            JobId = jobId;
            JobSequenceNumber = jobSequenceNumber;
            StartTime = startTime;
            EndTime = endTime;
            BackupLabel = backupLabel;
        }

        public override string ToString()
        {
            return string.Format("{0}/{1}/{2}", ComputerName, JobId, ThirdIdComponent);
        }

        public override int GetHashCode()
        {
            // Hashes the slash-joined text, so identifiers that render the same text hash alike
            // even when their unused label or sequence number differs.
            return ToString().GetHashCode();
        }

        public bool Equals(BackupIdentifier other)
        {
            // The third-component test depends on this instance only. If its sequence number is
            // -1, the labels are compared and the other's sequence number is not checked;
            // otherwise only the sequence numbers are compared. StartTime and EndTime never take
            // part.
            return other != null &&
                   (this.ComputerName == other.ComputerName) &&
                   (this.JobId == other.JobId) &&
                   (this.JobSequenceNumber == BackupIdentifierFactory.JobSequenceNumberNotInUse
                       ? this.BackupLabel == other.BackupLabel
                       : this.JobSequenceNumber == other.JobSequenceNumber);
        }

        public override bool Equals(object obj)
        {
            return obj is BackupIdentifier && this.Equals((BackupIdentifier)obj);
        }
        public static bool operator ==(BackupIdentifier a, BackupIdentifier b)
        {
            // Compares rendered strings, so two nulls are equal and a null never equals a non-null
            // identifier.
            return (a?.ToString()) == (b?.ToString());
        }

        public static bool operator !=(BackupIdentifier a, BackupIdentifier b)
        {
            return ((a == b) == false);
        }


        public static BackupIdentifier CreateEmpty()
        {
            // Uses sequence number 0, so the third component is "0" rather than a label, and
            // stamps the current UTC time.
            return BackupIdentifierFactory.Create(string.Empty, string.Empty, DateTimeEx.UtcNow, 0);
        }
    }

    public class BackupIdentifierFactory
    {
        /// <summary>
        /// Marker meaning the identifier is named by BackupLabel rather than numbered.
        /// </summary>
        public static readonly int JobSequenceNumberNotInUse = -1;

        public static BackupIdentifier Create(string machineName, string jobId, DateTime startTime, int jobSequenceNumber, string backupLabel = "")
        {
            return new BackupIdentifier(machineName, jobId, jobSequenceNumber, startTime, backupLabel);
        }

        public static BackupIdentifier Create(IMachineNameJobKey machineNameJobKey, DateTime startTime, int jobSequenceNumber, string backupLabel = "")
        {
            var machineName = GetMachineNameOrEmpty(machineNameJobKey);
            var jobId = GetJobKeyOrEmpty(machineNameJobKey);
            return Create(machineName, jobId, startTime, jobSequenceNumber, backupLabel);
        }

        public static BackupIdentifier Create(int containerVersion, IMachineNameJobKey machineNameJobKey, DateTime startTime, int jobSequenceNumber, string installationGuid, string backupLabel = "")
        {
            var machineName = GetMachineNameOrEmpty(machineNameJobKey);
            var jobId = GetJobKeyOrEmpty(machineNameJobKey);
            // A null or empty label is replaced, so the stored label is never empty.
            if (StringHelper.IsNullOrEmpty(backupLabel))
            {
                backupLabel = "[UnknownBackupLabel]";
            }
            // Version 0 identifiers are label-based and keyed by the installation GUID instead of
            // the machine name. Versions 1 and 2, and any value with no case, keep the given
            // machine name and sequence number.
            switch (containerVersion)
            {
                case 0:
                    jobSequenceNumber = JobSequenceNumberNotInUse;
                    machineName = installationGuid;
                    break;
                case 1:
                    break;
                case 2:
                    break;
            }
            return new BackupIdentifier(machineName, jobId, jobSequenceNumber, startTime, backupLabel);
        }

        public static BackupIdentifier Create(
            int containerVersion, string machineName, string jobId, DateTime startTime, DateTime endTime, string thirdIdComponent)
        {
            BackupIdentifier computedBackupIdentifier = null;
            int jobSequenceNumber = 0;
            // Inverse of ThirdIdComponent: version 0, or text that does not parse as an int,
            // becomes a label with sequence -1. Example: version 1 with "7" gives sequence 7 and
            // an empty label, version 1 with "weekly" gives sequence -1 and label "weekly", and
            // version 0 with "7" gives label "7".
            if (containerVersion == 0 || false == int.TryParse(thirdIdComponent, out jobSequenceNumber))
            {
                computedBackupIdentifier = new BackupIdentifier(machineName, jobId, JobSequenceNumberNotInUse, startTime, endTime, thirdIdComponent);
            }
            else
            {
                computedBackupIdentifier = new BackupIdentifier(machineName, jobId, jobSequenceNumber, startTime, endTime, "");
            }
            return computedBackupIdentifier;
        }

        private static string GetMachineNameOrEmpty(IMachineNameJobKey machineNameJobKey)
        {
            var machineName = machineNameJobKey?.MachineName ?? string.Empty;
            return machineName;
        }
        private static string GetJobKeyOrEmpty(IMachineNameJobKey machineNameJobKey)
        {
            var jobKey = machineNameJobKey?.JobKey ?? string.Empty;
            return jobKey;
        }
    }
}
