using System.Xml;
using eswrapper.ExchangeWebServices;

namespace eswrapper.xmlparser
{
    /// <summary>
    /// Distribution lists ("DistList" element): the class; the members travel as the item's extended properties.
    /// </summary>
    class XmlDistListParser : XmlParser
    {
        public XmlDistListParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.DistList;
            m_parserTag = "DistList";
            m_classType = "IPM.DistList";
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
