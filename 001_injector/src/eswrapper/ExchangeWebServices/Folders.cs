namespace injector.eswrapper.ExchangeWebServices {
using System.Xml.Serialization;

// Folder ids and folders, response shapes, property paths, restrictions and paging (namespace t:).

[XmlInclude(typeof(FolderIdType))]
[XmlInclude(typeof(DistinguishedFolderIdType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class BaseFolderIdType {
}

[XmlType(Namespace = EwsNs.T)]
public class FolderIdType : BaseFolderIdType {
    [XmlAttribute] public string Id;
    [XmlAttribute] public string ChangeKey;
}

[XmlType(Namespace = EwsNs.T)]
public class DistinguishedFolderIdType : BaseFolderIdType {
    [XmlAttribute] public DistinguishedFolderIdNameType Id;
    [XmlAttribute] public string ChangeKey;
}

/// <summary>
/// A folder a request targets: a folder id or a well-known folder.
/// </summary>
[XmlType(Namespace = EwsNs.T)]
public class TargetFolderIdType {
    [XmlElement("DistinguishedFolderId", typeof(DistinguishedFolderIdType))]
    [XmlElement("FolderId", typeof(FolderIdType))]
    public BaseFolderIdType Item;
}

[XmlInclude(typeof(FolderType))]
[XmlInclude(typeof(CalendarFolderType))]
[XmlInclude(typeof(ContactsFolderType))]
[XmlInclude(typeof(TasksFolderType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class BaseFolderType {
    public FolderIdType FolderId;
    public string FolderClass;
    public string DisplayName;
    public int TotalCount;
    [XmlIgnore] public bool TotalCountSpecified;
    public int ChildFolderCount;
    [XmlIgnore] public bool ChildFolderCountSpecified;
}

[XmlInclude(typeof(TasksFolderType))]
[XmlType(Namespace = EwsNs.T)]
public class FolderType : BaseFolderType {
}

[XmlType(Namespace = EwsNs.T)]
public class CalendarFolderType : BaseFolderType {
}

[XmlType(Namespace = EwsNs.T)]
public class ContactsFolderType : BaseFolderType {
}

[XmlType(Namespace = EwsNs.T)]
public class TasksFolderType : FolderType {
}

[XmlType(Namespace = EwsNs.T)]
public class FindFolderParentType {
    [XmlArrayItem("CalendarFolder", typeof(CalendarFolderType), IsNullable = false)]
    [XmlArrayItem("ContactsFolder", typeof(ContactsFolderType), IsNullable = false)]
    [XmlArrayItem("Folder", typeof(FolderType), IsNullable = false)]
    [XmlArrayItem("TasksFolder", typeof(TasksFolderType), IsNullable = false)]
    public BaseFolderType[] Folders;
}

[XmlType(Namespace = EwsNs.T)]
public class FindItemParentType {
    [XmlElement("Items", typeof(ArrayOfRealItemsType))]
    public object Item;
}

[XmlType(Namespace = EwsNs.T)]
public class FolderChangeType {
    [XmlElement("DistinguishedFolderId", typeof(DistinguishedFolderIdType))]
    [XmlElement("FolderId", typeof(FolderIdType))]
    public BaseFolderIdType Item;
    [XmlArrayItem("SetFolderField", typeof(SetFolderFieldType), IsNullable = false)]
    public FolderChangeDescriptionType[] Updates;
}

[XmlInclude(typeof(SetFolderFieldType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class FolderChangeDescriptionType {
    [XmlElement("ExtendedFieldURI", typeof(PathToExtendedFieldType))]
    [XmlElement("FieldURI", typeof(PathToUnindexedFieldType))]
    public BasePathToElementType Item;
}

/// <summary>
/// Sets the field named by Item to its value in the folder Item1.
/// </summary>
[XmlType(Namespace = EwsNs.T)]
public class SetFolderFieldType : FolderChangeDescriptionType {
    [XmlElement("CalendarFolder", typeof(CalendarFolderType))]
    [XmlElement("ContactsFolder", typeof(ContactsFolderType))]
    [XmlElement("Folder", typeof(FolderType))]
    [XmlElement("TasksFolder", typeof(TasksFolderType))]
    public BaseFolderType Item1;
}

[XmlType(Namespace = EwsNs.T)]
public class FolderResponseShapeType {
    public DefaultShapeNamesType BaseShape;
    [XmlArrayItem("ExtendedFieldURI", typeof(PathToExtendedFieldType), IsNullable = false)]
    [XmlArrayItem("FieldURI", typeof(PathToUnindexedFieldType), IsNullable = false)]
    public BasePathToElementType[] AdditionalProperties;
}

[XmlType(Namespace = EwsNs.T)]
public class ItemResponseShapeType {
    public DefaultShapeNamesType BaseShape;
    [XmlArrayItem("ExtendedFieldURI", typeof(PathToExtendedFieldType), IsNullable = false)]
    [XmlArrayItem("FieldURI", typeof(PathToUnindexedFieldType), IsNullable = false)]
    public BasePathToElementType[] AdditionalProperties;
}

[XmlType(Namespace = EwsNs.T)]
public class AttachmentResponseShapeType {
    [XmlArrayItem("ExtendedFieldURI", typeof(PathToExtendedFieldType), IsNullable = false)]
    [XmlArrayItem("FieldURI", typeof(PathToUnindexedFieldType), IsNullable = false)]
    public BasePathToElementType[] AdditionalProperties;
}

[XmlInclude(typeof(PathToExtendedFieldType))]
[XmlInclude(typeof(PathToUnindexedFieldType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class BasePathToElementType {
}

/// <summary>
/// A MAPI property: by PropertyTag, or by property set and PropertyId or PropertyName.
/// </summary>
[XmlType(Namespace = EwsNs.T)]
public class PathToExtendedFieldType : BasePathToElementType {
    [XmlAttribute] public string PropertySetId;
    [XmlAttribute] public string PropertyTag;
    [XmlAttribute] public string PropertyName;
    [XmlAttribute] public int PropertyId;
    [XmlIgnore] public bool PropertyIdSpecified;
    [XmlAttribute] public MapiPropertyTypeType PropertyType;
}

[XmlType(Namespace = EwsNs.T)]
public class PathToUnindexedFieldType : BasePathToElementType {
    [XmlAttribute] public UnindexedFieldURIType FieldURI;
}

[XmlType(Namespace = EwsNs.T)]
public class RestrictionType {
    [XmlElement("Contains", typeof(ContainsExpressionType))]
    [XmlElement("IsGreaterThan", typeof(IsGreaterThanType))]
    public SearchExpressionType Item;
}

[XmlInclude(typeof(ContainsExpressionType))]
[XmlInclude(typeof(TwoOperandExpressionType))]
[XmlInclude(typeof(IsGreaterThanType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class SearchExpressionType {
}

[XmlType(Namespace = EwsNs.T)]
public class ContainsExpressionType : SearchExpressionType {
    [XmlElement("ExtendedFieldURI", typeof(PathToExtendedFieldType))]
    [XmlElement("FieldURI", typeof(PathToUnindexedFieldType))]
    public BasePathToElementType Item;
    public ConstantValueType Constant;
    [XmlAttribute] public ContainmentModeType ContainmentMode;
    [XmlIgnore] public bool ContainmentModeSpecified;
    [XmlAttribute] public ContainmentComparisonType ContainmentComparison;
    [XmlIgnore] public bool ContainmentComparisonSpecified;
}

[XmlInclude(typeof(IsGreaterThanType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class TwoOperandExpressionType : SearchExpressionType {
    [XmlElement("ExtendedFieldURI", typeof(PathToExtendedFieldType))]
    [XmlElement("FieldURI", typeof(PathToUnindexedFieldType))]
    public BasePathToElementType Item;
    public FieldURIOrConstantType FieldURIOrConstant;
}

[XmlType(Namespace = EwsNs.T)]
public class IsGreaterThanType : TwoOperandExpressionType {
}

[XmlType(Namespace = EwsNs.T)]
public class FieldURIOrConstantType {
    [XmlElement("Constant", typeof(ConstantValueType))]
    [XmlElement("ExtendedFieldURI", typeof(PathToExtendedFieldType))]
    [XmlElement("FieldURI", typeof(PathToUnindexedFieldType))]
    public object Item;
}

[XmlType(Namespace = EwsNs.T)]
public class ConstantValueType {
    [XmlAttribute] public string Value;
}

[XmlInclude(typeof(IndexedPageViewType))]
[XmlType(Namespace = EwsNs.T)]
public abstract class BasePagingType {
    [XmlAttribute] public int MaxEntriesReturned;
    [XmlIgnore] public bool MaxEntriesReturnedSpecified;
}

[XmlType(Namespace = EwsNs.T)]
public class IndexedPageViewType : BasePagingType {
    [XmlAttribute] public int Offset;
    [XmlAttribute] public IndexBasePointType BasePoint;
}
}
