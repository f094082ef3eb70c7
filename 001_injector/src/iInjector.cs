using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using AsyncClient.DataTypes.Enums;

namespace injector
{
    public delegate void FolderDelegate(NodeInfo node);
    public delegate void ItemDelegate(ItemInfo item);
    public delegate void FolderCreateDelegate(object sender, FolderCreateEventArgs e);
    public delegate void ItemPageDelegate(ItemPage itemPage);

    /// <summary>
    /// What every data source wrapper (Exchange, SQL Server) offers its caller.
    /// </summary>
    public interface iInjector
    {
        event ItemDelegate OnGetItem;
        event FolderCreateDelegate OnFolderCreate;
        event ItemPageDelegate OnReadedItemsPage;

        ConnectionNodes Connect(ConnectionParameters connect);
        /// <summary>
        /// Callers that leave out a parameter get the defaults declared here (false, null),
        /// whatever the implementing class declares.
        /// </summary>
        ConnectionNodes Connect(string domain, string username, string password, string smtp, bool bDefaultCredential = false,
            bool bIsPublicFolder = false, bool keepDomainInUsername = false, bool bIsOriginal = false, string sDBVersion = null);
        ConnectionNodes Connect(string domain, string username, string password, bool bDefaultCredential);
        ConnectionParameters GetConnectionParametersByMailboxGuid(string guid, bool bCheckConnection = true, string username = null, string password = null);

        List<NodeInfo> GetSubLayer(ObjId obj);
        int GetSubCnt(ObjId obj);
        List<ItemInfo> GetItems(ObjId obj);
        int GetItemsCnt(ObjId obj);
        /// <summary>
        /// itemPage is passed by ref so each call can advance the paging state that the next call
        /// reads.
        /// </summary>
        List<ItemInfo> GetItemsFirstPage(ObjId obj, ref ItemPage itemPage);
        List<ItemInfo> GetItemsNextPage(ObjId obj, ref ItemPage itemPage);
        DataInfo GetDataItem(ObjId obj);
        DataInfo GetDataNode(ObjId obj);

        bool IsOriginal(ObjId id, string inXML);
        ItemInfo CreateItemInFolder(ObjId objFolder, string inXml, bool bCheckSid = false, bool bExportToOriginal = false);
        void CreateFolderOriginal(ObjId objMailbox, string inXML);
        NodeInfo CreateFolder(ObjId objFolder, string folderName, IconID iconId);
        bool DeleteItem(ObjId objItem);
        bool DeleteFolder(ObjId objFolder);
        bool RenameFolder(ObjId objFolder, string newName);

        void SetLocalTimeZone(bool flag);
        bool InitLog(string path);
        List<string> GetDiagnostics(ConnectionParameters pars);
        string GetDiagnosticsForExpert(ConnectionParameters pars);
    }
}
