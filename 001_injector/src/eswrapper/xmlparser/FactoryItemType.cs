/*
 * Maps an ItemTypesEnum value to a new, empty item object of the matching class for a parser to
 * fill. Note, Meeting and Report all share MessageType.
 */
using ExchangeWebServices = injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    internal static class FactoryItemType
    {
        public static ExchangeWebServices.ItemType CreateItemType(ItemTypesEnum type)
        {
            ExchangeWebServices.ItemType iType = null;
            switch (type)
            {
                case ItemTypesEnum.Appointment:
                    return new ExchangeWebServices.CalendarItemType();
                case ItemTypesEnum.Contact:
                    return new ExchangeWebServices.ContactItemType();
                case ItemTypesEnum.Note:
                    return new ExchangeWebServices.MessageType();
                case ItemTypesEnum.Item:
                    return new ExchangeWebServices.ItemType();
                case ItemTypesEnum.Task:
                    return new ExchangeWebServices.TaskType();
                // Meeting must give a MessageType because XmlMeetingParser.GetProperties casts the
                // item to MessageType and writes to it without a null check. XmlReportParser
                // relies on the same for Report.
                case ItemTypesEnum.Meeting:
                    return new ExchangeWebServices.MessageType();
                case ItemTypesEnum.Post:
                    return new ExchangeWebServices.PostItemType();
                case ItemTypesEnum.DistList:
                    return new ExchangeWebServices.DistributionListType();
                case ItemTypesEnum.Report:
                    return new ExchangeWebServices.MessageType();
                // Any value not listed falls through and returns null.
                default:
                    break;
            }
            return iType;
        }
    }
}
