using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Builds EWS items from XML; subclasses supply GetProperties for their item type.
    /// </summary>
    abstract class XmlParser : BaseXmlParser, iXmlParser
    {
        public abstract ParserError GetProperties(ref ItemType item);
        /// <summary>
        /// The item is returned even when GetProperties fails, so callers may get a partly filled
        /// item; only a null from the factory returns null.
        /// </summary>
        public virtual ItemType GetItem()
        {
                ItemType item = FactoryItemType.CreateItemType(m_parserType);
                if(item == null || GetProperties(ref item) != ParserError.OK)
                {
                    Trace.WriteLine("[ESW] Can`t get specify properties. Item is null or no node in XML");
                }
                return item;
        }

        /// <summary>
        /// Array types come from one string: integer and binary arrays are split on "||", string
        /// arrays on single spaces, so "a b" gives two values. Other types keep the value as given.
        /// </summary>
        protected ExtendedPropertyType ExtendedProperty(PathToExtendedFieldType extFieldURI, MapiPropertyTypeType type, Object value)
        {
            ExtendedPropertyType extProp = new ExtendedPropertyType();
            extProp.ExtendedFieldURI = extFieldURI;
            NonEmptyArrayOfPropertyValuesType ArrayType;
                switch(type)
                {
                case MapiPropertyTypeType.IntegerArray:
                    ArrayType = new NonEmptyArrayOfPropertyValuesType();
                    // value must be a string here; any other type makes the as-cast null and Split
                    // throws.
                    ArrayType.Items = (value as string).Split(new string[] { "||" }, StringSplitOptions.None);
                    extProp.Item = ArrayType;
                    break;
                case MapiPropertyTypeType.BinaryArray:
                    ArrayType = new NonEmptyArrayOfPropertyValuesType();
                    ArrayType.Items = (value as string).Split(new string[] { "||" }, StringSplitOptions.None);
                    extProp.Item = ArrayType;
                    break;
                case MapiPropertyTypeType.StringArray:
                    ArrayType = new NonEmptyArrayOfPropertyValuesType();
                    ArrayType.Items = (value as string).Split(new string[] { " " }, StringSplitOptions.None);
                    extProp.Item = ArrayType;
                    break;
                default:
                    extProp.Item = value;
                    break;
                }
            return extProp;
        }

        protected ExtendedPropertyType CreateExtendedProperty(int tag, MapiPropertyTypeType type, Object value)
        {
            try
            {

                // Tags above 0x8000 or negative are rejected with null; the tag is sent as a
                // decimal string, e.g. 4096 gives "4096".
                if (tag < 0 || tag > 0x8000) return null;
                PathToExtendedFieldType extFieldURI = new PathToExtendedFieldType();
                extFieldURI.PropertyTag = Convert.ToString(tag);
                extFieldURI.PropertyType = type;
                return ExtendedProperty(extFieldURI, type, value);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ERROR] ESMailboxManager.CreateExtendedProperty() {(0)}", ex.Message);
                return null;
            }
        }

        protected ExtendedPropertyType CreateExtendedProperty(string guid, int ID, MapiPropertyTypeType type, Object value)
        {
            try
            {
                // Named property IDs must fit 16 bits, 0 to 0xffff.
                if (ID < 0 || ID > 0xffff) return null;
                PathToExtendedFieldType extFieldURI = new PathToExtendedFieldType();
                extFieldURI.PropertySetId = guid;
                extFieldURI.PropertyId = ID;
                // PropertyIdSpecified must be set or the serializer leaves PropertyId out.
                extFieldURI.PropertyIdSpecified = true;
                extFieldURI.PropertyType = type;
                return ExtendedProperty(extFieldURI, type, value);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ERROR] ESMailboxManager.CreateExtendedProperty() {(0)}", ex.Message);
                return null;
            }
        }

        protected void AddExtendedPropsToItem(ref ExchangeWebServices.ItemType item, ExtendedPropertyType[] listExtProps)
        {
            if (listExtProps == null) return;
            List<ExtendedPropertyType> itemExtProps = new List<ExchangeWebServices.ExtendedPropertyType>();
            itemExtProps.AddRange(listExtProps);
            AddExtendedPropsToItem(ref item, itemExtProps);
        }

        /// <summary>
        /// Properties already on the item are appended after the new ones, so new ones come first.
        /// The passed list is changed. An empty result leaves item.ExtendedProperty as it was.
        /// </summary>
        protected void AddExtendedPropsToItem(ref ExchangeWebServices.ItemType item, List<ExtendedPropertyType> listExtProps)
        {
            if (item.ExtendedProperty != null)
            {
                foreach (var addedProp in item.ExtendedProperty)
                {
                    listExtProps.Add(addedProp);
                }
            }
            if (listExtProps.Count > 0)
            {
                item.ExtendedProperty = listExtProps.ToArray();
            }
        }

        /// <summary>
        /// With no Address the Name is used as the address; if both are missing or empty the result
        /// is null, not an empty address.
        /// </summary>
        protected EmailAddressType GetEmailAddress(XmlNode node)
        {
            if (node == null) return null;
            EmailAddressType email = new EmailAddressType();

            email.Name = GetNodeValueIfExist("Name", node);
            string emailAddr = GetNodeValueIfExist("Address", node);
            email.EmailAddress = (string.IsNullOrEmpty(emailAddr))? email.Name : emailAddr;

            if (string.IsNullOrEmpty(email.EmailAddress)) return null;
            return email;
        }

        /// <summary>
        /// Writes Address before Name; a null address gives null, which callers pass to
        /// AppendChild.
        /// </summary>
        protected XmlNode GetEmailAdressXml (EmailAddressType email)
        {
            if (email == null) return null;
            XmlNode node = m_XmlDoc.CreateElement("EmailAddress");
            XmlNode xmlAddr = node.AppendChild(m_XmlDoc.CreateElement("Address"));
            xmlAddr.InnerText = email.EmailAddress;
            XmlNode xmlName = node.AppendChild(m_XmlDoc.CreateElement("Name"));
            xmlName.InnerText = email.Name;

            return node;
        }
    }
}
