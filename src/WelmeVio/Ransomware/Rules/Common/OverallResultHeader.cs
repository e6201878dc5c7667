/*
 * Header record written at the start of the output file. It carries the job identity, the previous
 * job's state, the scan date bounds, the input and output file counts, a playlist and the scanned
 * paths. Each member has the same Order for the data contract serializer and for Json.NET, so both
 * formats list the fields in one sequence.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Ransomware.Common.FileSystem;
using Newtonsoft.Json;

namespace WelmeVio.Ransomware.Rules.Common
{
    // This element appears in the output file at the start.
    [DataContract(Namespace = "")]
    public class OverallResultHeader
    {
        /// <summary>
        /// EmitDefaultValue = false leaves this member out of data contract output while it is
        /// null. The JsonProperty here has no such setting.
        /// </summary>
        [DataMember(Order = 0, EmitDefaultValue = false)]
        [JsonProperty("jobId", Order = 0)]
        public int? JobId { get; set; }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [JsonProperty("sequenceNumber", Order = 1)]
        public int? SequenceNumber { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [JsonProperty("previousNumberOfConsecutiveSafeScans", Order = 2)]
        public int? PreviousNumberOfConsecutiveSafeScans { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [JsonProperty("previousJobGracePeriodStatus", Order = 3)]
        public bool? PreviousJobGracePeriodStatus { get; set; }

        /// <summary>
        /// Unlike the nullable members around it, this string is written to data contract output
        /// even when it is null.
        /// </summary>
        [DataMember(Order = 4)]
        [JsonProperty("previousGlobalJobStatus", Order = 4)]
        public string PreviousGlobalJobStatus { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        [JsonProperty("earliestModificationDateForScan", Order = 5)]
        public DateTime? EarliestModificationDateForScan { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        [JsonProperty("jobIncrementalScanEpoch", Order = 6)]
        public DateTime? JobIncrementalScanEpoch { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        [JsonProperty("jobModificationDateTime", Order = 7)]
        public DateTime? JobModificationDateTime { get; set; }

        /// <summary>
        /// A plain int without EmitDefaultValue, so a count of zero is still written.
        /// </summary>
        [DataMember(Order = 8)]
        [JsonProperty("numberOfInputFiles", Order = 8)]
        public int NumberOfInputFiles { get; set; }

        [DataMember(Order = 9)]
        [JsonProperty("numberOfOutputFiles", Order = 9)]
        public int NumberOfOutputFiles { get; set; }

        [DataMember(Order = 10)]
        [JsonProperty("playlist", Order = 10)]
        public string Playlist { get; set; }

        [DataMember(Order = 11, EmitDefaultValue = false)]
        [JsonProperty("scanStartDateTime", Order = 11)]
        public DateTime? ScanStartDateTime { get; set; }

        [DataMember(Order = 12, EmitDefaultValue = false)]
        [JsonProperty("scanEndDateTime", Order = 12)]
        public DateTime? ScanEndDateTime { get; set; }

        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        [DataMember(Order = 13)]
        [JsonProperty("scannedPaths", Order = 13)]
        public List<RansomwareDetectorPath> ScannedPaths { get; set; }
    }
}
