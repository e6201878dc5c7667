using System.Xml;
using eswrapper.ExchangeWebServices;

namespace eswrapper.xmlparser
{
    /// <summary>
    /// Appointments ("Appointment" element): the class and the recurrence; the times, place and reminder travel as
    /// the item's extended properties.
    /// </summary>
    class XmlAppointmentParser : XmlParserWithRecurrence
    {
        public XmlAppointmentParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Appointment;
            m_parserTag = "Appointment";
            m_classType = "IPM.Appointment";
            verES = ver;
        }

        public override ParserError GetProperties(ref ItemType item)
        {
            if (m_node == null)
            {
                return ParserError.NoNode;
            }

            item.ItemClass = m_classType;
            CalendarItemType typed = item as CalendarItemType;
            if (typed != null)
            {
                typed.Recurrence = m_recurrenceParser.CreateAppointmentRecurrence("Recurrence", m_node);
            }
            return ParserError.OK;
        }
    }
}
