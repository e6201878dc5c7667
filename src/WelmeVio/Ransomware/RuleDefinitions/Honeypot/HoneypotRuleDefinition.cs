/*
 * Holds the settings for the honeypot rule, read from a Rule XML element: a list of folders
 * written as Folder items, a honeypot name and a file count for each honeypot.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.RuleDefinitions.Common;

namespace WelmeVio.Ransomware.RuleDefinitions.Honeypot
{
    [XmlRoot("Rule")]
    public class HoneypotRuleDefinition : RuleDefinition
    {
        public HoneypotRuleDefinition() : base(RuleType.Honeypot)
        {
            // Starts empty so the list is never null when the XML has no folders.
            Folders = new List<string>();
        }

        [XmlArrayItem("Folder")]
        public List<string> Folders { get; set; }

        public string HoneypotName { get; set; }

        public int NumberOfFilesPerHoneypot { get; set; }
    }
}
