/*
 * Records a traverser and scanner path pair, with optional guest, disk and partition context, for
 * DataContract and Json.NET serialization. When a path fails the invalid-surrogate check, its
 * readable property gets a converted string and a matching Base64 property keeps an encoded form.
 * The ToUse getters decode that Base64 when it is present and otherwise return the plain property.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace WelmeVio.Ransomware.Common.FileSystem
{
    using Core = WelmeVio.Text.Encoding;

    [System.Serializable]
    [DataContract(Name = "ScannedPath", Namespace = "")]
    public class RansomwareDetectorPath
    {
        public RansomwareDetectorPath(string traverserPath, string scannerPath = null, string guestName = null, string vhdName = null, int? partitionNumber = null)
        {
            if (Core.Wtf8Encoding.IsStringContainsInvalidSurrogatePair(traverserPath))
            {
                this.TraverserPath = Core.Wtf8Encoding.GetSafeString(traverserPath);
                this.TraverserPathBase64 = Core.Wtf8Encoding.GetBase64String(traverserPath);
            }
            else
            {
                this.TraverserPath = traverserPath;
            }

            // A null scannerPath means the path that was scanned is the one traversed, so both
            // properties get the same value.
            var path = scannerPath ?? traverserPath;

            if (Core.Wtf8Encoding.IsStringContainsInvalidSurrogatePair(path))
            {
                this.ScannerPath = Core.Wtf8Encoding.GetSafeString(path);
                this.ScannerPathBase64 = Core.Wtf8Encoding.GetBase64String(path);
            }
            else
            {
                this.ScannerPath = path;
            }

            this.GuestName = guestName;
            this.VhdName = vhdName;
            this.PartitionNumber = partitionNumber;
        }

        [DataMember(Order = 0)]
        [JsonProperty("traverserPath", Order = 0)]
        public string TraverserPath { get; private set; }

        [DataMember(Order = 1)]
        [JsonProperty("scannerPath", Order = 1)]
        public string ScannerPath { get; private set; }

        /// <summary>
        /// EmitDefaultValue = false drops null guest, disk and partition values from DataContract
        /// output. The Base64 members lack this setting, so their nulls are written.
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        [JsonProperty("guestName", Order = 2)]
        public string GuestName { get; private set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [JsonProperty("vhdName", Order = 3)]
        public string VhdName { get; private set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        [JsonProperty("partitionNumber", Order = 4)]
        public int? PartitionNumber { get; private set; }

        /// <summary>
        /// Json output omits both Base64 forms and carries only the converted strings. DataContract
        /// output keeps both forms.
        /// </summary>
        [DataMember(Order = 5)]
        [JsonIgnore]
        public string TraverserPathBase64 { get; private set; }

        [DataMember(Order = 6)]
        [JsonIgnore]
        public string ScannerPathBase64 { get; private set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public string TraverserPathToUse
        {
            get
            {
                // A missing Base64 value means the constructor found nothing to encode, so
                // TraverserPath is returned unchanged.
                return string.IsNullOrEmpty(this.TraverserPathBase64) ? this.TraverserPath : Core.Wtf8Encoding.ConvertFromBase64String(TraverserPathBase64);
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string ScannerPathToUse
        {
            get
            {
                return string.IsNullOrEmpty(this.ScannerPathBase64) ? this.ScannerPath : Core.Wtf8Encoding.ConvertFromBase64String(this.ScannerPathBase64);
            }
        }
    }
}
