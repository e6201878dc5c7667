/*
 * Turns a file adapter into a serializable record of its traverser path, scanner path and location
 * details. A path with an invalid surrogate pair is stored twice: a safe string for display, and a
 * Base64 form that holds the exact original. The Base64 members appear only in data contract
 * output, not JSON. The ToUse properties decode the Base64 form when one exists, so they give back
 * the original path, while the plain properties may hold the altered one.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Text.Encoding;
using Newtonsoft.Json;

namespace WelmeVio.Ransomware.Rules.Common
{
    [DataContract (Namespace = "")]
    public class SuspiciousFileSerializable
    {
        [ExcludeFromCodeCoverage]
        public SuspiciousFileSerializable()
        {
        }

        public SuspiciousFileSerializable (IFileInfoAdapter suspiciousFile)
        {
            // The Base64 field is left null for well-formed paths, so the ToUse getters can use it
            // as the marker for which form to return.
            if ( Wtf8Encoding.IsStringContainsInvalidSurrogatePair (suspiciousFile.TraverserPath) )
            {
                TraverserPath = Wtf8Encoding.GetSafeString (suspiciousFile.TraverserPath);
                TraverserPathBase64 = Wtf8Encoding.GetBase64String (suspiciousFile.TraverserPath);
            }
            else
            {
                TraverserPath = suspiciousFile.TraverserPath;
            }

            if ( Wtf8Encoding.IsStringContainsInvalidSurrogatePair (suspiciousFile.FullName) )
            {
                ScannerPath = Wtf8Encoding.GetSafeString (suspiciousFile.FullName);
                ScannerPathBase64 = Wtf8Encoding.GetBase64String (suspiciousFile.FullName);
            }
            else
            {
                ScannerPath = suspiciousFile.FullName;
            }

            GuestName = suspiciousFile.GuestName;
            VhdName = suspiciousFile.VhdName;
            PartitionNumber = suspiciousFile.PartitionNumber;
        }

        [JsonProperty ("traverserPath")]
        [DataMember]
        public string TraverserPath { get; private set; }

        [JsonProperty ("scannerPath")]
        [DataMember]
        public string ScannerPath { get; private set; }

        [JsonProperty ("guestName")]
        [DataMember (EmitDefaultValue = false)]
        public string GuestName { get; private set; }

        [JsonProperty ("vhdName")]
        [DataMember (EmitDefaultValue = false)]
        public string VhdName { get; private set; }

        [JsonProperty ("partitionNumber")]
        [DataMember (EmitDefaultValue = false)]
        public int? PartitionNumber { get; private set; }

        /// <summary>
        /// Left out of JSON, so a JSON round trip keeps only the safe string and TraverserPathToUse
        /// returns that string instead of the original.
        /// </summary>
        [JsonIgnore]
        [DataMember]
        public string TraverserPathBase64 { get; private set; }

        [JsonIgnore]
        [DataMember]
        public string ScannerPathBase64 { get; private set; }

        [JsonIgnore]
        [IgnoreDataMember]
        public string TraverserPathToUse
        {
            get
            {
                // An empty Base64 string is treated the same as a missing one.
                if ( !string.IsNullOrEmpty (TraverserPathBase64) )
                    return Wtf8Encoding.ConvertFromBase64String (TraverserPathBase64);

                return TraverserPath;
            }
        }

        [JsonIgnore]
        [IgnoreDataMember]
        public string ScannerPathToUse
        {
            get
            {
                if ( !string.IsNullOrEmpty (ScannerPathBase64) )
                    return Wtf8Encoding.ConvertFromBase64String (ScannerPathBase64);

                return ScannerPath;
            }
        }
    }
}
