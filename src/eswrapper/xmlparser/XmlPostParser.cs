/*
 * Fills an EWS PostItemType from a Post XML node. The constructor stores the node, item kind, tag
 * "Post" and class "IPM.Post" on the base XmlParser, and GetProperties copies the item class,
 * sender, from address and read flag into the item. Turning a post back into XML is not supported:
 * GetXml only throws.
 */
using System;

using eswrapper.ExchangeWebServices;

namespace eswrapper.xmlparser
{
    class XmlPostParser : XmlParser
    {
        public XmlPostParser(System.Xml.XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
            : base()
        {
            this.SetNode(node);
            m_parserType = ItemTypesEnum.Post;
            m_parserTag = "Post";
            m_classType = "IPM.Post";
            verES = ver;
        }
        public override ParserError GetProperties(ref ItemType item)
        {
            // With no node set, the item is left untouched and NoNode is returned.
            if (m_node == null)
                return ParserError.NoNode;

            // The item must be a PostItemType, or the as-cast gives null.
            PostItemType sItem = item as PostItemType;

            sItem.ItemClass = m_classType;
            System.Xml.XmlNode tmpNode = null;
            tmpNode = m_node.SelectSingleNode("Sender/EmailAddress");
            if (tmpNode != null)
            {
                // Sender is set only when an address could be built; otherwise it is left as it
                // was.
                EmailAddressType email = this.GetEmailAddress(tmpNode);
                if (email != null)
                {
                    sItem.Sender = new SingleRecipientType();
                    sItem.Sender.Item = email;
                }
            }
            tmpNode = m_node.SelectSingleNode("From/EmailAddress");
            if (tmpNode != null)
            {
                EmailAddressType email = this.GetEmailAddress(tmpNode);
                if (email != null)
                {
                    sItem.From = new SingleRecipientType();
                    sItem.From.Item = email;
                }
            }
            // IsRead is true only when the IsRead text is exactly "1"; "0", "true" or no value all
            // give false. IsReadSpecified is set regardless, so false is still sent.
            sItem.IsRead = this.GetNodeValueIfExist("IsRead", m_node, null) == "1" ? true : false;
            sItem.IsReadSpecified = true;
            return ParserError.OK;
        }
        public override System.Xml.XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            // Every call throws; there is no post-to-XML mapping.
            throw new Exception("No method found. XmlPostParser::GetXml()");
        }
    }
}
