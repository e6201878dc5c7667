/*
 * Holds the settings for the last-backup rule, read from a Rule XML element: two integer
 * percentage thresholds and a list of extensions written as Extension items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.RuleDefinitions.Common;

namespace WelmeVio.Ransomware.RuleDefinitions.LastBackup
{
    [XmlRoot("Rule")]
    public class LastBackupRuleDefinition : RuleDefinition
    {
        public LastBackupRuleDefinition() : base(RuleType.LastBackup)
        {
            // Starts empty so the list is not null when the XML omits extensions.
            Extensions = new List<string>();
        }

        public int ReplacedFilePercentageThreshold { get; set; }

        public int ModifiedFilePercentageThreshold { get; set; }

        [XmlArrayItem("Extension")]
        public List<string> Extensions { get; set; }
    }
}
