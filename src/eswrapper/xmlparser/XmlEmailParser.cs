using System.Xml;
using eswrapper.ExchangeWebServices;

namespace eswrapper.xmlparser
{
    /// <summary>
    /// Mail messages ("Note" element): sender, from, the recipient lists and the read flag, in the
    /// same element names the other message parsers read.
    /// </summary>
    class XmlEmailParser : XmlParser
    {
        public XmlEmailParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Note;
            m_parserTag = "Note";
            m_classType = "IPM.Note";
            verES = ver;
        }

        public override ParserError GetProperties(ref ItemType item)
        {
            if (m_node == null)
            {
                return ParserError.NoNode;
            }

            MessageType ms = item as MessageType;
            ms.ItemClass = m_classType;

            EmailAddressType email = GetEmailAddress(m_node.SelectSingleNode("Sender/EmailAddress"));
            if (email != null)
            {
                ms.Sender = new SingleRecipientType();
                ms.Sender.Item = email;
            }
            email = GetEmailAddress(m_node.SelectSingleNode("From/EmailAddress"));
            if (email != null)
            {
                ms.From = new SingleRecipientType();
                ms.From.Item = email;
            }
            ms.ToRecipients = GetEmailAddresses("ToRecipients/EmailAddress");
            ms.CcRecipients = GetEmailAddresses("CcRecipients/EmailAddress");
            ms.BccRecipients = GetEmailAddresses("BccRecipients/EmailAddress");
            ms.ReplyTo = GetEmailAddresses("ReplyTo/EmailAddress");

            string nodeValue = "";
            if (TryToGetNodeValue(ref nodeValue, "IsRead", m_node))
            {
                ms.IsRead = nodeValue == "1";
                ms.IsReadSpecified = true;
            }
            return ParserError.OK;
        }

        private EmailAddressType[] GetEmailAddresses(string xmlPath)
        {
            XmlNodeList nodes = m_node.SelectNodes(xmlPath);
            if (nodes.Count == 0)
            {
                return null;
            }
            EmailAddressType[] res = new EmailAddressType[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
            {
                res[i] = GetEmailAddress(nodes[i]);
            }
            return res;
        }

        public override XmlNode GetXml(ItemType item)
        {
            XmlNode note = m_XmlDoc.CreateElement(m_parserTag);
            MessageType ms = item as MessageType;
            if (ms == null)
            {
                return note;
            }
            AppendRecipient(note, "Sender", ms.Sender);
            AppendRecipient(note, "From", ms.From);
            AppendRecipients(note, "ToRecipients", ms.ToRecipients);
            AppendRecipients(note, "CcRecipients", ms.CcRecipients);
            AppendRecipients(note, "BccRecipients", ms.BccRecipients);
            AppendRecipients(note, "ReplyTo", ms.ReplyTo);
            if (ms.IsReadSpecified)
            {
                note.AppendChild(m_XmlDoc.CreateElement("IsRead")).InnerText = ms.IsRead ? "1" : "0";
            }
            return note;
        }

        private void AppendRecipient(XmlNode parent, string name, SingleRecipientType recipient)
        {
            if (recipient == null || recipient.Item == null)
            {
                return;
            }
            parent.AppendChild(m_XmlDoc.CreateElement(name)).AppendChild(GetEmailAdressXml(recipient.Item));
        }

        private void AppendRecipients(XmlNode parent, string name, EmailAddressType[] addresses)
        {
            if (addresses == null || addresses.Length == 0)
            {
                return;
            }
            XmlNode recipientsNode = parent.AppendChild(m_XmlDoc.CreateElement(name));
            foreach (EmailAddressType address in addresses)
            {
                XmlNode node = GetEmailAdressXml(address);
                if (node != null)
                {
                    recipientsNode.AppendChild(node);
                }
            }
        }
    }
}
