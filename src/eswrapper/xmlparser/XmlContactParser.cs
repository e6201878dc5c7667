using System.Xml;
using eswrapper.ExchangeWebServices;

namespace eswrapper.xmlparser
{
    /// <summary>
    /// Contacts ("Contact" element): the class; names, addresses and numbers travel as the item's extended
    /// properties.
    /// </summary>
    class XmlContactParser : XmlParser
    {
        public XmlContactParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Contact;
            m_parserTag = "Contact";
            m_classType = "IPM.Contact";
            verES = ver;
        }

        public override ParserError GetProperties(ref ItemType item)
        {
            if (m_node == null)
            {
                return ParserError.NoNode;
            }

            item.ItemClass = m_classType;
            return ParserError.OK;
        }

        public override XmlNode GetXml(ItemType item)
        {
            return m_XmlDoc.CreateElement(m_parserTag);
        }
    }
}
