namespace injector.eswrapper.ExchangeWebServices {
using System;
using System.Xml.Serialization;

// Items, their ids, bodies, recipients, attachments and extended properties (namespace t:).

[XmlInclude(typeof(ItemIdType))]
[XmlInclude(typeof(RequestAttachmentIdType))]
[XmlInclude(typeof(AttachmentIdType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class BaseItemIdType {
}

[XmlType(Namespace = EwsNs.T)]
public class ItemIdType : BaseItemIdType {
    [XmlAttribute] public string Id;
    [XmlAttribute] public string ChangeKey;
}

[XmlInclude(typeof(AttachmentIdType))]
[XmlType(Namespace = EwsNs.T)]
public class RequestAttachmentIdType : BaseItemIdType {
    [XmlAttribute] public string Id;
}

[XmlType(Namespace = EwsNs.T)]
public class AttachmentIdType : RequestAttachmentIdType {
    [XmlAttribute] public string RootItemId;
    [XmlAttribute] public string RootItemChangeKey;
}

[XmlType(Namespace = EwsNs.T)]
public class BodyType {
    [XmlAttribute("BodyType")] public BodyTypeType BodyType1;
    [XmlText] public string Value;
}

[XmlType(Namespace = EwsNs.T)]
public class EmailAddressType {
    public string Name;
    public string EmailAddress;
    public string RoutingType;
    public MailboxTypeType MailboxType;
    [XmlIgnore] public bool MailboxTypeSpecified;
}

[XmlType(Namespace = EwsNs.T)]
public class SingleRecipientType {
    [XmlElement("Mailbox")] public EmailAddressType Item;
}

[XmlType(Namespace = EwsNs.T)]
public class AttendeeType {
    public EmailAddressType Mailbox;
}

[XmlType(Namespace = EwsNs.T)]
public class ResolutionType {
    public EmailAddressType Mailbox;
}

[XmlType(Namespace = EwsNs.T)]
public class ArrayOfResolutionType {
    [XmlElement("Resolution")] public ResolutionType[] Resolution;
}

/// <summary>
/// A MAPI property of an item: its path and a single Value or a list of Values.
/// </summary>
[XmlType(Namespace = EwsNs.T)]
public class ExtendedPropertyType {
    public PathToExtendedFieldType ExtendedFieldURI;
    [XmlElement("Value", typeof(string))]
    [XmlElement("Values", typeof(NonEmptyArrayOfPropertyValuesType))]
    public object Item;
}

[XmlType(Namespace = EwsNs.T)]
public class NonEmptyArrayOfPropertyValuesType {
    [XmlElement("Value")] public string[] Items;
}

[XmlInclude(typeof(FileAttachmentType))]
[XmlInclude(typeof(ItemAttachmentType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class AttachmentType {
    public AttachmentIdType AttachmentId;
    public string Name;
    public string ContentId;
    public bool IsInline;
    [XmlIgnore] public bool IsInlineSpecified;
}

[XmlType(Namespace = EwsNs.T)]
public class FileAttachmentType : AttachmentType {
    public bool IsContactPhoto;
    [XmlIgnore] public bool IsContactPhotoSpecified;
    [XmlElement(DataType = "base64Binary")] public byte[] Content;
}

[XmlType(Namespace = EwsNs.T)]
public class ItemAttachmentType : AttachmentType {
    [XmlElement("CalendarItem", typeof(CalendarItemType))]
    [XmlElement("Contact", typeof(ContactItemType))]
    [XmlElement("Item", typeof(ItemType))]
    [XmlElement("Message", typeof(MessageType))]
    [XmlElement("PostItem", typeof(PostItemType))]
    [XmlElement("Task", typeof(TaskType))]
    public ItemType Item;
}

[XmlInclude(typeof(MessageType))]
[XmlInclude(typeof(CalendarItemType))]
[XmlInclude(typeof(ContactItemType))]
[XmlInclude(typeof(DistributionListType))]
[XmlInclude(typeof(TaskType))]
[XmlInclude(typeof(PostItemType))]
[XmlType(Namespace = EwsNs.T)]
public class ItemType {
    public ItemIdType ItemId;
    public string ItemClass;
    public string Subject;
    public SensitivityChoicesType Sensitivity;
    [XmlIgnore] public bool SensitivitySpecified;
    public BodyType Body;
    [XmlArrayItem("FileAttachment", typeof(FileAttachmentType), IsNullable = false)]
    [XmlArrayItem("ItemAttachment", typeof(ItemAttachmentType), IsNullable = false)]
    public AttachmentType[] Attachments;
    public DateTime DateTimeReceived;
    [XmlIgnore] public bool DateTimeReceivedSpecified;
    public int Size;
    [XmlIgnore] public bool SizeSpecified;
    [XmlArrayItem("String", IsNullable = false)]
    public string[] Categories;
    public ImportanceChoicesType Importance;
    [XmlIgnore] public bool ImportanceSpecified;
    public string InReplyTo;
    public bool IsDraft;
    [XmlIgnore] public bool IsDraftSpecified;
    public DateTime DateTimeSent;
    [XmlIgnore] public bool DateTimeSentSpecified;
    public DateTime DateTimeCreated;
    [XmlIgnore] public bool DateTimeCreatedSpecified;
    public DateTime ReminderDueBy;
    [XmlIgnore] public bool ReminderDueBySpecified;
    public bool ReminderIsSet;
    [XmlIgnore] public bool ReminderIsSetSpecified;
    public DateTime ReminderNextTime;
    [XmlIgnore] public bool ReminderNextTimeSpecified;
    public string ReminderMinutesBeforeStart;
    public string DisplayCc;
    public string DisplayTo;
    public bool HasAttachments;
    [XmlIgnore] public bool HasAttachmentsSpecified;
    [XmlElement("ExtendedProperty")]
    public ExtendedPropertyType[] ExtendedProperty;
    public string Culture;
    public string LastModifiedName;
    public DateTime LastModifiedTime;
    [XmlIgnore] public bool LastModifiedTimeSpecified;
    public DateTime RetentionDate;
    [XmlIgnore] public bool RetentionDateSpecified;
    public string Preview;
    [XmlArrayItem("PredictedActionReason", IsNullable = false)]
    public PredictedActionReasonType[] PredictedActionReasons;
    public bool BlockStatus;
    [XmlIgnore] public bool BlockStatusSpecified;
    public bool HasBlockedImages;
    [XmlIgnore] public bool HasBlockedImagesSpecified;
}

[XmlType(Namespace = EwsNs.T)]
public class MessageType : ItemType {
    public SingleRecipientType Sender;
    [XmlArrayItem("Mailbox", IsNullable = false)]
    public EmailAddressType[] ToRecipients;
    [XmlArrayItem("Mailbox", IsNullable = false)]
    public EmailAddressType[] CcRecipients;
    [XmlArrayItem("Mailbox", IsNullable = false)]
    public EmailAddressType[] BccRecipients;
    public string ConversationTopic;
    public SingleRecipientType From;
    public bool IsRead;
    [XmlIgnore] public bool IsReadSpecified;
    [XmlArrayItem("Mailbox", IsNullable = false)]
    public EmailAddressType[] ReplyTo;
}

[XmlType(Namespace = EwsNs.T)]
public class PostItemType : ItemType {
    public SingleRecipientType From;
    public bool IsRead;
    [XmlIgnore] public bool IsReadSpecified;
    public SingleRecipientType Sender;
}

[XmlType(Namespace = EwsNs.T)]
public class CalendarItemType : ItemType {
    public DateTime Start;
    [XmlIgnore] public bool StartSpecified;
    public DateTime End;
    [XmlIgnore] public bool EndSpecified;
    public bool IsAllDayEvent;
    [XmlIgnore] public bool IsAllDayEventSpecified;
    public LegacyFreeBusyType LegacyFreeBusyStatus;
    [XmlIgnore] public bool LegacyFreeBusyStatusSpecified;
    public string Location;
    public bool IsRecurring;
    [XmlIgnore] public bool IsRecurringSpecified;
    public bool IsResponseRequested;
    [XmlIgnore] public bool IsResponseRequestedSpecified;
    [XmlElement("CalendarItemType")]
    public CalendarItemTypeType CalendarItemType1;
    [XmlIgnore] public bool CalendarItemType1Specified;
    public ResponseTypeType MyResponseType;
    [XmlIgnore] public bool MyResponseTypeSpecified;
    public SingleRecipientType Organizer;
    [XmlArrayItem("Attendee", IsNullable = false)]
    public AttendeeType[] RequiredAttendees;
    [XmlArrayItem("Attendee", IsNullable = false)]
    public AttendeeType[] OptionalAttendees;
    [XmlArrayItem("Attendee", IsNullable = false)]
    public AttendeeType[] Resources;
    public string Duration;
    public string TimeZone;
    public RecurrenceType Recurrence;
    public TimeZoneType MeetingTimeZone;
    public TimeZoneDefinitionType StartTimeZone;
    public TimeZoneDefinitionType EndTimeZone;
    public int ConferenceType;
    [XmlIgnore] public bool ConferenceTypeSpecified;
    public bool IsOnlineMeeting;
    [XmlIgnore] public bool IsOnlineMeetingSpecified;
    public string NetShowUrl;
}

[XmlType(Namespace = EwsNs.T)]
public class TaskType : ItemType {
    public int ActualWork;
    [XmlIgnore] public bool ActualWorkSpecified;
    public DateTime AssignedTime;
    [XmlIgnore] public bool AssignedTimeSpecified;
    public string BillingInformation;
    public int ChangeCount;
    [XmlIgnore] public bool ChangeCountSpecified;
    [XmlArrayItem("String", IsNullable = false)]
    public string[] Companies;
    public DateTime CompleteDate;
    [XmlIgnore] public bool CompleteDateSpecified;
    [XmlArrayItem("String", IsNullable = false)]
    public string[] Contacts;
    public DateTime DueDate;
    [XmlIgnore] public bool DueDateSpecified;
    public bool IsComplete;
    [XmlIgnore] public bool IsCompleteSpecified;
    public bool IsRecurring;
    [XmlIgnore] public bool IsRecurringSpecified;
    public bool IsTeamTask;
    [XmlIgnore] public bool IsTeamTaskSpecified;
    public string Mileage;
    public string Owner;
    public double PercentComplete;
    [XmlIgnore] public bool PercentCompleteSpecified;
    public TaskRecurrenceType Recurrence;
    public DateTime StartDate;
    [XmlIgnore] public bool StartDateSpecified;
    public TaskStatusType Status;
    [XmlIgnore] public bool StatusSpecified;
    public string StatusDescription;
    public int TotalWork;
    [XmlIgnore] public bool TotalWorkSpecified;
}

[XmlType(Namespace = EwsNs.T)]
public class DistributionListType : ItemType {
    public string DisplayName;
    [XmlArrayItem("Member", IsNullable = false)]
    public MemberType[] Members;
}

[XmlType(Namespace = EwsNs.T)]
public class MemberType {
    public EmailAddressType Mailbox;
    public MemberStatusType Status;
    [XmlIgnore] public bool StatusSpecified;
    [XmlAttribute] public string Key;
}

[XmlType(Namespace = EwsNs.T)]
public class ContactItemType : ItemType {
    public string FileAs;
    public FileAsMappingType FileAsMapping;
    [XmlIgnore] public bool FileAsMappingSpecified;
    public string DisplayName;
    public string GivenName;
    public string Initials;
    public string MiddleName;
    public string Nickname;
    public CompleteNameType CompleteName;
    public string CompanyName;
    [XmlArrayItem("Entry", IsNullable = false)]
    public EmailAddressDictionaryEntryType[] EmailAddresses;
    [XmlArrayItem("Entry", IsNullable = false)]
    public PhysicalAddressDictionaryEntryType[] PhysicalAddresses;
    [XmlArrayItem("Entry", IsNullable = false)]
    public PhoneNumberDictionaryEntryType[] PhoneNumbers;
    public string AssistantName;
    public DateTime Birthday;
    [XmlIgnore] public bool BirthdaySpecified;
    public string BusinessHomePage;
    [XmlArrayItem("String", IsNullable = false)]
    public string[] Children;
    [XmlArrayItem("String", IsNullable = false)]
    public string[] Companies;
    public ContactSourceType ContactSource;
    [XmlIgnore] public bool ContactSourceSpecified;
    public string Department;
    public string Generation;
    [XmlArrayItem("Entry", IsNullable = false)]
    public ImAddressDictionaryEntryType[] ImAddresses;
    public string JobTitle;
    public string Manager;
    public string Mileage;
    public string OfficeLocation;
    public PhysicalAddressIndexType PostalAddressIndex;
    [XmlIgnore] public bool PostalAddressIndexSpecified;
    public string Profession;
    public string SpouseName;
    public string Surname;
    public DateTime WeddingAnniversary;
    [XmlIgnore] public bool WeddingAnniversarySpecified;
    public bool HasPicture;
    [XmlIgnore] public bool HasPictureSpecified;
    public string PhoneticFullName;
    public string PhoneticFirstName;
    public string PhoneticLastName;
    public string Notes;
    public SingleRecipientType ManagerMailbox;
}

[XmlType(Namespace = EwsNs.T)]
public class CompleteNameType {
    public string Title;
    public string FirstName;
    public string MiddleName;
    public string LastName;
    public string Suffix;
    public string Initials;
    public string FullName;
    public string Nickname;
    public string YomiFirstName;
    public string YomiLastName;
}

[XmlType(Namespace = EwsNs.T)]
public class EmailAddressDictionaryEntryType {
    [XmlAttribute] public EmailAddressKeyType Key;
    [XmlAttribute] public string Name;
    [XmlAttribute] public string RoutingType;
    [XmlText] public string Value;
}

[XmlType(Namespace = EwsNs.T)]
public class PhysicalAddressDictionaryEntryType {
    public string Street;
    public string City;
    public string State;
    public string CountryOrRegion;
    public string PostalCode;
    [XmlAttribute] public PhysicalAddressKeyType Key;
}

[XmlType(Namespace = EwsNs.T)]
public class PhoneNumberDictionaryEntryType {
    [XmlAttribute] public PhoneNumberKeyType Key;
    [XmlText] public string Value;
}

[XmlType(Namespace = EwsNs.T)]
public class ImAddressDictionaryEntryType {
    [XmlAttribute] public ImAddressKeyType Key;
    [XmlText] public string Value;
}

/// <summary>
/// Items of a list (t:Items of FindItem, m:Items of GetItem and MoveItem), by element name.
/// </summary>
[XmlType(Namespace = EwsNs.T)]
public class ArrayOfRealItemsType {
    [XmlElement("CalendarItem", typeof(CalendarItemType))]
    [XmlElement("Contact", typeof(ContactItemType))]
    [XmlElement("DistributionList", typeof(DistributionListType))]
    [XmlElement("Item", typeof(ItemType))]
    [XmlElement("Message", typeof(MessageType))]
    [XmlElement("PostItem", typeof(PostItemType))]
    [XmlElement("Task", typeof(TaskType))]
    public ItemType[] Items;
}

[XmlType(Namespace = EwsNs.T)]
public class NonEmptyArrayOfAllItemsType {
    [XmlElement("CalendarItem", typeof(CalendarItemType))]
    [XmlElement("Contact", typeof(ContactItemType))]
    [XmlElement("DistributionList", typeof(DistributionListType))]
    [XmlElement("Item", typeof(ItemType))]
    [XmlElement("Message", typeof(MessageType))]
    [XmlElement("PostItem", typeof(PostItemType))]
    [XmlElement("Task", typeof(TaskType))]
    public ItemType[] Items;
}
}
