using System.Xml.Serialization;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.RuleDefinitions.Common;

namespace WelmeVio.Ransomware.RuleDefinitions.FileExtensionLong
{
    [XmlRoot("Rule")]
    public class FileExtensionLongRuleDefinition : RuleDefinition
    {
        // The file is flagged as suspicious if the file's extension is greater than or equal to the following length.
        public FileExtensionLongRuleDefinition() : base(RuleType.FileExtensionLong)
        {
        }

        /// <summary>
        /// Extensions of this length or longer are flagged. For example, with 6, ".abcdef" is
        /// flagged and ".docx" is not.
        /// </summary>
        public int MinSuspiciousExtensionLength { get; set; }
    }
}
