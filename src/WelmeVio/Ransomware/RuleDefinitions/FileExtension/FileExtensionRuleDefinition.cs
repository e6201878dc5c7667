/*
 * Holds the settings for the file-extension rule, read from a Rule XML element. It adds nothing
 * beyond the rule type it passes to the base.
 */
using System.Xml.Serialization;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.RuleDefinitions.Common;

namespace WelmeVio.Ransomware.RuleDefinitions.FileExtension
{
    [XmlRoot("Rule")]
    public class FileExtensionRuleDefinition : RuleDefinition
    {
        public FileExtensionRuleDefinition() : base(RuleType.FileExtension)
        {
        }
    }
}
