using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using WelmeVio.Ransomware.Rules.Common;

namespace WelmeVio.Ransomware.Deserializers
{
    /// <summary>
    /// Describes one saved result file. Its content is parsed only when OverallResult is first
    /// read.
    /// </summary>
    public class CryptoSafeGuardResultFileInfo
    {
        public CryptoSafeGuardResultFileInfo(int jobId, string jobName, string jobType, int sequenceNumber, string filePath, DateTime creationTime)
        {
            JobId = jobId;
            JobName = jobName;
            JobType = jobType;
            SequenceNumber = sequenceNumber;
            FilePath = filePath;
            CreationTime = creationTime;
            // Lazy, so the XML is read at most once and only on demand.
            OverallResult = new Lazy<IOverallResult>(GetOverallResult);
        }

        public int JobId { get; }

        [ExcludeFromCodeCoverage]
        public string JobName { get; }

        [ExcludeFromCodeCoverage]
        public string JobType { get; }

        public int SequenceNumber { get; }

        public string FilePath { get; }

        public DateTime CreationTime { get; }

        public Lazy<IOverallResult> OverallResult { get; }

        [ExcludeFromCodeCoverage]
        public string ExecutionKey => $"{JobId}.{SequenceNumber}";

        /// <summary>
        /// Returns null, rather than throwing, when the file is missing or cannot be deserialized.
        /// </summary>
        private IOverallResult GetOverallResult()
        {
            try
            {
                using (var stream = new StreamReader(FilePath))
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    var serializer = new DataContractSerializer(typeof(OverallResult));
                    return (IOverallResult)serializer.ReadObject(reader);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
