/*
 * Records one rule's outcome: the files it received, the files it flagged, warning and error
 * messages, and the rule's identity, level and effectiveness number. The working lists are not
 * serialized directly. Wrapper properties convert them to serializable list types for the data
 * contract serializer and Json.NET and rebuild them on read. The file counts are computed from the
 * lists, and their setters discard what they are given. The threat rating is all-or-nothing, and +
 * concatenates the files and messages of two results.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Ransomware.Common.Enums;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.Ransomware.Rules.Common
{
    [DataContract(Namespace = "")]
    [DebuggerDisplay("Rule = {RuleType}; Rating = {ThreatRating}; Final = {IsFinalLevel}; Effectiveness = {EffectivenessRating}, NumberOfInputFiles = {NumberOfInputFiles}")]
    public class RuleResult : IRuleResult
    {
        /// <summary>
        /// Every overload leads to the three-list constructor. It copies each sequence into a new
        /// list, so later changes to a caller's collection do not reach this result.
        /// </summary>
        public RuleResult() : this(Enumerable.Empty<IFileInfoAdapter>(), Enumerable.Empty<string>())
        {
        }

        public RuleResult(params IFileInfoAdapter[] suspiciousFiles): this(suspiciousFiles, Enumerable.Empty<string>())
        {
        }

        public RuleResult(params string[] warningMessages) : this(Enumerable.Empty<IFileInfoAdapter>(), warningMessages)
        {
        }

        public RuleResult(IEnumerable<IFileInfoAdapter> suspiciousFiles) : this(suspiciousFiles, Enumerable.Empty<string>())
        {
        }

        public RuleResult(IEnumerable<string> warningMessages) : this(Enumerable.Empty<IFileInfoAdapter>(), warningMessages)
        {
        }

        public RuleResult(IEnumerable<IFileInfoAdapter> suspiciousFiles, IEnumerable<string> warningMessages) : this(suspiciousFiles, warningMessages, Enumerable.Empty<string>())
        {
        }

        /// <summary>
        /// Note: errorMessages parameter is to be used as a backup only.
        ///       Don't put everything into errorMessages because it goes against the purpose of this class.
        /// </summary>
        public RuleResult(IEnumerable<IFileInfoAdapter> suspiciousFiles, IEnumerable<string> warningMessages, IEnumerable<string> errorMessages)
        {
            // No constructor fills InputFiles. Callers add to it or replace it, and
            // NumberOfInputFiles reports its count.
            InputFiles = new List<IFileInfoAdapter>();
            SuspiciousFiles = new List<IFileInfoAdapter>(suspiciousFiles);
            WarningMessages = new List<string>(warningMessages);
            ErrorMessages = new List<string>(errorMessages);
        }

        public List<IFileInfoAdapter> InputFiles { get; set; }

        /// <summary>
        /// Any suspicious file, warning or error counts as a threat. There is no rating between
        /// NoThreat and ConfirmedThreat.
        /// </summary>
        public ThreatRating ThreatRating => HasThreat ? ThreatRating.ConfirmedThreat : ThreatRating.NoThreat;

        /// <summary>
        /// The private setter is used only by the serialized property. All other code changes this
        /// list in place; RuleGroupRunner, for example, clears it.
        /// </summary>
        public List<IFileInfoAdapter> SuspiciousFiles { get; private set; }

        [DataMember(Name = "SuspiciousFiles")]
        [JsonProperty("suspiciousFiles", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public SuspiciousFileSerializableList SuspiciousFilesSerialized
        {
            get
            {
                // Builds a new wrapper on every read, so changing the returned list leaves
                // SuspiciousFiles untouched. With ObjectCreationHandling.Replace, Json.NET calls
                // the setter with a new list instead of adding items to this throwaway copy.
                return new SuspiciousFileSerializableList(SuspiciousFiles.Select(f => new SuspiciousFileSerializable(f)));
            }
            set
            {
                // Each serialized entry becomes a new FileInfoAdapter built from its stored paths,
                // guest name, VHD name and partition number.
                SuspiciousFiles = new List<IFileInfoAdapter>(value.Select(f => new FileInfoAdapter(f.TraverserPathToUse, f.ScannerPathToUse, f.GuestName, f.VhdName, f.PartitionNumber)));
            }
        }

        public List<string> WarningMessages { get; private set; }

        [DataMember(Name = "WarningMessages")]
        [JsonProperty("warningMessages", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public WarningMessageSerializableList WarningMessagesSerialized
        {
            get
            {
                return new WarningMessageSerializableList(WarningMessages);
            }
            set
            {
                // Copies the incoming messages into a new list rather than keeping the wrapper
                // object.
                WarningMessages = new List<string>(value);
            }
        }

        public List<string> ErrorMessages { get; private set; }

        [DataMember(Name = "ErrorMessages")]
        [JsonProperty("errorMessages", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public ErrorMessageSerializableList ErrorMessagesSerialized
        {
            get
            {
                return new ErrorMessageSerializableList(ErrorMessages);
            }
            set
            {
                ErrorMessages = new List<string>(value);
            }
        }

        [DataMember]
        [JsonProperty("ruleType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RuleType RuleType { get; set; }

        [DataMember]
        [JsonProperty("ruleCommand")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RuleCommand RuleCommand { get; set; }

        [DataMember]
        [JsonProperty("ruleLevel")]
        public int RuleLevel { get; set; }

        [DataMember]
        [JsonProperty("isFinalLevel")]
        public bool IsFinalLevel { get; set; }

        [DataMember]
        [JsonProperty("effectivenessRating")]
        public int EffectivenessRating { get; set; }

        [DataMember]
        [JsonProperty("numberOfInputFiles")]
        public int NumberOfInputFiles
        {
            get
            {
                // The count is derived from InputFiles. The private setter only lets serializers
                // accept this member when reading.
                return InputFiles.Count;
            }
            private set
            {
                // Just ignore the value as the count is calculated from InputFiles.
            }
        }

        [DataMember]
        [JsonProperty("numberOfOutputFiles")]
        public int NumberOfOutputFiles
        {
            get
            {
                return SuspiciousFiles.Count;
            }
            private set
            {
                // Just ignore the value as the count is calculated from SuspiciousFiles.
            }
        }

        /// <summary>
        /// Not serialized. RuleGroupRunner tests these flags to decide whether a conditional next
        /// level runs.
        /// </summary>
        public RuleResultFlags RuleResultFlags { get; set; }

        /// <summary>
        /// True when any of the three lists has an entry, so a result with just one error message
        /// still rates ConfirmedThreat.
        /// </summary>
        private bool HasThreat
        {
            get
            {
                return SuspiciousFiles.Any() || WarningMessages.Any() || ErrorMessages.Any();
            }
        }

        /// <summary>
        /// Only the three lists are combined; every other member of the sum keeps its default.
        /// Example: 2 and 3 suspicious files give 5, and duplicates are kept.
        /// </summary>
        public static RuleResult operator +(RuleResult ruleResult1, RuleResult ruleResult2)
        {
            RuleResult result = new RuleResult();
            result.SuspiciousFiles.AddRange(ruleResult1.SuspiciousFiles.Concat(ruleResult2.SuspiciousFiles));
            result.WarningMessages.AddRange(ruleResult1.WarningMessages.Concat(ruleResult2.WarningMessages));
            result.ErrorMessages.AddRange(ruleResult1.ErrorMessages.Concat(ruleResult2.ErrorMessages));
            return result;
        }

        /// <summary>
        /// Deserialisers can skip the constructor, so InputFiles and ErrorMessages are created here before the
        /// serialised setter runs.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // This runs before any member is read, so the serialized setters then replace
            // SuspiciousFiles, WarningMessages and ErrorMessages, while InputFiles stays empty.
            InputFiles = new List<IFileInfoAdapter>();
            ErrorMessages = new List<string>();
        }
    }
}
