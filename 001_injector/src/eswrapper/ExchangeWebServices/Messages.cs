namespace injector.eswrapper.ExchangeWebServices {
using System.Xml.Serialization;

// Requests and responses of the operations the binding calls (namespace m:).

[XmlType(Namespace = EwsNs.M)]
public class ResolveNamesType {
    public string UnresolvedEntry;
    [XmlAttribute] public bool ReturnFullContactData;
}

[XmlType(Namespace = EwsNs.M)]
public class GetFolderType {
    public FolderResponseShapeType FolderShape;
    [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = EwsNs.T, IsNullable = false)]
    public BaseFolderIdType[] FolderIds;
}

[XmlType(Namespace = EwsNs.M)]
public class FindFolderType {
    public FolderResponseShapeType FolderShape;
    public RestrictionType Restriction;
    [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = EwsNs.T, IsNullable = false)]
    public BaseFolderIdType[] ParentFolderIds;
    [XmlAttribute] public FolderQueryTraversalType Traversal;
}

[XmlType(Namespace = EwsNs.M)]
public class FindItemType {
    public ItemResponseShapeType ItemShape;
    [XmlElement("IndexedPageItemView", typeof(IndexedPageViewType))]
    public BasePagingType Item;
    public RestrictionType Restriction;
    [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = EwsNs.T, IsNullable = false)]
    public BaseFolderIdType[] ParentFolderIds;
    [XmlAttribute] public ItemQueryTraversalType Traversal;
}

[XmlType(Namespace = EwsNs.M)]
public class GetItemType {
    public ItemResponseShapeType ItemShape;
    [XmlArrayItem("ItemId", typeof(ItemIdType), Namespace = EwsNs.T, IsNullable = false)]
    public BaseItemIdType[] ItemIds;
}

[XmlType(Namespace = EwsNs.M)]
public class CreateItemType {
    public TargetFolderIdType SavedItemFolderId;
    public NonEmptyArrayOfAllItemsType Items;
    [XmlAttribute] public MessageDispositionType MessageDisposition;
    [XmlIgnore] public bool MessageDispositionSpecified;
    [XmlAttribute] public CalendarItemCreateOrDeleteOperationType SendMeetingInvitations;
    [XmlIgnore] public bool SendMeetingInvitationsSpecified;
}

[XmlInclude(typeof(MoveItemType))]
[XmlInclude(typeof(CopyItemType))]
[XmlType(Namespace = EwsNs.M)]
public abstract class BaseMoveCopyItemType {
    public TargetFolderIdType ToFolderId;
    [XmlArrayItem("ItemId", typeof(ItemIdType), Namespace = EwsNs.T, IsNullable = false)]
    public BaseItemIdType[] ItemIds;
    public bool ReturnNewItemIds;
    [XmlIgnore] public bool ReturnNewItemIdsSpecified;
}

[XmlType(Namespace = EwsNs.M)]
public class MoveItemType : BaseMoveCopyItemType {
}

[XmlType(Namespace = EwsNs.M)]
public class CopyItemType : BaseMoveCopyItemType {
}

[XmlType(Namespace = EwsNs.M)]
public class CopyFolderType {
    public TargetFolderIdType ToFolderId;
    [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = EwsNs.T, IsNullable = false)]
    public BaseFolderIdType[] FolderIds;
}

[XmlType(Namespace = EwsNs.M)]
public class DeleteItemType {
    [XmlArrayItem("ItemId", typeof(ItemIdType), Namespace = EwsNs.T, IsNullable = false)]
    public BaseItemIdType[] ItemIds;
    [XmlAttribute] public DisposalType DeleteType;
    [XmlAttribute] public CalendarItemCreateOrDeleteOperationType SendMeetingCancellations;
    [XmlIgnore] public bool SendMeetingCancellationsSpecified;
    [XmlAttribute] public AffectedTaskOccurrencesType AffectedTaskOccurrences;
    [XmlIgnore] public bool AffectedTaskOccurrencesSpecified;
}

[XmlType(Namespace = EwsNs.M)]
public class CreateFolderType {
    public TargetFolderIdType ParentFolderId;
    [XmlArrayItem("CalendarFolder", typeof(CalendarFolderType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("ContactsFolder", typeof(ContactsFolderType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("Folder", typeof(FolderType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("TasksFolder", typeof(TasksFolderType), Namespace = EwsNs.T, IsNullable = false)]
    public BaseFolderType[] Folders;
}

[XmlType(Namespace = EwsNs.M)]
public class DeleteFolderType {
    [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = EwsNs.T, IsNullable = false)]
    public BaseFolderIdType[] FolderIds;
    [XmlAttribute] public DisposalType DeleteType;
}

[XmlType(Namespace = EwsNs.M)]
public class UpdateFolderType {
    [XmlArrayItem("FolderChange", Namespace = EwsNs.T, IsNullable = false)]
    public FolderChangeType[] FolderChanges;
}

[XmlType(Namespace = EwsNs.M)]
public class CreateAttachmentType {
    public ItemIdType ParentItemId;
    [XmlArrayItem("FileAttachment", typeof(FileAttachmentType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("ItemAttachment", typeof(ItemAttachmentType), Namespace = EwsNs.T, IsNullable = false)]
    public AttachmentType[] Attachments;
}

[XmlType(Namespace = EwsNs.M)]
public class GetAttachmentType {
    public AttachmentResponseShapeType AttachmentShape;
    [XmlArrayItem("AttachmentId", Namespace = EwsNs.T, IsNullable = false)]
    public RequestAttachmentIdType[] AttachmentIds;
}

[XmlType(Namespace = EwsNs.M)]
public class GetServerTimeZonesType {
    [XmlArrayItem("Id", Namespace = EwsNs.T, IsNullable = false)]
    public string[] Ids;
    [XmlAttribute] public bool ReturnFullTimeZoneData;
    [XmlIgnore] public bool ReturnFullTimeZoneDataSpecified;
}

[XmlInclude(typeof(ResolveNamesResponseType))]
[XmlInclude(typeof(GetFolderResponseType))]
[XmlInclude(typeof(FindFolderResponseType))]
[XmlInclude(typeof(FindItemResponseType))]
[XmlInclude(typeof(GetItemResponseType))]
[XmlInclude(typeof(CreateItemResponseType))]
[XmlInclude(typeof(MoveItemResponseType))]
[XmlInclude(typeof(CopyItemResponseType))]
[XmlInclude(typeof(CopyFolderResponseType))]
[XmlInclude(typeof(DeleteItemResponseType))]
[XmlInclude(typeof(CreateFolderResponseType))]
[XmlInclude(typeof(DeleteFolderResponseType))]
[XmlInclude(typeof(UpdateFolderResponseType))]
[XmlInclude(typeof(CreateAttachmentResponseType))]
[XmlInclude(typeof(GetAttachmentResponseType))]
[XmlInclude(typeof(GetServerTimeZonesResponseType))]
[XmlType(Namespace = EwsNs.M)]
public abstract class BaseResponseMessageType {
    public ArrayOfResponseMessagesType ResponseMessages;
}

[XmlType(Namespace = EwsNs.M)]
public class ResolveNamesResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class GetFolderResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class FindFolderResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class FindItemResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class GetItemResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class CreateItemResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class MoveItemResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class CopyItemResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class CopyFolderResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class DeleteItemResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class CreateFolderResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class DeleteFolderResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class UpdateFolderResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class CreateAttachmentResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class GetAttachmentResponseType : BaseResponseMessageType {
}

[XmlType(Namespace = EwsNs.M)]
public class GetServerTimeZonesResponseType : BaseResponseMessageType {
}

/// <summary>
/// One response message per request entry; ItemsElementName names each message's element.
/// </summary>
[XmlType(Namespace = EwsNs.M)]
public class ArrayOfResponseMessagesType {
    [XmlElement("ResolveNamesResponseMessage", typeof(ResolveNamesResponseMessageType))]
    [XmlElement("GetFolderResponseMessage", typeof(FolderInfoResponseMessageType))]
    [XmlElement("FindFolderResponseMessage", typeof(FindFolderResponseMessageType))]
    [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
    [XmlElement("GetItemResponseMessage", typeof(ItemInfoResponseMessageType))]
    [XmlElement("CreateItemResponseMessage", typeof(ItemInfoResponseMessageType))]
    [XmlElement("MoveItemResponseMessage", typeof(ItemInfoResponseMessageType))]
    [XmlElement("CopyItemResponseMessage", typeof(ItemInfoResponseMessageType))]
    [XmlElement("CopyFolderResponseMessage", typeof(FolderInfoResponseMessageType))]
    [XmlElement("DeleteItemResponseMessage", typeof(ResponseMessageType))]
    [XmlElement("CreateFolderResponseMessage", typeof(FolderInfoResponseMessageType))]
    [XmlElement("DeleteFolderResponseMessage", typeof(ResponseMessageType))]
    [XmlElement("UpdateFolderResponseMessage", typeof(FolderInfoResponseMessageType))]
    [XmlElement("CreateAttachmentResponseMessage", typeof(AttachmentInfoResponseMessageType))]
    [XmlElement("GetAttachmentResponseMessage", typeof(AttachmentInfoResponseMessageType))]
    [XmlElement("GetServerTimeZonesResponseMessage", typeof(GetServerTimeZonesResponseMessageType))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public ResponseMessageType[] Items;
    [XmlElement("ItemsElementName")]
    [XmlIgnore]
    public ItemsChoiceType[] ItemsElementName;
}

[XmlType(Namespace = EwsNs.M, IncludeInSchema = false)]
public enum ItemsChoiceType {
    ResolveNamesResponseMessage, GetFolderResponseMessage, FindFolderResponseMessage, FindItemResponseMessage,
    GetItemResponseMessage, CreateItemResponseMessage, MoveItemResponseMessage, CopyItemResponseMessage,
    CopyFolderResponseMessage, DeleteItemResponseMessage, CreateFolderResponseMessage, DeleteFolderResponseMessage,
    UpdateFolderResponseMessage, CreateAttachmentResponseMessage, GetAttachmentResponseMessage, GetServerTimeZonesResponseMessage
}

[XmlInclude(typeof(AttachmentInfoResponseMessageType))]
[XmlInclude(typeof(FindFolderResponseMessageType))]
[XmlInclude(typeof(FindItemResponseMessageType))]
[XmlInclude(typeof(FolderInfoResponseMessageType))]
[XmlInclude(typeof(GetServerTimeZonesResponseMessageType))]
[XmlInclude(typeof(ItemInfoResponseMessageType))]
[XmlInclude(typeof(ResolveNamesResponseMessageType))]
[XmlType(Namespace = EwsNs.M)]
public class ResponseMessageType {
    public string MessageText;
    public ResponseCodeType ResponseCode;
    [XmlIgnore] public bool ResponseCodeSpecified;
    [XmlAttribute] public ResponseClassType ResponseClass;
}

[XmlType(Namespace = EwsNs.M)]
public class ResolveNamesResponseMessageType : ResponseMessageType {
    public ArrayOfResolutionType ResolutionSet;
}

[XmlType(Namespace = EwsNs.M)]
public class FolderInfoResponseMessageType : ResponseMessageType {
    [XmlArrayItem("CalendarFolder", typeof(CalendarFolderType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("ContactsFolder", typeof(ContactsFolderType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("Folder", typeof(FolderType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("TasksFolder", typeof(TasksFolderType), Namespace = EwsNs.T, IsNullable = false)]
    public BaseFolderType[] Folders;
}

[XmlType(Namespace = EwsNs.M)]
public class FindFolderResponseMessageType : ResponseMessageType {
    public FindFolderParentType RootFolder;
}

[XmlType(Namespace = EwsNs.M)]
public class FindItemResponseMessageType : ResponseMessageType {
    public FindItemParentType RootFolder;
}

[XmlType(Namespace = EwsNs.M)]
public class ItemInfoResponseMessageType : ResponseMessageType {
    public ArrayOfRealItemsType Items;
}

[XmlType(Namespace = EwsNs.M)]
public class AttachmentInfoResponseMessageType : ResponseMessageType {
    [XmlArrayItem("FileAttachment", typeof(FileAttachmentType), Namespace = EwsNs.T, IsNullable = false)]
    [XmlArrayItem("ItemAttachment", typeof(ItemAttachmentType), Namespace = EwsNs.T, IsNullable = false)]
    public AttachmentType[] Attachments;
}

[XmlType(Namespace = EwsNs.M)]
public class GetServerTimeZonesResponseMessageType : ResponseMessageType {
    public ArrayOfTimeZoneDefinitionType TimeZoneDefinitions;
}
}
