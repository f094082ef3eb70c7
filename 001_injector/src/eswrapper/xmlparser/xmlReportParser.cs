/*
 * Fills a report item from its XML node. It sets the REPORT item class, copies the From address
 * and the To list onto the message, and attaches an empty list of extended properties. GetXml
 * returns a bare Activity element.
 */
using System.Collections.Generic;
using ExchangeWebServices = injector.eswrapper.ExchangeWebServices;
using System.Xml;

namespace injector.eswrapper.xmlparser
{
    internal class XmlReportParser : XmlParser
    {
        public XmlReportParser(XmlNode node = null, ExchangeWebServices.ExchangeVersionType ver = ExchangeWebServices.ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Report;
            m_parserTag = "Report";
            m_classType = "REPORT";
            verES = ver;
        }

        #region ABSTRACT METHODS

        public override ParserError GetProperties(ref ExchangeWebServices.ItemType item)
        {
            // Without a node the item is not touched and NoNode is returned.
            if (m_node == null) return ParserError.NoNode;

            // item must be a MessageType, as FactoryItemType gives for Report, or the assignment
            // below throws.
            ExchangeWebServices.MessageType oItem = item as ExchangeWebServices.MessageType;

            oItem.ItemClass = m_classType;

            XmlNode nodeFrom = m_node.SelectSingleNode("From/EmailAddress");
            if (nodeFrom != null)
            {
                ExchangeWebServices.EmailAddressType mailbox = GetEmailAddress(nodeFrom);
                // Unlike the meeting parser, From is set only when GetEmailAddress returns an
                // address.
                if (mailbox != null)
                {
                    oItem.From = new ExchangeWebServices.SingleRecipientType();
                    oItem.From.Item = mailbox;
                }
            }

            XmlNodeList nodeToRecipients = m_node.SelectNodes("ToRecipients/EmailAddress");
            if (nodeToRecipients.Count != 0)
            {
                // ToRecipients is sized to the node count and filled in document order; entries
                // are not null-checked here.
                oItem.ToRecipients = new ExchangeWebServices.EmailAddressType[nodeToRecipients.Count];
                for (int i = 0; i < nodeToRecipients.Count; i++)
                {
                    oItem.ToRecipients[i] = GetEmailAddress(nodeToRecipients[i]);
                }
            }


            // No report element is mapped to an extended property, so this list is still empty
            // when it is passed on.
            List<ExchangeWebServices.ExtendedPropertyType> pTags = new List<ExchangeWebServices.ExtendedPropertyType>();

            AddExtendedPropsToItem(ref item, pTags);

            return ParserError.OK;
        }

        #region NON IMPEMENTED

        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            // Builds an empty Activity element from m_XmlDoc. The item argument is not read, and
            // the element is not attached to the document.
            XmlNode nodeActivity = m_XmlDoc.CreateElement("Activity");
            
            return nodeActivity;
        }

        #endregion // NON IMPEMENTED ABSTRACT methods end

        #endregion // ABSTRACT METHODS end
    }
}
