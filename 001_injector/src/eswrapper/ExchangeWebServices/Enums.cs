namespace injector.eswrapper.ExchangeWebServices {
using System.Xml.Serialization;

// Enumerations of the EWS types schema (namespace t:), member names as the schema writes them.
[XmlType(Namespace = EwsNs.T)]
public enum AffectedTaskOccurrencesType { AllOccurrences, SpecifiedOccurrenceOnly }

[XmlType(Namespace = EwsNs.T)]
public enum BodyTypeType { HTML, Text }

[XmlType(Namespace = EwsNs.T)]
public enum CalendarItemCreateOrDeleteOperationType { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }

[XmlType(Namespace = EwsNs.T)]
public enum CalendarItemTypeType { Single, Occurrence, Exception, RecurringMaster }

[XmlType(Namespace = EwsNs.T)]
public enum ContactSourceType { ActiveDirectory, Store }

[XmlType(Namespace = EwsNs.T)]
public enum ContainmentComparisonType { Exact, IgnoreCase, IgnoreNonSpacingCharacters, Loose, IgnoreCaseAndNonSpacingCharacters, LooseAndIgnoreCase, LooseAndIgnoreNonSpace, LooseAndIgnoreCaseAndIgnoreNonSpace }

[XmlType(Namespace = EwsNs.T)]
public enum ContainmentModeType { FullString, Prefixed, Substring, PrefixOnWords, ExactPhrase }

[XmlType(Namespace = EwsNs.T)]
public enum DayOfWeekIndexType { First, Second, Third, Fourth, Last }

[XmlType(Namespace = EwsNs.T)]
public enum DayOfWeekType { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Day, Weekday, WeekendDay }

[XmlType(Namespace = EwsNs.T)]
public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }

[XmlType(Namespace = EwsNs.T)]
public enum DisposalType { HardDelete, SoftDelete, MoveToDeletedItems }

[XmlType(Namespace = EwsNs.T)]
public enum EmailAddressKeyType { EmailAddress1, EmailAddress2, EmailAddress3 }

[XmlType(Namespace = EwsNs.T)]
public enum FileAsMappingType { None, LastCommaFirst, FirstSpaceLast, Company, LastCommaFirstCompany, CompanyLastFirst, LastFirst, LastFirstCompany, CompanyLastCommaFirst, LastFirstSuffix, LastSpaceFirstCompany, CompanyLastSpaceFirst, LastSpaceFirst, DisplayName, FirstName, LastFirstMiddleSuffix, LastName, Empty }

[XmlType(Namespace = EwsNs.T)]
public enum FolderQueryTraversalType { Shallow, Deep, SoftDeleted }

[XmlType(Namespace = EwsNs.T)]
public enum ImAddressKeyType { ImAddress1, ImAddress2, ImAddress3 }

[XmlType(Namespace = EwsNs.T)]
public enum ImportanceChoicesType { Low, Normal, High }

[XmlType(Namespace = EwsNs.T)]
public enum IndexBasePointType { Beginning, End }

[XmlType(Namespace = EwsNs.T)]
public enum ItemQueryTraversalType { Shallow, SoftDeleted, Associated }

[XmlType(Namespace = EwsNs.T)]
public enum LegacyFreeBusyType { Free, Tentative, Busy, OOF, WorkingElsewhere, NoData }

[XmlType(Namespace = EwsNs.T)]
public enum MailboxTypeType { Unknown, OneOff, Mailbox, PublicDL, PrivateDL, Contact, PublicFolder, GroupMailbox, ImplicitContact, User }

[XmlType(Namespace = EwsNs.T)]
public enum MapiPropertyTypeType { ApplicationTime, ApplicationTimeArray, Binary, BinaryArray, Boolean, CLSID, CLSIDArray, Currency, CurrencyArray, Double, DoubleArray, Error, Float, FloatArray, Integer, IntegerArray, Long, LongArray, Null, Object, ObjectArray, Short, ShortArray, SystemTime, SystemTimeArray, String, StringArray }

[XmlType(Namespace = EwsNs.T)]
public enum MemberStatusType { Unrecognized, Normal, Demoted }

[XmlType(Namespace = EwsNs.T)]
public enum MessageDispositionType { SaveOnly, SendOnly, SendAndSaveCopy }

[XmlType(Namespace = EwsNs.T)]
public enum MonthNamesType { January, February, March, April, May, June, July, August, September, October, November, December }

[XmlType(Namespace = EwsNs.T)]
public enum PhoneNumberKeyType { AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax, HomePhone, HomePhone2, Isdn, MobilePhone, OtherFax, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone }

[XmlType(Namespace = EwsNs.T)]
public enum PhysicalAddressIndexType { None, Home, Business, Other }

[XmlType(Namespace = EwsNs.T)]
public enum PhysicalAddressKeyType { Home, Business, Other }

[XmlType(Namespace = EwsNs.T)]
public enum PredictedActionReasonType { None, ConversationStarterIsYou, OnlyRecipient, ConversationContributions, MarkedImportanceBySender, SenderIsManager, SenderIsInManagementChain, SenderIsDirectReport, ActionBasedOnSender, NameOnToLine, NameOnCcLine, ManagerPosition, ReplyToAMessageFromMe, PreviouslyFlagged, ActionBasedOnRecipients, ActionBasedOnSubject, ActionBasedOnBasedOnBody }

[XmlType(Namespace = EwsNs.T)]
public enum ResponseClassType { Success, Warning, Error }

[XmlType(Namespace = EwsNs.T)]
public enum ResponseTypeType { Unknown, Organizer, Tentative, Accept, Decline, NoResponseReceived }

[XmlType(Namespace = EwsNs.T)]
public enum SensitivityChoicesType { Normal, Personal, Private, Confidential }

[XmlType(Namespace = EwsNs.T)]
public enum TaskStatusType { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }

[XmlType(Namespace = EwsNs.T)]
public enum DistinguishedFolderIdNameType {
    calendar, contacts, deleteditems, drafts, inbox, journal, notes, outbox, sentitems, tasks,
    msgfolderroot, publicfoldersroot, root, junkemail, searchfolders, voicemail
}

[XmlType(Namespace = EwsNs.T)]
public enum UnindexedFieldURIType {
    [XmlEnum("folder:DisplayName")] folderDisplayName,
    [XmlEnum("item:DateTimeCreated")] itemDateTimeCreated
}
}
