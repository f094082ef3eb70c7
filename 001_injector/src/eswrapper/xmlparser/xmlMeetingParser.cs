/*
 * Fills an item from one Meeting XML node. The constructor stores the node and sets the parser
 * kind, tag, item class and version. GetProperties turns each recognised child element into an
 * extended property and hands them to AddExtendedPropsToItem in one batch. It then copies the
 * sender, from, read state and the To, Reply-To, Cc and Bcc lists onto the message. Date elements
 * are parsed with German culture rules and rewritten in one fixed form; GetXml always throws, so
 * meetings can be read from XML but not written back.
 */
using System;
using ExchangeWebServices = injector.eswrapper.ExchangeWebServices;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

namespace injector.eswrapper.xmlparser
{
    internal class XmlMeetingParser : XmlParserWithRecurrence
    {
        /// <summary>
        /// Both arguments are optional. With a null node, GetProperties returns ParserError.NoNode.
        /// </summary>
        public XmlMeetingParser(XmlNode node = null, ExchangeWebServices.ExchangeVersionType ver = ExchangeWebServices.ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Meeting;
            m_parserTag = "Meeting";
            // Meeting items get the appointment item class, not a class of their own.
            m_classType = "IPM.Appointment";
            verES = ver;
        }

        #region OVERRIDE METHODS

        public override ParserError GetProperties(ref ExchangeWebServices.ItemType item)
        {
            // Without a node the item is not touched and NoNode is returned.
            if (m_node == null) return ParserError.NoNode;

            // item must be a MessageType, as FactoryItemType gives for Meeting. Any other type
            // leaves oItem null and the next line throws.
            ExchangeWebServices.MessageType oItem = item as ExchangeWebServices.MessageType;

            oItem.ItemClass = m_classType;

            string propVal = "";
            // Each element below is optional and adds at most one extended property. propVal is
            // shared, and it is only read right after TryToGetNodeValue returns true.
            List<ExchangeWebServices.ExtendedPropertyType> pExtProp = new List<ExchangeWebServices.ExtendedPropertyType>();
            if (TryToGetNodeValue(ref propVal, "Location", m_node))
            {
                pExtProp.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 33288, ExchangeWebServices.MapiPropertyTypeType.String, propVal));
            }
            if (TryToGetNodeValue(ref propVal, "ConferenceType", m_node))
            {
                pExtProp.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 33345, ExchangeWebServices.MapiPropertyTypeType.Long, propVal));
            }
            if (TryToGetNodeValue(ref propVal, "ReminderIsSet", m_node))
            {
                // The value must be numeric. 0 becomes "false" and any other number "true" after
                // lower-casing; non-numeric text makes Convert throw.
                pExtProp.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 34051, ExchangeWebServices.MapiPropertyTypeType.Boolean, Convert.ToBoolean(Convert.ToInt32(propVal)).ToString().ToLower()));
            }
            if (TryToGetNodeValue(ref propVal, "ReminderTime", m_node))
            {
                // Dates are read with de-DE rules, so the day comes before the month, then printed
                // as yyyy-MM-ddTHH:mm:ssZ. The Z is written literally and the time is not shifted
                // to UTC. The same conversion is used for every date element below.
                pExtProp.Add(CreateExtendedProperty("6ED8DA90-450B-101B-98DA-00AA003F1305", 32797, ExchangeWebServices.MapiPropertyTypeType.String, DateTime.Parse(propVal, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref propVal, "StartDate", m_node))
            {
                // StartDate and EndDate use the overload that takes only a number and no
                // property-set GUID.
                pExtProp.Add(CreateExtendedProperty(96, ExchangeWebServices.MapiPropertyTypeType.SystemTime, DateTime.Parse(propVal, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref propVal, "EndDate", m_node))
            {
                pExtProp.Add(CreateExtendedProperty(97, ExchangeWebServices.MapiPropertyTypeType.SystemTime, DateTime.Parse(propVal, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref propVal, "AppointmentStart", m_node))
            {
                pExtProp.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 33293, ExchangeWebServices.MapiPropertyTypeType.SystemTime, DateTime.Parse(propVal, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref propVal, "AppointmentEnd", m_node))
            {
                pExtProp.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 33294, ExchangeWebServices.MapiPropertyTypeType.SystemTime, DateTime.Parse(propVal, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref propVal, "AppointmentState", m_node))
            {
                pExtProp.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 33303, ExchangeWebServices.MapiPropertyTypeType.Integer, propVal));
            }
            if (TryToGetNodeValue(ref propVal, "Class", m_node))
            {
                pExtProp.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 34264, ExchangeWebServices.MapiPropertyTypeType.String, propVal));
            }
            if (TryToGetNodeValue(ref propVal, "AppointmentMessageClass", m_node))
            {
                pExtProp.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 36, ExchangeWebServices.MapiPropertyTypeType.String, propVal));
            }
            if (TryToGetNodeValue(ref propVal, "TaskModeId", m_node))
            {
                pExtProp.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 34072, ExchangeWebServices.MapiPropertyTypeType.Integer, propVal));
            }
            if (TryToGetNodeValue(ref propVal, "MeetingType", m_node))
            {
                pExtProp.Add(CreateExtendedProperty("6ED8DA90-450B-101B-98DA-00AA003F1305", 38, ExchangeWebServices.MapiPropertyTypeType.Integer, propVal));
            }
            if (TryToGetNodeValue(ref propVal, "CommonStart", m_node))
            {
                pExtProp.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 34070, ExchangeWebServices.MapiPropertyTypeType.SystemTime, DateTime.Parse(propVal, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref propVal, "CommonEnd", m_node))
            {
                pExtProp.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 34071, ExchangeWebServices.MapiPropertyTypeType.SystemTime, DateTime.Parse(propVal, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            if (TryToGetNodeValue(ref propVal, "Where", m_node))
            {
                pExtProp.Add(CreateExtendedProperty("6ED8DA90-450B-101B-98DA-00AA003F1305", 2, ExchangeWebServices.MapiPropertyTypeType.String, propVal));
            }
            if (TryToGetNodeValue(ref propVal, "IsAllDayEvent", m_node))
            {
                // Unlike ReminderIsSet, IsAllDayEvent is passed on as the raw element text with no
                // conversion.
                pExtProp.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 33301, ExchangeWebServices.MapiPropertyTypeType.Boolean, propVal));
            }

            XmlNode node = null;

            // The extended properties are attached before the address fields are set, and the list
            // is passed even when no element matched.
            AddExtendedPropsToItem(ref item, pExtProp);

            // Sender and From each take the first matching EmailAddress child; when none is found
            // the field is left as it was.
            node = m_node.SelectSingleNode("Sender/EmailAddress");
            if (node != null)
            {
                oItem.Sender = new ExchangeWebServices.SingleRecipientType();
                oItem.Sender.Item = GetEmailAddress(node);
            }
            node = m_node.SelectSingleNode("From/EmailAddress");
            if (node != null)
            {
                oItem.From = new ExchangeWebServices.SingleRecipientType();
                oItem.From.Item = GetEmailAddress(node);
            }
            node = m_node.SelectSingleNode("IsRead");
            if (node != null)
            {
                // Only the text "1" counts as read; any other text, including "true", sets false.
                // IsReadSpecified is set so that the serializer sends the value at all.
                oItem.IsRead = (node.InnerText == "1") ? true : false;
                oItem.IsReadSpecified = true;
            }
            XmlNodeList to_list = m_node.SelectNodes("ToRecipients/EmailAddress");
            // Each recipient list gets an array sized to the matched nodes, holding one address
            // per EmailAddress element in document order. When nothing matches, the field is left
            // unset.
            if (to_list.Count != 0)
            {
                oItem.ToRecipients = new ExchangeWebServices.EmailAddressType[to_list.Count];
                for (int i = 0; i < to_list.Count; i++)
                {
                    oItem.ToRecipients[i] = GetEmailAddress(to_list[i]);
                }
            }
            XmlNodeList replyTo_list = m_node.SelectNodes("ReplyTo/EmailAddress");
            if (replyTo_list.Count != 0)
            {
                oItem.ReplyTo = new ExchangeWebServices.EmailAddressType[replyTo_list.Count];
                for (int i = 0; i < replyTo_list.Count; i++)
                {
                    oItem.ReplyTo[i] = GetEmailAddress(replyTo_list[i]);
                }
            }
            XmlNodeList cc_list = m_node.SelectNodes("CcRecipients/EmailAddress");
            if (cc_list.Count != 0)
            {
                oItem.CcRecipients = new ExchangeWebServices.EmailAddressType[cc_list.Count];
                for (int i = 0; i < cc_list.Count; i++)
                {
                    oItem.CcRecipients[i] = GetEmailAddress(cc_list[i]);
                }
            }
            XmlNodeList bcc_list = m_node.SelectNodes("BccRecipients/EmailAddress");
            if (bcc_list.Count != 0)
            {
                oItem.BccRecipients = new ExchangeWebServices.EmailAddressType[bcc_list.Count];
                for (int i = 0; i < bcc_list.Count; i++)
                {
                    oItem.BccRecipients[i] = GetEmailAddress(bcc_list[i]);
                }
            }
            // OK is returned whenever a node exists; a bad value surfaces as an exception, not as
            // a ParserError.
            return ParserError.OK;
        }

        #region NON IMPEMENTED

        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            // Writing a meeting back to XML is not supported, and every call throws.
            throw new Exception("XmlMeetingParser.GetXml() no implementation");
        }

        #endregion // NON IMPEMENTED ABSTRACT methods end

        #endregion // OVERRIDE METHODS end
    }
}
