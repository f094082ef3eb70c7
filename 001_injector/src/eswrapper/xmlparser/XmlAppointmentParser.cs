/*
 * Converts between calendar items of the Exchange Web Services proxy types and an Appointment XML
 * element, in both directions. GetProperties reads child elements of the stored node into a
 * CalendarItemType, collects MAPI extended properties on the side and attaches them at the end;
 * GetXml builds a new Appointment element, writing a field only when it is flagged as specified or
 * is non-null. Dates use the de-DE culture, flags "1"/"0" and enums their names in both
 * directions. Attendees are written with an AttendeeType child that GetProperties uses to sort
 * them back into required, optional, resource and organizer slots, and recurrence is handed to the
 * base class's recurrence parser. The version passed to the constructor decides which time-zone
 * elements GetProperties reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Class to convert a XML-appointment node to an appointment ExchangeWebservice-item and contrary. 
    /// </summary>
    class XmlAppointmentParser : XmlParserWithRecurrence
    {

        #region constructor

        /// <summary>
        /// Constructor of the Class
        /// </summary>
        /// <param name="node">the xml-node which has to be parsed or nothing</param>
        /// <param name="ver">the exchange-version</param>
        public XmlAppointmentParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            this.m_parserType = ItemTypesEnum.Appointment;
            this.m_parserTag = "Appointment";
            // GetProperties writes this to ItemClass of every item it fills, whatever the input
            // says.
            this.m_classType = "IPM.Appointment";
            this.verES = ver;
        }

        #endregion

        #region Public Methods


        
        /// <summary>
        /// Converts an xml-Appointment node to an Appoinment-item
        /// </summary>
        /// <param name="item">the exchange-item to put the converted data in</param>
        /// <returns>ParserError</returns>
        public override ParserError GetProperties(ref ItemType item)
        {
            // Without a node the item is left unchanged and no extended properties are attached.
            if (this.m_node == null)
            {
                return ParserError.NoNode;
            }
            // item must be a CalendarItemType: for any other type the as-cast yields null and the
            // ItemClass assignment throws NullReferenceException.
            CalendarItemType tempItem = item as CalendarItemType;
            List<ExtendedPropertyType> extendedProperties = new List<ExtendedPropertyType>();

            tempItem.ItemClass = this.m_classType;

                        
            //retrieve node Data and set them
            string tempStr = "";
           
            // tempStr is reused for every lookup; a field is set, and its Specified flag raised so
            // the proxy serializes it, only when TryToGetNodeValue reports that the element was
            // found.
            if (TryToGetNodeValue(ref tempStr, "ConferenceType", this.m_node))
            {
                // Non-numeric text makes Convert.ToInt32 throw FormatException, which aborts the
                // whole parse.
                tempItem.ConferenceType = Convert.ToInt32(tempStr);
                tempItem.ConferenceTypeSpecified = true;
            }
            if(TryToGetNodeValue(ref tempStr, "Start", this.m_node))
            {
                // Parsed with de-DE, the culture GetXml writes with, so day-before-month text
                // written by GetXml reads back unchanged; text in another layout may throw
                // FormatException or have day and month swapped.
                tempItem.Start = DateTime.Parse(tempStr, new CultureInfo("de-DE", false));
                tempItem.StartSpecified = true;
            }
            if(TryToGetNodeValue(ref tempStr, "End", this.m_node))
            {
                tempItem.End = DateTime.Parse(tempStr, new CultureInfo("de-DE", false));
                tempItem.EndSpecified = true;
            }
           
            if(TryToGetNodeValue(ref tempStr, "IsAllDayEvent", this.m_node))
            {
                // Only the exact text "1" is true; "true" or "yes" give false while still raising
                // IsAllDayEventSpecified.
                tempItem.IsAllDayEvent = (tempStr == "1");
                tempItem.IsAllDayEventSpecified = true;
                // Besides the typed field, the raw flag text is stored as an Integer named
                // extended property in the given property set, so it needs to be numeric.
                extendedProperties.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 33287, MapiPropertyTypeType.Integer, tempStr));
            }
            if (TryToGetNodeValue(ref tempStr, "IsOnlineMeeting", this.m_node))
            {
                tempItem.IsOnlineMeeting = (tempStr == "1");
                tempItem.IsOnlineMeetingSpecified = true;
            }

            if (TryToGetNodeValue(ref tempStr, "LegacyFreeBusyStatus", this.m_node))
            {
                // The text is expected to be a LegacyFreeBusyType member name, which is what
                // GetXml writes through ToString.
                tempItem.LegacyFreeBusyStatus = this.GetEnumByName<LegacyFreeBusyType>(tempStr);
                tempItem.LegacyFreeBusyStatusSpecified = true;
            }

            tempItem.Location = TryToGetNodeValue("Location", this.m_node);
            // The comparison is on the enum's integer values, so it depends on the declaration
            // order of ExchangeVersionType: values up to Exchange2010 read MeetingTimeZone with
            // only its BaseOffset, higher values read the StartTimeZone and EndTimeZone ids.
            if ((int)this.verES <= (int)ExchangeVersionType.Exchange2010)
            {
                XmlNode tempNode = this.m_node.SelectSingleNode("MeetingTimeZone");
                if (tempNode != null)
                {
                    tempItem.MeetingTimeZone = new TimeZoneType();
                    tempItem.MeetingTimeZone.BaseOffset = TryToGetNodeValue("BaseOffset", tempNode);
                }
            }
            else {
                if (TryToGetNodeValue(ref tempStr, "StartTimeZone", this.m_node))
                {
                    tempItem.StartTimeZone = new TimeZoneDefinitionType();
                    tempItem.StartTimeZone.Id = tempStr;
                }
                if (TryToGetNodeValue(ref tempStr, "EndTimeZone", this.m_node))
                {
                    tempItem.EndTimeZone = new TimeZoneDefinitionType();
                    tempItem.EndTimeZone.Id = tempStr;
                }
            }
            tempItem.NetShowUrl = TryToGetNodeValue("NetShowUrl", this.m_node);

            // Each Attendees/EmailAddress child becomes one attendee whose mailbox type is OneOff,
            // unless it turns out to be the organizer, which switches it to Mailbox.
            XmlNodeList tempNodeList = this.m_node.SelectNodes("Attendees/EmailAddress");
            if (tempNodeList.Count > 0)
            {
                List<AttendeeType> required = new List<AttendeeType>(), optional = new List<AttendeeType>(), resources = new List<AttendeeType>();
                for (int i = 0; i < tempNodeList.Count; i++)
                {
                    AttendeeType tempAttendee = new AttendeeType();
                    tempAttendee.Mailbox = this.GetEmailAddress(tempNodeList[i]);
                    tempAttendee.Mailbox.MailboxType = MailboxTypeType.OneOff;

                    // A missing AttendeeType element yields the empty string; whatever enum value
                    // results, anything outside the four listed cases falls to default and is
                    // treated as required, which is how required attendees written by GetXml
                    // without an AttendeeType come back.
                    string tempstr = GetNodeValueIfExist("AttendeeType", tempNodeList[i], "");
                    AttendeeTypeEnum restype = this.GetEnumByName<AttendeeTypeEnum>(tempstr);
                    switch (restype)
                    {
                        //add Attendee to RequieredAttendees
                        case AttendeeTypeEnum.Required:
                            required.Add(tempAttendee);
                            break;
                        //add Attendee to optional list so we can convert them to optionalAttendees later
                        case AttendeeTypeEnum.Optional:
                            optional.Add(tempAttendee);
                            break;
                        //set organizer
                        case AttendeeTypeEnum.Organizer:
                            // With several entries marked Organizer, each overwrites the previous
                            // one, so the last one wins.
                            tempItem.Organizer = new SingleRecipientType();
                            tempItem.Organizer.Item = tempAttendee.Mailbox;
                            tempItem.Organizer.Item.MailboxType = MailboxTypeType.Mailbox;
                            break;
                        case AttendeeTypeEnum.Resources:
                            resources.Add(tempAttendee);
                            break;
                        default:
                            required.Add(tempAttendee);
                            break;
                    }
                }
                // An attendee category with no entries keeps its array null, which is what GetXml
                // tests for.
                if (required.Count > 0)
                {
                    tempItem.RequiredAttendees = required.ToArray();
                }
                if (optional.Count > 0)
                {
                    tempItem.OptionalAttendees = optional.ToArray();
                }
                if (resources.Count > 0)
                {
                    tempItem.Resources = resources.ToArray();
                }
            }
            //convert recurrence-node to its recurrence-representation
            tempItem.Recurrence = this.m_recurrenceParser.CreateAppointmentRecurrence("Recurrence", this.m_node);

            //get id of organizer
            XmlNode idNode = this.m_node.SelectSingleNode("From/EmailAddress");
            // The From address fills three string properties addressed by tag: the first gets the
            // address, the other two the display name. No typed field of the item is set from it.
            if (idNode != null)
            {
                EmailAddressType createdBy = GetEmailAddress(idNode);
                if (createdBy != null)
                {
                    extendedProperties.Add(CreateExtendedProperty(0x0C1F, MapiPropertyTypeType.String, createdBy.EmailAddress));
                    extendedProperties.Add(CreateExtendedProperty(0x0C1A, MapiPropertyTypeType.String, createdBy.Name));
                    extendedProperties.Add(CreateExtendedProperty(0x0042, MapiPropertyTypeType.String, createdBy.Name));
                }
            }
            // Attached in one call after all typed fields, so properties from the all-day flag and
            // from the From node end up on the item together.
            AddExtendedPropsToItem(ref item, extendedProperties);
         
            // OK only means a node was present; an Appointment element without any known children
            // still returns OK.
            return ParserError.OK;
        }
        
        /// <summary>
        /// Converts an Exchange-Appointment-Item to an Appointment-XML-Node
        /// </summary>
        /// <param name="item">the item which was converted to XML</param>
        /// <returns>the converted XMl-node</returns>
        public override XmlNode GetXml(ItemType item)
        {
            // A non-CalendarItemType item makes the as-cast yield null and the first property
            // access throw NullReferenceException.
            CalendarItemType tempItem = item as CalendarItemType;
            // Every element is created from m_XmlDoc; the returned root is not appended anywhere,
            // so the caller has to attach it.
            XmlNode rootnode = this.m_XmlDoc.CreateElement("Appointment");
            
            if(tempItem.CalendarItemType1Specified)
            {
                // GetProperties has no branch for CalendarItemType1 or MyResponseType, so these
                // two values are carried only in this direction.
                XmlNode calItemtype = rootnode.AppendChild(this.m_XmlDoc.CreateElement("CalendarItemType1"));
                calItemtype.InnerText = tempItem.CalendarItemType1.ToString();
            }

            if (tempItem.ConferenceTypeSpecified)
            {
                XmlNode conferenceType = rootnode.AppendChild(this.m_XmlDoc.CreateElement("ConferenceType"));
                conferenceType.InnerText = tempItem.ConferenceType.ToString();
            }

            if (tempItem.StartSpecified)
            {
                XmlNode startNode = rootnode.AppendChild(this.m_XmlDoc.CreateElement("Start"));
                // Written with the same de-DE culture GetProperties parses with, so the text reads
                // back as the same date and time.
                startNode.InnerText = tempItem.Start.ToString(new CultureInfo("de-DE", false));
            }

            if (tempItem.EndSpecified)
            {
                XmlNode endNode = rootnode.AppendChild(this.m_XmlDoc.CreateElement("End"));
                endNode.InnerText = tempItem.End.ToString(new CultureInfo("de-DE", false));
            }

            if (tempItem.IsAllDayEventSpecified)
            {
                XmlNode isAllDayEvent = rootnode.AppendChild(this.m_XmlDoc.CreateElement("IsAllDayEvent"));
                // Convert.ToInt32 on a bool gives 1 or 0, matching the "1" test in GetProperties.
                isAllDayEvent.InnerText = Convert.ToInt32(tempItem.IsAllDayEvent).ToString();
            }

            if (tempItem.IsOnlineMeetingSpecified)
            {
                XmlNode isOnlineMeeting = rootnode.AppendChild(this.m_XmlDoc.CreateElement("IsOnlineMeeting"));
                isOnlineMeeting.InnerText = Convert.ToInt32(tempItem.IsOnlineMeeting).ToString();
            }

            if (tempItem.LegacyFreeBusyStatusSpecified)
            {
                XmlNode legacyFreeBusyStatus = rootnode.AppendChild(this.m_XmlDoc.CreateElement("LegacyFreeBusyStatus"));
                legacyFreeBusyStatus.InnerText = tempItem.LegacyFreeBusyStatus.ToString();
            }

            if (tempItem.Location != null)
            {
                XmlNode location = rootnode.AppendChild(this.m_XmlDoc.CreateElement("Location"));
                location.InnerText = tempItem.Location;
            }

            // Written whenever present, whatever verES is; a null TimeZoneName leaves an empty
            // TimeZoneName element.
            if (tempItem.MeetingTimeZone != null)
            {
                XmlNode meetingTimeZone = rootnode.AppendChild(this.m_XmlDoc.CreateElement("MeetingTimeZone"));
                XmlNode baseOffset = meetingTimeZone.AppendChild(this.m_XmlDoc.CreateElement("BaseOffset"));
                baseOffset.InnerText = tempItem.MeetingTimeZone.BaseOffset;
                XmlNode timeZoneName = meetingTimeZone.AppendChild(this.m_XmlDoc.CreateElement("TimeZoneName"));
                timeZoneName.InnerText = tempItem.MeetingTimeZone.TimeZoneName;
            }

            if (tempItem.StartTimeZone != null)
            {
                XmlNode startTimeZone = rootnode.AppendChild(this.m_XmlDoc.CreateElement("StartTimeZone"));
                startTimeZone.InnerText = tempItem.StartTimeZone.Id;
            }

            if (tempItem.EndTimeZone != null)
            {
                XmlNode endTimeZone = rootnode.AppendChild(this.m_XmlDoc.CreateElement("EndTimeZone"));
                endTimeZone.InnerText = tempItem.EndTimeZone.Id;
            }

            if (tempItem.MyResponseTypeSpecified)
            {
                XmlNode myReponseType = rootnode.AppendChild(this.m_XmlDoc.CreateElement("MyResponseType"));
                myReponseType.InnerText = tempItem.MyResponseType.ToString();
            }

            if (tempItem.NetShowUrl != null)
            {
                XmlNode netShowUrl = rootnode.AppendChild(this.m_XmlDoc.CreateElement("NetShowUrl"));
                netShowUrl.InnerText = tempItem.NetShowUrl;
            }
             // Required attendees are written without an AttendeeType child, which GetProperties'
             // default case maps back to required. Being written first, this block creates the
             // Attendees element that AppendAttendeesXml later finds and reuses.
             if(tempItem.RequiredAttendees != null)
             {
                 if (tempItem.RequiredAttendees.Length > 0)
                 {
                     XmlNode attendees = rootnode.AppendChild(this.m_XmlDoc.CreateElement("Attendees"));
                     foreach (AttendeeType element in tempItem.RequiredAttendees)
                     {
                         attendees.AppendChild(GetEmailAdressXml(element.Mailbox));
                     }

                 }
             }
            // Optional attendees, resources and the organizer follow, each with the AttendeeType the
            // reader sorts it by.
            AppendAttendeesXml(rootnode, tempItem.OptionalAttendees, AttendeeTypeEnum.Optional);
            AppendAttendeesXml(rootnode, tempItem.Resources, AttendeeTypeEnum.Resources);
            if (tempItem.Organizer != null)
                AppendAttendeesXml(rootnode, new AttendeeType[] { new AttendeeType { Mailbox = tempItem.Organizer.Item } }, AttendeeTypeEnum.Organizer);
            if(tempItem.Recurrence != null)
            {
                // The recurrence parser gets the whole item; AppendChild accepts its node only if
                // it was created by the same XmlDocument.
                rootnode.AppendChild(this.m_recurrenceParser.GetXml(item));
            }
            return rootnode;

        }

        /// <summary>
        /// Adds the attendees to the Attendees element, creating it if needed, each EmailAddress
        /// with its AttendeeType.
        /// </summary>
        private void AppendAttendeesXml(XmlNode rootnode, AttendeeType[] attendeeList, AttendeeTypeEnum type)
        {
            // A null or empty list adds nothing, not even an empty Attendees element.
            if (attendeeList == null || attendeeList.Length == 0)
                return;
            // The first existing Attendees child is reused so all kinds share one element; two
            // required and one optional attendee give one Attendees element with three
            // EmailAddress children, only the last carrying an AttendeeType.
            XmlNode attendees = rootnode.SelectSingleNode("Attendees") ?? rootnode.AppendChild(this.m_XmlDoc.CreateElement("Attendees"));
            foreach (AttendeeType element in attendeeList)
            {
                XmlNode emailAddress = attendees.AppendChild(GetEmailAdressXml(element.Mailbox));
                emailAddress.AppendChild(this.m_XmlDoc.CreateElement("AttendeeType")).InnerText = type.ToString();
            }
        }
        #endregion 
    
    }
}
