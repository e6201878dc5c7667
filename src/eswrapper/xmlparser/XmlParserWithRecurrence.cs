using System.Xml;
using eswrapper.ExchangeWebServices;

namespace eswrapper.xmlparser
{
    /// <summary>
    /// The parsers of items that can recur (appointments, tasks, meetings); the recurrence itself
    /// is read and written by XmlParserRecurrence, under the item's "Recurrence" element, which is
    /// the only content of the item's own element.
    /// </summary>
    abstract class XmlParserWithRecurrence : XmlParser
    {
        protected XmlParserRecurrence m_recurrenceParser = new XmlParserRecurrence();

        public override XmlNode GetXml(ItemType item)
        {
            XmlNode node = m_XmlDoc.CreateElement(m_parserTag);
            XmlNode recurrence = m_recurrenceParser.GetXml(item);
            if (recurrence != null)
            {
                node.AppendChild(recurrence);
            }
            return node;
        }
    }
}
