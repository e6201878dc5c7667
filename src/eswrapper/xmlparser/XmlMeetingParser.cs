/*
 * Fills a MessageType as a meeting item from the Meeting XML element held in m_node. GetProperties
 * reads optional child elements one by one. It turns most of them into MAPI extended properties,
 * identified either by a property set GUID and id or by a bare tag, and hands the collected list
 * to AddExtendedPropsToItem in one call. After that it copies sender, from, read state and the
 * recipient lists directly onto the message. The reverse direction is not available, because
 * GetXml always throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using eswrapper.ExchangeWebServices;

namespace eswrapper.xmlparser
{
    class XmlMeetingParser : XmlParserWithRecurrence
    {
        public XmlMeetingParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserType  = ItemTypesEnum.Meeting;
            m_parserTag   = "Meeting";
            // m_classType is the value GetProperties writes into ItemClass.
            m_classType   = "IPM.Appointment";
            verES         = ver;
        }

        public override ParserError GetProperties(ref eswrapper.ExchangeWebServices.ItemType item)
        {
            //no node, this is bad
            if (m_node == null)
            {
                // Without a node, nothing on the item is touched and NoNode is returned instead of
                // OK.
                return ParserError.NoNode;
            }

            // The item must be a MessageType or derived from it; any other type makes the as-cast
            // yield null and the next line throw.
            MessageType ms = item as MessageType;
            ms.ItemClass = m_classType;

            //for all other props, we need extended properties (client only)
            string nodeValue = "";

            // Properties are only collected here, and nothing reaches the item until
            // AddExtendedPropsToItem runs after the last lookup. nodeValue is shared by every
            // lookup, and each branch reads it only after its own TryToGetNodeValue call returned
            // true.
            List<ExtendedPropertyType> expProps = new List<ExtendedPropertyType>();

            if (TryToGetNodeValue(ref nodeValue, "Location", m_node))
            {
                // Text, Long and Integer values such as Location are passed on as the raw element
                // text.
                expProps.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x8208, MapiPropertyTypeType.String, nodeValue));
            }

            #region REMINDER PROPERTIES
            if (TryToGetNodeValue(ref nodeValue, "ConferenceType", m_node))
            {
                expProps.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x8241, MapiPropertyTypeType.Long, nodeValue));
            }
            if (TryToGetNodeValue(ref nodeValue, "ReminderIsSet", m_node))
            {
                // The value is parsed as an integer and then turned into a lower-case boolean
                // word, so "1" becomes "true", "0" becomes "false", and non-numeric text throws.
                expProps.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x8503, MapiPropertyTypeType.Boolean, Convert.ToBoolean(Convert.ToInt32(nodeValue)).ToString().ToLower()));
            }
            if (TryToGetNodeValue(ref nodeValue, "ReminderTime", m_node))
            {
                // The date is parsed with German culture formats (day before month) and rewritten
                // as year-month-day, with a T between date and time and a literal Z at the end.
                // Every SystemTime property below uses the same conversion.
                expProps.Add(CreateExtendedProperty("6ED8DA90-450B-101B-98DA-00AA003F1305", 0x801D, MapiPropertyTypeType.String, DateTime.Parse(nodeValue, new CultureInfo("de-DE", false).DateTimeFormat).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            #endregion

            #region TIMING PROPERTIES
            if (TryToGetNodeValue(ref nodeValue, "StartDate", m_node))
            {
                // StartDate and EndDate use the overload that takes only a property tag, with no
                // property set GUID.
                expProps.Add(CreateExtendedProperty(0x0060, MapiPropertyTypeType.SystemTime, DateTime.Parse(nodeValue, new CultureInfo("de-DE", false).DateTimeFormat).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref nodeValue, "EndDate", m_node))
            {
                expProps.Add(CreateExtendedProperty(0x0061, MapiPropertyTypeType.SystemTime, DateTime.Parse(nodeValue, new CultureInfo("de-DE", false).DateTimeFormat).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref nodeValue, "AppointmentStart", m_node))
            {
                expProps.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x820D, MapiPropertyTypeType.SystemTime, DateTime.Parse(nodeValue, new CultureInfo("de-DE", false).DateTimeFormat).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref nodeValue, "AppointmentEnd", m_node))
            {
                expProps.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x820E, MapiPropertyTypeType.SystemTime, DateTime.Parse(nodeValue, new CultureInfo("de-DE", false).DateTimeFormat).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref nodeValue, "AppointmentState", m_node))
            {
                expProps.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x8217, MapiPropertyTypeType.Integer, nodeValue));
            }
            if (TryToGetNodeValue(ref nodeValue, "Class", m_node))
            {
                expProps.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x85D8, MapiPropertyTypeType.String, nodeValue));
            }
            if (TryToGetNodeValue(ref nodeValue, "AppointmentMessageClass", m_node))
            {
                expProps.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x24, MapiPropertyTypeType.String, nodeValue));
            }
            if (TryToGetNodeValue(ref nodeValue, "TaskModeId", m_node))
            {
                expProps.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x8518, MapiPropertyTypeType.Integer, nodeValue));
            }
            if (TryToGetNodeValue(ref nodeValue, "MeetingType", m_node))
            {
                expProps.Add(CreateExtendedProperty("6ED8DA90-450B-101B-98DA-00AA003F1305", 0x26, MapiPropertyTypeType.Integer, nodeValue));
            }
            if (TryToGetNodeValue(ref nodeValue, "CommonStart", m_node))
            {
                expProps.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x8516, MapiPropertyTypeType.SystemTime, DateTime.Parse(nodeValue, new CultureInfo("de-DE", false).DateTimeFormat).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref nodeValue, "CommonEnd", m_node))
            {
                expProps.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x8517, MapiPropertyTypeType.SystemTime, DateTime.Parse(nodeValue, new CultureInfo("de-DE", false).DateTimeFormat).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref nodeValue, "Where", m_node))
            {
                expProps.Add(CreateExtendedProperty("6ED8DA90-450B-101B-98DA-00AA003F1305", 0x0002, MapiPropertyTypeType.String, nodeValue));
            }
            if (TryToGetNodeValue(ref nodeValue, "IsAllDayEvent", m_node))
            {
                // Unlike ReminderIsSet, IsAllDayEvent is passed on exactly as written in the XML.
                expProps.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x8215, MapiPropertyTypeType.Boolean, nodeValue));
            }

            #endregion

            XmlNode node = null;
            AddExtendedPropsToItem(ref item, expProps);


            #region INFORMATIONS ABOUT THE INVITEE
            //Sender of the MR
            node = m_node.SelectSingleNode("Sender/EmailAddress");
            if(node != null)
            {
                // Sender and From are created only when their EmailAddress child exists; otherwise
                // they keep whatever the item already held.
                ms.Sender = new SingleRecipientType();
                ms.Sender.Item = GetEmailAddress(node);
            }

            //Sender of the MR (Assistant can be the sender)
            node = m_node.SelectSingleNode("From/EmailAddress");
            if (node != null)
            {
                ms.From = new SingleRecipientType();
                ms.From.Item = GetEmailAddress(node);
            }

            //Is read?
            node = m_node.SelectSingleNode("IsRead");
            if (node != null)
            {
                // Only the exact text "1" marks the message as read. Any other value sets IsRead
                // to false, and IsReadSpecified is set either way.
                ms.IsRead = (node.InnerText == "1" ? true : false);
                ms.IsReadSpecified = true;
            }

            //recipient(s)? should be ONLY initial contact, maybe assistant! --> do not be selfish!
            XmlNodeList nodes = null;
            // Each recipient array is sized to the number of matching EmailAddress nodes and
            // filled in document order. An empty match leaves that property as it was.
            nodes = m_node.SelectNodes("ToRecipients/EmailAddress");
            if (nodes.Count > 0)
            {
                ms.ToRecipients = new EmailAddressType[nodes.Count];
                for (int i = 0; i < nodes.Count; i++)
                {
                    ms.ToRecipients[i] = GetEmailAddress(nodes[i]);
                }
            }

            //reply to's -->where to send a reply to? in case of ASSISTANT !! (PA)
            nodes = m_node.SelectNodes("ReplyTo/EmailAddress");

            if (nodes.Count > 0)
            {
                ms.ReplyTo = new EmailAddressType[nodes.Count];

                for (int i = 0; i < nodes.Count; i++)
                {
                    ms.ReplyTo[i] = GetEmailAddress(nodes[i]);
                }
            }

            //cc
            nodes = m_node.SelectNodes("CcRecipients/EmailAddress");
            if (nodes != null && nodes.Count > 0)
            {
                ms.CcRecipients = new EmailAddressType[nodes.Count];

                for (int i = 0; i < nodes.Count; i++)
                {
                    ms.CcRecipients[i] = GetEmailAddress(nodes[i]);
                }
            }

            //bcc
            nodes = m_node.SelectNodes("BccRecipients/EmailAddress");
            if (nodes != null && nodes.Count > 0)
            {
                ms.BccRecipients = new EmailAddressType[nodes.Count];

                for (int i = 0; i < nodes.Count; i++)
                {
                    ms.BccRecipients[i] = GetEmailAddress(nodes[i]);
                }
            }
            #endregion

            return ParserError.OK;
        }

        #region MEETING GET METHODS
        public override XmlNode GetXml(ItemType item)
        {
            // Every call throws, so a meeting cannot be written back to XML through this parser.
            throw new Exception("XmlMeetingParser.GetXml() no implementation");
        }
        #endregion
    }
}
