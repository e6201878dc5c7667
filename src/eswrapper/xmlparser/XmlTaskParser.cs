using System.Xml;
using eswrapper.ExchangeWebServices;

namespace eswrapper.xmlparser
{
    /// <summary>
    /// Tasks ("Task" element): the class and the recurrence, which may regenerate; status, dates and owner travel
    /// as the item's extended properties.
    /// </summary>
    class XmlTaskParser : XmlParserWithRecurrence
    {
        public XmlTaskParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Task;
            m_parserTag = "Task";
            m_classType = "IPM.Task";
            verES = ver;
        }

        public override ParserError GetProperties(ref ItemType item)
        {
            if (m_node == null)
            {
                return ParserError.NoNode;
            }

            item.ItemClass = m_classType;
            TaskType typed = item as TaskType;
            if (typed != null)
            {
                typed.Recurrence = m_recurrenceParser.CreateTaskRecurrence("Recurrence", m_node);
            }
            return ParserError.OK;
        }
    }
}
