using System.Linq;
using System.Xml;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// This is the XMl-parser-factory class. It returns an instance of an specific parser class for a given parser-items-type.
    /// </summary>
    class XmlParserFactory
    {
        /// <summary>
        /// Returns an instance of an XmlParser-class to parse the data XMl-data from a xmlnote to a Exchange-webservice-item and contrary
        /// </summary>
        /// <param name="id">the type of the node which has to be parsed</param>
        /// <param name="parentNode">the node you want to parse</param>
        /// <param name="version">the exchange-version</param>
        /// <returns>a instance of an XmlParser-subclass</returns>
        public static XmlParser CreateXmlParser(ItemTypesEnum id, XmlNode parentNode, ExchangeVersionType version)
        {
            // Each type's parser gets its own child element of parentNode, and parentNode must not
            // be null. Note maps to the email parser, and Item reads "CommonProps". A missing
            // child gives a parser with a null node. An unlisted id returns null.
            XmlParser parser = null;
            switch (id)
            {
                case ItemTypesEnum.Appointment:
                    return (new XmlAppointmentParser(parentNode.SelectSingleNode("Appointment"), version));
                case ItemTypesEnum.Contact:
                    return (new XmlContactParser(parentNode.SelectSingleNode("Contact"), version));
                case ItemTypesEnum.Note:
                    return (new XmlEmailParser(parentNode.SelectSingleNode("Note"), version));
                case ItemTypesEnum.Item:
                    return (new XmlItemParser(parentNode.SelectSingleNode("CommonProps"), version));
                case ItemTypesEnum.Task:
                    return (new XmlTaskParser(parentNode.SelectSingleNode("Task"), version));
                case ItemTypesEnum.Activity:
                    return (new XmlJournalParser(parentNode.SelectSingleNode("Activity"), version));
                case ItemTypesEnum.StickyNote:
                    return (new XmlStickyNoteParser(parentNode.SelectSingleNode("StickyNote"), version));
                case ItemTypesEnum.Meeting:
                    return (new XmlMeetingParser(parentNode.SelectSingleNode("Meeting"), version));
                case ItemTypesEnum.Post:
                    return (new XmlPostParser(parentNode.SelectSingleNode("Post"), version));
                case ItemTypesEnum.DistList:
                    return (new XmlDistListParser(parentNode.SelectSingleNode("DistList"), version));
                case ItemTypesEnum.Report:
                    return (new XmlReportParser(parentNode.SelectSingleNode("Report"), version));
                default:
                    return parser;
            }
        }
    }
}
