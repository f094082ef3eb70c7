/*
 * Maps contacts both ways between an XML element layout and the Exchange Web Services contact
 * type. GetProperties reads children of the node held by the base parser into a ContactItemType.
 * It also gathers a few values as extended MAPI properties and attaches them to the item in one
 * step at the end. GetXml builds a new Contact element from an item, using the base class's XML
 * document. A node must be set, through the constructor or SetNode, before GetProperties is
 * called, or it returns NoNode. Dates use German culture formatting in both directions.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser {
    class XmlContactParser : XmlParser {
        /// <summary>
        /// The version argument controls fields that only newer schemas accept. The default targets
        /// Exchange2013, so callers writing to an older server must pass their own version.
        /// </summary>
        public XmlContactParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013) {
            SetNode(node);
            m_parserType = ItemTypesEnum.Contact;
            m_parserTag = "Contact";
            m_classType = "IPM.Contact";
            this.verES = ver;
        }

        /// <summary>
        /// Fills the given item in place and returns only NoNode or OK. The caller must pass an
        /// item created as a ContactItemType, since the cast result is used directly. Date and enum
        /// fields keep their Specified flag false when their element is missing, so they stay out
        /// of the request.
        /// </summary>
        public override ParserError GetProperties(ref ItemType item) {
            if(m_node == null) return ParserError.NoNode;

            ContactItemType tItem = item as ContactItemType;
            tItem.ItemClass = m_classType;
            // Shared buffer for the ref overload of TryToGetNodeValue. It is read only inside the
            // branch of a successful call, so a value left from an earlier field never carries
            // over into a later one.
            string tString = "";

            // AssistantName
            tItem.AssistantName = this.TryToGetNodeValue("AssistantName", m_node);

            // Birthday
            if(this.TryToGetNodeValue(ref tString, "Birthday", m_node)) {
                // German culture reads the day first, so "03.04.1985" becomes 3 April 1985, not 4
                // March; GetXml writes dates the same way. Text that does not parse throws a
                // FormatException out of GetProperties.
                tItem.Birthday = DateTime.Parse(tString, new CultureInfo("de-DE", false));
                // Under the XmlSerializer Specified convention, Birthday is left out of the
                // serialized item unless this flag is true.
                tItem.BirthdaySpecified = true;
            }

            // BusinessHomePage
            tItem.BusinessHomePage = this.TryToGetNodeValue("BusinessHomePage", m_node);

            // Children
            XmlNodeList tNodeList = m_node.SelectNodes("Children/Child");
            // Children is assigned only when at least one Child element matches, so an empty
            // Children element leaves the property unset rather than an empty array. Values keep
            // document order.
            if(tNodeList.Count > 0) {
                tItem.Children = new string[tNodeList.Count];
                for(int i = 0; i < tNodeList.Count; i++) {
                    tItem.Children[i] = tNodeList[i].InnerText;
                }
            }

            // Companies
            tNodeList = m_node.SelectNodes("Companies/Company");
            // Same pattern as Children: document order is kept, and zero matches leave Companies
            // unset.
            if(tNodeList.Count > 0) {
                tItem.Companies = new string[tNodeList.Count];
                for(int i = 0; i < tNodeList.Count; i++) {
                    tItem.Companies[i] = tNodeList[i].InnerText;
                }
            }

            // CompanyName
            tItem.CompanyName = this.TryToGetNodeValue("CompanyName", m_node);

            // CompleteName
            XmlNode tNode = m_node.SelectSingleNode("CompleteName");
            // Name parts go to the writable name properties, with Firstname to GivenName, LastName
            // to Surname and Suffix to Generation, rather than to CompleteName. The Title child is
            // handled further down as an extended property.
            if(tNode != null) {
                tItem.GivenName = this.TryToGetNodeValue("Firstname", tNode);
                tItem.MiddleName = this.TryToGetNodeValue("MiddleName", tNode);
                tItem.Surname = this.TryToGetNodeValue("LastName", tNode);
                tItem.Nickname = this.TryToGetNodeValue("Nickname", tNode);
                tItem.Generation  = this.TryToGetNodeValue("Suffix", tNode);
            }

            // Department
            tItem.Department = this.TryToGetNodeValue("Department", m_node);

            // EmailAddresses
            tNodeList = m_node.SelectNodes("EmailAddresses/DictionaryEntry");
            // The array is sized to every DictionaryEntry, but a slot is filled only when its
            // entry has a Key. For example, three entries where the second lacks Key give an array
            // of length 3 with null at index 1.
            if(tNodeList.Count > 0) {
                tItem.EmailAddresses = new EmailAddressDictionaryEntryType[tNodeList.Count];
                for(int i = 0; i < tNodeList.Count; i++) {
                    if(this.TryToGetNodeValue(ref tString, "Key", tNodeList[i])) {
                        tItem.EmailAddresses[i] = new EmailAddressDictionaryEntryType();
                        tItem.EmailAddresses[i].Value = this.TryToGetNodeValue("Value", tNodeList[i]);
                        // The Key text is expected to name a member of the EWS key enum, for
                        // example EmailAddress1.
                        tItem.EmailAddresses[i].Key = GetEnumByName<EmailAddressKeyType>(tString);
                        // This relies on the enum's declaration order: Name is set only for
                        // versions after Exchange2007_SP1. For Exchange2007_SP1 or older it stays
                        // unset even when the XML supplies it.
                        if(this.verES > ExchangeVersionType.Exchange2007_SP1)
                            tItem.EmailAddresses[i].Name = this.TryToGetNodeValue("Name", tNodeList[i]);
                    }
                }
            }

            // FileAs
            tItem.FileAs = this.TryToGetNodeValue("FileAs", m_node);

            // FileAsMapping
            if(this.TryToGetNodeValue(ref tString, "FileAsMapping", m_node)) {
                // The flag is raised only after a FileAsMapping element was found, so without the
                // element the mapping is not sent.
                tItem.FileAsMapping = GetEnumByName<FileAsMappingType>(tString);
                tItem.FileAsMappingSpecified = true;
            }

            // ImAddresses
            tNodeList = m_node.SelectNodes("ImAddresses/DictionaryEntry");
            if(tNodeList.Count > 0) {
                tItem.ImAddresses = new ImAddressDictionaryEntryType[tNodeList.Count];
                for(int i = 0; i < tNodeList.Count; i++) {
                    // Same Key-gated fill as EmailAddresses, but with no version-dependent Name.
                    if(this.TryToGetNodeValue(ref tString, "Key", tNodeList[i])) {
                        tItem.ImAddresses[i] = new ImAddressDictionaryEntryType();
                        tItem.ImAddresses[i].Value = this.TryToGetNodeValue("Value", tNodeList[i]);
                        tItem.ImAddresses[i].Key = GetEnumByName<ImAddressKeyType>(tString);
                    }
                }
            }

            // JobTitle
            tItem.JobTitle = this.TryToGetNodeValue("JobTitle", m_node);

            // Manager
            tItem.Manager = this.TryToGetNodeValue("Manager", m_node);

            // OfficeLocation
            tItem.OfficeLocation = this.TryToGetNodeValue("OfficeLocation", m_node);

            // PhoneNumbers
            tNodeList = m_node.SelectNodes("PhoneNumbers/DictionaryEntry");
            if(tNodeList.Count > 0) {
                tItem.PhoneNumbers = new PhoneNumberDictionaryEntryType[tNodeList.Count];
                for(int i = 0; i < tNodeList.Count; i++) {
                    if(this.TryToGetNodeValue(ref tString, "Key", tNodeList[i])) {
                        tItem.PhoneNumbers[i] = new PhoneNumberDictionaryEntryType();
                        tItem.PhoneNumbers[i].Value = this.TryToGetNodeValue("Value", tNodeList[i]);
                        tItem.PhoneNumbers[i].Key = GetEnumByName<PhoneNumberKeyType>(tString);
                    }
                }
            }

            // PhysicalAddresses
            tNodeList = m_node.SelectNodes("PhysicalAddresses/DictionaryEntry");
            if(tNodeList.Count > 0) {
                tItem.PhysicalAddresses = new PhysicalAddressDictionaryEntryType[tNodeList.Count];
                for(int i = 0; i < tNodeList.Count; i++) {
                    // Besides the key, five address parts are copied. The XML element Country
                    // feeds CountryOrRegion.
                    if(this.TryToGetNodeValue(ref tString, "Key", tNodeList[i])) {
                        tItem.PhysicalAddresses[i] = new PhysicalAddressDictionaryEntryType();
                        tItem.PhysicalAddresses[i].Key = GetEnumByName<PhysicalAddressKeyType>(tString);
                        tItem.PhysicalAddresses[i].City = this.TryToGetNodeValue("City", tNodeList[i]);
                        tItem.PhysicalAddresses[i].CountryOrRegion = this.TryToGetNodeValue("Country", tNodeList[i]);
                        tItem.PhysicalAddresses[i].PostalCode = this.TryToGetNodeValue("PostalCode", tNodeList[i]);
                        tItem.PhysicalAddresses[i].State = this.TryToGetNodeValue("State", tNodeList[i]);
                        tItem.PhysicalAddresses[i].Street = this.TryToGetNodeValue("Street", tNodeList[i]);
                    }
                }
            }

            // PostalAddressIndex
            if(this.TryToGetNodeValue(ref tString, "PostalAddressIndex", m_node)) {
                // The flag is set only when the element exists, so without it no postal address
                // index is sent.
                tItem.PostalAddressIndex = GetEnumByName<PhysicalAddressIndexType>(tString);
                tItem.PostalAddressIndexSpecified = true;
            }

            // Profession
            tItem.Profession = this.TryToGetNodeValue("Profession", m_node);

            // SpouseName
            tItem.SpouseName = this.TryToGetNodeValue("SpouseName", m_node);

            // WeddingAnniversary
            if(this.TryToGetNodeValue(ref tString, "WeddingAnniversary", m_node)) {
                // Parsed with the same German culture as Birthday, so the same day-first reading
                // applies and bad text throws the same FormatException.
                tItem.WeddingAnniversary = DateTime.Parse(tString, new CultureInfo("de-DE", false));
                tItem.WeddingAnniversarySpecified = true;
            }

            // Collects values that are sent as extended properties rather than typed fields. The
            // list is attached to the item in a single call at the end, so any new extended
            // property must be added before AddExtendedPropsToItem runs.
            var tExtendedProperties = new List<ExtendedPropertyType>();

            // Title is now via an extended Property
            if (this.TryToGetNodeValue(ref tString, "CompleteName/Title", m_node))
            {
                // The Title child of CompleteName goes out as a String MAPI property with tag
                // 14917 instead of a typed field.
                tExtendedProperties.Add(CreateExtendedProperty(14917, MapiPropertyTypeType.String, tString));
            }

            // Set SenderEmailAddress ==> From/EmailAddress
            tNode = m_node.SelectSingleNode("From/EmailAddress");
            // From/EmailAddress becomes two String properties: the address under 0x0c1f and the
            // display name under 0x0c1a. Nothing is added when the node is absent or
            // GetEmailAddress yields null.
            if(tNode != null)
            {
                EmailAddressType tAddress = GetEmailAddress(tNode);
                if(tAddress != null)
                {
                    tExtendedProperties.Add(CreateExtendedProperty(0x0c1f, MapiPropertyTypeType.String, tAddress.EmailAddress));
                    tExtendedProperties.Add(CreateExtendedProperty(0x0c1a, MapiPropertyTypeType.String, tAddress.Name));
                }
            }

            // Runs even when the list is empty, for example for a contact with no Title and no
            // From element.
            AddExtendedPropsToItem(ref item, tExtendedProperties);
            return ParserError.OK;
        }


        /// <summary>
        /// Builds a Contact element owned by m_XmlDoc but not attached to any parent, so the caller
        /// must append it. Plain values are written only when non-null, and flagged values only
        /// when their Specified flag is true, so the output reflects what is set on the item. The
        /// item must be a ContactItemType.
        /// </summary>
        public override XmlNode GetXml(ItemType item) {
            ContactItemType tItem = item as ContactItemType;

            // Default node
            XmlNode tRoot = m_XmlDoc.CreateElement("Contact");

            if (tItem.AssistantName!=null) {
                XmlNode tRoot_AssistantName = tRoot.AppendChild(m_XmlDoc.CreateElement("AssistantName"));
                tRoot_AssistantName.InnerText = tItem.AssistantName;
            }

            if (tItem.BirthdaySpecified) {
                XmlNode tRoot_Birthday = tRoot.AppendChild(m_XmlDoc.CreateElement("Birthday"));
                // Written in German culture, as GetProperties parses it.
                tRoot_Birthday.InnerText = tItem.Birthday.ToString(new CultureInfo("de-DE", false));
            }

            if (tItem.BusinessHomePage != null) {
                XmlNode tRoot_BusinessHomePage = tRoot.AppendChild(m_XmlDoc.CreateElement("BusinessHomePage"));
                tRoot_BusinessHomePage.InnerText = tItem.BusinessHomePage;
            }

            // Wrapper elements are skipped for null or empty arrays, so no empty Children element
            // is produced.
            if (tItem.Children!=null && tItem.Children.Length > 0) {
                XmlNode tRoot_Children = tRoot.AppendChild(m_XmlDoc.CreateElement("Children"));
                foreach (string s in tItem.Children) {
                    XmlNode tChild = tRoot_Children.AppendChild(m_XmlDoc.CreateElement("Child"));
                    tChild.InnerText = s;
                }
            }

            if (tItem.Companies!=null && tItem.Companies.Length > 0) {
                XmlNode tRoot_Companies = tRoot.AppendChild(m_XmlDoc.CreateElement("Companies"));
                foreach (string s in tItem.Companies) {
                    XmlNode tChild = tRoot_Companies.AppendChild(m_XmlDoc.CreateElement("Company"));
                    tChild.InnerText = s;
                }
            }

            if (tItem.CompanyName != null) {
                XmlNode tRoot_CompanyName = tRoot.AppendChild(m_XmlDoc.CreateElement("CompanyName"));
                tRoot_CompanyName.InnerText = tItem.CompanyName;
            }

            // When CompleteName is present, all six part elements are created even if a value is
            // null. They use the element names GetProperties reads, including Title.
            if (tItem.CompleteName != null) {
                XmlNode tRoot_CompleteName = tRoot.AppendChild(m_XmlDoc.CreateElement("CompleteName"));

                XmlNode tRoot_Firstname = tRoot_CompleteName.AppendChild(m_XmlDoc.CreateElement("Firstname"));
                tRoot_Firstname.InnerText = tItem.CompleteName.FirstName;

                XmlNode tRoot_MiddleName = tRoot_CompleteName.AppendChild(m_XmlDoc.CreateElement("MiddleName"));
                tRoot_MiddleName.InnerText = tItem.CompleteName.MiddleName;

                XmlNode tRoot_LastName = tRoot_CompleteName.AppendChild(m_XmlDoc.CreateElement("LastName"));
                tRoot_LastName.InnerText = tItem.CompleteName.LastName;

                XmlNode tRoot_Nickname = tRoot_CompleteName.AppendChild(m_XmlDoc.CreateElement("Nickname"));
                tRoot_Nickname.InnerText = tItem.CompleteName.Nickname;

                XmlNode tRoot_Suffix = tRoot_CompleteName.AppendChild(m_XmlDoc.CreateElement("Suffix"));
                tRoot_Suffix.InnerText = tItem.CompleteName.Suffix;

                XmlNode tRoot_Title = tRoot_CompleteName.AppendChild(m_XmlDoc.CreateElement("Title"));
                tRoot_Title.InnerText = tItem.CompleteName.Title;
            }

            if (tItem.Department != null) {
                XmlNode tRoot_Department = tRoot.AppendChild(m_XmlDoc.CreateElement("Department"));
                tRoot_Department.InnerText = tItem.Department;
            }

            if (tItem.EmailAddresses!=null && tItem.EmailAddresses.Length > 0) {
                XmlNode tRoot_EmailAddresses = tRoot.AppendChild(m_XmlDoc.CreateElement("EmailAddresses"));
                foreach (EmailAddressDictionaryEntryType tAddress in tItem.EmailAddresses) {
                    XmlNode tAddressEntry = tRoot_EmailAddresses.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    XmlNode tRoot_Key = tAddressEntry.AppendChild(m_XmlDoc.CreateElement("Key"));
                    // The key is written by its enum name, for example EmailAddress1, which is the
                    // form GetEnumByName receives when the XML is read back.
                    tRoot_Key.InnerText = tAddress.Key.ToString();

                    XmlNode tRoot_Value = tAddressEntry.AppendChild(m_XmlDoc.CreateElement("Value"));
                    tRoot_Value.InnerText = tAddress.Value;
                }
            }

            if (tItem.FileAs != null) {
                XmlNode tRoot_FileAs = tRoot.AppendChild(m_XmlDoc.CreateElement("FileAs"));
                tRoot_FileAs.InnerText = tItem.FileAs;
            }

            if (tItem.FileAsMappingSpecified) {
                XmlNode tRoot_FileAsMapping = tRoot.AppendChild(m_XmlDoc.CreateElement("FileAsMapping"));
                // The enum name is written, matching the text GetProperties passes to
                // GetEnumByName on input.
                tRoot_FileAsMapping.InnerText = tItem.FileAsMapping.ToString();
            }

            if (tItem.ImAddresses!=null && tItem.ImAddresses.Length > 0) {
                XmlNode tRoot_ImAddresses = tRoot.AppendChild(m_XmlDoc.CreateElement("ImAddresses"));
                foreach (ImAddressDictionaryEntryType tAddress in tItem.ImAddresses) {
                    XmlNode tAddressEntry = tRoot_ImAddresses.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));

                    XmlNode tRoot_Key = tAddressEntry.AppendChild(m_XmlDoc.CreateElement("Key"));
                    tRoot_Key.InnerText = tAddress.Key.ToString();

                    XmlNode tRoot_Value = tAddressEntry.AppendChild(m_XmlDoc.CreateElement("Value"));
                    tRoot_Value.InnerText = tAddress.Value;
                }
            }

            if (tItem.JobTitle != null) {
                XmlNode tRoot_JobTitle = tRoot.AppendChild(m_XmlDoc.CreateElement("JobTitle"));
                tRoot_JobTitle.InnerText = tItem.JobTitle;
            }


            if (tItem.Manager != null) {
                XmlNode tRoot_Manager = tRoot.AppendChild(m_XmlDoc.CreateElement("Manager"));
                tRoot_Manager.InnerText = tItem.Manager;
            }

            if (tItem.OfficeLocation != null) {
                XmlNode tRoot_OfficeLocation = tRoot.AppendChild(m_XmlDoc.CreateElement("OfficeLocation"));
                tRoot_OfficeLocation.InnerText = tItem.OfficeLocation;
            }

            if (tItem.PhoneNumbers!=null && tItem.PhoneNumbers.Length > 0) {
                XmlNode tRoot_PhoneNumbers = tRoot.AppendChild(m_XmlDoc.CreateElement("PhoneNumbers"));
                foreach (PhoneNumberDictionaryEntryType tPhone in tItem.PhoneNumbers) {
                    XmlNode tRoot_PhoneEntry = tRoot_PhoneNumbers.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));

                    XmlNode tRoot_Key = tRoot_PhoneEntry.AppendChild(m_XmlDoc.CreateElement("Key"));
                    tRoot_Key.InnerText = tPhone.Key.ToString();

                    XmlNode tRoot_Value = tRoot_PhoneEntry.AppendChild(m_XmlDoc.CreateElement("Value"));
                    tRoot_Value.InnerText = tPhone.Value;
                }
            }

            if (tItem.PhysicalAddresses!=null && tItem.PhysicalAddresses.Length > 0) {
                XmlNode tRoot_PhysicalAddresses = tRoot.AppendChild(m_XmlDoc.CreateElement("PhysicalAddresses"));
                foreach (PhysicalAddressDictionaryEntryType tAddress in tItem.PhysicalAddresses) {
                    XmlNode tRoot_PhysicalAddress = tRoot_PhysicalAddresses.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));

                    XmlNode tRoot_Key = tRoot_PhysicalAddress.AppendChild(m_XmlDoc.CreateElement("Key"));
                    tRoot_Key.InnerText = tAddress.Key.ToString();

                    XmlNode tRoot_City = tRoot_PhysicalAddress.AppendChild(m_XmlDoc.CreateElement("City"));
                    tRoot_City.InnerText = tAddress.City;

                    XmlNode tRoot_Country = tRoot_PhysicalAddress.AppendChild(m_XmlDoc.CreateElement("Country"));
                    // CountryOrRegion is written under Country, the element name GetProperties
                    // reads.
                    tRoot_Country.InnerText = tAddress.CountryOrRegion;

                    XmlNode tRoot_PostalCode = tRoot_PhysicalAddress.AppendChild(m_XmlDoc.CreateElement("PostalCode"));
                    tRoot_PostalCode.InnerText = tAddress.PostalCode;

                    XmlNode tRoot_State = tRoot_PhysicalAddress.AppendChild(m_XmlDoc.CreateElement("State"));
                    tRoot_State.InnerText = tAddress.State;

                    XmlNode tRoot_Street = tRoot_PhysicalAddress.AppendChild(m_XmlDoc.CreateElement("Street"));
                    tRoot_Street.InnerText = tAddress.Street;
                }
            }

            if (tItem.PostalAddressIndexSpecified) {
                XmlNode tRoot_PostalAddressIndex = tRoot.AppendChild(m_XmlDoc.CreateElement("PostalAddressIndex"));
                tRoot_PostalAddressIndex.InnerText = tItem.PostalAddressIndex.ToString();
            }

            if (tItem.Profession != null) {
                XmlNode tRoot_Profession = tRoot.AppendChild(m_XmlDoc.CreateElement("Profession"));
                tRoot_Profession.InnerText = tItem.Profession;
            }

            if (tItem.SpouseName != null) {
                XmlNode tRoot_SpouseName = tRoot.AppendChild(m_XmlDoc.CreateElement("SpouseName"));
                tRoot_SpouseName.InnerText = tItem.SpouseName;
            }

            if (tItem.WeddingAnniversarySpecified) {
                XmlNode tRoot_WeddingAnniversary = tRoot.AppendChild(m_XmlDoc.CreateElement("WeddingAnniversary"));
                // Uses German culture like Birthday. The default ToString pattern adds a time, for
                // example 03.04.1985 00:00:00, which DateTime.Parse with de-DE accepts on input.
                tRoot_WeddingAnniversary.InnerText = tItem.WeddingAnniversary.ToString(new CultureInfo("de-DE", false));
            }

            return tRoot;
        }
    }
}
