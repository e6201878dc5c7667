/*
 * Converts attachments between XML and the web-service attachment types in both directions.
 * GetAttachment reads the Attachment element in m_node, picks GetFileAttachment or
 * GetItemAttachment by its AttachmentType child, and then adds the shared Name, ContentId and
 * IsInline values. GetXml goes the other way for every attachment of an item, fetching each one
 * again through m_MailBox so its content can be written. Both directions use the same child
 * element names, and item attachments go through XmlItemParser in both directions.
 */
using System;
using System.IO;
using System.Xml;
using eswrapper.ExchangeWebServices;

namespace eswrapper.xmlparser
{
    class XmlAttachmentParser : BaseXmlParser
    {
        public XmlAttachmentParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserTag   = "Attachment";
            m_parserType  = ItemTypesEnum.None;
            verES         = ver;
        }

        public AttachmentType GetAttachment()
        {
            // Only File and Item are handled below. Any other type leaves at null, and the method
            // then returns null without reading the other children.
            ItemTypesEnum attachmentType = GetItemType(m_node.SelectSingleNode("AttachmentType")); //get type: attachemnt or file?
            AttachmentType at = null;

            //collect data from child nodes
            switch (attachmentType)
            {
                case ItemTypesEnum.File:
                    at = GetFileAttachment(m_node.SelectSingleNode("File"), verES);
                    break;
                case ItemTypesEnum.Item:
                    at = GetItemAttachment(m_node.SelectSingleNode("Item"));
                    break;
            }

            if (at != null)
            {
                at.Name = GetNodeValueIfExist("Name", m_node);
                at.ContentId = GetNodeValueIfExist("ContentId", m_node);

                string nodeValue = "";
                if (TryToGetNodeValue(ref nodeValue, "IsInline", m_node))
                {
                    // IsInline is applied only for versions above Exchange2007_SP1. The text "0"
                    // gives false and any other text gives true.
                    if (verES > ExchangeVersionType.Exchange2007_SP1)
                    {
                        at.IsInline = (nodeValue == "0" ? false : true);
                        at.IsInlineSpecified = true;
                    }
                }
            }
            return at;

        }

        #region Attachment GET methods

        /// <summary>
        /// Each attachment becomes an Attachment element with Name, IsInline, ContentId and
        /// AttachmentType children, followed by either a File/Data element or the nested item's
        /// XML.
        /// </summary>
        public override XmlNode GetXml(ItemType item)
        {
            // return empty node, if we have nothing to do
            if (item.Attachments == null)
            {
                return null;
            }

            XmlNode attachments = m_XmlDoc.CreateElement("Attachments");

            //iterate over all attachments
            foreach (AttachmentType at in item.Attachments)
            {
                XmlNode attachment = attachments.AppendChild(m_XmlDoc.CreateElement("Attachment"));
                XmlNode name = attachment.AppendChild(m_XmlDoc.CreateElement("Name"));
                name.InnerText = at.Name;

                // If the attachment has been marked as inline, mail clients such as Outlook and
                // Gmail will insert it as an image on the client. Else, the attachment will be
                // displayed as a link.
                XmlNode inline = attachment.AppendChild(m_XmlDoc.CreateElement("IsInline"));
                // Written as "1" or "0", the same values GetAttachment maps back to true and
                // false.
                inline.InnerText = at.IsInline ? "1" : "0";

                XmlNode contentId = attachment.AppendChild(m_XmlDoc.CreateElement("ContentId"));
                contentId.InnerText = at.ContentId;

                XmlNode attType = attachment.AppendChild(m_XmlDoc.CreateElement("AttachmentType"));

                // Content comes from the attachment fetched by AttachmentId, not from the entry in
                // item.Attachments. Anything that is not a FileAttachmentType goes to the item
                // branch.
                AttachmentType att = m_MailBox.GetAttachment(at.AttachmentId);
                if (att is FileAttachmentType)
                {
                    attType.InnerText = ItemTypesEnum.File.ToString();
                    
                    XmlNode file = attachment.AppendChild(m_XmlDoc.CreateElement("File"));
                    XmlNode data = file.AppendChild(m_XmlDoc.CreateElement("Data"));

                    // The file bytes are stored as Base64 inside a CDATA section, which is the
                    // form GetFileAttachment decodes from Data.
                    XmlCDataSection dataSection = m_XmlDoc.CreateCDataSection(Convert.ToBase64String((att as FileAttachmentType).Content));

                    data.AppendChild(dataSection);
                }
                else
                {
                    attType.InnerText = ItemTypesEnum.Item.ToString();

                    XmlItemParser parser = new XmlItemParser(null, ExchangeVersionType.Exchange2013);
                    // The nested item's XML is appended directly under the Attachment element,
                    // built by a new XmlItemParser fixed at Exchange2013.
                    attachment.AppendChild(parser.GetXml((att as ItemAttachmentType).Item));
                }
            }

            return attachments;
        }
        #endregion

        #region Attachment SET methods

        private FileAttachmentType GetFileAttachment(XmlNode node, ExchangeVersionType verES)
        {
            if(node == null)
            {
                return null;
            }

            FileAttachmentType at = new FileAttachmentType();

            string path = ""; //get via path
            // A FilePath child takes precedence over Data: the bytes are read from that file on
            // disk, and Data is used only when no path is given.
            if (TryToGetNodeValue(ref path, "FilePath", node))
            {
                at.Content = File.ReadAllBytes(path);
            }
            else //via data
            {
                at.Content = Convert.FromBase64String(GetNodeValueIfExist("Data", node));
            }

            //if empty, exchange crashes :-/
            if (at.Content == null || at.Content.Length == 0)
            {
                // Missing or zero-length content becomes a one-byte array holding 0.
                at.Content = new byte[1] { 0 };
            }
            

            string nodeValue = "";
            //only for E2010 and higher
            if (TryToGetNodeValue(ref nodeValue, "IsContactPhoto", node) && !Is2007ES())
            {
                // The value is parsed as an integer first, so "1" gives true, "0" gives false, and
                // non-numeric text throws.
                bool iscontactphoto = Convert.ToBoolean(Convert.ToInt32(nodeValue));
                at.IsContactPhoto = iscontactphoto;
                at.IsContactPhotoSpecified = true;
            }

            return at;
        }

        private ItemAttachmentType GetItemAttachment(XmlNode node)
        {
            if (node == null)
            {
                return null;
            }

            ItemAttachmentType at = new ItemAttachmentType();
            // The Item child is parsed by a new XmlItemParser fixed at Exchange2013, whatever
            // version this parser holds.
            XmlItemParser parser = new XmlItemParser(node, ExchangeVersionType.Exchange2013);
            at.Item = parser.GetItem();
            return at;
        }
        #endregion

    }
}
