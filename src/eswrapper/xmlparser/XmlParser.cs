/*
 * Builds EWS item objects from XML: GetItem asks FactoryItemType for an empty item of the parser's
 * type and lets the subclass's GetProperties fill it. Helpers create extended MAPI properties,
 * addressed either by a property tag or by a property-set GUID and numeric ID, and merge them into
 * an item. Other helpers convert e-mail addresses between XML nodes and EmailAddressType.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using eswrapper.ExchangeWebServices;



namespace eswrapper.xmlparser
{
    interface iXmlParser
    {
        ItemType GetItem();
    }

    abstract class XmlParser : BaseXmlParser, iXmlParser
    {
        public abstract ParserError GetProperties(ref ItemType item);

        /// <summary>
        /// The item is returned even when GetProperties reports an error, so callers may get a
        /// partly filled item, and a null item from the factory is passed through.
        /// </summary>
        public virtual ItemType GetItem()
        {
            ItemType item = FactoryItemType.CreateItemType(m_parserType);

            if (item == null || GetProperties(ref item) != ParserError.success)
            {
                Trace.WriteLine(String.Format("[ESW] Can`t get specify properties. Item is null or no node in XML"));
            }
            return item;
        }

        protected ExtendedPropertyType ExtendedProperty(PathToExtendedFieldType extFieldURI, MapiPropertyTypeType type, object value)
        {
            ExtendedPropertyType pExtProp = new ExtendedPropertyType();

            pExtProp.ExtendedFieldURI = extFieldURI;
            switch (type)
            {
                case MapiPropertyTypeType.BinaryArray:
                    NonEmptyArrayOfPropertyValuesType arBytes = new NonEmptyArrayOfPropertyValuesType();
                    // A binary-array value comes as one string split on "||" with empty parts
                    // kept, so "A||B" gives two values. A non-string value makes the split throw,
                    // and the calling CreateExtendedProperty then returns null.
                    arBytes.Items = (value as string).Split((new string[] { "||" }), StringSplitOptions.None);
                    pExtProp.Item = arBytes;
                    break;
                default:
                    pExtProp.Item = value;
                    break;

            }
            return pExtProp;
        }

        protected ExtendedPropertyType CreateExtendedProperty(int tag, MapiPropertyTypeType type, object value)
        {
            try
            {
                // Tags outside 0 to 32768 give null; an accepted tag is written as a decimal
                // string, so 4096 becomes "4096".
                if (tag < 0 || tag > 32768)
                    return null;
                PathToExtendedFieldType pExtField = new PathToExtendedFieldType();
                pExtField.PropertyTag = Convert.ToString(tag);
                pExtField.PropertyType = type;
                
                return ExtendedProperty(pExtField, type, value);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ERROR] ESMailboxManager.CreateExtendedProperty() {(0)}", ex.Message);
            }
            return null;
        }

        protected ExtendedPropertyType CreateExtendedProperty(string guid, int ID, MapiPropertyTypeType type, object value)
        {
            try
            {
                if (ID < 0 || ID > 65535)
                    return null;
                PathToExtendedFieldType pExtField = new PathToExtendedFieldType();
                pExtField.PropertySetId = guid;
                pExtField.PropertyId = ID;
                // PropertyIdSpecified must be true, or the XML serializer leaves PropertyId out.
                pExtField.PropertyIdSpecified = true;
                pExtField.PropertyType = type;

                return ExtendedProperty(pExtField, type, value);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ERROR] ESMailboxManager.CreateExtendedProperty() {(0)}", ex.Message);
            }
            return null;
        }

        protected void AddExtendedPropsToItem(ref ItemType item, ExtendedPropertyType[] listExtProps)
        {
            if (listExtProps == null)
                return;
            List<ExtendedPropertyType> props = new List<ExtendedPropertyType>();
            props.AddRange(listExtProps);
            AddExtendedPropsToItem(ref item, props);
        }

        /// <summary>
        /// New properties come first and the item's existing ones are appended after them, with no
        /// duplicate check. The item's array is replaced only when the combined list is non-empty,
        /// and the passed list itself is extended.
        /// </summary>
        protected void AddExtendedPropsToItem(ref ItemType item, List<ExtendedPropertyType> listExtProps)
        {
            if (item.ExtendedProperty != null)
            {
                foreach (ExtendedPropertyType prop in item.ExtendedProperty)
                {
                    listExtProps.Add(prop);
                }
            }
            if (listExtProps.Count > 0)
                item.ExtendedProperty = listExtProps.ToArray();
        }


        /// <summary>
        /// An empty or missing Address falls back to Name, so a node with only a name still yields
        /// an address; the result is null when both are empty.
        /// </summary>
        protected EmailAddressType GetEmailAddress(XmlNode node)
        {
            if (node == null)
                return null;

            EmailAddressType res = new EmailAddressType();

            res.Name = GetNodeValueIfExist("Name", node);
            string email = GetNodeValueIfExist("Address", node);
            res.EmailAddress = string.IsNullOrEmpty(email)?res.Name: email;

            if (string.IsNullOrEmpty(res.EmailAddress))
                return null;

            return res;
        }

        /// <summary>
        /// Creates the nodes from the shared static document but leaves the EmailAddress element
        /// unattached, so the caller appends it.
        /// </summary>
        protected XmlNode GetEmailAdressXml(EmailAddressType email)
        {
            if (email == null)
                return null;

            XmlNode mail = m_XmlDoc.CreateElement("EmailAddress");

            XmlNode emAdr = mail.AppendChild(m_XmlDoc.CreateElement("Address"));
            emAdr.InnerText = email.EmailAddress;

            XmlNode emNam = mail.AppendChild(m_XmlDoc.CreateElement("Name"));
            emNam.InnerText = email.Name;

            return mail;
        }

    }
    
}
