/*
 * Converts between XML item nodes and Exchange Web Services item objects for distribution lists.
 * The constructor stores the node and the type tag, item class and Exchange version on the
 * XmlParser base. GetProperties reads the stored node into a DistributionListType: display name,
 * members with their mailbox details, and the From address as extended properties. GetXml goes the
 * other way, writing a ContactItemType's set fields as child elements of a new "Contact" element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using injector.eswrapper.ExchangeWebServices;


namespace injector.eswrapper.xmlparser
{
    internal class XmlDistListParser : XmlParser
    {
        /// <summary>
        /// The node may be supplied later through SetNode; without one GetProperties returns
        /// NoNode.
        /// </summary>
        public XmlDistListParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.DistList;
            m_parserTag = "DistList";
            m_classType = "IPM.DistList";
            verES = ver;
        }

        /// <summary>
        /// Fills the passed item from m_node and returns OK, or NoNode when no node is set. The
        /// item must be a DistributionListType, because the `as` result is used without a null
        /// check.
        /// </summary>
        public override ParserError GetProperties(ref ItemType item)
        {
            if (m_node == null) return ParserError.NoNode;

            //--------------DistributionListType-----------
            DistributionListType dl = item as DistributionListType;
            dl.ItemClass = m_classType;


            // Buffer filled by the ref overload of TryToGetNodeValue for each member's Status.
            string sTemp = "";

            //DisplayName
            dl.DisplayName = TryToGetNodeValue("FileAs", m_node);

            //-----------Members------------
            XmlNodeList xnlMembers = m_node.SelectNodes("Members/Member");
            // With no Member nodes, Members stays unset instead of becoming an empty array.
            if (xnlMembers.Count > 0)
            {
                dl.Members = new MemberType[xnlMembers.Count];
                for (int i = 0; i < xnlMembers.Count; i++)
                {
                    XmlNode xnMem = xnlMembers[i];
                    MemberType objMem = new MemberType();
                    objMem.Key = TryToGetNodeValue("Key", xnMem);
                    // Status and StatusSpecified are set only when that call returns true;
                    // otherwise the member goes out with no status.
                    if (TryToGetNodeValue(ref sTemp, "Status", xnMem))
                    {
                        objMem.Status = GetEnumByName<MemberStatusType>(sTemp);
                        objMem.StatusSpecified = true;
                    }

                    //Mailbox
                    XmlNode xnMb = xnMem.SelectSingleNode("Mailbox");
                    objMem.Mailbox = new EmailAddressType();
                    objMem.Mailbox.EmailAddress = TryToGetNodeValue("Address", xnMb);
                    objMem.Mailbox.MailboxType =
                        GetEnumByName<MailboxTypeType>(TryToGetNodeValue("MailboxType", xnMb));
                    // Marked as specified even when the MailboxType element is absent, so whatever
                    // GetEnumByName returns is serialised.
                    objMem.Mailbox.MailboxTypeSpecified = true;
                    objMem.Mailbox.Name = TryToGetNodeValue("Name", xnMb);
                    objMem.Mailbox.RoutingType = TryToGetNodeValue("RoutingType", xnMb);

                    // Members keep the document order of the Member nodes, since slot i is filled
                    // from node i.
                    dl.Members[i] = objMem;
                }
            }
             
            // Collects the From values, which have no ordinary DistributionListType property here,
            // as MAPI string extended properties.
            List<ExtendedPropertyType> cExtList = new List<ExtendedPropertyType>();
            //From
            XmlNode xnFrom = m_node.SelectSingleNode("From/EmailAddress");
            if (xnFrom != null)
            {
                EmailAddressType eAddr = GetEmailAddress(xnFrom);
                if (eAddr != null)
                {
                    // The address goes into the property tagged 3103, and the display name into
                    // both 3098 and 66.
                    cExtList.Add(CreateExtendedProperty(3103,
                        MapiPropertyTypeType.String, eAddr.EmailAddress));
                    cExtList.Add(CreateExtendedProperty(3098,
                        MapiPropertyTypeType.String, eAddr.Name));
                    cExtList.Add(CreateExtendedProperty(66,
                        MapiPropertyTypeType.String, eAddr.Name));
                }
            }

            // Passes the item by reference so the helper can attach the collected properties; this
            // runs even when no From element was found.
            AddExtendedPropsToItem(ref item, cExtList);

            return ParserError.OK;
        }

        /// <summary>
        /// Builds a detached "Contact" element in m_XmlDoc from the item's fields; the caller must
        /// append it to a tree. The item must be a ContactItemType, because the cast result is
        /// dereferenced without a check.
        /// </summary>
        public override XmlNode GetXml(ItemType item)
        {
            ContactItemType contact = item as ContactItemType;

            XmlNode contactRoot = m_XmlDoc.CreateElement("Contact");

            // Must work in order of the exported file

            if (contact.AssistantName != null)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("AssistantName"));
                tempNode.InnerText = contact.AssistantName;
            }

            if (contact.BirthdaySpecified)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("Birthday"));
                // DateTime.ToString() without a format uses the current culture, so the text
                // depends on the machine's regional settings.
                tempNode.InnerText = contact.Birthday.ToString();
            }

            if (contact.BusinessHomePage != null)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("BusinessHomePage"));
                tempNode.InnerText = contact.BusinessHomePage;
            }

            // Collections are written only when they hold at least one entry, with one child
            // element per entry.
            if (contact.Children != null && contact.Children.Length > 0)
            {
                XmlNode childrenNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("Children"));
                foreach (String child in contact.Children)
                {
                    XmlNode childChildNode = childrenNode.AppendChild(m_XmlDoc.CreateElement("Child"));
                    childChildNode.InnerText = child;
                }
            }

            if (contact.Companies != null && contact.Companies.Length > 0)
            {
                XmlNode companiesNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("Companies"));
                foreach (String company in contact.Companies)
                {
                    XmlNode companiesChildNode = companiesNode.AppendChild(m_XmlDoc.CreateElement("Company"));
                    companiesChildNode.InnerText = company;
                }
            }

            if (contact.CompanyName != null)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("CompanyName"));
                tempNode.InnerText = contact.CompanyName;
            }

            // When CompleteName is present, all six name elements are written whatever each part
            // holds.
            if (contact.CompleteName != null)
            {
                XmlNode completeNameNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("CompleteName"));
                XmlNode temp = completeNameNode.AppendChild(m_XmlDoc.CreateElement("Firstname"));
                temp.InnerText = contact.CompleteName.FirstName;

                temp = completeNameNode.AppendChild(m_XmlDoc.CreateElement("MiddleName"));
                temp.InnerText = contact.CompleteName.MiddleName;

                temp = completeNameNode.AppendChild(m_XmlDoc.CreateElement("LastName"));
                temp.InnerText = contact.CompleteName.LastName;

                temp = completeNameNode.AppendChild(m_XmlDoc.CreateElement("Nickname"));
                temp.InnerText = contact.CompleteName.Nickname;

                temp = completeNameNode.AppendChild(m_XmlDoc.CreateElement("Suffix"));
                temp.InnerText = contact.CompleteName.Suffix;

                temp = completeNameNode.AppendChild(m_XmlDoc.CreateElement("Title"));
                temp.InnerText = contact.CompleteName.Title;
            }

            if (contact.Department != null)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("Department"));
                tempNode.InnerText = contact.Department;
            }

            if (contact.EmailAddresses != null && contact.EmailAddresses.Length > 0)
            {
                XmlNode emailNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("EmailAddresses"));

                // Each dictionary entry becomes a DictionaryEntry element with the enum key name
                // in Key and the text in Value.
                foreach (EmailAddressDictionaryEntryType email in contact.EmailAddresses)
                {
                    XmlNode dicNode = emailNode.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));

                    XmlNode dicNodeKey = dicNode.AppendChild(m_XmlDoc.CreateElement("Key"));
                    dicNodeKey.InnerText = email.Key.ToString();

                    XmlNode dicNodeVal = dicNode.AppendChild(m_XmlDoc.CreateElement("Value"));
                    dicNodeVal.InnerText = email.Value;
                }
            }

            if (contact.FileAs != null)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("FileAs"));
                tempNode.InnerText = contact.FileAs;
            }

            if (contact.FileAsMappingSpecified)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("FileAsMapping"));
                tempNode.InnerText = contact.FileAsMapping.ToString();
            }

            if (contact.ImAddresses != null && contact.ImAddresses.Length > 0)
            {
                XmlNode imAddresses = contactRoot.AppendChild(m_XmlDoc.CreateElement("ImAddresses"));

                foreach (ImAddressDictionaryEntryType email in contact.ImAddresses)
                {
                    XmlNode dicNode = imAddresses.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));

                    XmlNode dicNodeKey = dicNode.AppendChild(m_XmlDoc.CreateElement("Key"));
                    dicNodeKey.InnerText = email.Key.ToString();

                    XmlNode dicNodeVal = dicNode.AppendChild(m_XmlDoc.CreateElement("Value"));
                    dicNodeVal.InnerText = email.Value;
                }
            }

            if (contact.JobTitle != null)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("JobTitle"));
                tempNode.InnerText = contact.JobTitle;
            }

            if (contact.Manager != null)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("Manager"));
                tempNode.InnerText = contact.Manager;
            }

            if (contact.OfficeLocation != null)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("OfficeLocation"));
                tempNode.InnerText = contact.OfficeLocation;
            }

            if (contact.PhoneNumbers != null && contact.PhoneNumbers.Length > 0)
            {
                XmlNode phones = contactRoot.AppendChild(m_XmlDoc.CreateElement("PhoneNumbers"));

                foreach (PhoneNumberDictionaryEntryType phoneNum in contact.PhoneNumbers)
                {
                    XmlNode dicNode = phones.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));

                    XmlNode dicNodeKey = dicNode.AppendChild(m_XmlDoc.CreateElement("Key"));
                    dicNodeKey.InnerText = phoneNum.Key.ToString();

                    XmlNode dicNodeVal = dicNode.AppendChild(m_XmlDoc.CreateElement("Value"));
                    dicNodeVal.InnerText = phoneNum.Value;
                }
            }

            if (contact.PhysicalAddresses != null && contact.PhysicalAddresses.Length > 0)
            {
                XmlNode addressNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("PhysicalAddresses"));
                foreach (PhysicalAddressDictionaryEntryType physAddress in contact.PhysicalAddresses)
                {
                    // Physical addresses keep the Key pattern but write the address parts as
                    // separate elements, with CountryOrRegion written under "Country".
                    XmlNode physAddressNodeNode = addressNode.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    XmlNode key = physAddressNodeNode.AppendChild(m_XmlDoc.CreateElement("Key"));
                    key.InnerText = physAddress.Key.ToString();

                    XmlNode temp = physAddressNodeNode.AppendChild(m_XmlDoc.CreateElement("City"));
                    temp.InnerText = physAddress.City;

                    temp = physAddressNodeNode.AppendChild(m_XmlDoc.CreateElement("Country"));
                    temp.InnerText = physAddress.CountryOrRegion;

                    temp = physAddressNodeNode.AppendChild(m_XmlDoc.CreateElement("PostalCode"));
                    temp.InnerText = physAddress.PostalCode;

                    temp = physAddressNodeNode.AppendChild(m_XmlDoc.CreateElement("State"));
                    temp.InnerText = physAddress.State;

                    temp = physAddressNodeNode.AppendChild(m_XmlDoc.CreateElement("Street"));
                    temp.InnerText = physAddress.Street;
                }
            }

            if (contact.PostalAddressIndexSpecified)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("PostalAddressIndex"));
                // The index enum is written by name through ToString.
                tempNode.InnerText = contact.PostalAddressIndex.ToString();
            }

            if (contact.Profession != null)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("Profession"));
                tempNode.InnerText = contact.Profession;
            }

            if (contact.SpouseName != null)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("SpouseName"));
                tempNode.InnerText = contact.SpouseName;
            }

            if (contact.WeddingAnniversarySpecified)
            {
                XmlNode tempNode = contactRoot.AppendChild(m_XmlDoc.CreateElement("WeddingAnniversary"));
                tempNode.InnerText = contact.WeddingAnniversary.ToString();
            }

            // The element is returned unattached; m_XmlDoc only owns it.
            return contactRoot;
        }
    }
}
