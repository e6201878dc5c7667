/*
 * Reads and writes the journal-specific part of an item, an Activity element with the class
 * "IPM.Activity". GetProperties turns the entry type, start, duration, companies, sender and
 * recipients into MessageType fields and named extended properties. GetXml writes most of those
 * properties back out, looking each one up by numeric id. The end time is never written; the
 * reader rebuilds it from start and duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;
using eswrapper.ExchangeWebServices;

namespace eswrapper.xmlparser
{
    class XmlJournalParser : XmlParser
    {

        /// <summary>
        /// The node is expected to be the Activity element itself, since every lookup below is
        /// relative to it.
        /// </summary>
        public XmlJournalParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Note;
            m_parserTag = "Activity";
            m_classType = "IPM.Activity";
            verES = ver;
        }

        public override ParserError GetProperties(ref ItemType item)
        {
            if (null == m_node)
            {
                return ParserError.NoNode;
            }

            // The item must be a MessageType; the class is set on it straight away.
            MessageType email = item as MessageType;
            string StrValue = null;
            email.ItemClass = m_classType;
            // Without DateTimeStart this stays at DateTime's default value, and any end time is
            // computed from it.
            DateTime dtStart = new DateTime();
            
            List<ExtendedPropertyType> extProps = new List<ExtendedPropertyType>();

            // EntryType
            if (TryToGetNodeValue(ref StrValue, "EntryType", m_node))
            {
                // The entry type is stored twice, under ids 0x8700 and 0x8712 in the same property
                // set.
                extProps.Add(CreateExtendedProperty("0006200A-0000-0000-C000-000000000046", 0x8700, MapiPropertyTypeType.String, StrValue));
                extProps.Add(CreateExtendedProperty("0006200A-0000-0000-C000-000000000046", 0x8712, MapiPropertyTypeType.String, StrValue));
            }
            // DateTimeStart
            if (TryToGetNodeValue(ref StrValue, "DateTimeStart", m_node))
            {
                // Start is parsed with de-DE rules, converted to UTC and written as
                // "yyyy-MM-ddTHH:mm:ssZ".
                dtStart = DateTime.Parse(StrValue, new CultureInfo("de-DE", false)).ToUniversalTime();
                extProps.Add(CreateExtendedProperty("0006200A-0000-0000-C000-000000000046", 0x8706, MapiPropertyTypeType.SystemTime, dtStart.ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref StrValue, "Duration", m_node))
            {
                extProps.Add(CreateExtendedProperty("0006200A-0000-0000-C000-000000000046", 0x8707, MapiPropertyTypeType.Integer, StrValue));
                // The end is start plus the duration in minutes; for example, 10:00Z plus "90"
                // gives 11:30Z. A non-numeric duration makes Convert.ToInt32 throw.
                extProps.Add(CreateExtendedProperty("0006200A-0000-0000-C000-000000000046", 0x8708, MapiPropertyTypeType.SystemTime, dtStart.AddMinutes((double)Convert.ToInt32(StrValue)).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            
            // Companies
            XmlNodeList compToRecipNodes = m_node.SelectNodes("Companies/Company");

            // Company names become one StringArray property, kept in document order.
            if (null != compToRecipNodes && compToRecipNodes.Count > 0)
            {
                NonEmptyArrayOfPropertyValuesType nonempArray = new NonEmptyArrayOfPropertyValuesType();
                nonempArray.Items = new string[compToRecipNodes.Count];
                nonempArray.Items[0] = compToRecipNodes[0].InnerText;
                for (int i = 1; i < compToRecipNodes.Count; ++i)
                {
                    nonempArray.Items[i] = compToRecipNodes[i].InnerText;
                }
                extProps.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x8539, MapiPropertyTypeType.StringArray, nonempArray));
            }

            XmlNode fromNode = m_node.SelectSingleNode("From/EmailAddress");

            // From is set only when the address node parses to a non-null address.
            if (null != fromNode)
            {
                EmailAddressType address = GetEmailAddress(fromNode);
                if (null != address)
                {
                    email.From = new SingleRecipientType();
                    email.From.Item = address;
                }
            }

            XmlNodeList toNodes = m_node.SelectNodes("ToRecipients/EmailAddress");
            
            // One recipient is written per EmailAddress node, at the same index.
            if (0 != toNodes.Count)
            {
                email.ToRecipients = new EmailAddressType[toNodes.Count];
                for (int i = 0; i < toNodes.Count; ++i)
                {
                    email.ToRecipients[i] = GetEmailAddress(toNodes[i]);
                }
            }

            // Extended properties are added once, after the fields have been set.
            AddExtendedPropsToItem(ref item, extProps);
            return ParserError.OK;
        }

        public override XmlNode GetXml(ItemType item)
        {
            // Properties are found by id alone, whatever their property set; the second entry-type
            // id, 0x8712, is not written back.
            XmlNode node = m_XmlDoc.CreateElement("Activity");

            ExtendedPropertyType ep = null;

            ep = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8700);
            if (null != ep)
            {
                XmlNode logTypeNode = node.AppendChild(m_XmlDoc.CreateElement("EntryType"));
                logTypeNode.InnerText = (string)ep.Item;
            }

            ep = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8706);
            if (null != ep)
            {
                XmlNode tStartNode = node.AppendChild(m_XmlDoc.CreateElement("DateTimeStart"));
                tStartNode.InnerText = (string)ep.Item;
            }
            ep = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8707);
            if (null != ep)
            {
                XmlNode durationNode = node.AppendChild(m_XmlDoc.CreateElement("Duration"));
                durationNode.InnerText = (string)ep.Item;
            }
            ep = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x1080);
            if (null != ep)
            {
                XmlNode iconIdxNode = node.AppendChild(m_XmlDoc.CreateElement("IconIdx"));
                iconIdxNode.InnerText = (string)ep.Item;
            }
            // The companies value must be the string array this file creates, since it is cast
            // without a check.
            ep = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8539);
            if (null != ep)
            {
                XmlNode compNode = node.AppendChild(m_XmlDoc.CreateElement("Companies"));
                foreach (string comp in ((NonEmptyArrayOfPropertyValuesType)ep.Item).Items)
                {
                    XmlNode childCompNode = compNode.AppendChild(m_XmlDoc.CreateElement("Company"));
                    childCompNode.InnerText = comp;
                }
            }

            return node;

        }
    }
}
