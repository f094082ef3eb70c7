/*
 * Reads and writes the Item XML format that carries an Exchange Web Services item. For reading, a
 * constructor either loads XML text or a path, or takes an existing node. GetItem then has
 * XmlParserFactory build the typed item named by the ItemType child, applies class-dependent
 * rewrites, fills CommonProps fields and finally adds ExtendedProps. The Exchange version in verES
 * decides which rewrites and property skips apply. For writing, GetXml emits ItemType, CommonProps
 * and the type-specific section into m_XmlDoc. Dates are written in German culture and read back
 * with the same culture.
 */
using System;
using System.Globalization;
using System.Xml;
using injector.eswrapper.ExchangeWebServices;
using System.Diagnostics;
using System.Collections.Generic;


namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Works on the Item element held in m_node; verES holds the target Exchange version that the
    /// version checks below compare against.
    /// </summary>
    class XmlItemParser : XmlParser
    {
        /// <summary>
        /// Set by GetItem from the ItemType child before ExtendedProps are read, so
        /// IsNeedToSkipProperty sees the detected type only on that path.
        /// </summary>
        ItemTypesEnum m_itemType { get; set; }

        /// <summary>
        /// Input starting with '&lt;' is parsed as XML text; anything else goes to XmlDocument.Load
        /// as a path or URI. Any exception while loading is rethrown wrapped in EswBadXMLException.
        /// </summary>
        public XmlItemParser(string xmlData, ESMailboxManager esm = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            try
            {
                ESWUtils.DebugXML(ref xmlData);

                m_XmlDoc = new XmlDocument();
                // With no resolver the document does not fetch external resources such as DTDs or
                // entities while loading.
                m_XmlDoc.XmlResolver = null;

                if (xmlData[0] == '<')
                    m_XmlDoc.LoadXml(xmlData);
                else
                    m_XmlDoc.Load(xmlData);
            
                // //Item matches at any depth, so when items are nested (for example inside an
                // attachment) the first one in document order becomes m_node.
                SetNode(m_XmlDoc.SelectSingleNode("//Item"));
                m_parserType = ItemTypesEnum.Item;
                m_parserTag = "Item";

                m_MailBox = esm;
                verES = ver;
            }
            catch (Exception ex)
            {
                throw new EswBadXMLException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Wraps an existing node; no document is loaded here and m_MailBox is left as it is.
        /// </summary>
        public XmlItemParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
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

        public string GetDBVersion()
        {
            return TryToGetNodeValue("DBVersion", m_node);
        }

        public string GetItemPath()
        {
            return TryToGetNodeValue("ItemPath", m_node);
        }

        /// <summary>
        /// MailboxGUID must equal "PublicFolder" exactly, case included.
        /// </summary>
        public bool IsPublicFolderDestination()
        {
            string srcMailboxGUID = TryToGetNodeValue("MailboxGUID", m_node);
            if (srcMailboxGUID == "PublicFolder")
                return true;
            return false;
        }

        /// <summary>
        /// Replaces the typed item with a plain ItemType for certain classes. Document, Activity
        /// and StickyNote classes always, and Schedule, Request and REPORT classes before
        /// Exchange2010, keep their class string and take the parsed message's extended properties
        /// and sender. On Exchange2007, IPM.Post does the same with the post's data. Matching is by
        /// substring, so "IPM.Schedule.Meeting.Request" also hits the Request test.
        /// </summary>
        private void GetItemTypeOfItem(ref ItemType item, string strItemClass)
        {
            if (string.IsNullOrEmpty(strItemClass)) return;
            
            if (strItemClass.Contains("IPM.Document")
                || strItemClass.Contains("IPM.Activity")
                || strItemClass.Contains("IPM.StickyNote")
                || ((strItemClass.Contains("IPM.Schedule") && verES < ExchangeVersionType.Exchange2010)
                        || (strItemClass.Contains("Request") && verES < ExchangeVersionType.Exchange2010)
                        || (strItemClass.Contains("REPORT") && verES < ExchangeVersionType.Exchange2010)))
            {
                // The typed reference is captured before item is replaced, because the new
                // ItemType discards every field the typed parser set.
                MessageType mes = item as MessageType;
                item = new ItemType();
                item.ItemClass = strItemClass;
                
                GetExtProperties(ref item, mes);
            }

            if (strItemClass.Contains("IPM.Post") && verES == ExchangeVersionType.Exchange2007)
            {
                PostItemType php = item as PostItemType;
                item = new ItemType();
                item.ItemClass = strItemClass;

                GetExtProperties(ref item, php);
            }

            // Meeting responses up to Exchange2010_SP1 get two SystemTime named properties in the
            // same property set: the current UTC time and one hour later.
            if(strItemClass.Contains("Meeting.Resp") && verES <= ExchangeVersionType.Exchange2010_SP1)
            {                
                List<ExtendedPropertyType> extlist = new List<ExtendedPropertyType>();
                // The timestamps are UTC, written with a literal "Z".
                extlist.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x820D, MapiPropertyTypeType.SystemTime,
                    DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")));
                extlist.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x820E, MapiPropertyTypeType.SystemTime,
                    DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ")));

                AddExtendedPropsToItem(ref item, extlist);
            }
        }
        /// <summary>
        /// Without an ItemType child the base parser builds the item. Otherwise the order matters:
        /// the typed parser builds the item, class rewrites may replace it, CommonProps fill the
        /// fields, ItemClass is overwritten when allowed, and ExtendedProps come last so their
        /// checks see m_itemType and the final class.
        /// </summary>
        public override ItemType GetItem()
        {
            ItemType item = null;

            // The factory's parser for ItemType Item holds the CommonProps node: it gives the plain item.
            if (m_node.SelectSingleNode("ItemType") == null) return base.GetItem();
            m_itemType = GetItemType(m_node.SelectSingleNode("ItemType"));

            // The factory gets this same node and version; a null parser means the type has no
            // mapping and is an error.
            XmlParser parser = XmlParserFactory.CreateXmlParser(m_itemType, m_node, verES);
            if (parser == null)
                throw new EswException("Can`t create xml parser for item");

            item = parser.GetItem();

            // Both helpers below do nothing or return false when the class is null or empty.
            string strItemClass = TryToGetNodeValue("ItemClassType", m_node);

            GetItemTypeOfItem(ref item, strItemClass);

            GetProperties(ref item);

            // Items nested directly under an Attachment element keep the typed parser's class
            // unless one of the class rules forces the change.
            bool bChild = (m_node.ParentNode != null && m_node.ParentNode.Name == "Attachment");
            if (IsNeedToChangeItemClass(strItemClass, bChild))
                item.ItemClass = strItemClass;

            GetExtProperties(ref item);

            return item;
        }

        /// <summary>
        /// Returns null rather than an empty array when CommonProps has no Attachment elements;
        /// each element is parsed with this parser's Exchange version.
        /// </summary>
        public AttachmentType[] GetAttachments()
        {
            XmlNodeList attaches = m_node.SelectNodes("CommonProps/Attachments/Attachment");
            
            if (attaches.Count == 0)
                return null;
            
            AttachmentType[] result = new AttachmentType[attaches.Count];

            for(int i = 0; i < attaches.Count; i++)
            {
                result[i] = GetAttachment(attaches[i]);
            } 

            return result;
        }

        /// <summary>
        /// Sets ItemType fields from CommonProps and collects the rest as extended properties,
        /// added in one call at the end. Returns NoNode and leaves item untouched when m_node or
        /// CommonProps is missing. Fields whose nodes are absent keep earlier values, except
        /// ReminderDueBySpecified, which is cleared.
        /// </summary>
        public override ParserError GetProperties(ref ItemType item)
        {
            List<ExtendedPropertyType> extListRequired = new List<ExtendedPropertyType>();

            if (m_node == null)
                return ParserError.NoNode;

            XmlNode commonnode = m_node.SelectSingleNode("CommonProps");

            if (commonnode == null)
                return ParserError.NoNode;

            string str = "";

            XmlNode bodynode = commonnode.SelectSingleNode("Body");
            if (bodynode != null)
            {
                XmlNode htmlnode = bodynode.SelectSingleNode("HtmlBody");
                XmlNode plainnode = bodynode.SelectSingleNode("PlainBody");
                BodyType body = new BodyType();

                // HTML wins over plain text; a Body element whose variants are both empty sets
                // item.Body to null, dropping any body the typed parser set.
                if (htmlnode != null && htmlnode.InnerText.Length > 0)
                {
                    body.Value = htmlnode.InnerText;
                    body.BodyType1 = BodyTypeType.HTML;
                }
                else if (plainnode != null && plainnode.InnerText.Length > 0)
                {
                    body.Value = plainnode.InnerText;
                    body.BodyType1 = BodyTypeType.Text;
                }
                else
                    body = null;

                item.Body = body;
            }

            XmlNodeList catnodes = commonnode.SelectNodes("Categories/Category");
            if (catnodes != null && catnodes.Count > 0)
            {
                string[] categories = new string[catnodes.Count];
                for (int i = 0; i < catnodes.Count; i++)
                    categories[i] = catnodes[i].InnerText;

                item.Categories = categories;
            }

            if (TryToGetNodeValue(ref str, "Culture", commonnode))
            {
                item.Culture = str;
            }

            if (TryToGetNodeValue(ref str, "Importance", commonnode))
            {
                item.Importance = GetEnumByName<ImportanceChoicesType>(str);
                item.ImportanceSpecified = true;
            }

            if (TryToGetNodeValue(ref str, "ReminderIsSet", commonnode))
            {
                // Only the text "1" means true, matching the 0 or 1 that GetCommonXml writes.
                item.ReminderIsSet = (str == "1");
                item.ReminderIsSetSpecified = true;
            }

            // The element name ReminderMinutesBeforStart matches the spelling GetCommonXml writes.
            if (TryToGetNodeValue(ref str, "ReminderMinutesBeforStart", commonnode))
            {
                item.ReminderMinutesBeforeStart = str;
            }

            XmlNode tmpnode = commonnode.SelectSingleNode("ReminderDueBy");
            if (tmpnode != null)
            {
                // Parsed with de-DE culture to match the writer, so the day comes before the
                // month: 03.04.2020 is 3 April.
                item.ReminderDueBy = DateTime.Parse(tmpnode.InnerText, new CultureInfo("de-DE", false));
                item.ReminderDueBySpecified = true;
            }
            else
                item.ReminderDueBySpecified = false;

            if (TryToGetNodeValue(ref str, "Sensitivity", commonnode))
            {
                item.Sensitivity = GetEnumByName<SensitivityChoicesType>(str);
                item.SensitivitySpecified = true;
            }

            if (TryToGetNodeValue(ref str, "Subject", commonnode))
                item.Subject = str;

            // A non-empty RtfBody holds base64 of uncompressed RTF. It is LZFU-compressed and
            // stored as binary property 0x1009, with boolean property 0x0E1F set to true alongside
            // it.
            if (TryToGetNodeValue(ref str, "Body/RtfBody", commonnode) && str.Length > 0)
            {
                extListRequired.Add(CreateExtendedProperty(0x0E1F, MapiPropertyTypeType.Boolean, "true"));

                //create LZFU RTFbody
                byte[] RTFbody_uncompressed = Convert.FromBase64String(str);
                byte[] RTFbody_compressed_s = injector.eswrapper.LZFU.LZFu.encode(RTFbody_uncompressed);

                extListRequired.Add(CreateExtendedProperty(0x1009, MapiPropertyTypeType.Binary, Convert.ToBase64String(RTFbody_compressed_s)));                
            }

            // Each date is re-emitted as "yyyy-MM-ddTHH:mm:ssZ" without time-zone conversion, e.g.
            // 03.04.2020 10:00:00 becomes 2020-04-03T10:00:00Z; a UTC time ending in Z stays UTC.
            if (TryToGetNodeValue(ref str, "DateTimeCreated", commonnode))
                extListRequired.Add(CreateExtendedProperty(0x3007, MapiPropertyTypeType.SystemTime,
                DateTime.Parse(str, new CultureInfo("de-DE", false), DateTimeStyles.AdjustToUniversal).ToString("yyyy-MM-ddTHH:mm:ssZ")));

            if (TryToGetNodeValue(ref str, "DateTimeSent", commonnode))
                extListRequired.Add(CreateExtendedProperty(0x0039,
                MapiPropertyTypeType.SystemTime, DateTime.Parse(str, new CultureInfo("de-DE", false), DateTimeStyles.AdjustToUniversal).ToString("yyyy-MM-ddTHH:mm:ssZ")));

            if (TryToGetNodeValue(ref str, "DateTimeReceived", commonnode))
                extListRequired.Add(CreateExtendedProperty(0x0E06,
                    MapiPropertyTypeType.SystemTime, DateTime.Parse(str, new CultureInfo("de-DE", false), DateTimeStyles.AdjustToUniversal).ToString("yyyy-MM-ddTHH:mm:ssZ")));

            if (TryToGetNodeValue(ref str, "DateTimeDelivery", commonnode))
                extListRequired.Add(CreateExtendedProperty(0x0010,
                    MapiPropertyTypeType.SystemTime, DateTime.Parse(str, new CultureInfo("de-DE", false), DateTimeStyles.AdjustToUniversal).ToString("yyyy-MM-ddTHH:mm:ssZ")));

            if (TryToGetNodeValue(ref str, "DateTimeReport", commonnode))
                extListRequired.Add(CreateExtendedProperty(0x0032, MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(str, new CultureInfo("de-DE", false), DateTimeStyles.AdjustToUniversal).ToString("yyyy-MM-ddTHH:mm:ssZ")));

            if (TryToGetNodeValue(ref str, "DateTimeProviderSubmit", commonnode))
                extListRequired.Add(CreateExtendedProperty(0x0048, MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(str, new CultureInfo("de-DE", false), DateTimeStyles.AdjustToUniversal).ToString("yyyy-MM-ddTHH:mm:ssZ")));

            if (TryToGetNodeValue(ref str, "DateTimeOriginalSubmit", commonnode))
                extListRequired.Add(CreateExtendedProperty(0x004E,
                    MapiPropertyTypeType.SystemTime, DateTime.Parse(str, new CultureInfo("de-DE", false), DateTimeStyles.AdjustToUniversal).ToString("yyyy-MM-ddTHH:mm:ssZ")));

            if (TryToGetNodeValue(ref str, "DateTimeOriginalDelivery", commonnode))
                extListRequired.Add(CreateExtendedProperty(0x0055,
                    MapiPropertyTypeType.SystemTime, DateTime.Parse(str, new CultureInfo("de-DE", false), DateTimeStyles.AdjustToUniversal).ToString("yyyy-MM-ddTHH:mm:ssZ")));

            // IconIdx text is passed on unchecked as an Integer property value.
            if (TryToGetNodeValue(ref str, "IconIdx", commonnode))
                extListRequired.Add(CreateExtendedProperty(0x1080, MapiPropertyTypeType.Integer, str.ToString()));           
            
            // All collected properties go onto the item together, after the CommonProps fields are
            // set.
            AddExtendedPropsToItem(ref item, extListRequired);

            return ParserError.OK;
        }

        /// <summary>
        /// Turns a hex string into base64 of its bytes, two digits per byte: "0A1F" gives bytes
        /// 0x0A, 0x1F and "Ch8=". An odd trailing digit is dropped by the integer division, and
        /// non-hex text throws FormatException.
        /// </summary>
        private static string GetObjectIdStringFromUid(string id)
        {
            byte[] objectId = new byte[id.Length / 2];

            for (int i = 0; i < id.Length / 2; i++)
            {
                byte val = byte.Parse(id.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                objectId[i] = val;
            }
            return System.Convert.ToBase64String(objectId);
        }


        /// <summary>
        /// Turns each ExtendedProp that has Value, Tag and Type into an extended property; entries
        /// missing one of these, or with an empty Value or Tag, are traced and skipped. With no
        /// entries at all it returns NoNode without touching item, so the meeting id below is added
        /// only when at least one entry exists.
        /// </summary>
        public ParserError GetExtProperties(ref ItemType item)
        {
            XmlNodeList extNodes = m_node.SelectNodes("ExtendedProps/ExtendedProp");
                        
            if (extNodes.Count == 0)
                return ParserError.NoNode;

            List<ExtendedPropertyType> extList = new List<ExtendedPropertyType>();

            foreach (XmlNode node in extNodes)
            {
                string tag = "";
                string strvalue = "";
                string strtype = "";

                if (TryToGetNodeValue(ref strvalue, "Value", node) &&
                    TryToGetNodeValue(ref tag, "Tag", node) &&
                    TryToGetNodeValue(ref strtype, "Type", node) &&
                    !string.IsNullOrEmpty(strvalue) && !string.IsNullOrEmpty(tag))
                {
                    // Tag is hex. A 32-bit tag keeps only its upper 16 bits as the property id, so
                    // 0x0037001F gives 0x0037; values up to 0xFFFF are used as the id directly.
                    UInt32 utag = Convert.ToUInt32(tag, 16);

                    int itag = (int)((utag > 0xFFFF) ? utag >> 16 : utag);

                    MapiPropertyTypeType type = GetEnumByName<MapiPropertyTypeType>(strtype);

                    if (IsNeedToSkipProperty(itag))
                        continue;

                    // Ids below 0x8000 become plain tagged properties. Ids from 0x8000 up are
                    // named properties and need a GUID element; without it the entry is traced and
                    // dropped.
                    if (itag < 0x8000)
                        extList.Add(CreateExtendedProperty(itag, type, strvalue));
                    else
                    {
                        string guid = "";
                        if (TryToGetNodeValue(ref guid, "GUID", node))
                            extList.Add(CreateExtendedProperty(guid, itag, type, strvalue));
                        else
                            Trace.WriteLine("[WARNING] Bad xml: no GUID for prop ");
                    }
                }
                else
                {
                    Trace.WriteLine("[WARNING] Bad xml: bad ExtProps ");
                }
            }

            // For Schedule.Meeting classes from Exchange2010_SP1 on, a binary named property (id
            // 0x0003 in the given set) is built from the fixed hex prefix plus the 32 uppercase
            // hex digits of a new GUID. Each parsed meeting therefore gets a fresh value.
            if (item.ItemClass.Contains("Schedule.Meeting") && verES >= ExchangeVersionType.Exchange2010_SP1)
            {
                string cleaned_GlobalObjID = "040000008200E00074C5B7101A82E008000000000000000000000000000000000000000010000000";
                Guid uid = Guid.NewGuid();
                cleaned_GlobalObjID += uid.ToString().ToUpper().Replace("-", "");

                string ObjectId = GetObjectIdStringFromUid(cleaned_GlobalObjID);

                extList.Add(CreateExtendedProperty("6ED8DA90-450B-101B-98DA-00AA003F1305", 0x0003, MapiPropertyTypeType.Binary, ObjectId));
            }

            AddExtendedPropsToItem(ref item, extList);

            return ParserError.OK;
        }

        /// <summary>
        /// Moves data from the typed message onto the plain ItemType that replaced it: its extended
        /// properties, the sender's name and address as string properties 0x0C1A and 0x0C1F when
        /// From is set, and finally its ItemClass, which overwrites the class the caller set.
        /// </summary>
        public ParserError GetExtProperties(ref ItemType item, MessageType email)
        {
            List<ExtendedPropertyType> extList = new List<ExtendedPropertyType>();           
            
            AddExtendedPropsToItem(ref item, email.ExtendedProperty);
            
            if (email.From != null)
            {
                extList.Add(CreateExtendedProperty(0x0C1A, MapiPropertyTypeType.String, email.From.Item.Name));
                extList.Add(CreateExtendedProperty(0x0C1F, MapiPropertyTypeType.String, email.From.Item.EmailAddress));
            }
            
            AddExtendedPropsToItem(ref item, extList);
            item.ItemClass = email.ItemClass;
            return ParserError.OK;
        }

        /// <summary>
        /// Same as the MessageType overload but also writes the sender name as 0x0042; ItemClass
        /// stays as the caller set it.
        /// </summary>
        public ParserError GetExtProperties(ref ItemType item, PostItemType post)
        {
            List<ExtendedPropertyType> extList = new List<ExtendedPropertyType>();

            AddExtendedPropsToItem(ref item, post.ExtendedProperty);

            if (post.From != null)
            {
                extList.Add(CreateExtendedProperty(0x0C1A, MapiPropertyTypeType.String, post.From.Item.Name));
                extList.Add(CreateExtendedProperty(0x0C1F, MapiPropertyTypeType.String, post.From.Item.EmailAddress));
                extList.Add(CreateExtendedProperty(0x0042, MapiPropertyTypeType.String, post.From.Item.Name));
            }
            
            AddExtendedPropsToItem(ref item, extList);

            return ParserError.OK;
        }

        /// <summary>
        /// Builds an Item element in m_XmlDoc with the ItemType text, then CommonProps, then the
        /// type-specific section when the factory knows the type. The factory always gets
        /// Exchange2007 here, whatever verES holds. The element is returned without being appended
        /// to the document.
        /// </summary>
        public override XmlNode GetXml(ItemType item)
        {
            XmlNode mainnode = m_XmlDoc.CreateElement("Item");

            XmlNode typenode = mainnode.AppendChild(m_XmlDoc.CreateElement("ItemType"));
            typenode.InnerText = GetTypeOfItem(item);

            XmlParser parser = XmlParserFactory.CreateXmlParser(GetItemType(typenode), mainnode, ExchangeVersionType.Exchange2007);

            mainnode.AppendChild(GetCommonXml(item));

            if (parser != null)
            {
                mainnode.AppendChild(parser.GetXml(item));
            }

            return mainnode;
        }

        /// <summary>
        /// Counterpart of GetProperties: writes only fields that are non-null or marked Specified,
        /// under the element names the reader looks up.
        /// </summary>
        private XmlNode GetCommonXml(ItemType item)
        {
            XmlNode tmpnode;
            XmlNode commonnode;
            ExtendedPropertyType extprop;

            commonnode = m_XmlDoc.CreateElement("CommonProps");

            // Attachments are serialized by their own parser, and its node goes under CommonProps.
            if (item.Attachments != null && item.Attachments.Length > 0)
            {    
                XmlAttachmentParser attp = new XmlAttachmentParser(null, ExchangeVersionType.Exchange2013);
                XmlNode attnode = attp.GetXml(item);
                commonnode.AppendChild(attnode);
            }

            if (item.Body != null)
            {
                XmlNode bodynode = commonnode.AppendChild(m_XmlDoc.CreateElement("Body"));
                XmlNode typebodynode = null;

                // Any body type other than Text is written as HtmlBody.
                if (item.Body.BodyType1 == BodyTypeType.Text)
                    typebodynode = bodynode.AppendChild(m_XmlDoc.CreateElement("PlainBody"));
                else
                    typebodynode = bodynode.AppendChild(m_XmlDoc.CreateElement("HtmlBody"));

                typebodynode.InnerText = item.Body.Value;

                //Rtf body
                extprop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x1009);
                if (extprop != null)
                {
                    XmlNode rtfbody = bodynode.AppendChild(m_XmlDoc.CreateElement("RtfBody"));

                    // The stored RTF is LZFU-compressed; it is decompressed and exported, without
                    // its trailing null bytes, as base64 inside CDATA.
                    byte[] compressedRTFBody = Convert.FromBase64String((string)extprop.Item);
                    byte[] rtfBodyToExport = injector.eswrapper.LZFU.LZFu.decode(compressedRTFBody);
                    // The exported length stops after the last non-zero byte: decoded bytes 7B 5C
                    // 00 00 give index 1, so only the first two bytes are encoded.
                    string rtfBody = Convert.ToBase64String(rtfBodyToExport, 0, Array.FindLastIndex(rtfBodyToExport, b => b != 0) + 1);

                    XmlCDataSection cdata = m_XmlDoc.CreateCDataSection(rtfBody);
                    rtfbody.AppendChild(cdata);
                }
            }

            if (item.Categories != null && item.Categories.Length > 0)
            {
                XmlNode cats = commonnode.AppendChild(m_XmlDoc.CreateElement("Categories"));

                foreach (string each in item.Categories)
                {
                    XmlNode cat = cats.AppendChild(m_XmlDoc.CreateElement("Category"));
                    cat.InnerText = each;
                }
            }

            if (item.Culture != null)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("Culture"));
                tmpnode.InnerText = item.Culture;
            }

            // Date values are written in German culture, as the reader parses them.
            if (item.DateTimeCreatedSpecified)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("DateTimeCreated"));
                tmpnode.InnerText = item.DateTimeCreated.ToString(new CultureInfo("de-DE", false));
            }

            if (item.DateTimeReceivedSpecified)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("DateTimeReceived"));
                tmpnode.InnerText = item.DateTimeReceived.ToString(new CultureInfo("de-DE", false));
            }

            if (item.DateTimeSentSpecified)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("DateTimeSent"));
                tmpnode.InnerText = item.DateTimeSent.ToString(new CultureInfo("de-DE", false));
            }

            if (item.ImportanceSpecified)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("Importance"));
                tmpnode.InnerText = item.Importance.ToString();
            }

            if (item.IsDraftSpecified)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("IsDraft"));
                tmpnode.InnerText = Convert.ToInt32(item.IsDraft).ToString();
            }

            if (item.ReminderIsSetSpecified)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("ReminderIsSet"));
                tmpnode.InnerText = Convert.ToInt32(item.ReminderIsSet).ToString();

                // ReminderMinutesBeforStart is written only together with ReminderIsSet, although
                // the reader reads each one on its own.
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("ReminderMinutesBeforStart"));
                tmpnode.InnerText = item.ReminderMinutesBeforeStart;
            }

            if (item.ReminderDueBySpecified)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("ReminderDueBy"));
                tmpnode.InnerText = item.ReminderDueBy.ToString(new CultureInfo("de-DE", false));
            }

            if (item.SensitivitySpecified)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("Sensitivity"));
                tmpnode.InnerText = item.Sensitivity.ToString();
            }

            if (item.Subject != null)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("Subject"));
                tmpnode.InnerText = item.Subject;
            }

            //Other props
            extprop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x0010);
            if (extprop != null)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("DateTimeDelivery"));
                tmpnode.InnerText = (string)extprop.Item;
            }
            extprop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x0032);     
            if (extprop != null)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("DateTimeReport"));
                tmpnode.InnerText = (string)extprop.Item;
            }
            extprop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x0048);
            if (extprop != null)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("DateTimeProviderSubmit"));
                tmpnode.InnerText = (string)extprop.Item;
            }
            extprop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x004E);
            if (extprop != null)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("DateTimeOriginalSubmit"));
                tmpnode.InnerText = (string)extprop.Item;
            }
            extprop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x0055);
            if (extprop != null)
            {
                tmpnode = commonnode.AppendChild(m_XmlDoc.CreateElement("DateTimeOriginalDelivery"));
                tmpnode.InnerText = (string)extprop.Item;
            }


            return commonnode;
        }

        /// <summary>
        /// Each attachment node gets its own parser carrying this parser's Exchange version.
        /// </summary>
        private AttachmentType GetAttachment(XmlNode node)
        {
            XmlAttachmentParser attatchParser = new XmlAttachmentParser(node,verES);
            return attatchParser.GetAttachment();
        }

        /// <summary>
        /// Tag 0x001A is kept only for Exchange2007. Tag 0x3FDE is dropped for Exchange2013 and, on
        /// any version, for Post items.
        /// </summary>
        private bool IsNeedToSkipProperty(int tag)
        {
            if (verES != ExchangeVersionType.Exchange2007 && tag == 0x001A)
                return true;

            if ((verES == ExchangeVersionType.Exchange2013 || m_itemType == ItemTypesEnum.Post) && tag == 0x3FDE)
                return true;
            
            return false;
        }

        /// <summary>
        /// Decides whether GetItem overwrites the typed parser's class with ItemClassType.
        /// Top-level items change unless the class contains Schedule or DistList. REPORT classes
        /// always change. Meeting responses change below Exchange2010_SP1 and Schedule.Meeting
        /// classes from it on. Meeting.Request also changes inside an attachment. Example: a
        /// top-level "IPM.Schedule.Meeting.Request" is kept on Exchange2010 and changed on
        /// Exchange2013.
        /// </summary>
        private bool IsNeedToChangeItemClass(string itemClass, bool isAttach)
        {
            if (string.IsNullOrEmpty(itemClass))
                return false;

            if (!itemClass.Contains("Schedule") 
                    && !itemClass.Contains("DistList") 
                    && !isAttach)
                return true;

            if(itemClass.Contains("REPORT"))
                return true;

            if (itemClass.Contains("Meeting.Resp") && verES < ExchangeVersionType.Exchange2010_SP1)
                return true;
            if (itemClass.Contains("Schedule.Meeting") && verES >= ExchangeVersionType.Exchange2010_SP1)
                return true;
            if (itemClass.Contains("Meeting.Request"))
            {
                if (isAttach)
                    return true;
            }
            return false;
        }
    }

    
}
