/*
 * Serializes one ItemType into a standalone XML string. A fresh document gets a UTF-8 declaration,
 * then the Item element that XmlItemParser builds, and its OuterXml is returned. Any failure is
 * traced and rethrown as EswException, with the caught exception kept as the inner exception.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    class XmlCreator : BaseXmlParser
    {
        public string CreateXml(ItemType item, ESMailboxManager mailbox)
        {
            try
            {
                m_MailBox = mailbox;

                this.m_XmlDoc = new XmlDocument();

                XmlItemParser parser = new XmlItemParser();

                XmlNode xmlDeclaration = m_XmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);

                m_XmlDoc.AppendChild(xmlDeclaration);
                m_XmlDoc.AppendChild(parser.GetXml(item));

                return m_XmlDoc.OuterXml;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                throw new EswException(ex.Message, ex);
            }
        }

        public override XmlNode GetXml(ItemType item)
        {
            return null;
        }
    }
}
