/*
 * Shared base for the item XML parsers. It keeps per-instance parser settings, an Exchange
 * version, and a static XmlDocument and mailbox that all parser instances share, plus helpers that
 * read node text by XPath, map item type names to ItemTypesEnum and find enum values by name.
 * Because the document and mailbox are static, whichever code last assigns them decides what every
 * parser works with.
 */
using System;
using System.Xml;
using System.Diagnostics;
using eswrapper.ExchangeWebServices;
using System.Xml.XPath;


namespace eswrapper.xmlparser
{
    abstract class BaseXmlParser
    {
        protected ItemTypesEnum m_parserType { get; set; }
        protected string m_parserTag { get; set; }
        protected string m_classType { get; set; }
        /// <summary>
        /// Static, so one document serves every parser; it stays null until assigned, which
        /// ClearXmlParser tolerates.
        /// </summary>
        protected static XmlDocument m_XmlDoc = null;
        protected XmlNode m_node { get; set; }
        protected static ESMailboxManager m_MailBox;
        protected ExchangeVersionType verES;

        public abstract XmlNode GetXml(ExchangeWebServices.ItemType item);

        public void ClearXmlParser()
        {
            if (m_XmlDoc != null)
            {
                // Resets the shared instance to a declaration and an empty Root element rather
                // than replacing the object.
                m_XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Root/>");
            }
        }
        public void SetNode(XmlNode node)
        {
            this.m_node = node;
        }


        protected bool Is2007ES()
        {
            return verES == ExchangeVersionType.Exchange2007_SP1 || verES == ExchangeVersionType.Exchange2007;
        }

        /// <summary>
        /// When the node is missing, oValue is left as it was, so the caller's preset default
        /// survives and the bool reports the miss.
        /// </summary>
        protected bool TryToGetNodeValue(ref string oValue, string xmlPath, XmlNode node)
        {

            XmlNode nd = node.SelectSingleNode(xmlPath);

            if (nd == null)
                return false;

            oValue = nd.InnerText;
            return true;
        }

        protected string TryToGetNodeValue(string xmlPath, XmlNode node)
        {
            XmlNode nd = node.SelectSingleNode(xmlPath);

            if (nd == null)
                return null;

            return nd.InnerText;
        }

        /// <summary>
        /// A null path returns the default without querying the node.
        /// </summary>
        protected string GetNodeValueIfExist(string xmlPath, XmlNode node, string strDef = null)
        {
            if (xmlPath == null) return strDef;
            XmlNode nd = node.SelectSingleNode(xmlPath);
            if (nd == null)
                return strDef;
            return nd.InnerText;
        }

        protected ItemTypesEnum GetItemType(XmlNode node)
        {
            if (node == null)
                return ItemTypesEnum.None;

            string type = node.InnerText;

            // Matching is exact and case-sensitive, and any other text maps to None.
            switch (type)
            {
                case "Note":
                    return ItemTypesEnum.Note;

                case "Task":
                    return ItemTypesEnum.Task;

                case "Appointment":
                    return ItemTypesEnum.Appointment;

                case "Contact":
                    return ItemTypesEnum.Contact;

                case "File":
                    return ItemTypesEnum.File;

                case "Item":
                    return ItemTypesEnum.Item;

                case "Activity":
                    return ItemTypesEnum.Activity;

                case "StickyNote":
                    return ItemTypesEnum.StickyNote;

                case "Meeting":
                    return ItemTypesEnum.Meeting;

                case "Post":
                    return ItemTypesEnum.Post;

                case "DistList":
                    return ItemTypesEnum.DistList;

                default:
                    return ItemTypesEnum.None;

            }
        }

        protected string GetTypeOfItem(ExchangeWebServices.ItemType item)
        {
            string sType = item.ItemClass;
            if (String.IsNullOrEmpty(sType))
                return null;
            // Drops the first four characters of the item class, so "IPM.Contact" gives "Contact",
            // a name GetItemType accepts; a class shorter than four characters throws
            // ArgumentOutOfRangeException.
            return sType.Substring(4);
        }

        /// <summary>
        /// Compares strValue case-sensitively with each declared name. With no match it returns the
        /// value 0 converted to T, whether or not 0 is a declared member.
        /// </summary>
        protected T GetEnumByName<T>(string strValue)
        {
            foreach (string name in System.Enum.GetNames(typeof(T)))
                if (strValue == name)
                {
                    return (T)System.Enum.Parse(typeof(T), name);
                }
            return (T)System.Enum.ToObject(typeof(T), 0);
        }
    }
}
