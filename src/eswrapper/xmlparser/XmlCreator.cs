/*
 * Serializes one EWS item to an XML string. CreateXml points the shared static mailbox and
 * document at its own values, writes a UTF-8 declaration, appends the node XmlItemParser builds
 * and returns the document's outer XML; any failure is traced and rethrown as EswException.
 */
using System;
using System.Xml;
using System.Diagnostics;
using eswrapper.ExchangeWebServices;

namespace eswrapper.xmlparser
{
    class XmlCreator : BaseXmlParser
    {
        public string CreateXml(ExchangeWebServices.ItemType item, ESMailboxManager mailbox)
        {
            try
            {
                m_MailBox = mailbox;
                // The shared document must exist before GetXml runs, since the parser helpers
                // create their nodes from it.
                m_XmlDoc = new XmlDocument();

                XmlItemParser itemParser = new XmlItemParser(null, ExchangeVersionType.Exchange2013);
                XmlNode docNode = m_XmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                m_XmlDoc.AppendChild(docNode);
                m_XmlDoc.AppendChild(itemParser.GetXml(item));


                return m_XmlDoc.OuterXml;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                throw new EswException(ex.Message, ex);
            }
        }

        public override XmlNode GetXml(ItemType item)
        {
            return null;
        }
    }
}
