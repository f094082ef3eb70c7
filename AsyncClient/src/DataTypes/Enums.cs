using System;

namespace AsyncClient.DataTypes.Enums
{
    /// <summary>
    /// Icons of tree nodes, list items and attachments, shared by every data source.
    /// </summary>
    public enum IconID
    {
        /// <summary>
        /// Values follow declaration order from 0. NodeInfo.IconId stores them as int, so inserting
        /// or reordering shifts every stored icon.
        /// </summary>
        TREE_IMAGE_MAILBOX,
        TREE_IMAGE_ROOT_FOLDER,
        TREE_IMAGE_EMAIL,
        TREE_IMAGE_CALENDAR,
        TREE_IMAGE_CONTACTS,
        TREE_IMAGE_NOTE,
        TREE_IMAGE_TASK,
        TREE_IMAGE_JOURNAL,
        TREE_IMAGE_DELETED_ATTACHMENT,
        TREE_IMAGE_DEFAULT_NODE,
        TREE_IMAGE_TEXT_USUAL,
        TREE_IMAGE_FOLDER,
        TREE_IMAGE_GROUP,
        TREE_IMAGE_RSS,
        TREE_IMAGE_NEWSGROUP,
        TREE_IMAGE_ATTACHMENT,
        TYPE_DB,
        TYPE_FOLDER,
        Primary_key_48px,
        Image_32px_1,
        Table_48px,
        Process_32px,
        Function_52px,
        External_Link_32px,
        Tag_32px_1,
        Inspection_52px
    }

    public enum NodeType : uint
    {
        EXCH_NONE,
        EXCH_SERVER,
        EXCH_MAILBOX,
        EXCH_FOLDER,
        EXCH_MESSAGE
    }

    public enum ObjectSourcesTypes
    {
        TYPE_EDB,
        TYPE_EWS,
        SQL_SERVER_DATA_SOURCE
    }

    public enum DataState
    {
        OBJ_STATE_LOADED,
        DATA_LOADED
    }

    public enum SubView
    {
        NONE,
        DIRECT_ZERO,
        DIRECT_LIST,
        ONLY_CHILD,
        ShowByFolders,
        ShowByItems
    }

    public enum ListMode
    {
        NONE,
        TREE,
        CURDIR,
        OnlyForFolders,
        OnlyForItems
    }

    /// <summary>
    /// Views of an item's data; DataInfo.Description.TypeView is a mask of them.
    /// </summary>
    [Flags]
    public enum ViewMode
    {
        /// <summary>
        /// TypeView combines these bits. Example: 10 is RTFBODY | HTMLBODY.
        /// </summary>
        DEFAULT = 0,
        /// <summary>
        /// IndexEntry compares a view's Type with this exactly, so a Type that adds other bits is
        /// not treated as attachments.
        /// </summary>
        ATTACHMENTS = 1,
        RTFBODY = 2,
        TEXTBODY = 4,
        HTMLBODY = 8,
        PROPERTIES = 16,
        TEXT_HTML = 32,
        TEXT_SCRIPT = 64,
        /// <summary>
        /// This is an alias with the same value 1, so ToString of 1 may give either name.
        /// </summary>
        Attachments = ATTACHMENTS
    }

    public enum FieldFlags
    {
        CF_ALIGNRIGHT = 2,
        CF_SORT_ASC = 8
    }
}
