/*
 * Reads a post from the XML node held by the base parser into a PostItemType. Sender and From
 * addresses become single-recipient entries, and the read flag is set. Conversion works only from
 * XML to item, because GetXml throws.
 */
using System;
using System.Xml;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser {
    class XmlPostParser : XmlParser {
        public XmlPostParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013) {
            SetNode(node);
            m_parserType = ItemTypesEnum.Post;
            m_parserTag = "Post";
            m_classType = "IPM.Post";
            this.verES = ver;
        }

        /// <summary>
        /// Returns NoNode until a node is set. Sender and From are created only when their
        /// EmailAddress child exists and GetEmailAddress returns a non-null address.
        /// </summary>
        public override ParserError GetProperties(ref ItemType item) {
            if(m_node == null) return ParserError.NoNode;

            PostItemType tItem = item as PostItemType;

            tItem.ItemClass = m_classType;

            XmlNode tNode = null;

            // Set Sender ==> Sender/EmailAddress
            tNode = m_node.SelectSingleNode("Sender/EmailAddress");
            if(tNode != null) {
                EmailAddressType tAddress = GetEmailAddress(tNode);
                if(tAddress != null) {
                    tItem.Sender = new SingleRecipientType();
                    tItem.Sender.Item = tAddress;
                }
            }

            // Set From ==> From/EmailAddress
            tNode = m_node.SelectSingleNode("From/EmailAddress");
            if(tNode != null) {
                EmailAddressType tAddress = GetEmailAddress(tNode);
                if(tAddress != null) {
                    tItem.From = new SingleRecipientType();
                    tItem.From.Item = tAddress;
                }
            }

            // Only the exact text "1" marks the post read; a missing element, "0" or "true" all
            // give false. IsReadSpecified is set in every case, so the value is sent even when
            // false.
            tItem.IsRead = ( this.GetNodeValueIfExist("IsRead", m_node, null) == "1" ? true : false );
            tItem.IsReadSpecified = true;

            return ParserError.OK;
        }

        public override XmlNode GetXml(ItemType item) {
            // Every call fails with a plain Exception, so posts cannot be written to XML through
            // this parser.
            throw new Exception("No method found. XmlPostParser::GetXml()");
        }
    }
}
