/*
 * Converts between an XML description of a mailbox item and the Exchange Web Services ItemType, in
 * both directions. When reading, a constructor selects the Item node. GetItem asks
 * XmlParserFactory for a parser that matches the ItemType child, then adds the shared CommonProps
 * fields, the ExtendedProps list and version-dependent item class changes to the item that parser
 * returns. When writing, GetXml emits an ItemType element, a CommonProps element built by
 * GetCommonXml and the type-specific parser's XML. The reader and writer use the same element
 * names and de-DE date text. verES, fixed at construction, decides which of the class conversions
 * apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Diagnostics;
using System.Xml;
using eswrapper.ExchangeWebServices;
using eswrapper.LZFU;

namespace eswrapper.xmlparser
{
    /// <summary>
    /// Parser for the generic Item element; the type-specific work is handed to the parser the
    /// factory picks.
    /// </summary>
    class XmlItemParser : XmlParser
    {
        /// <summary>
        /// xmlData is either XML markup or, when its first character is not '&lt;', a location
        /// handed to XmlDocument.Load. Only this constructor stores the mailbox manager.
        /// </summary>
        public XmlItemParser(string xmlData, ESMailboxManager esm = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            try
            {
                ESWUtils.DebugXML(ref xmlData);
                
                m_XmlDoc = new System.Xml.XmlDocument();
                // With no resolver, DTDs and external entities referenced by the XML are not
                // fetched while loading.
                m_XmlDoc.XmlResolver = null;
                // Only the very first character is checked, so markup preceded by whitespace is
                // passed to Load as if it were a location.
                if (xmlData[0] == '<')
                {
                    m_XmlDoc.LoadXml(xmlData);
                }
                else
                {
                    m_XmlDoc.Load(xmlData);
                }

                // "//Item" selects the first Item element at any depth; when there is none,
                // SetNode receives null.
                SetNode(m_XmlDoc.SelectSingleNode("//Item"));
                m_parserType = ItemTypesEnum.Item;
                m_parserTag = "Item";
                m_MailBox = esm;
                verES = ver;
            }
            catch (Exception e)
            {
                // Any failure while loading or selecting is rethrown as EswBadXMLException, with
                // the original exception kept as the inner exception.
                throw new EswBadXMLException(e.Message,e);
            }

        }

        /// <summary>
        /// Wraps an Item node that is already parsed; the mailbox manager stays unset.
        /// </summary>
        public XmlItemParser(System.Xml.XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013 )
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Item;
            m_parserTag = "Item";
            verES = ver;
        }
        public string GetMailboxGUID()
        {
            return TryToGetNodeValue("MailboxGUID", m_node);
        }

        public string GetItemPath()
        {
            return TryToGetNodeValue("ItemPath", m_node);
        }

        /// <summary>
        /// Returns true only when the MailboxGUID text is exactly "PublicFolder", compared
        /// case-sensitively.
        /// </summary>
        public bool IsPublicFolderDestination()
        {
            string strValue = TryToGetNodeValue("MailboxGUID", m_node);
            if (strValue == "PublicFolder")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Filled by GetItem from the ItemType element before the factory is asked for a parser.
        /// </summary>
        ItemTypesEnum m_itemType { get; set; }


        /// <summary>
        /// Replaces the specialised item with a plain ItemType for some item classes, or adds
        /// default meeting times, depending on the class text and the Exchange version; an empty or
        /// null class leaves the item untouched.
        /// </summary>
        private void GetItemTypeOfItem(ref ItemType item, string strItemClass)
        {
            if (String.IsNullOrEmpty(strItemClass))
            {
                return;
            }
             
            // Because && binds tighter than ||, Document, Activity and StickyNote classes always
            // match. Schedule and REPORT match only when Is2007ES is true, and Request matches
            // only when verES is exactly Exchange2007.
            if (strItemClass.Contains("IPM.Document") ||
                    strItemClass.Contains("IPM.Activity") ||
                    strItemClass.Contains("IPM.StickyNote") ||
                    strItemClass.Contains("IPM.Schedule") && Is2007ES() ||
                    strItemClass.Contains("REPORT") && Is2007ES() ||
                    strItemClass.Contains("Request") && verES == ExchangeVersionType.Exchange2007)
            {
                // The incoming item must be a MessageType here. Its extended properties, sender
                // and class are copied onto the new plain ItemType by GetExtProperties.
                MessageType email = item as MessageType;
                item = new ItemType();
                item.ItemClass = strItemClass;
                GetExtProperties(ref item, email);
            }
            // Same conversion for posts; this test runs after the one above, on whatever item that
            // branch left.
            if (strItemClass.Contains("IPM.Post") && verES == ExchangeVersionType.Exchange2007)
            {
                PostItemType post = item as PostItemType;
                item = new ItemType();
                item.ItemClass = strItemClass;
                GetExtProperties(ref item, post);
            }
            // Meeting responses get two SystemTime properties in one property set: the current
            // time and one hour later.
            if (strItemClass.Contains("Meeting.Resp") && Is2007ES() )
            {
                List<ExtendedPropertyType> extprops = new List<ExtendedPropertyType>();
                extprops.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 33293, MapiPropertyTypeType.SystemTime, System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ssZ")));
                extprops.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 33294, MapiPropertyTypeType.SystemTime, System.DateTime.Now.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ")));
                AddExtendedPropsToItem(ref item, extprops);
            }
        }
        /// <summary>
        /// Gets object ItemType
        /// </summary>
        /// <returns></returns>
        public override ItemType GetItem()
        {
            ItemType item = null;
            // определяем необходимый парсер для конкретного типа айтема
            m_itemType = GetItemType(m_node.SelectSingleNode("ItemType"));
            // The type-specific parser shares this node and version, so it reads its own child
            // elements of the same Item.
            XmlParser advParser = XmlParserFactory.CreateXmlParser(m_itemType, m_node, verES);
            if (null == advParser)
            {
                throw new EswException("Can`t create xml parser for item");
            }

            // Conversion by class runs before the common and extended properties are applied, so
            // those properties land on the replacement item rather than the one that is discarded.
            item = advParser.GetItem();
            string strItemClass = TryToGetNodeValue("ItemClassType", m_node);
            GetItemTypeOfItem(ref item,strItemClass);
            GetProperties(ref item);
            GetExtProperties(ref item);
            // Example: "IPM.TaskRequest" with a version other than 2007 becomes "IPM.Task", which
            // contains none of the excluded words and is assigned. On 2007 it keeps "Request" and
            // the class the type parser set is left alone.
            strItemClass = GetSuitableItemClass(strItemClass);
            if (IsNeedToChangeItemClass(strItemClass))
            {
                item.ItemClass = strItemClass;
            }
            return item;
        }

        /// <summary>
        /// Returns null, not an empty array, when the item has no Attachment elements; otherwise
        /// returns one parsed attachment per node, in document order.
        /// </summary>
        public AttachmentType[] GetAttachments()
        {
            XmlNodeList nodes = m_node.SelectNodes("CommonProps/Attachments/Attachment");
            if (nodes.Count == 0)
            {
                return null;
            }

            AttachmentType[] attaches = new AttachmentType[nodes.Count];

            for (int i = 0; i < nodes.Count; ++i)
            {
                attaches[i] = GetAttachment(nodes[i]);
            }
            return attaches;
        }


        private AttachmentType GetAttachment(XmlNode node)
        {
            XmlAttachmentParser parser = new XmlAttachmentParser(node, verES);
            return parser.GetAttachment();
        }
        /// <summary>
        /// Gets properties of item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override ParserError GetProperties(ref ItemType item)
        {
            // Fills the ItemType fields from CommonProps and collects date, RTF and icon values as
            // extended properties, which are added together at the end. A missing node returns
            // NoNode and leaves the item unchanged.
            List<ExtendedPropertyType> extProps = new List<ExtendedPropertyType>();
            if (null == m_node)
            {
                return ParserError.NoNode;
            }
            
            XmlNode commonNode = m_node.SelectSingleNode("CommonProps");
            if (null == commonNode)
            {
                return ParserError.NoNode;
            }
            string data = "";
            XmlNode bodyNode = commonNode.SelectSingleNode("Body");
            if (bodyNode != null)
            {
                XmlNode html = bodyNode.SelectSingleNode("HtmlBody");
                XmlNode plain = bodyNode.SelectSingleNode("PlainBody");

                BodyType body = new BodyType();

                // A non-empty HTML body takes precedence over the plain one.
                if (html != null && html.InnerText.Length > 0)
                {
                    body.Value = html.InnerText;
                    body.BodyType1 = BodyTypeType.HTML;

                }
                else if (plain != null && plain.InnerText.Length > 0)
                {
                    body.Value = plain.InnerText;
                    body.BodyType1 = BodyTypeType.Text;
                }
                else
                {
                    // When both bodies are empty or absent, the Body is cleared even if the
                    // type-specific parser had set one.
                    body = null;
                }

                item.Body = body;

            }

            XmlNodeList cats = commonNode.SelectNodes("Categories/Category");
            if (cats != null && cats.Count > 0)
            {
                string[] catlist = new string[cats.Count];
                for (int i = 0; i < cats.Count; ++i)
                {
                    catlist[i] = cats[i].InnerText;
                }
                item.Categories = catlist;
            }

            // data is reused for every lookup below, so it is read only inside the branch whose
            // lookup succeeded.
            if (TryToGetNodeValue(ref data, "Culture", commonNode))
            {
                item.Culture = data;
            }

            if (TryToGetNodeValue(ref data, "Importance", commonNode))
            {
                item.Importance = GetEnumByName<ImportanceChoicesType>(data);
                item.ImportanceSpecified = true;
            }
            if (TryToGetNodeValue(ref data, "ReminderIsSet", commonNode))
            {
                // Only the exact text "1" turns the reminder on; any other value turns it off.
                item.ReminderIsSet = (data == "1") ? true : false;
                // The Specified flag follows the value, so a reminder that is off is not sent at
                // all.
                item.ReminderIsSetSpecified = item.ReminderIsSet;
            }
            if (TryToGetNodeValue(ref data, "ReminderMinutesBeforStart", commonNode))
            {
                item.ReminderMinutesBeforeStart = data;
            }
            XmlNode dueby = commonNode.SelectSingleNode("ReminderDueBy");
            if (dueby != null)
            { 
                // The text is parsed with de-DE rules, which are day-first, matching what
                // GetCommonXml writes.
                item.ReminderDueBy = DateTime.Parse(dueby.InnerText, new CultureInfo("de-DE", false));
                item.ReminderDueBySpecified = true;
            } else
            {
                item.ReminderDueBySpecified = false;
            }
            if (TryToGetNodeValue(ref data, "Sensitivity", commonNode))
            {
                item.Sensitivity = GetEnumByName<SensitivityChoicesType>(data);
                item.SensitivitySpecified = true;
            }
            if (TryToGetNodeValue(ref data, "Subject", commonNode))
            {
                item.Subject = data;
            }


            // The RTF body arrives as base64 of uncompressed RTF. It is LZFu-compressed and stored
            // base64-encoded under 0x1009, together with a boolean true under 0x0E1F. GetCommonXml
            // reverses this.
            if (TryToGetNodeValue(ref data, "Body/RtfBody", commonNode) && data.Length > 0)
            {
                extProps.Add(CreateExtendedProperty(0x0E1F, MapiPropertyTypeType.Boolean, "true"));
                byte[] rawData = Convert.FromBase64String(data);
                byte[] pc = LZFu.encode(rawData);
                extProps.Add(CreateExtendedProperty(0x1009, MapiPropertyTypeType.Binary, Convert.ToBase64String(pc)));
            }


            // The text must be de-DE style. For example, "31.12.2020 23:30:00" on a machine at
            // UTC+1 is stored as "2020-12-31T22:30:00Z".
            if (TryToGetNodeValue(ref data, "DateTimeCreated", commonNode))
            {
                // Each date is converted to UTC and re-formatted as "yyyy-MM-ddTHH:mm:ssZ".
                extProps.Add(CreateExtendedProperty(0x3007, MapiPropertyTypeType.SystemTime, DateTime.Parse(data, new CultureInfo("de-DE", false)).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref data, "DateTimeSent", commonNode))
            {
                extProps.Add(CreateExtendedProperty(0x0039, MapiPropertyTypeType.SystemTime, DateTime.Parse(data, new CultureInfo("de-DE", false)).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref data, "DateTimeReceived", commonNode))
            {
                extProps.Add(CreateExtendedProperty(0x0E06, MapiPropertyTypeType.SystemTime, DateTime.Parse(data, new CultureInfo("de-DE", false)).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }

            if (TryToGetNodeValue(ref data, "DateTimeDelivery", commonNode))
            {
                extProps.Add(CreateExtendedProperty(0x0010, MapiPropertyTypeType.SystemTime, DateTime.Parse(data, new CultureInfo("de-DE", false)).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref data, "DateTimeReport", commonNode))
            {
                extProps.Add(CreateExtendedProperty(0x0032, MapiPropertyTypeType.SystemTime, DateTime.Parse(data, new CultureInfo("de-DE", false)).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref data, "DateTimeProviderSubmit", commonNode))
            {
                extProps.Add(CreateExtendedProperty(0x0048, MapiPropertyTypeType.SystemTime, DateTime.Parse(data, new CultureInfo("de-DE", false)).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref data, "DateTimeOriginalSubmit", commonNode))
            {
                extProps.Add(CreateExtendedProperty(0x004E, MapiPropertyTypeType.SystemTime, DateTime.Parse(data, new CultureInfo("de-DE", false)).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref data, "DateTimeOriginalDelivery", commonNode))
            {
                extProps.Add(CreateExtendedProperty(0x0055, MapiPropertyTypeType.SystemTime, DateTime.Parse(data, new CultureInfo("de-DE", false)).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }

            // The icon index is passed through as an Integer property under 0x1080.
            if (TryToGetNodeValue(ref data, "IconIdx", commonNode))
            {
                extProps.Add(CreateExtendedProperty(0x1080, MapiPropertyTypeType.Integer, data.ToString()));
            }

            // All collected properties are added in one call after every field has been read.
            AddExtendedPropsToItem(ref item, extProps);

            return ParserError.OK;
        }
        /// <summary>
        /// Gets extended properties of item from xml file
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public ParserError GetExtProperties(ref ItemType item)
        {

            // Copies each ExtendedProp element onto the item. Returns NoNode and adds nothing when
            // there are no such elements.
            XmlNodeList extPropsNodes = m_node.SelectNodes("ExtendedProps/ExtendedProp");
            if (extPropsNodes.Count == 0)
            {
                return ParserError.NoNode;
            }

            List<ExtendedPropertyType> extProps = new List<ExtendedPropertyType>();
            foreach (XmlNode extPropNode in extPropsNodes)
            { 
                string strTag = "";
                string strValue = "";
                string strType = "";
                // Value, Tag and Type must all be present, and Value and Tag must be non-empty;
                // any other entry is traced as a warning and skipped.
                if (TryToGetNodeValue(ref strValue, "Value", extPropNode) && 
                    TryToGetNodeValue(ref strTag, "Tag", extPropNode) && 
                    TryToGetNodeValue(ref strType, "Type", extPropNode) &&
                    !String.IsNullOrEmpty(strValue) && 
                    !String.IsNullOrEmpty(strTag))
                {
                    // The tag is hex. Values above 0xFFFF are taken as id plus type, and the id is
                    // the high word. For example, "0E1F000B" gives 0x0E1F and "8539" stays 0x8539.
                    // Eight-digit tags with the top bit set come back negative from
                    // Convert.ToInt32, and the uint cast restores them.
                    uint uInt16Val = (uint)Convert.ToInt32(strTag, 16);
                    int propTag =  (uInt16Val > 0xFFFF) ? (int)(uInt16Val >> 16) : (int)uInt16Val;
                    MapiPropertyTypeType type  = GetEnumByName<MapiPropertyTypeType>(strType);
                    
                    // Skipping is decided before any property is created, so a skipped tag never
                    // reaches the item.
                    if (IsNeedToSkipProperty(propTag))
                    {
                        continue;
                    }
                    
                    // Ids below 0x8000 are created by id alone. Higher ids must come with a GUID
                    // child, or the entry is traced and dropped.
                    if (propTag < 0x8000) // propset:UID_MAPI
                    {
                       extProps.Add(CreateExtendedProperty(propTag, type, strValue)); 
                    }
                    else
                    {
                        string guid = "";
                        if (TryToGetNodeValue(ref guid, "GUID", extPropNode))
                        {
                            extProps.Add(CreateExtendedProperty(guid, propTag, type, strValue));
                        }
                        else
                        {
                            Trace.WriteLine("[WARNING] Bad xml: no GUID for prop ");
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("[WARNING] Bad xml: bad ExtProps ");
                }

            }
            AddExtendedPropsToItem(ref item, extProps);

            return ParserError.OK;
        }
        public ParserError GetExtProperties(ref ItemType item, MessageType email)
        {
            // Moves the message's own extended properties onto the replacement item, then stores
            // the sender's name under 0x0C1A and address under 0x0C1F. A message without From adds
            // no sender properties.
            List<ExtendedPropertyType> extProps = new List<ExtendedPropertyType>();
            AddExtendedPropsToItem(ref item, email.ExtendedProperty);

            if (null != email.From)
            {
                extProps.Add(CreateExtendedProperty(0x0C1A, MapiPropertyTypeType.String, email.From.Item.Name));
                extProps.Add(CreateExtendedProperty(0x0C1F, MapiPropertyTypeType.String, email.From.Item.EmailAddress));
            }
            AddExtendedPropsToItem(ref item, extProps);
            // This overwrites the class that GetItemTypeOfItem set just before the call.
            item.ItemClass = email.ItemClass;

            return ParserError.OK;
        }

        public ParserError GetExtProperties(ref ItemType item, PostItemType post)
        {
            // Same as the message variant, plus the sender name again under 0x0042. The item class
            // is not changed here, so the caller's value stays.
            List<ExtendedPropertyType> extProps = new List<ExtendedPropertyType>();
            AddExtendedPropsToItem(ref item, post.ExtendedProperty);

            if (null != post.From)
            {
                extProps.Add(CreateExtendedProperty(0x0C1A, MapiPropertyTypeType.String, post.From.Item.Name));
                extProps.Add(CreateExtendedProperty(0x0C1F, MapiPropertyTypeType.String, post.From.Item.EmailAddress));
                extProps.Add(CreateExtendedProperty(0x0042, MapiPropertyTypeType.String, post.From.Item.Name));
            }

            AddExtendedPropsToItem(ref item, extProps);

            return ParserError.OK;
        }

        /// <summary>
        /// Tag 26 is dropped for every version except exactly Exchange2007.
        /// </summary>
        bool IsNeedToSkipProperty(int tag)
        {
            if (verES != ExchangeVersionType.Exchange2007 && tag == 26)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true for a non-empty class without Schedule, Request or DistList. Such a class
        /// is still changed on 2007 when it contains REPORT. For example, "IPM.Note" is changed,
        /// and "IPM.Schedule.Meeting.Request" is not.
        /// </summary>
        bool IsNeedToChangeItemClass(string itemClass)
        {
            if (String.IsNullOrEmpty(itemClass))
            {
                return false;
            }
            if (!itemClass.Contains("Schedule") && !itemClass.Contains("Request") && !itemClass.Contains("DistList")) 
            {
                return true;
            }
            if (Is2007ES() && itemClass.Contains("REPORT"))
            {
                 return true;
            }
            return false;
        }

        /// <summary>
        /// Only TaskRequest classes outside 2007 are mapped, to "IPM.Task"; every other input,
        /// including null and empty, is returned unchanged.
        /// </summary>
        string GetSuitableItemClass(string strItemClass)
        {
            if (String.IsNullOrEmpty(strItemClass))
            {
                return strItemClass;
            }
            if (strItemClass.Contains("TaskRequest") && !Is2007ES())
            {
                return "IPM.Task";
            }
            return strItemClass; 
        }

        public override XmlNode GetXml(ItemType item)
        {
            // Elements are created with m_XmlDoc as owner and returned detached, so the caller
            // must import or append them.
            XmlNode node = m_XmlDoc.CreateElement("Item");

            XmlNode itemTypeNode = node.AppendChild(m_XmlDoc.CreateElement("ItemType"));
            itemTypeNode.InnerText = GetTypeOfItem(item);
            // The writer-side parser is always created for Exchange2007, whatever verES is. When
            // the factory returns null, only ItemType and CommonProps are written.
            XmlParser advParser = XmlParserFactory.CreateXmlParser(GetItemType(itemTypeNode), node, ExchangeVersionType.Exchange2007);
           
            node.AppendChild(GetCommonXml(item));

            if (null != advParser)
            {
                node.AppendChild(advParser.GetXml(item));
            }
            return node; 
        }

        private XmlNode GetCommonXml(ItemType item)
        {
            // Builds CommonProps with the element names GetProperties reads, writing each value
            // only when the item has it set or Specified.
            XmlNode node = m_XmlDoc.CreateElement("CommonProps");

            // Get Attachments
            if (null != item.Attachments && item.Attachments.Length > 0)
            {
                // The attachment parser gets the whole item and produces its own attachments
                // element.
                XmlAttachmentParser attachParser = new XmlAttachmentParser(null);
                node.AppendChild(attachParser.GetXml(item));
            }

            // Body - html and rtf
            if (null != item.Body)
            {
                XmlNode bodyNode = node.AppendChild(m_XmlDoc.CreateElement("Body"));
                XmlNode textBody = null;
                // Any body type other than Text is written as HtmlBody.
                if (item.Body.BodyType1 == BodyTypeType.Text)
                {
                    textBody = bodyNode.AppendChild(m_XmlDoc.CreateElement("PlainBody"));
                }
                else
                {
                    textBody = bodyNode.AppendChild(m_XmlDoc.CreateElement("HtmlBody"));
                }
                textBody.InnerText = item.Body.Value;

                // The stored RTF is base64 of LZFu data; it is decompressed and re-encoded as
                // base64 inside a CDATA section, the form GetProperties expects.
                ExtendedPropertyType rtfProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x1009);
                if (null != rtfProp)
                {
                    XmlNode rtfNode = bodyNode.AppendChild(m_XmlDoc.CreateElement("RtfBody"));
                    byte[] data = Convert.FromBase64String((string)rtfProp.Item);
                    string strRtf = Convert.ToBase64String(LZFu.decode(data));
                    // Trim removes '\0' only from the ends of the base64 text.
                    string strRtfTrimmed = strRtf.Trim('\0');
                    XmlCDataSection cdata = m_XmlDoc.CreateCDataSection(strRtfTrimmed);
                    rtfNode.AppendChild(cdata);
                }
            }

            // Categories
            if (null != item.Categories && item.Categories.Length > 0)
            {
                XmlNode catsNode = node.AppendChild(m_XmlDoc.CreateElement("Categories"));
                foreach (string cat in item.Categories)
                {
                    XmlNode catNode = catsNode.AppendChild(m_XmlDoc.CreateElement("Category"));
                    catNode.InnerText = cat;
                }
            }

            // Culture
            if (null != item.Culture)
            {
                XmlNode cultureNode = node.AppendChild(m_XmlDoc.CreateElement("Culture"));
                cultureNode.InnerText = item.Culture;
            }

            // DateTimeCreated
            if (null != item.DateTimeCreated)
            {
                XmlNode timeNode = node.AppendChild(m_XmlDoc.CreateElement("DateTimeCreated"));
                // Dates are written in the de-DE format that GetProperties reads back.
                timeNode.InnerText = item.DateTimeCreated.ToString(new CultureInfo("de-DE", false));
            }

            // DateTimeReceived
            if (null != item.DateTimeReceived)
            {
                XmlNode timeNode = node.AppendChild(m_XmlDoc.CreateElement("DateTimeReceived"));
                timeNode.InnerText = item.DateTimeReceived.ToString(new CultureInfo("de-DE", false));
            }

            // DateTimeSent
            if (null != item.DateTimeSent)
            {
                XmlNode timeNode = node.AppendChild(m_XmlDoc.CreateElement("DateTimeSent"));
                timeNode.InnerText = item.DateTimeSent.ToString(new CultureInfo("de-DE", false));
            }

            // Importance
            if (item.ImportanceSpecified)
            {
                XmlNode impNode = node.AppendChild(m_XmlDoc.CreateElement("Importance"));
                impNode.InnerText = item.Importance.ToString();
            }

            // IsDraft
            if (item.IsDraftSpecified)
            {
                XmlNode impNode = node.AppendChild(m_XmlDoc.CreateElement("IsDraft"));
                // Booleans are written as 1 or 0, the form the reader compares with "1".
                impNode.InnerText = Convert.ToInt32(item.IsDraft).ToString();
            }

            // ReminderIsSet
            if (item.ReminderIsSetSpecified)
            {
                // The minutes element is written only together with ReminderIsSet, under the
                // element name GetProperties reads.
                XmlNode impNode = node.AppendChild(m_XmlDoc.CreateElement("ReminderIsSet"));
                impNode.InnerText = Convert.ToInt32(item.ReminderIsSet).ToString();

                XmlNode dataNode = node.AppendChild(m_XmlDoc.CreateElement("ReminderMinutesBeforStart"));
                dataNode.InnerText = item.ReminderMinutesBeforeStart;
            }

            // ReminderDueBy
            if (item.ReminderDueBySpecified)
            {
                XmlNode timeNode = node.AppendChild(m_XmlDoc.CreateElement("ReminderDueBy"));
                timeNode.InnerText = item.ReminderDueBy.ToString(new CultureInfo("de-DE", false));
            }

            // Sensitivity
            if (item.SensitivitySpecified)
            {
                XmlNode sensNode = node.AppendChild(m_XmlDoc.CreateElement("Sensitivity"));
                sensNode.InnerText = item.Sensitivity.ToString();
            }

            // Subject
            if (null != item.Subject)
            {
                XmlNode subjNode = node.AppendChild(m_XmlDoc.CreateElement("Subject"));
                subjNode.InnerText = item.Subject;
            }

            // DateTimeDelivery
            ExtendedPropertyType extDeliveryTime = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x0010);
            // These dates are copied as the stored property strings, while the dates read from
            // ItemType fields above are formatted with de-DE rules.
            if (null != extDeliveryTime)
            {
                XmlNode timeNode = node.AppendChild(m_XmlDoc.CreateElement("DateTimeDelivery"));
                timeNode.InnerText = (string)extDeliveryTime.Item;
            }

            // DateTimeReport
            ExtendedPropertyType extReportTime = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x0032);
            if (null != extReportTime)
            {
                XmlNode timeNode = node.AppendChild(m_XmlDoc.CreateElement("DateTimeReport"));
                timeNode.InnerText = (string)extReportTime.Item;
            }

            // DateTimeProviderSubmit
            ExtendedPropertyType extProviderSubmitTime = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x0048);
            if (null != extProviderSubmitTime)
            {
                XmlNode timeNode = node.AppendChild(m_XmlDoc.CreateElement("DateTimeProviderSubmit"));
                timeNode.InnerText = (string)extProviderSubmitTime.Item;
            }

            // DateTimeOriginalSubmit
            ExtendedPropertyType extOrigSubmitTime = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x004E);
            if (null != extOrigSubmitTime)
            {
                XmlNode timeNode = node.AppendChild(m_XmlDoc.CreateElement("DateTimeOriginalSubmit"));
                timeNode.InnerText = (string)extOrigSubmitTime.Item;
            }

            // DateTimeOriginalDelivery
            ExtendedPropertyType extOrigDeliveryTime = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x0055);
            if (null != extOrigDeliveryTime)
            {
                XmlNode timeNode = node.AppendChild(m_XmlDoc.CreateElement("DateTimeOriginalDelivery"));
                timeNode.InnerText = (string)extOrigDeliveryTime.Item;
            }

            return node;
        }

        }
}
