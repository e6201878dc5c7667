/*
 * XML-mapped group of rules with a name and a condition attribute; a nested Rules element becomes
 * NextLevel, so groups form a chain of levels.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WelmeVio.Ransomware.Enums;

namespace WelmeVio.Ransomware.Rules.Common
{
    public class RuleGroup : IRuleGroup
    {
        public RuleGroup()
        {
            Rules = new List<Rule>();
        }

        /// <summary>
        /// Each given type becomes a Rule with the default command and a minimum of zero suspicious
        /// files.
        /// </summary>
        public RuleGroup(params RuleType[] rules)
        {
            // Convert the RuleType params into Rules
            Rules = rules.Select(r => new Rule { RuleType = r }).ToList();
        }

        [XmlElement("Rule")]
        public List<Rule> Rules { get; set; }

        [XmlElement("Rules")]
        public RuleGroup NextLevel { get; set; }

        [XmlAttribute("group")]
        public string GroupName { get; set; }

        [XmlAttribute("condition")]
        public RuleResultFlags Condition { get; set; }
    }
}
