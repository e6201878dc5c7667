/*
 * XML-mapped rule entry: the element text gives the rule type, and attributes give the command and
 * minimum suspicious file count.
 */
using System.Xml.Serialization;
using WelmeVio.Ransomware.Enums;

namespace WelmeVio.Ransomware.Rules.Common
{
    public class Rule
    {
        [XmlText]
        public RuleType RuleType { get; set; }

        [XmlAttribute("command")]
        public RuleCommand RuleCommand { get; set; }

        [XmlAttribute("minSuspiciousFiles")]
        public int MinSuspiciousFiles { get; set; }
    }
}
