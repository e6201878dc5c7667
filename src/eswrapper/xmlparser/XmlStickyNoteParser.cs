/*
 * Converts between StickyNote XML and an EWS MessageType with class "IPM.StickyNote".
 * GetProperties copies the From address and the To recipients into the item. It also turns each
 * present NoteColor, NoteHeight, NoteLeft, NoteTop and NoteWidth element into an integer extended
 * property under one property-set GUID, each with its own numeric ID. GetXml does the reverse,
 * looking each ID up in item.ExtendedProperty and writing the matching element. The ID paired with
 * each element name must stay the same in both methods, or a note will not round-trip.
 */
using eswrapper.ExchangeWebServices;
using System.Collections.Generic;

namespace eswrapper.xmlparser
{
    class XmlStickyNoteParser : XmlParser
    {
        public XmlStickyNoteParser(System.Xml.XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
            : base()
        {
            this.SetNode(node);
            m_parserType = ItemTypesEnum.Note;
            m_parserTag = "StickyNote";
            m_classType = "IPM.StickyNote";
            verES = ver;
        }
        public override ParserError GetProperties(ref ItemType item)
        {
            // Without a node, nothing is changed and NoNode is returned.
            if (m_node == null)
                return ParserError.NoNode;

            // The item must be a MessageType, or the as-cast gives null.
            MessageType sItem = item as MessageType;

            string tempStr = null;
            sItem.ItemClass = m_classType;

            System.Xml.XmlNode tmpNode = m_node.SelectSingleNode("From/EmailAddress");
            if (tmpNode != null)
            {
                EmailAddressType email = this.GetEmailAddress(tmpNode);
                if (email != null)
                {
                    sItem.From = new SingleRecipientType();
                    sItem.From.Item = email;
                }
            }
            // The array is sized to the node count, so two EmailAddress nodes give a two-slot
            // array. If there are none, ToRecipients is left unchanged.
            System.Xml.XmlNodeList tmpNodes = m_node.SelectNodes("ToRecipients/EmailAddress");
            if (tmpNodes.Count > 0)
            {
                sItem.ToRecipients = new EmailAddressType[tmpNodes.Count];
                for (int i = 0; i < tmpNodes.Count; i++)
                {
                    // Unlike From, a null result from GetEmailAddress is stored as is, leaving a
                    // null slot.
                    sItem.ToRecipients[i] = this.GetEmailAddress(tmpNodes[i]);
                }
            }
            // Only elements that are found add a property; if none are present, an empty list is
            // passed on.
            List<ExtendedPropertyType> listProps = new List<ExtendedPropertyType>();
            // The same tempStr is passed by ref to every lookup. Only a true return adds a
            // property, with the text given as the value.
            if (TryToGetNodeValue(ref tempStr, "NoteColor", m_node))
                listProps.Add(this.CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 35584, MapiPropertyTypeType.Integer, tempStr));
            if (TryToGetNodeValue(ref tempStr, "NoteHeight", m_node))
                listProps.Add(this.CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 35586, MapiPropertyTypeType.Integer, tempStr));
            if (TryToGetNodeValue(ref tempStr, "NoteLeft", m_node))
                listProps.Add(this.CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 35588, MapiPropertyTypeType.Integer, tempStr));
            if (TryToGetNodeValue(ref tempStr, "NoteTop", m_node))
                listProps.Add(this.CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 35589, MapiPropertyTypeType.Integer, tempStr));
            if (TryToGetNodeValue(ref tempStr, "NoteWidth", m_node))
                listProps.Add(this.CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 35587, MapiPropertyTypeType.Integer, tempStr));
            // The collected properties are attached through the ref item, and the method returns
            // OK.
            this.AddExtendedPropsToItem(ref item, listProps);
            return ParserError.OK;
        }
        /// <summary>
        /// Output is wrapped in an element named by the parser tag. The order differs from GetProperties (Width
        /// comes before Left), and each value is cast to string.
        /// </summary>
        public override System.Xml.XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            // CreateElement makes the node in m_XmlDoc without inserting it, so the caller must
            // attach the returned element.
            System.Xml.XmlNode note = m_XmlDoc.CreateElement(m_parserTag);
            System.Xml.XmlNode node = null;
            ExtendedPropertyType eP = null;
            // A missing property just omits its element, so an item with none of these IDs yields
            // an empty StickyNote element.
            eP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 35584);
            if (eP != null)
            {
                node = note.AppendChild(m_XmlDoc.CreateElement("NoteColor"));
                node.InnerText = (string)eP.Item;
            }
            eP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 35586);
            if (eP != null)
            {
                node = note.AppendChild(m_XmlDoc.CreateElement("NoteHeight"));
                node.InnerText = (string)eP.Item;
            }
            eP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 35587);
            if (eP != null)
            {
                node = note.AppendChild(m_XmlDoc.CreateElement("NoteWidth"));
                node.InnerText = (string)eP.Item;
            }
            eP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 35588);
            if (eP != null)
            {
                node = note.AppendChild(m_XmlDoc.CreateElement("NoteLeft"));
                node.InnerText = (string)eP.Item;
            }
            eP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 35589);
            if (eP != null)
            {
                node = note.AppendChild(m_XmlDoc.CreateElement("NoteTop"));
                node.InnerText = (string)eP.Item;
            }

            // Only elements for properties that were found are children of the returned node.
            return note;
        }
    }
}
