/*
 * Holds the settings for the file-format validation rule, read from a Rule XML element. Besides
 * the rule type given to the base, it carries one integer limit.
 */
using System.Xml.Serialization;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.RuleDefinitions.Common;

namespace WelmeVio.Ransomware.RuleDefinitions.FileFormatValidation
{
    [XmlRoot("Rule")]
    public class FileFormatValidationRuleDefinition : RuleDefinition
    {
        public FileFormatValidationRuleDefinition() : base(RuleType.FileFormatValidation)
        {
        }

        public int MaxConcurrentFiles { get; set; }
    }
}
