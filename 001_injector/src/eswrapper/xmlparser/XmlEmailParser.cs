using System;
using System.Xml;
using injector.eswrapper;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Parses and writes "Note" (IPM.Note) items: sender, from, read state and recipient lists.
    /// </summary>
    class XmlEmailParser : XmlParser
    {
        public XmlEmailParser(XmlNode node = null, ExchangeWebServices.ExchangeVersionType ver = ExchangeWebServices.ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Note;
            m_parserTag = "Note";
            m_classType = "IPM.Note";
            verES = ver;
        }

        /// <summary>
        /// Assumes the item is a MessageType; any other type makes email null and the next line
        /// throws.
        /// </summary>
        public override ParserError GetProperties(ref ItemType item)
        {
            if(m_node == null) return ParserError.NoNode;
            MessageType email = item as MessageType;
            email.ItemClass = m_classType;

            XmlNode xmlTmp = null;

            xmlTmp = m_node.SelectSingleNode("Sender/EmailAddress");
            if (xmlTmp != null)
            {
                EmailAddressType sender = GetEmailAddress(xmlTmp);
                if (sender != null)
                {
                    email.Sender = new SingleRecipientType();
                    email.Sender.Item = sender;
                }
            }

            xmlTmp = m_node.SelectSingleNode("From/EmailAddress");
            if (xmlTmp != null)
            {
                EmailAddressType from = GetEmailAddress(xmlTmp);
                if(from != null)
                {
                    email.From = new SingleRecipientType();
                    email.From.Item = from; 
                }  
            }

            // Only the text "1" counts as read; a missing or other value gives unread, and IsRead
            // is always marked specified.
            email.IsRead = GetNodeValueIfExist("IsRead", m_node) == "1" ? true : false;
            email.IsReadSpecified =  true;

            XmlNodeList tolist = m_node.SelectNodes("ToRecipients/EmailAddress");
            if(tolist.Count > 0)
            {
                email.ToRecipients = new EmailAddressType[tolist.Count];
                for(int i = 0; i < tolist.Count; i++)
                {
                    // A recipient with neither address nor name gives a null entry; the array
                    // length still matches the XML count.
                    email.ToRecipients[i] = GetEmailAddress(tolist[i]);
                }
            }

            XmlNodeList replyList = m_node.SelectNodes("ReplyTo/EmailAddress");
            if(replyList.Count > 0)
            {
                email.ReplyTo = new EmailAddressType[replyList.Count];
                for(int i = 0; i < replyList.Count; i++)
                {
                    email.ReplyTo[i] = GetEmailAddress(replyList[i]);
                }
            }

            XmlNodeList CCList = m_node.SelectNodes("CcRecipients/EmailAddress");
            if(CCList.Count > 0)
            {
                email.CcRecipients = new EmailAddressType[CCList.Count];
                for(int i = 0; i < CCList.Count; i++)
                {
                    email.CcRecipients[i] = GetEmailAddress(CCList[i]);
                }
            }

            XmlNodeList BCCList = m_node.SelectNodes("BccRecipients/EmailAddress");
            if (BCCList.Count > 0)
            {
                email.BccRecipients = new EmailAddressType[BCCList.Count];
                for (int i = 0; i < BCCList.Count; i++)
                {
                    email.BccRecipients[i] = GetEmailAddress(BCCList[i]);
                }
            }

            return ParserError.OK;
        }

        /// <summary>
        /// m_XmlDoc must already be set, since every element is created from it.
        /// </summary>
        public override XmlNode GetXml(ItemType item)
        {
            MessageType email = item as MessageType;

            // Children are written in alphabetical order of element names, not the order
            // GetProperties reads them; reading uses paths, so order does not matter there.
            XmlNode email_node = m_XmlDoc.CreateElement("Note");

            if(email.Sender != null)
            {
                XmlNode SenderNode = email_node.AppendChild(m_XmlDoc.CreateElement("Sender"));
                SenderNode.AppendChild(GetEmailAdressXml(email.Sender.Item as EmailAddressType));
            }

            if(email.BccRecipients != null && email.BccRecipients.Length > 0)
            {
                XmlNode BCCNodes = email_node.AppendChild(m_XmlDoc.CreateElement("BccRecipients"));
                foreach(var emailAddr in email.BccRecipients)
                {
                    BCCNodes.AppendChild(GetEmailAdressXml(emailAddr as EmailAddressType));
                }
            }

            if(email.CcRecipients != null && email.CcRecipients.Length > 0)
            {
                XmlNode CCNodes = email_node.AppendChild(m_XmlDoc.CreateElement("CcRecipients"));
                foreach(var emailAddr in email.CcRecipients)
                {
                    CCNodes.AppendChild(GetEmailAdressXml(emailAddr as EmailAddressType));
                }
            }

            if(email.From != null)
            {
                XmlNode FromNode = email_node.AppendChild(m_XmlDoc.CreateElement("From"));
                FromNode.AppendChild(GetEmailAdressXml(email.From.Item as EmailAddressType));
            }

            if(email.IsReadSpecified)
            {
                XmlNode IsReadNode = email_node.AppendChild(m_XmlDoc.CreateElement("IsRead"));
                // Written as 1 or 0 to match the "1" check in GetProperties.
                IsReadNode.InnerText = Convert.ToInt32(email.IsRead).ToString();
            }

            if(email.ToRecipients != null && email.ToRecipients.Length > 0)
            {
                XmlNode ToNodes = email_node.AppendChild(m_XmlDoc.CreateElement("ToRecipients"));
                foreach(var emailAddr in email.ToRecipients)
                {
                    ToNodes.AppendChild(GetEmailAdressXml(emailAddr as EmailAddressType));
                }
            }
            if(email.ReplyTo != null && email.ReplyTo.Length > 0)
            {
                XmlNode replyNodes = email_node.AppendChild(m_XmlDoc.CreateElement("ReplyTo"));
                foreach (var emailAddr in email.ReplyTo)
                {
                    replyNodes.AppendChild(GetEmailAdressXml(emailAddr as EmailAddressType));
                }
            }

            return email_node;
        }
    }
}
