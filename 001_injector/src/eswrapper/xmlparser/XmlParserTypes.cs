using System.Xml;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Item types of the recovery XML (its ItemType and AttachmentType texts).
    /// </summary>
    public enum ItemTypesEnum
    {
        /// <summary>
        /// None is 0, so an unset field reads as None.
        /// </summary>
        None = 0,
        Note,
        Task,
        Appointment,
        Contact,
        File,
        Item,
        Activity,
        StickyNote,
        Meeting,
        Post,
        DistList,
        Report
    }

    public enum ParserError
    {
        OK = 0,
        NoNode
    }

    /// <summary>
    /// AttendeeType of an appointment's attendee; unknown text is Required.
    /// </summary>
    public enum AttendeeTypeEnum
    {
        /// <summary>
        /// Required is 0, so the default value and unknown text both give Required.
        /// </summary>
        Required = 0,
        Optional,
        Organizer,
        Resources
    }

    interface iXmlParser
    {
        ItemType GetItem();
        ParserError GetProperties(ref ItemType item);
        XmlNode GetXml(ItemType item);
        void SetNode(XmlNode node);
        void ClearXmlParser();
    }
}
