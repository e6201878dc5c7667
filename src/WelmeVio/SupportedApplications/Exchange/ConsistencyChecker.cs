/*
 * Checks database files for consistency by running an Eseutil checksum on each one, and records
 * which files passed and which failed, with a short reason for each failure. CheckConsistencyWSB
 * reads backup metadata XML to get the file paths. It rebases each path onto the snapshot of the
 * volume holding it, then passes both path lists to CheckConsistency, which keys all results by
 * the original path. Results and the detailed log build up across calls on one instance, and a
 * file already recorded is skipped later. SummaryLog, DetailedLog and IsAllSuccessful only read
 * that shared state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using WelmeVio.Globalization;
using WelmeVio.IO;

namespace WelmeVio.SupportedApplications.Exchange
{
    [Serializable]
    public class ConsistencyChecker
    {
        [LocalizedSetting]
        public static string lsSuccess;
        [LocalizedSetting]
        public static string lsFailure;
        [LocalizedSetting]
        public static string lsNoFiles;
        [LocalizedSetting]
        public static string lsDetailedLog;

        static ConsistencyChecker()
        {
            lsSuccess = "Healthy database files:";
            lsFailure = "Corrupted or damaged database files:";
            lsNoFiles = "No files were checked.";
            lsDetailedLog = "Detailed Log";
            // The English defaults are assigned before LocalizedSettings.Load is called with this
            // type, so they remain in any field that call leaves unchanged.
            LocalizedSettings.Load(typeof(ConsistencyChecker));
        }

        /// <summary>
        /// Holds original (non-snapshot) paths, in the order they were checked.
        /// </summary>
        List<string> checkedFilesSuccessful = new List<string>();
        /// <summary>
        /// Maps an original path to the last line of its Eseutil output, or to the return code as
        /// text.
        /// </summary>
        Dictionary<string, string> checkedFilesUnsuccessful = new Dictionary<string, string>();
        private StringBuilder detailedLogBuilder;

        /// <summary>
        /// Also true when nothing has been checked yet.
        /// </summary>
        public bool IsAllSuccessful
        {
            get
            {
                return (checkedFilesUnsuccessful.Count == 0);
            }
        }

        public string SummaryLog
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                if (checkedFilesSuccessful.Count > 0)
                {
                    sb.AppendLine(lsSuccess);
                    foreach (string s in checkedFilesSuccessful)
                    {
                        // Each healthy file is indented five spaces; for a failure, the reason
                        // follows on its own line after "- ".
                        sb.AppendFormat("     {0}\n", s);
                    }
                }

                if (checkedFilesUnsuccessful.Count > 0)
                {
                    sb.AppendLine(lsFailure);
                    foreach (string s in checkedFilesUnsuccessful.Keys)
                    {
                        sb.AppendFormat("     {0}\n       - {1}\n", s, checkedFilesUnsuccessful[s]);
                    }
                }

                // The no-files message appears only when both result collections are empty.
                if (checkedFilesSuccessful.Count == 0 && checkedFilesUnsuccessful.Count == 0)
                {
                    sb.AppendLine(lsNoFiles);
                }

                return sb.ToString();
            }
        }
        public string DetailedLog
        {
            get
            {
                return detailedLogBuilder.ToString();
            }
        }
        public List<string> CheckedFilesSuccessful
        {
            get
            {
                return checkedFilesSuccessful;
            }
        }
        public Dictionary<string, string> CheckedFilesUnsuccessful
        {
            get
            {
                return checkedFilesUnsuccessful;
            }
        }

        /// <summary>
        /// The message is the root of a file path that matched no mount point of any given volume.
        /// </summary>
        [Serializable]
        public class MissingVolumeException : Exception
        {
            public MissingVolumeException(string message) : base(message) { }
        }

        public ConsistencyChecker()
        {
            detailedLogBuilder = new StringBuilder();
        }

        /// <summary>
        /// Parses the WSB metadata (XML) to determine which files need to be checked for consistency.
        /// </summary>
        /// <param name="xmlMetadata">The WSB metadata.</param>
        /// <returns>List of all consistency checkable files</returns>
        private string[] GetListOfFilesToCheck(string xmlMetadata)
        {
            List<string> filesToCheck = new List<string>();

            XmlDocument xmldoc = new XmlDocument();
            // With a null resolver, external resources referenced from the metadata are not
            // fetched while parsing.
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(xmlMetadata);

            XmlNodeList fileListNodes = xmldoc.GetElementsByTagName("FILE_LIST");
            foreach (XmlNode node in fileListNodes)
            {
                // A FILE_LIST element without a filespec or path attribute makes Attributes[...]
                // return null, so reading .Value throws.
                string nodeValue = node.Attributes["filespec"].Value;
                string nodePath = node.Attributes["path"].Value;
                filesToCheck.Add(Path.Combine(nodePath, nodeValue));
            }

            return filesToCheck.ToArray();
        }

        /// <summary>
        /// Translate files to paths on the snapshots
        /// </summary>
        /// <param name="fileList">The list of files to translate.</param>
        /// <param name="volumes">The volume list.</param>
        /// <param name="snapshots">The snapshots (must be ordered such that snapshots[i] corresponds to volume[i]).</param>
        /// <returns>A list of the paths on the snapshots for each file</returns>
        private string[] TranslateFilesToSnapshotPaths(string[] fileList, string[] volumes, string[] snapshots)
        {
            // The result is parallel to fileList, with entry i being the snapshot path of
            // fileList[i].
            string[] snapshotPathList = new string[fileList.Length];

            // Prepare to look up snapshots by (possibly mounted) volume name
            Dictionary<string, string> volumeToSnapshot = new Dictionary<string, string>();
            for (int i = 0; i < volumes.Length; i++)
            {
                // Every mount point of volume i maps to snapshots[i], so snapshots needs at least
                // as many entries as volumes; a mount point shared by two volumes keeps the later
                // one.
                String[] mountPoints = Volume.GetVolumeMountPoints(volumes[i]);
                foreach (string mountPoint in mountPoints)
                {
                    volumeToSnapshot[mountPoint] = snapshots[i];
                }
            }

            // For each file, locate the corresponding snapshot and rebase the file path
            // If we didn't have a snapshot for the source volume for a file, assume the source file
            // is not on a disk we have captured
            for (int i = 0; i < fileList.Length; i++)
            {
                String filePath = fileList[i];

                // Example: with keys C:\ and C:\Mnt\Db\, the file C:\Mnt\Db\x.edb matches both,
                // and C:\Mnt\Db\ wins because it is longer.
                String bestKey = null;
                foreach (String key in volumeToSnapshot.Keys)
                {
                    // The longest matching prefix is taken, so a mount point nested under another
                    // one is rebased onto its own snapshot.
                    if (filePath.StartsWith(key, StringComparison.OrdinalIgnoreCase)
                        && (bestKey == null || key.Length > bestKey.Length))
                    {
                        bestKey = key;
                    }
                }

                if (bestKey == null)
                {
                    throw new MissingVolumeException(Path.GetPathRoot(filePath));
                }
                // The matched prefix, including any trailing separator, is replaced by the
                // snapshot string as is, so snapshot S with the key above yields S + "x.edb".
                snapshotPathList[i] = volumeToSnapshot[bestKey] + filePath.Substring(bestKey.Length);
            }

            return snapshotPathList;
        }

        public bool CheckConsistencyWSB(string xmlMetadata, string[] volumes, string[] snapshots)
        {
            // Get the files that we might need to check consistency on
            string[] fileList = GetListOfFilesToCheck(xmlMetadata);
            // A MissingVolumeException thrown here stops the call before any file is checked.
            string[] snapshottedFileList = TranslateFilesToSnapshotPaths(fileList, volumes, snapshots);

            return CheckConsistency(snapshottedFileList, fileList);
        }

        /// <summary>
        /// Both arrays must be parallel: entry i of the first is the file read, and entry i of the
        /// second is the name recorded in the results.
        /// </summary>
        public bool CheckConsistency(string[] snapshottedFilesToCheck, string[] originalFilesToCheck)
        {
            bool isAllExchangeConsistent = true;

            for (int i = 0; i < snapshottedFilesToCheck.Length; i++)
            {
                // A path already recorded as healthy or corrupted, in this call or an earlier one,
                // is skipped and not checked again.
                if (!checkedFilesSuccessful.Contains(originalFilesToCheck[i])
                    && !checkedFilesUnsuccessful.ContainsKey(originalFilesToCheck[i]))
                {
                    string fileToCheck = snapshottedFilesToCheck[i];
                    // Files whose names end in "chk" (any case) are left out of both result
                    // collections, so they never appear in SummaryLog.
                    if (!fileToCheck.ToLower().EndsWith("chk"))
                    {
                        Eseutil esu = new Eseutil();
                        string consistencyInformation;
                        int returnCode;

                        esu.Checksum(fileToCheck, out consistencyInformation, out returnCode);

                        //Add checksum info to the more detailed log 
                        detailedLogBuilder.Append(consistencyInformation);
                        // Each file's output is followed by a line of 40 dashes and blank lines,
                        // to separate entries in DetailedLog.
                        detailedLogBuilder.AppendLine(string.Empty.PadRight(40, '-')
                            + "\n\n");

                        if (returnCode == 0)
                        {
                            checkedFilesSuccessful.Add(originalFilesToCheck[i]);
                        }
                        else
                        {
                            // Trailing newlines, carriage returns and spaces are trimmed first so
                            // the last element is real text; for output "a\r\nOperation
                            // failed.\r\n" the reason becomes "Operation failed.".
                            string[] cil = consistencyInformation.TrimEnd(new char[] { '\n', '\r', ' ' }).Split(new char[] { '\n' });
                            string line = String.Empty;

                            if (cil.Length > 0)
                            {
                                line = cil[cil.Length - 1];
                            }
                            else
                            {
                                line = returnCode.ToString();
                            }

                            checkedFilesUnsuccessful[originalFilesToCheck[i]] = line;
                        }

                        // The result reflects only files checked in this call, so a file that
                        // failed earlier and is skipped now does not make this call return false.
                        if (returnCode != 0)
                        {
                            isAllExchangeConsistent = false;
                        }
                    }
                }
            }

            return isAllExchangeConsistent;
        }
    }
}
