/*
 * Picks the parser class for an item type and hands it the matching child element of parentNode
 * together with the version. Most cases look up a child with the same name as the enum member.
 * Note builds an XmlEmailParser, and Item reads the CommonProps child. Any value without a case
 * returns null.
 */
using System.Xml;
using eswrapper.ExchangeWebServices;
namespace eswrapper.xmlparser
{
    internal class XmlParserFactory
    {
        public static XmlParser CreateXmlParser(ItemTypesEnum id,XmlNode parentNode, ExchangeVersionType  version)
        {
            XmlParser rtn = null;
            ItemTypesEnum typeId = id;
            switch (typeId)
            {
                case ItemTypesEnum.Appointment:
                    // SelectSingleNode returns null when parentNode has no child of that name, so
                    // the parser can receive a null node.
                    return new XmlAppointmentParser(parentNode.SelectSingleNode("Appointment"), version);
                case ItemTypesEnum.Contact:
                    return new XmlContactParser(parentNode.SelectSingleNode("Contact"), version);
                case ItemTypesEnum.Note:
                    return new XmlEmailParser(parentNode.SelectSingleNode("Note"), version);
                case ItemTypesEnum.Item:
                     return new XmlItemParser(parentNode.SelectSingleNode("CommonProps"), version);
                case ItemTypesEnum.Task:
                     return new XmlTaskParser(parentNode.SelectSingleNode("Task"), version);
                case ItemTypesEnum.Activity:
                     return new XmlJournalParser(parentNode.SelectSingleNode("Activity"), version);
                case ItemTypesEnum.StickyNote:
                     return new XmlStickyNoteParser(parentNode.SelectSingleNode("StickyNote"), version);
                case ItemTypesEnum.Meeting:
                     return new XmlMeetingParser(parentNode.SelectSingleNode("Meeting"), version);
                case ItemTypesEnum.Post:
                     return new XmlPostParser(parentNode.SelectSingleNode("Post"), version);
                case ItemTypesEnum.DistList:
                     return new XmlDistListParser(parentNode.SelectSingleNode("DistList"), version);
                // Enum values not listed above fall through to here and return rtn, which is still
                // null.
                default:
                     break;
            }
            return rtn;
        }
    }
}
