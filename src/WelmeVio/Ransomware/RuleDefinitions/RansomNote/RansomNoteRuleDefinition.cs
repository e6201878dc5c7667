/*
 * Holds the settings for the ransom-note rule, read from a Rule XML element. It carries a list of
 * file-name patterns, each written as a FileNamePattern item.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.RuleDefinitions.Common;

namespace WelmeVio.Ransomware.RuleDefinitions.RansomNote
{
    [XmlRoot("Rule")]
    public class RansomNoteRuleDefinition : RuleDefinition
    {
        public RansomNoteRuleDefinition() : base(RuleType.RansomNote)
        {
            FileNamePatterns = new List<string>();
        }

        [XmlArrayItem("FileNamePattern")]
        public List<string> FileNamePatterns { get; set; }
    }
}
