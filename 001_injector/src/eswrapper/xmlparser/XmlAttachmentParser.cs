using System;
using System.IO;
using System.Xml;
using injector.eswrapper;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Reads and writes item attachments as XML: a file attachment carries base64 data or a file
    /// path, an item attachment nests a full item.
    /// </summary>
    class XmlAttachmentParser : BaseXmlParser
    {
        public XmlAttachmentParser(XmlNode node = null, ExchangeWebServices.ExchangeVersionType ver = ExchangeWebServices.ExchangeVersionType.Exchange2013)
        {
            SetNode(node);
            m_parserTag = "Attachment";
            m_parserType = ItemTypesEnum.None;
            verES = ver;
        }

        /// <summary>
        /// m_node must be set. Only "File" and "Item" types produce an attachment; any other type
        /// returns null with no name or flags.
        /// </summary>
        public AttachmentType GetAttachment()
        {
            ItemTypesEnum AttachmentType = GetItemType(m_node.SelectSingleNode("AttachmentType"));

            AttachmentType attach_base = null;
            switch(AttachmentType)
            {
                case ItemTypesEnum.File:
                attach_base = GetFileAttachment(m_node.SelectSingleNode("File"), verES);
                    break;
                case ItemTypesEnum.Item:
                attach_base = GetItemAttachment(m_node.SelectSingleNode("Item"));
                    break;
                default:
                    break;
            }

            if(attach_base != null)
            {    
                attach_base.Name = GetNodeValueIfExist("Name", m_node);
                attach_base.ContentId = GetNodeValueIfExist("ContentId", m_node);

                string strTemp = "";
                // IsInline is applied only for versions after Exchange2010_SP2; earlier versions
                // ignore it. Any value but "0" means inline.
                if (TryToGetNodeValue(ref strTemp, "IsInline", m_node) && verES > ExchangeWebServices.ExchangeVersionType.Exchange2010_SP2)
                {
                    attach_base.IsInline = (strTemp == "0") ? false : true;
                    attach_base.IsInlineSpecified = true;
                }
            }
 
            return attach_base;
        }

        /// <summary>
        /// Returns null for an item with no attachments; otherwise one Attachment element per
        /// entry, in order.
        /// </summary>
        public override XmlNode GetXml(ItemType item)
        {
            if (item.Attachments == null) return null;
            XmlNode attachmentsXml = m_XmlDoc.CreateElement("Attachments");

            for (int i = 0; i < item.Attachments.Length; i++)
            {
                XmlNode attachment_node = attachmentsXml.AppendChild(m_XmlDoc.CreateElement("Attachment"));

                XmlNode nameXml = attachment_node.AppendChild(m_XmlDoc.CreateElement("Name"));
                nameXml.InnerText = item.Attachments[i].Name;

                XmlNode inlineXml = attachment_node.AppendChild(m_XmlDoc.CreateElement("IsInline"));
                inlineXml.InnerText = Convert.ToInt32(item.Attachments[i].IsInline).ToString();

                XmlNode contentIdXml = attachment_node.AppendChild(m_XmlDoc.CreateElement("ContentId"));
                contentIdXml.InnerText = item.Attachments[i].ContentId;

                XmlNode attchType = attachment_node.AppendChild(m_XmlDoc.CreateElement("AttachmentType"));

                // Fetches each attachment from the shared mailbox manager, because the item's own
                // list may not hold the content.
                ExchangeWebServices.AttachmentType attach = m_MailBox.GetAttachment(item.Attachments[i].AttachmentId);
                if (attach is ExchangeWebServices.FileAttachmentType)
                {
                    attchType.InnerText = ItemTypesEnum.File.ToString();
                    XmlNode fileNode = attachment_node.AppendChild(m_XmlDoc.CreateElement("File"));
                    XmlNode dataNode = fileNode.AppendChild(m_XmlDoc.CreateElement("Data"));
                    var cdata = m_XmlDoc.CreateCDataSection(Convert.ToBase64String((attach as ExchangeWebServices.FileAttachmentType).Content));
                    dataNode.AppendChild(cdata);
                }
                else
                {
                    attchType.InnerText = ItemTypesEnum.Item.ToString();
                    XmlItemParser parser = new XmlItemParser(null, ExchangeWebServices.ExchangeVersionType.Exchange2013);
                    attachment_node.AppendChild(parser.GetXml((attach as ExchangeWebServices.ItemAttachmentType).Item));
                }
            }

            return attachmentsXml;
        }

        /// <summary>
        /// A FilePath node takes priority over inline Data; the file is read from the local disk
        /// and a missing file throws.
        /// </summary>
        private ExchangeWebServices.FileAttachmentType GetFileAttachment(XmlNode node, ExchangeWebServices.ExchangeVersionType verES)
        {
            if (node == null) return null;
            ExchangeWebServices.FileAttachmentType file = new ExchangeWebServices.FileAttachmentType();

            string path = "";
            if (TryToGetNodeValue(ref path, "FilePath", node))
            {
                file.Content = System.IO.File.ReadAllBytes(path);
            }
            else
            {
                string data = GetNodeValueIfExist("Data", node);
                if (data != null)
                {
                    file.Content = Convert.FromBase64String(data);
                }
            }

            // With no content, a single zero byte is used so the attachment is never empty.
            if (file.Content == null) 
            {
                file.Content = new byte[1];
                file.Content[0] = 0;
            }

            string strValue = "";
            // The flag must be numeric: "1" gives true and "0" false, while "true" throws a format
            // error. It is applied only after Exchange2010_SP2.
            if(TryToGetNodeValue(ref strValue, "IsContactPhoto", node) && verES > ExchangeWebServices.ExchangeVersionType.Exchange2010_SP2)
            {
                bool contactPhotoFlag = Convert.ToBoolean(Convert.ToInt32(strValue));
                file.IsContactPhoto = contactPhotoFlag;
                file.IsContactPhotoSpecified = true; 
            }
            
            return file;
        }

        /// <summary>
        /// The nested item is parsed with this parser's version; its failures pass through GetItem.
        /// </summary>
        private ExchangeWebServices.ItemAttachmentType GetItemAttachment(XmlNode node)
        {
            if (node == null) return null;
            ExchangeWebServices.ItemAttachmentType attachment = new ExchangeWebServices.ItemAttachmentType();

            XmlItemParser parser = new XmlItemParser(node, this.verES);
            attachment.Item = parser.GetItem();

            return attachment;
        }
    }
}
