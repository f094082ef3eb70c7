/*
 * Maps a sticky-note XML element onto an Exchange message item and writes the note fields back
 * out. The constructor sets the node, item kind, tag and item class that the XmlParser base uses.
 * GetProperties then sets the item class, sender and recipients, and stores five note values as
 * integer extended properties. GetXml reads those same property ids back into an Activity element.
 */
using System.Collections.Generic;
using System.Xml;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    class XmlStickyNoteParser : XmlParser
    {
        /// <summary>
        /// Both arguments are optional. With no node, GetProperties returns NoNode until a node is
        /// set.
        /// </summary>
        public XmlStickyNoteParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
        {
            this.SetNode(node);
            m_parserType = ItemTypesEnum.Note;
            m_parserTag = "StickyNote";
            m_classType = "IPM.StickyNote";
            verES = ver;
        }

        /// <summary>
        /// Fills the passed item in place from m_node and reports OK, or NoNode when no node was
        /// given.
        /// </summary>
        public override ParserError GetProperties(ref ItemType item)
        {
            if (m_node == null)
                return ParserError.NoNode;

            // The item must be a MessageType: the as cast gives null for any other type, and the
            // ItemClass assignment then throws.
            MessageType message = item as MessageType;
            string helpString = null;

            message.ItemClass = m_classType;

            XmlNode node = m_node.SelectSingleNode("From/EmailAddress");

            // From is set only when an EmailAddress element exists and GetEmailAddress returns an
            // address.
            if (node != null)
            {
                EmailAddressType mail = GetEmailAddress(node);

                if (mail != null)
                {
                    message.From = new SingleRecipientType();
                    message.From.Item = mail;
                }
            }

            XmlNodeList nodeList = m_node.SelectNodes("ToRecipients/EmailAddress");

            // The recipients array is sized to the matched elements, with one entry per element in
            // document order. With no matches, ToRecipients is left untouched.
            if (nodeList.Count != 0)
            {
                message.ToRecipients = new EmailAddressType[nodeList.Count];
                for (int i = 0; i < nodeList.Count; i++)
                {
                    message.ToRecipients[i] = GetEmailAddress(nodeList[i]);
                }
            }

            // helpString is reused for every field. A property is added only when
            // TryToGetNodeValue returns true, and its text is passed on unchanged as the value of
            // an Integer property.
            List<ExtendedPropertyType> extplist = new List<ExtendedPropertyType>();

            // color of note    ... 35584
            if (TryToGetNodeValue(ref helpString, "NoteColor", m_node))
                extplist.Add(CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 35584, MapiPropertyTypeType.Integer, helpString));

            // Height of note   ... 35586
            if (TryToGetNodeValue(ref helpString, "NoteHeight", m_node))
                extplist.Add(CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 35586, MapiPropertyTypeType.Integer, helpString));

            // Left of note     ... 35588
            if (TryToGetNodeValue(ref helpString, "NoteLeft", m_node))
                extplist.Add(CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 35588, MapiPropertyTypeType.Integer, helpString));

            // Top of note      ... 35589
            if (TryToGetNodeValue(ref helpString, "NoteTop", m_node))
                extplist.Add(CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 35589, MapiPropertyTypeType.Integer, helpString));

            // Width of note    ... 35587
            if (TryToGetNodeValue(ref helpString, "NoteWidth", m_node))
                extplist.Add(CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 35587, MapiPropertyTypeType.Integer, helpString));



            // All collected properties are attached in one call, after the message fields are set.
            AddExtendedPropsToItem(ref item, extplist);

            return ParserError.OK;
        }

        /// <summary>
        /// Writes the five note values in property-id order under an Activity element, each only
        /// when the item carries that property. Each Item must hold a string, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public override XmlNode GetXml(ItemType item)
        {
            XmlNode activityNode = m_XmlDoc.CreateElement("Activity");
            ExtendedPropertyType extP = null;

            // color of note ... 35584
            extP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 35584);
            if(extP != null)
            {
                XmlNode helpNode = activityNode.AppendChild(m_XmlDoc.CreateElement("NoteColor"));
                helpNode.InnerText = (string) extP.Item;
            }

            // Height of note ... 35586
            extP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 35586);
            if(extP != null)
            {
                XmlNode helpNode = activityNode.AppendChild(m_XmlDoc.CreateElement("NoteHeight"));
                helpNode.InnerText = (string) extP.Item;
            }

            // Width of note ... 35587
            extP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 35587);
            if (extP != null)
            {
                XmlNode helpNode = activityNode.AppendChild(m_XmlDoc.CreateElement("NoteWidth"));
                helpNode.InnerText = (string)extP.Item;
            }

            //Left of note ... 35588
            extP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 35588);
            if (extP != null)
            {
                XmlNode helpNode = activityNode.AppendChild(m_XmlDoc.CreateElement("NoteLeft"));
                helpNode.InnerText = (string)extP.Item;
            }

            // Top of note ... 35589
            extP = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 35589);
            if (extP != null)
            {
                XmlNode helpNode = activityNode.AppendChild(m_XmlDoc.CreateElement("NoteTop"));
                helpNode.InnerText = (string)extP.Item;
            }
            return activityNode;
        }
    }
}
