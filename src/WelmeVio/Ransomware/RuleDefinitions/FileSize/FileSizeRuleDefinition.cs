using System.Collections.Generic;
using System.Xml.Serialization;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.RuleDefinitions.Common;

namespace WelmeVio.Ransomware.RuleDefinitions.FileSize
{
    [XmlRoot("Rule")]
    public class FileSizeRuleDefinition : RuleDefinition
    {
        // The file is protected if the file size is a multiple of the below value.
        public FileSizeRuleDefinition() : base (RuleType.FileSize)
        {
            ByteMultiples = new List<uint>();
        }

        /// <summary>
        /// The XML shape is a Multiples element holding Byte items, each read as an unsigned value.
        /// </summary>
        [XmlArray("Multiples")]
        [XmlArrayItem("Byte")]
        public List<uint> ByteMultiples { get; set; }
    }
}
