/*
 * Converts between an XML Activity element and an EWS message item in both directions.
 * GetProperties reads child values of the node given to the constructor and turns them into
 * extended MAPI properties, mostly in one property set plus a string-array property in a second
 * set. It also fills From and ToRecipients, then attaches all collected properties to the item in
 * one call at the end. GetXml goes the other way: it looks up extended properties by numeric id
 * and appends one child element per property found to a new Activity element in m_XmlDoc.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// XML parser for Journal
    /// </summary>
    class XmlJournalParser : XmlParser
    {
        /// <summary>
        /// The node may be null here; GetProperties then returns ParserError.NoNode without
        /// touching the item.
        /// </summary>
        public XmlJournalParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            this.m_parserType = ItemTypesEnum.Note;
            this.m_parserTag = "Activity";
            this.m_classType = "IPM.Activity";
            this.verES = ver;
        }

        /// <summary>
        /// Get value from XML and send it to ItemType
        /// </summary>
        /// <param name="item">Item for filling out</param>
        /// <returns>Parser error code</returns>
        public override ParserError GetProperties(ref ItemType item)
        {
            if (this.m_node == null)
                return ParserError.NoNode;

            // The item must be a MessageType: for any other type the as-cast yields null and the
            // next line throws.
            MessageType message = item as MessageType;
            String strvalue = null;

            // base settings
            message.ItemClass = this.m_classType;

            // Stays DateTime.MinValue when DateTimeStart is absent, so the end time derived from
            // Duration is then counted from DateTime.MinValue.
            DateTime startTime = new DateTime();

            // start with Extended settings
            System.Collections.Generic.List<ExtendedPropertyType> tmpEP = new System.Collections.Generic.List<ExtendedPropertyType>();
            // EntryType fills two string properties with the same value; GetXml reads back only
            // the first id.
            if (this.TryToGetNodeValue(ref strvalue, "EntryType", this.m_node))
            {
                tmpEP.Add(this.CreateExtendedProperty("0006200A-0000-0000-C000-000000000046", 34560, injector.eswrapper.ExchangeWebServices.MapiPropertyTypeType.String, strvalue));
                tmpEP.Add(this.CreateExtendedProperty("0006200A-0000-0000-C000-000000000046", 34578, injector.eswrapper.ExchangeWebServices.MapiPropertyTypeType.String, strvalue));
            }
            if (this.TryToGetNodeValue(ref strvalue, "DateTimeStart", this.m_node))
            {
                // Parsed with the German culture, so the day comes before the month in numeric
                // dates; a malformed value throws FormatException out of this method.
                startTime = DateTime.Parse(strvalue, new System.Globalization.CultureInfo("de-DE", false), System.Globalization.DateTimeStyles.AdjustToUniversal);
                // Written with a literal Z; a UTC time ending in Z, as GetXml writes it, stays UTC.
                tmpEP.Add(this.CreateExtendedProperty("0006200A-0000-0000-C000-000000000046", 34566, injector.eswrapper.ExchangeWebServices.MapiPropertyTypeType.SystemTime, startTime.ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            // Duration is in minutes and is stored twice, once as the integer and once as an end
            // time. Example: a start of 14:00 with Duration 90 gives an end of 15:30. A
            // non-numeric Duration makes Convert.ToInt32 throw.
            if (this.TryToGetNodeValue(ref strvalue, "Duration", this.m_node))
            {
                tmpEP.Add(this.CreateExtendedProperty("0006200A-0000-0000-C000-000000000046", 34567, injector.eswrapper.ExchangeWebServices.MapiPropertyTypeType.Integer, strvalue));
                tmpEP.Add(this.CreateExtendedProperty("0006200A-0000-0000-C000-000000000046", 34568, injector.eswrapper.ExchangeWebServices.MapiPropertyTypeType.SystemTime, startTime.AddMinutes(Convert.ToInt32(strvalue)).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            // Companies
            XmlNodeList ndlCompanies = this.m_node.SelectNodes("Companies/Company");
            // Each Company element's text becomes one array entry, in document order; the property
            // is created with an empty value and its Item is then replaced by the array.
            if (ndlCompanies != null && ndlCompanies.Count > 0)
            {
                NonEmptyArrayOfPropertyValuesType tmpCompanies = new NonEmptyArrayOfPropertyValuesType();
                tmpCompanies.Items = new String[ndlCompanies.Count];
                tmpCompanies.Items[0] = ndlCompanies[0].InnerText;
                for (int i = 1; i < ndlCompanies.Count; ++i)
                {
                    tmpCompanies.Items[i] = ndlCompanies[i].InnerText;
                }
                ExtendedPropertyType companies = this.CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 34105, injector.eswrapper.ExchangeWebServices.MapiPropertyTypeType.StringArray, "");
                companies.Item = tmpCompanies;
                tmpEP.Add(companies);
            }
            // The EmailAddress short form
            XmlNode ndTmp = this.m_node.SelectSingleNode("From/EmailAddress");
            if (ndTmp != null)
            {
                EmailAddressType tmpFromAddr = GetEmailAddress(ndTmp);
                // From is set only when an address could be built from the node.
                if (tmpFromAddr != null)
                {
                    message.From = new SingleRecipientType();
                    message.From.Item = tmpFromAddr;
                }
            }

            XmlNodeList ndlTmp = this.m_node.SelectNodes("ToRecipients/EmailAddress");
            // The recipient array has one slot per EmailAddress node, filled by GetEmailAddress in
            // document order.
            if (ndlTmp.Count != 0)
            {
                message.ToRecipients = new EmailAddressType[ndlTmp.Count];
                for (int i = 0; i < ndlTmp.Count; ++i)
                {
                    message.ToRecipients[i] = GetEmailAddress(ndlTmp[i]);
                }
            }

            // All extended properties are attached at once, after every branch has had its chance
            // to add one.
            AddExtendedPropsToItem(ref item, tmpEP);

            return ParserError.OK;
        }

        /// <summary>
        ///  Get value from ItemType and send it to XML
        /// </summary>
        /// <param name="item">Item for exporting to XML</param>
        /// <returns>Xml node with filling out info</returns>
        public override XmlNode GetXml(ItemType item)
        {
            // Elements appear only for properties present on the item, always in this order. Each
            // Item is cast to String, or to the array type for companies, so a property holding
            // another type throws InvalidCastException. The second EntryType id and the end-time
            // id are not exported, because GetProperties derives them from EntryType,
            // DateTimeStart and Duration.
            XmlNode rezNode = this.m_XmlDoc.CreateElement("Activity");
            ExtendedPropertyType tmpEP = null;

            /***** Extended Properties *****/
            // Entry type
            tmpEP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 34560);
            if (tmpEP != null)
            {
                XmlNode ndTmp = rezNode.AppendChild(this.m_XmlDoc.CreateElement("EntryType"));
                ndTmp.InnerText = (String)tmpEP.Item;
            }

            tmpEP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 34566);
            if (tmpEP != null)
            {
                XmlNode ndTmp = rezNode.AppendChild(this.m_XmlDoc.CreateElement("DateTimeStart"));
                ndTmp.InnerText = (String)tmpEP.Item;
            }
            tmpEP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 34567);
            if (tmpEP != null)
            {
                XmlNode ndTmp = rezNode.AppendChild(this.m_XmlDoc.CreateElement("Duration"));
                ndTmp.InnerText = (String)tmpEP.Item;
            }
            tmpEP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x1080);
            if (tmpEP != null)
            {
                XmlNode ndTmp = rezNode.AppendChild(this.m_XmlDoc.CreateElement("IconIdx"));
                ndTmp.InnerText = (String)tmpEP.Item;
            }

            // Companies
            tmpEP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 34105);
            if (tmpEP != null)
            {
                XmlNode ndTmp = rezNode.AppendChild(this.m_XmlDoc.CreateElement("Companies"));
                // One Company element per array entry, reversing the Companies branch of
                // GetProperties.
                foreach (String str in ((NonEmptyArrayOfPropertyValuesType)tmpEP.Item).Items)
                {
                    XmlNode nd = ndTmp.AppendChild(this.m_XmlDoc.CreateElement("Company"));
                    nd.InnerText = str;
                }
            }

            return rezNode;
        }
    }
}
