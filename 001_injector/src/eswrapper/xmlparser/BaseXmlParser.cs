using System;
using System.Xml;
using System.Diagnostics;
using injector.eswrapper.ExchangeWebServices;


namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Shared XML helpers for item parsers. m_MailBox and the document behind m_XmlDoc are static, so
    /// all parsers share one mailbox manager and write their nodes into one document.
    /// </summary>
    abstract class BaseXmlParser
    {     
        protected ItemTypesEnum m_parserType {get; set;}
        protected XmlNode m_node {get; set;}
        protected string m_parserTag {get; set;}
        protected string m_classType {get; set;}
        static XmlDocument s_XmlDoc;
        protected XmlDocument m_XmlDoc { get { return s_XmlDoc; } set { s_XmlDoc = value; } }
        protected static ESMailboxManager m_MailBox;
        protected ExchangeWebServices.ExchangeVersionType verES;
        
        public abstract XmlNode GetXml(ExchangeWebServices.ItemType item);

        /// <summary>
        /// Resets the document to an empty Root element; does nothing until m_XmlDoc has been
        /// assigned.
        /// </summary>
        public void ClearXmlParser()
        {
            if(m_XmlDoc != null)
            {
                m_XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "\n<Root/>");
            }
        }

        public void SetNode(XmlNode node)
        {
            m_node = node;
        }

        /// <summary>
        /// Leaves oValue untouched when the path is missing, so callers can preset a default.
        /// </summary>
        protected bool TryToGetNodeValue(ref string oValue, string xmlPath, XmlNode node)
        {
            XmlNode xmlNode = node.SelectSingleNode(xmlPath);
            if (xmlNode == null)
            {
                return false;
            }
            else
            {
                oValue = xmlNode.InnerText;
                return true;
            }
        }

        protected string TryToGetNodeValue(string xmlPath, XmlNode node)
        {
            XmlNode xmlNode = node.SelectSingleNode(xmlPath);
            if (xmlNode == null)
            {
                return null;
            }
            else
            {
                return xmlNode.InnerText;
            }
        }

        /// <summary>
        /// A null path yields the default without querying the node; an existing but empty element
        /// yields an empty string, not the default.
        /// </summary>
        protected string GetNodeValueIfExist(string xmlPath, XmlNode node, string strDef = null)
        {
            if (xmlPath == null) return strDef;
            XmlNode xmlNode = node.SelectSingleNode(xmlPath);
            if (xmlNode == null)
            {
                return strDef;
            }
            else
            {
                return xmlNode.InnerText;
            }
        }

        /// <summary>
        /// Matches the exact, case-sensitive text; anything else, including "Email", gives None.
        /// </summary>
        protected ItemTypesEnum GetItemType(XmlNode node)
        {
            ItemTypesEnum resultType = ItemTypesEnum.None;

            if (node == null) return resultType;

            string tmpValue = node.InnerText;
            switch (tmpValue)
            {
                case "Note":
                    resultType = ItemTypesEnum.Note;
                    break;
                case "Task":
                    resultType = ItemTypesEnum.Task;
                    break;
                case "Appointment":
                    resultType = ItemTypesEnum.Appointment;
                    break;
                case "Contact":
                    resultType = ItemTypesEnum.Contact;
                    break;
                case "File":
                    resultType = ItemTypesEnum.File;
                    break;
                case "Item":
                    resultType = ItemTypesEnum.Item;
                    break;
                case "Activity":
                    resultType = ItemTypesEnum.Activity;
                    break;
                case "StickyNote":
                    resultType = ItemTypesEnum.StickyNote;
                    break;
                case "Meeting":
                    resultType = ItemTypesEnum.Meeting;
                    break;
                case "Post":
                    resultType = ItemTypesEnum.Post;
                    break;
                case "DistList":
                    resultType = ItemTypesEnum.DistList;
                    break;
                case "Report":
                    resultType = ItemTypesEnum.Report;
                    break;
                default:
                    break;
            }

            return resultType;
        }

        /// <summary>
        /// Assumes the class starts with the four characters "IPM.", e.g. "IPM.Note" gives "Note".
        /// A class shorter than four characters throws.
        /// </summary>
        protected string GetTypeOfItem(ItemType item)
        {
            string tmpStr = item.ItemClass;
            if (string.IsNullOrEmpty(tmpStr)) return null;
            return tmpStr.Substring(4);         // Cut pattern "IPM."
        }

        /// <summary>
        /// Exact, case-sensitive name match; no match returns the enum value 0, e.g.
        /// GetEnumByName&lt;ItemTypesEnum&gt;("note") gives the zero member.
        /// </summary>
        protected T GetEnumByName<T>(string strValue)
        {
            foreach (string str in Enum.GetNames(typeof(T)))
            {
                if (strValue == str)
                {
                    return (T)Enum.Parse(typeof(T), str);
                }
            }

            return (T)Enum.ToObject(typeof(T), 0);
        }
    }
}
