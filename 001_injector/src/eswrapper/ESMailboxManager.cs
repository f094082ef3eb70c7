/*
 * Wraps a single Exchange Web Services binding for one mailbox, or for the public folder tree, so
 * the rest of the program can read folders, items and attachments and can inject items that arrive
 * as XML. The constructor only configures the binding and sends no request. GetConnectionFolderId
 * is the setup call that talks to the server: it records the mailbox GUID, the primary SMTP
 * address and the server version, and raises the requested schema version, so version-sensitive
 * work such as CreateNewItem depends on it having run. To inject an item, XmlItemParser turns the
 * XML into an EWS item, which is created in the destination folder (falling back to a
 * distinguished folder and moving it afterwards when the server rejects the folder type) and then
 * gets its attachments uploaded one at a time. Folder paths of the form "name::class//name::class"
 * are resolved segment by segment from the connection root; each missing folder is created and
 * OnFolderCreateInMailbox is raised for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using injector.eswrapper.ExchangeWebServices;
using injector.eswrapper.xmlparser;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Threading;


namespace injector.eswrapper
{
    /// <summary>
    /// All requests go through the one binding in m_mailbox, and several public methods change
    /// shared state as a side effect: GetConnectionFolderId (also reached through CreateItemPath)
    /// rewrites the GUID, SMTP and version fields each time it runs.
    /// </summary>
    class ESMailboxManager
    {
        /// <summary>
        /// Event payload for OnFolderCreateInMailbox. ID is the new folder's EWS id and ParentID is
        /// the id of the folder it was created under. Name is the display name actually used, which
        /// may carry a "(n)" suffix added by CreateFolder. Type is the folder class taken from the
        /// path segment.
        /// </summary>
        public class FolderCreateEventArgs : EventArgs
        {
            public readonly string ID;
            public readonly string ParentID;
            public readonly string Name;
            public readonly string Type;

            public FolderCreateEventArgs(string ewsId, string ewsIdParent, string name, string type)
            {
                ID = ewsId;
                ParentID = ewsIdParent;
                Name = name;
                Type = type;
            }

        }
        public delegate void FolderCreateDelegate(object sender, FolderCreateEventArgs args);
        /// <summary>
        /// Raised by GetFolderIdByPath once for each folder it has to create while resolving a
        /// path, after the server has created that folder. Handlers run synchronously on the
        /// calling thread before path resolution moves on to the next segment.
        /// </summary>
        public event FolderCreateDelegate OnFolderCreateInMailbox;
        /// <summary>
        /// The EWS proxy shared by every request method, created once by ConnectToMailBox. Only
        /// GetFolderByName and GetWellKnownFolder return null when it is unset; every other method
        /// calls it directly.
        /// </summary>
        ExchangeServiceBinding m_mailbox = null;

        /// <summary>
        /// When true, the connection root is the public folders root instead of the mailbox message
        /// root, the mailbox GUID becomes "PF", and TryToGetPublicFolder returns false.
        /// </summary>
        private bool m_bIsPublicFolder { get; set; }
        private bool m_bConnected { get; set; }

        private string m_domainIP { get; set; }
        private string m_domainName { get; set; }
        private string m_username { get; set; }
        private string m_password { get; set; }
        private string m_smtp { get; set; }
        private string m_primarySmtp { get; set; }
        /// <summary>
        /// Set by GetConnectionFolderId: "PF" for public folders, otherwise the value extracted
        /// from the root folder id. IsOriginal and CreateNewItem compare it with the GUID embedded
        /// in incoming XML, and it stays null until GetConnectionFolderId has run.
        /// </summary>
        private string m_MailboxGUID { get; set; }
        /// <summary>
        /// During GetConnectionFolderId this briefly holds the raw version string used to choose
        /// the request version. It is then overwritten with the product name from
        /// ESWUtils.GetESProductName, which is what the ServerVersion property returns.
        /// </summary>
        private string m_ServerVersion { get; set; }
        /// <summary>
        /// Static, so every instance shares one value: each constructor resets it to true, and
        /// SetIsThrowMailboxMismatchExceptionFlag changes it for all managers at once.
        /// </summary>
        private static bool m_IsThrowMailboxMismatchException { get; set; }

        /// <summary>
        /// Schema version handed to XmlItemParser by CreateNewItem. It stays Exchange2013 until
        /// GetConnectionFolderId replaces it with the negotiated version.
        /// </summary>
        protected ExchangeVersionType verES = ExchangeVersionType.Exchange2013;

        /// <summary>
        /// A folder counts as "system" when it has a folder class outside the accepted user
        /// classes. A folder with a null or empty class counts as non-system. For example,
        /// "IPF.Note.Custom" contains "IPF.Note" and is not system, while "IPF.Configuration" is.
        /// GetSubCnt and UpdateSubFoldersCnt use this test so their counts cover only user folders.
        /// </summary>
        public static bool IsSystemFolder(BaseFolderType folder)
        {
            string folderClass = folder.FolderClass;
            if (string.IsNullOrEmpty(folderClass))
                return false;

            // Mail classes match by substring, so any class containing "IPF.Note" is accepted.
            // Every other accepted class, including the bare "IPF" root class, must match exactly.
            if (folderClass.Contains("IPF.Note") || folderClass == "IPF.Appointment" || folderClass == "IPF.Task"
                || folderClass == "IPF.Contact" || folderClass == "IPF.StickyNote" || folderClass == "IPF.Journal" || folderClass == "IPF")
                return false;

            return true;
        }

        /// <summary>
        /// Stores the connection settings and builds the binding; an empty domainName falls back to
        /// domainIP as the host name. No request is sent here, so m_bConnected only reports that
        /// the binding was configured. Any exception from ConnectToMailBox propagates out of the
        /// constructor.
        /// </summary>
        public ESMailboxManager(string domainIP, string domainName, string username, string password, string smtp, bool bDefaultCredential = false, bool bIsPublicFodler = false)
        {
            m_domainIP = domainIP;
            m_bIsPublicFolder = bIsPublicFodler;
            m_domainName = string.IsNullOrEmpty(domainName) ? domainIP : domainName;
            m_username = username;
            m_password = password;
            m_smtp = smtp;
            m_IsThrowMailboxMismatchException = true;
            // ServicePointManager is process-wide, so this callback governs every HTTPS request in
            // the process, not just this binding, and each new instance installs it again.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateValidationCallBack);
            m_bConnected = ConnectToMailBox(bDefaultCredential);
        }

        private static bool CertificateValidationCallBack(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a server certificate only when the framework reported no SSL policy errors
            // at all.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        ~ESMailboxManager()
        {
            m_mailbox = null;
        }

        /// <summary>
        /// Resolves m_username with ResolveNames and returns the email address of the first
        /// resolution whose mailbox name equals the username, ignoring case. With no exact match it
        /// falls back to the first resolution's address. It returns null, after logging, when there
        /// is no resolution set or when any exception occurs, including an empty resolution array.
        /// </summary>
        private string FindPrimarySMTP()
        {
            try
            {
                var rn = new ResolveNamesType();
                // Full contact data is requested so each resolution carries mailbox details such
                // as the email address read below.
                rn.ReturnFullContactData = true;
                rn.UnresolvedEntry = m_username;
                var ret = m_mailbox.ResolveNames(rn);
                // The request carries a single unresolved entry, so only the first response
                // message is read.
                var rnrmt = (ResolveNamesResponseMessageType)ret.ResponseMessages.Items[0];

                if (rnrmt.ResolutionSet == null)
                {
                    Logger.WriteLine("!!! No 'rnrmt.ResolutionSet' in FindPrimarySMTP()!!!");
                    return null;
                }

                foreach (ResolutionType resolve in rnrmt.ResolutionSet.Resolution)
                {
                    // The comparison is case-insensitive and whole-string: a username "jdoe"
                    // matches a mailbox name "JDoe" but not "jdoe2".
                    if (string.Compare(m_username, resolve.Mailbox.Name, true) == 0)
                    {
                        return resolve.Mailbox.EmailAddress;
                    }
                }

                Logger.WriteLine("!!! DIDNT MATCH USERNAME AND SMTP ADDRESS !!!");
                // Fallback when no mailbox name equals the username: the first candidate the
                // server returned is used.
                return rnrmt.ResolutionSet.Resolution[0].Mailbox.EmailAddress;
            }
            catch (Exception e)
            {
                Logger.WriteLine("GetPrimarySMTP() Failed!");
                Logger.WriteError(e);
                return null; 
            }
        }

        /// <summary>
        /// Configures the binding once; a later call returns true without touching it because
        /// m_mailbox is already set. The initial request version is Exchange2007_SP1, and
        /// GetConnectionFolderId raises it after the server has answered.
        /// </summary>
        private bool ConnectToMailBox(bool bDefaultCredential = false)
        {
            try
            {
                if (m_mailbox != null)
                    return true;

                m_mailbox = new ExchangeServiceBinding();

                m_mailbox.RequestServerVersionValue = new RequestServerVersion();
                m_mailbox.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2007_SP1;
                // Explicit credentials use m_domainIP as the Windows domain. With
                // bDefaultCredential set, the process identity authenticates and the stored
                // username and password play no part in authentication.
                if (!bDefaultCredential)
                    m_mailbox.Credentials = new NetworkCredential(m_username, m_password, m_domainIP);
                else m_mailbox.UseDefaultCredentials = bDefaultCredential;
                // The endpoint is always HTTPS at the fixed /ews/Exchange.asmx path on
                // m_domainName, which is domainIP whenever no domain name was given.
                m_mailbox.Url = "https://" + m_domainName + "/ews/Exchange.asmx";
                // A non-empty smtp turns on impersonation: every later request on this binding
                // acts on the mailbox with that primary SMTP address under the connecting
                // account's rights.
                if (!String.IsNullOrEmpty(m_smtp))
                {
                    m_mailbox.ExchangeImpersonation = new ExchangeImpersonationType();
                    m_mailbox.ExchangeImpersonation.ConnectingSID = new ConnectingSIDType();
                    m_mailbox.ExchangeImpersonation.ConnectingSID.Item = m_smtp;
                    m_mailbox.ExchangeImpersonation.ConnectingSID.ItemElementName = ItemChoiceType.PrimarySmtpAddress;
                }

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                // Rethrows after tracing, so a configuration failure surfaces as an exception from
                // the constructor rather than as a false m_bConnected.
                throw;
            }
        }

        /// <summary>
        /// Walks the decoded folder id from byte offset 4, skipping zero bytes and appending each
        /// non-zero byte as one character until 36 characters are collected. Example: if the bytes
        /// after offset 4 alternate one non-zero byte with one zero byte, the loop reads 72 bytes
        /// to collect 36 characters. If the data runs out first, indexing past the array throws.
        /// </summary>
        private string GetMailboxGUIDFromKey(string id)
        {
            byte[] bytes = Convert.FromBase64String(id);
            string bytesBase64 = "";
            int guidSize = 36;
            int pos = 4;

            int j = 0;

            while (guidSize > 0)
            {
                if (bytes[pos + j] != 0)
                {
                    // Each non-zero byte is decoded on its own with the system default code page.
                    bytesBase64 += Encoding.Default.GetString(bytes, pos + j, 1);
                    guidSize--;
                }
                j++;
            }
            return bytesBase64; 
        }

        /// <summary>
        /// Sends a single-item CreateItem that only saves the item into destFolder, with no sending
        /// and no meeting invitations. The caller reads the one response message to decide between
        /// success, retrying in another folder, and failure.
        /// </summary>
        private CreateItemResponseType __CreateItem(ItemType newItem, BaseFolderIdType destFolder)
        {
            // Build the request to create item.
            CreateItemType request = new CreateItemType();

            request.SavedItemFolderId = new TargetFolderIdType();
            request.SavedItemFolderId.Item = destFolder;

            // SaveOnly stores messages without submitting them. SendToNone below keeps calendar
            // items from mailing attendees when they are created.
            request.MessageDisposition = MessageDispositionType.SaveOnly;
            request.MessageDispositionSpecified = true;

            request.Items = new NonEmptyArrayOfAllItemsType();

            request.Items.Items = new ItemType[1];
            request.Items.Items[0] = newItem;

            request.SendMeetingInvitations = CalendarItemCreateOrDeleteOperationType.SendToNone;
            request.SendMeetingInvitationsSpecified = true;

            // Create the item.
            return (CreateItemResponseType)m_mailbox.CreateItem(request);
        }

        /// <summary>
        /// Moves one item and asks for the new item id in the response. CreateNewItem reads that
        /// id, and falls back to FindOneItem when the response carries no items.
        /// </summary>
        private BaseResponseMessageType __MoveItem(ItemIdType itemId, BaseFolderIdType destFolder)
        {
            MoveItemType moveRequest = new MoveItemType();

            moveRequest.ItemIds = new BaseItemIdType[1];
            moveRequest.ItemIds[0] = itemId;
            // Without ReturnNewItemIds, the moved item's new id would not come back in the
            // response.
            moveRequest.ReturnNewItemIds = true;


            moveRequest.ToFolderId = new TargetFolderIdType();
            moveRequest.ToFolderId.Item = destFolder;

            return m_mailbox.MoveItem(moveRequest);
        }

        /// <summary>
        /// Copies one item. It returns false and traces the text of the first response that is not
        /// Success, so warnings also count as failure; otherwise it returns true.
        /// </summary>
        private bool CopyItemTo(ItemIdType item, FolderIdType toFolder)
        {
            CopyItemType copy = new CopyItemType();

            copy.ItemIds = new ItemIdType[1];
            copy.ItemIds[0] = item;

            copy.ToFolderId = new TargetFolderIdType();
            copy.ToFolderId.Item = toFolder;

            CopyItemResponseType copyResponse = m_mailbox.CopyItem(copy);

            foreach (ResponseMessageType rmt in copyResponse.ResponseMessages.Items)
            {
                if (rmt.ResponseClass != ResponseClassType.Success)
                {
                    Trace.WriteLine(rmt.MessageText);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies one folder. Unlike CopyItemTo, it throws EswException only for Error responses;
        /// Warning responses are treated as success.
        /// </summary>
        private bool CopyFolderTo(FolderIdType srcFolder, FolderIdType toFolder)
        {
            CopyFolderType copy = new CopyFolderType();

            copy.FolderIds = new FolderIdType[1];
            copy.FolderIds[0] = srcFolder;

            copy.ToFolderId = new TargetFolderIdType();
            copy.ToFolderId.Item = toFolder;

            CopyFolderResponseType copyResponse = m_mailbox.CopyFolder(copy);

            foreach (ResponseMessageType rmt in copyResponse.ResponseMessages.Items)
            {
                if (rmt.ResponseClass == ResponseClassType.Error)
                {
                    throw new EswException(rmt.MessageText);
                }
            }

            return true;
        }

        /// <summary>
        /// Property list for full item and attachment reads in GetItem and GetAttachment. Entries
        /// with only a tag address tagged MAPI properties; entries with a GUID address named
        /// properties by numeric id inside that property set. Each entry's MAPI type must match the
        /// property on the server for a value to come back.
        /// </summary>
        private PathToExtendedFieldType[] GetAllPathToExtFldArrayFull()
        {
            PathToExtendedFieldType[] pathToExtendedFieldTypeArray = new PathToExtendedFieldType[]
                {
                    GetPathToExtFld(0x1009, MapiPropertyTypeType.Binary),
                    GetPathToExtFld(0x0E1F, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld(0x0E1B, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld(0x0010, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld(0x0032, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld(0x0048, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld(0x004E, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld(0x0055, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld(0x0E07, MapiPropertyTypeType.Integer),
                    GetPathToExtFld(0x1080, MapiPropertyTypeType.Integer),
                    GetPathToExtFld(0x0C1A, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x8506, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x8503, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x8534, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x8535, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x8530, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x850E, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x8516, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x8517, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x8539, MapiPropertyTypeType.StringArray),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x801D, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x8560, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x8510, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x0060, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x8518, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("00062008-0000-0000-C000-000000000046", 0x851C, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x820D, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x820E, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x8235, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x8236, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x8217, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x8214, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x8244, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x8218, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x8224, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x8242, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x851C, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x8231, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("00062002-0000-0000-C000-000000000046", 0x811F, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062003-0000-0000-C000-000000000046", 0x811C, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld("00062003-0000-0000-C000-000000000046", 0x8105, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld("00062003-0000-0000-C000-000000000046", 0x8104, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld("00062003-0000-0000-C000-000000000046", 0x8113, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("00062003-0000-0000-C000-000000000046", 0x8101, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("00062003-0000-0000-C000-000000000046", 0x8110, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("00062003-0000-0000-C000-000000000046", 0x8111, MapiPropertyTypeType.Integer),
                    GetPathToExtFld(0x0023, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld(0x0C08, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld(0x002A, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld(0x0055, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld(0x004E, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld(0x0044, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x0C1A, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x3FF8, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x0042, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x005A, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x0C06, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld(0x0011, MapiPropertyTypeType.Integer),
                    GetPathToExtFld(0x0008, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x0040, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x0074, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x3A00, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x3A47, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x3A50, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x3A0C, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x3A49, MapiPropertyTypeType.String),
                    GetPathToExtFld(0x0E2B, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8046, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8049, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x804A, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8048, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8047, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8045, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x802B, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8083, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8084, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8093, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8092, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8094, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x80A4, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x80A3, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x80A2, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8005, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x801A, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x801B, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x801C, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x80B2, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x80C2, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x80D2, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8025, MapiPropertyTypeType.Boolean),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x80D8, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8062, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8080, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8090, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x80A0, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x804F, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8050, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8051, MapiPropertyTypeType.String),
                    GetPathToExtFld("00062004-0000-0000-C000-000000000046", 0x8052, MapiPropertyTypeType.String),
                    GetPathToExtFld("0006200A-0000-0000-C000-000000000046", 0x8700, MapiPropertyTypeType.String),
                    GetPathToExtFld("0006200A-0000-0000-C000-000000000046", 0x8712, MapiPropertyTypeType.String),
                    GetPathToExtFld("0006200A-0000-0000-C000-000000000046", 0x8706, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld("0006200A-0000-0000-C000-000000000046", 0x8708, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld("0006200A-0000-0000-C000-000000000046", 0x8707, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("0006200A-0000-0000-C000-000000000046", 0x870C, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("0006200E-0000-0000-C000-000000000046", 0x8B00, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("0006200E-0000-0000-C000-000000000046", 0x8B02, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("0006200E-0000-0000-C000-000000000046", 0x8B03, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("0006200E-0000-0000-C000-000000000046", 0x8B04, MapiPropertyTypeType.Integer),
                    GetPathToExtFld("0006200E-0000-0000-C000-000000000046", 0x8B05, MapiPropertyTypeType.Integer),
                };

            return pathToExtendedFieldTypeArray;
        }

        /// <summary>
        /// Smaller property list used by FindItems. It includes the class, subject, display-to and
        /// creation time properties, which FindItems reads back by id to fill those fields on each
        /// listed item. The order of entries is irrelevant because lookups go by tag.
        /// </summary>
        private PathToExtendedFieldType[] GetAllPathToExtFldArrayLight()
        {
            PathToExtendedFieldType[] pathToExtendedFieldTypeArray = new PathToExtendedFieldType[]
                {
                    GetPathToExtFld(0x0010, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld(0x0048, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld(0x004E, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld(0x0055, MapiPropertyTypeType.SystemTime),
                    GetPathToExtFld(0x0E07, MapiPropertyTypeType.Integer),    //PidTagMessageFlags
                    GetPathToExtFld(0x1080, MapiPropertyTypeType.Integer),    //PidTagIconIndex
                    GetPathToExtFld(0x0C1A, MapiPropertyTypeType.String),     //PidTagSenderName
                    GetPathToExtFld(0x0E1B, MapiPropertyTypeType.Boolean),      //PidTagHasAttachments
                    GetPathToExtFld(0x001A, MapiPropertyTypeType.String),         //PidTagMessageClass
                    GetPathToExtFld(0x0037, MapiPropertyTypeType.String),         //PidTagSubject
                    GetPathToExtFld(0x0E04, MapiPropertyTypeType.String),         //PidTagDisplayTo
                    GetPathToExtFld(0x3007, MapiPropertyTypeType.SystemTime),      //PidTagCreationTime
                };

            return pathToExtendedFieldTypeArray;
        }

        /// <summary>
        /// The tag is sent as decimal text, because Convert.ToString on an int formats in base 10:
        /// 0x0E07 becomes "3591".
        /// </summary>
        private PathToExtendedFieldType GetPathToExtFld(int tag, MapiPropertyTypeType type)
        {
            return new PathToExtendedFieldType()
            {
                PropertyTag = System.Convert.ToString(tag),
                PropertyType = type
            };
        }

        /// <summary>
        /// Builds a named property addressed by string name inside a property set, with no numeric
        /// id.
        /// </summary>
        private PathToExtendedFieldType GetPathToExtFld(string guid, string name, MapiPropertyTypeType type)
        {
            return new PathToExtendedFieldType()
            {
                PropertySetId = guid,
                PropertyName = name,
                PropertyType = type
            };
        }

        /// <summary>
        /// Builds a named property addressed by numeric id. PropertyIdSpecified must be true, or
        /// the XML serializer leaves the id out of the request.
        /// </summary>
        private PathToExtendedFieldType GetPathToExtFld(string guid, int id, MapiPropertyTypeType type)
        {
            return new PathToExtendedFieldType()
            {
                PropertySetId = guid,
                PropertyId = id,
                PropertyIdSpecified = true,
                PropertyType = type
            };
        }

        /// <summary>
        /// Fetches the folder with the IdOnly shape only to learn its current change key, writes
        /// that key into the same FolderIdType that was sent, and returns it. It returns null on an
        /// Error response or on any exception. RenameFolder needs the change key for UpdateFolder.
        /// </summary>
        private FolderIdType GetFullFolderID(string folderID)
        {
            try
            {
                GetFolderType getFolderRequest = new GetFolderType();

                getFolderRequest.FolderIds = new BaseFolderIdType[1];
                FolderIdType fit = new FolderIdType();
                fit.Id = folderID;
                getFolderRequest.FolderIds[0] = fit;
                getFolderRequest.FolderShape = new FolderResponseShapeType();
                getFolderRequest.FolderShape.BaseShape = DefaultShapeNamesType.IdOnly;

                GetFolderResponseType getFolderResponse = m_mailbox.GetFolder(getFolderRequest);

                // Only Error is treated as failure here; a Warning response continues and is cast
                // to a folder info message below.
                if (getFolderResponse.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Error)
                {
                    Trace.WriteLine(string.Format("[ERROR] GetFullFolderID: {0}", folderID));
                    return null;
                }

                FolderInfoResponseMessageType fInfo = (FolderInfoResponseMessageType)getFolderResponse.ResponseMessages.Items[0];
                BaseFolderType bft = fInfo.Folders[0];

                // The caller gets back the id it passed in, now paired with the server's current
                // change key.
                fit.ChangeKey = bft.FolderId.ChangeKey;
                return fit;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("[ERROR] GetFullFolderID: {0}", e.Message));
                return null;
            }
        }

        /// <summary>
        /// Resolves a path such as "//Inbox::IPF.Note//Projects::IPF.Note" from the connection
        /// root. Each segment splits on "::" into a display name and a folder class, is looked up
        /// under the current parent, and is created when missing. The method returns the id of the
        /// last folder resolved, or the root id when every segment was skipped. A null path returns
        /// null. bIsPublicFolder is not read; the root comes from m_bIsPublicFolder.
        /// </summary>
        private string GetFolderIdByPath(string szFolderPath, bool bIsPublicFolder = false)
        {
            if (szFolderPath == null)
                return null;

            // Strips the leading separator. RemoveEmptyEntries below also drops empty segments, so
            // "//A::x////B::y" yields two segments.
            if (szFolderPath.StartsWith("//"))
                szFolderPath = szFolderPath.Substring(2);

            BaseFolderType fBase = null;
            // This repeats GetConnectionFolderId's server requests on every path resolution and
            // refreshes the GUID, SMTP and version fields as a side effect.
            string szParentFolderId = GetConnectionFolderId();
            string[] folderNameType = null;
            string[] foldersList = szFolderPath.Split(new string[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < foldersList.GetLength(0); i++)
            {
                folderNameType = foldersList[i].Split(new string[] { "::" }, StringSplitOptions.None);
                // A segment without exactly one "::" aborts the whole path with
                // EswBadXMLException, even if earlier segments already created folders.
                if (folderNameType.Length != 2)
                {
                    throw new EswBadXMLException("Bad ItemPath: " + szFolderPath);
                }
                
                // An "IPF.Unknown" segment leaves the parent unchanged. For example,
                // "A::IPF.Note//B::IPF.Unknown//C::IPF.Note" puts C directly under A.
                if (folderNameType[1] == "IPF.Unknown")  // there is no need to do anything
                {
                    Logger.WriteLine("folderNameType[1] == IPF.Unknown");
                    continue;
                }

                // The lookup matches on display name only, so an existing folder with the same
                // name but a different class is reused rather than a new one being created.
                fBase = GetFolderByName(szParentFolderId, folderNameType[0]);
                if (fBase == null)
                {
                    Logger.WriteLine("GetFolderIdByPath GetFolderByName returned null");
                    // CreateFolder may rename the folder, for example to "Name(1)", when the
                    // server reports a clash. The ref argument carries that final name into the
                    // event and the log.
                    string newfolderID = CreateFolder(szParentFolderId, ref folderNameType[0], folderNameType[1]);
                    Logger.WriteLine("Created folder " + newfolderID);
                    if (OnFolderCreateInMailbox != null)
                    {
                        Logger.WriteLine("Firing event...");
                        OnFolderCreateInMailbox(this, new FolderCreateEventArgs(newfolderID, szParentFolderId, folderNameType[0], folderNameType[1]));
                    }
                    Logger.WriteLine("After fire event");
                    szParentFolderId = newfolderID;
                }
                else
                {
                    szParentFolderId = fBase.FolderId.Id;
                }
            }

            return szParentFolderId;

        }

        /// <summary>
        /// Runs a shallow FindFolder under the parent for a case-insensitive, whole-string match on
        /// the display name and returns the first match. It returns null when nothing matches, when
        /// the response is not Success, or when the binding or the name is null.
        /// </summary>
        private BaseFolderType GetFolderByName(string szParentFolderId, string szFolderName)
        {
            if (m_mailbox == null || szFolderName == null)
                return null;

            FolderIdType[] parentIdArrayOfType = new FolderIdType[1];
            parentIdArrayOfType[0] = new FolderIdType();
            parentIdArrayOfType[0].Id = szParentFolderId;

            FolderResponseShapeType respShape = new FolderResponseShapeType();
            respShape.BaseShape = DefaultShapeNamesType.AllProperties;

            PathToUnindexedFieldType pathToUnindexedField = new PathToUnindexedFieldType();
            pathToUnindexedField.FieldURI = UnindexedFieldURIType.folderDisplayName;

            ConstantValueType constVal = new ConstantValueType();
            constVal.Value = szFolderName;

            FieldURIOrConstantType fieldUri = new FieldURIOrConstantType();
            fieldUri.Item = constVal;

            ContainsExpressionType containExpType = new ContainsExpressionType();
            containExpType.Constant = constVal;
            containExpType.Item = pathToUnindexedField;
            containExpType.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
            containExpType.ContainmentComparisonSpecified = true;
            // FullString requires the whole display name to match, so "Inbox" does not match
            // "Inbox Archive".
            containExpType.ContainmentMode = ContainmentModeType.FullString;
            containExpType.ContainmentModeSpecified = true;

            RestrictionType rType = new RestrictionType();
            rType.Item = containExpType;

            FindFolderType findFolderReq = new FindFolderType();
            findFolderReq.Traversal = FolderQueryTraversalType.Shallow;
            findFolderReq.ParentFolderIds = parentIdArrayOfType;
            findFolderReq.FolderShape = respShape;
            findFolderReq.Restriction = rType;

            FindFolderResponseType findFolderResponse = m_mailbox.FindFolder(findFolderReq);
            ResponseMessageType ResponseMessage = findFolderResponse.ResponseMessages.Items[0];
            if (ResponseMessage.ResponseClass == ResponseClassType.Success)
            {
                // When several folders match, only the first in server order is used.
                BaseFolderType[] folders = ((FindFolderResponseMessageType)findFolderResponse.ResponseMessages.Items[0]).RootFolder.Folders;
                if (folders.GetLength(0) > 0)
                {
                    return folders[0];
                }
                return null;
            }
            else return null;
        }

        /// <summary>
        /// Turns a failed response into a typed exception. Folder-type mismatch codes become
        /// EswBadDestinationException; every other code, and a response with no code at all,
        /// becomes EswBadItemException.
        /// </summary>
        private Exception GetException(ResponseMessageType responseMessage)
        {
            if (!responseMessage.ResponseCodeSpecified)
            {
                return new EswBadItemException(responseMessage.MessageText);
            }

            switch (responseMessage.ResponseCode)
            {
                case ResponseCodeType.ErrorCannotCreateCalendarItemInNonCalendarFolder:
                case ResponseCodeType.ErrorCannotCreateContactInNonContactFolder:
                case ResponseCodeType.ErrorCannotCreatePostItemInNonMailFolder:
                case ResponseCodeType.ErrorCannotCreateTaskInNonTaskFolder:
                    return new EswBadDestinationException(responseMessage.MessageText);
                default:
                    return new EswBadItemException(responseMessage.MessageText);
            }
        }

        /// <summary>
        /// Finds an item again after a move whose response carried no id. It lists the folder's
        /// items created strictly after item.DateTimeCreated, formatted to whole seconds with a
        /// literal "Z". It returns the first item whose subject matches and, when the source item
        /// has a received time, whose received time also matches. It throws on an error response
        /// and returns null when nothing matches.
        /// </summary>
        private ItemIdType FindOneItem(string parentFolderID, ItemType item)
        {
            FindItemType findItemRequest = new FindItemType();
            findItemRequest.Traversal = ItemQueryTraversalType.Shallow;

            ItemResponseShapeType itemProperties = new ItemResponseShapeType();
            itemProperties.BaseShape = DefaultShapeNamesType.AllProperties;

            findItemRequest.ItemShape = itemProperties;

            FolderIdType folderId = new FolderIdType();
            folderId.Id = parentFolderID;

            findItemRequest.ParentFolderIds = new BaseFolderIdType[1];
            findItemRequest.ParentFolderIds[0] = folderId;
            
            RestrictionType restriction = new RestrictionType();

            PathToUnindexedFieldType pathItemDateTimeCreated = new PathToUnindexedFieldType();
            pathItemDateTimeCreated.FieldURI = UnindexedFieldURIType.itemDateTimeCreated;
                        
            FieldURIOrConstantType fieldURIsrConst = new FieldURIOrConstantType();
            fieldURIsrConst.Item = new ConstantValueType();
            (fieldURIsrConst.Item as ConstantValueType).Value = item.DateTimeCreated.ToString("yyyy-MM-ddTHH:mm:ssZ");
            
            IsGreaterThanType isItemDateTimeCreated = new IsGreaterThanType();
            isItemDateTimeCreated.Item = pathItemDateTimeCreated;
            isItemDateTimeCreated.FieldURIOrConstant = fieldURIsrConst;

            restriction.Item = isItemDateTimeCreated;

            findItemRequest.Restriction = restriction;

            FindItemResponseType response = m_mailbox.FindItem(findItemRequest);
        
            foreach (ResponseMessageType respMsg in response.ResponseMessages.Items)
            {
                FindItemResponseMessageType fListingMsg = (FindItemResponseMessageType)respMsg;

                if (fListingMsg.ResponseClass == ResponseClassType.Success)
                {
                    ArrayOfRealItemsType riat = (ArrayOfRealItemsType)fListingMsg.RootFolder.Item;
                    if (riat.Items == null) continue;

                    foreach (var fileItem in riat.Items)
                    {
                        // If the source item has no received time, only the subject decides the
                        // match.
                        var isDateReceivedMatched = item.DateTimeReceivedSpecified ? item.DateTimeReceived == fileItem.DateTimeReceived : true;

                        if (isDateReceivedMatched && fileItem.Subject == item.Subject)
                            return fileItem.ItemId;
                    }
                }
                else
                {
                    throw new EswException(fListingMsg.MessageText);
                }
            }

            return null;
        }


        /// <summary>
        /// Requests one time zone definition by id, with full data. It returns the first
        /// definition, or null when the server does not find the id, returns no definitions, or
        /// throws; failures are logged as warnings rather than thrown.
        /// </summary>
        private TimeZoneDefinitionType FindTimeZoneOnServer(string strTimeZoneId)
        {
            try
            {
                GetServerTimeZonesType getTimeZone = new GetServerTimeZonesType();
                getTimeZone.Ids = new string[] { strTimeZoneId };
                getTimeZone.ReturnFullTimeZoneData = true;
                getTimeZone.ReturnFullTimeZoneDataSpecified = true;

                GetServerTimeZonesResponseType getTimeZoneResponse = m_mailbox.GetServerTimeZones(getTimeZone);

                // A single id is requested, so only the first response message is read.
                GetServerTimeZonesResponseMessageType tzResponse = getTimeZoneResponse.ResponseMessages.Items[0] as GetServerTimeZonesResponseMessageType;

                if (tzResponse.ResponseClass == ResponseClassType.Success)
                {
                    if (tzResponse.TimeZoneDefinitions == null || tzResponse.TimeZoneDefinitions.TimeZoneDefinition == null)
                        return null;

                    return tzResponse.TimeZoneDefinitions.TimeZoneDefinition[0];
                }
                else
                {
                    Logger.WriteLine(string.Format("[WARNING] A time zone with the specified ID(\"{0}\") could not be found", strTimeZoneId));
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine("[WARNING] Can not get TimeZones from server.");
                Logger.WriteError(e);
            }

            return null;
        }

        /// <summary>
        /// For calendar items only, replaces start and end time zone ids that the server does not
        /// know with "UTC" so that CreateItem accepts them. It does nothing while the request
        /// version is at or below Exchange2007_SP1 in enum order, which is the case until
        /// GetConnectionFolderId raises it. Each lookup is a separate server request.
        /// </summary>
        private void CheckTimeZoneCompability(ref ItemType item)
        {
            CalendarItemType calItem = item as CalendarItemType;
            if (calItem == null)
                return;

            // Exchange 2010 doesn't support all time zones from RFC 5545
            if (m_mailbox.RequestServerVersionValue.Version <= ExchangeVersionType.Exchange2007_SP1)
                return;

            // A missing start zone skips the end-zone check as well.
            if (calItem.StartTimeZone == null)
                return;

            // An unknown id becomes "UTC" here, and so does an id that could not be checked
            // because the lookup failed, since FindTimeZoneOnServer returns null in both cases.
            if (FindTimeZoneOnServer(calItem.StartTimeZone.Id) == null)
                calItem.StartTimeZone.Id = "UTC";

            if (calItem.EndTimeZone != null && FindTimeZoneOnServer(calItem.EndTimeZone.Id) == null)
                calItem.EndTimeZone.Id = "UTC";
        }

        #region PublicMethods

        /// <summary>
        /// Empty until GetConnectionFolderId has run.
        /// </summary>
        public string MailboxGUID
        {
            get
            {
                return m_MailboxGUID;
            }
        }

        public string ServerVersion 
        { 
            get { return m_ServerVersion; }
            set { }
        }

        public string Username
        {
            get
            {
                return m_username;
            }
            set { }
        }
        public string Domain
        {
            get
            {
                return m_domainIP;
            }
            set { }
        }
        public string Smtp
        {
            get
            {
                return m_smtp;
            }
            set { }
        }

        /// <summary>
        /// Joins the username and the connection domain or IP text. It is not resolved against the
        /// directory, so it can differ from GetPrimarySMTP.
        /// </summary>
        public string GetEmailAddress()
        {
            return m_username + @"@" + m_domainIP;
        }

        /// <summary>
        /// Null until GetConnectionFolderId has run, or when resolving the username failed.
        /// </summary>
        public string GetPrimarySMTP()
        {
            return m_primarySmtp;
        }

        /// <summary>
        /// Reports only that the binding was configured in the constructor; no request has
        /// confirmed the server or the credentials.
        /// </summary>
        public bool IsConnected()
        {
            return m_bConnected;
        }

        /// <summary>
        /// The setup call that talks to the server. It reads the root folder, derives the mailbox
        /// GUID, resolves the primary SMTP address, then chooses the request version from the
        /// server version info on the binding. It returns the root folder id, or null when the
        /// message root id is empty. Exceptions from GetWellKnownFolder propagate.
        /// </summary>
        public string GetConnectionFolderId()
        {
            string szFolderId = "";

            if (m_bIsPublicFolder)
            {
                szFolderId = GetWellKnownFolder(DistinguishedFolderIdNameType.publicfoldersroot).FolderId.Id;
                // Public folders have no mailbox key to read, so the fixed marker "PF" is what
                // incoming XML must carry for GUID checks to pass.
                m_MailboxGUID = "PF";
            }
            else
            {
                szFolderId = GetWellKnownFolder(DistinguishedFolderIdNameType.msgfolderroot).FolderId.Id;
                if (String.IsNullOrEmpty(szFolderId))
                    return null;

                // The GUID is taken from bytes inside the root folder id.
                m_MailboxGUID = GetMailboxGUIDFromKey(szFolderId);
            }

            m_primarySmtp = FindPrimarySMTP();

            // The proxy fills ServerVersionInfoValue from the SOAP header of a response, so this
            // has to follow the requests above.
            m_ServerVersion = m_mailbox.ServerVersionInfoValue.Version;

            if (!String.IsNullOrEmpty(m_ServerVersion))
            {
                // Major versions above 14 are capped at Exchange2013. Otherwise the server's
                // version string is mapped to the enum member of the same name. An empty version
                // string falls back to Exchange2007.
                if (m_mailbox.ServerVersionInfoValue.MajorVersion > 14)
                    m_mailbox.RequestServerVersionValue.Version = ESWUtils.GetEnumByName<ExchangeVersionType>("Exchange2013");
                else
                    m_mailbox.RequestServerVersionValue.Version = ESWUtils.GetEnumByName<ExchangeVersionType>(m_ServerVersion);
                    
            }
            else
                m_mailbox.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2007;

            // verES follows the request version, except that major version 8 with minor above 2
            // forces Exchange2007_SP3. For example, 8.3 sets verES to Exchange2007_SP3 for the
            // parser, while the binding keeps whatever the name mapping produced.
            verES = m_mailbox.RequestServerVersionValue.Version;

            if (m_mailbox.ServerVersionInfoValue.MajorVersion == 8 && m_mailbox.ServerVersionInfoValue.MinorVersion > 2)
                verES = ExchangeVersionType.Exchange2007_SP3;
            
            // Replaces the raw version string used above with the display product name.
            m_ServerVersion = ESWUtils.GetESProductName(m_mailbox.ServerVersionInfoValue);

            return szFolderId;
        }

        /// <summary>
        /// Mailbox connections only. Fetches the public folders root and relabels the returned
        /// object as "Public Folder" with class "IPF", so IsSystemFolder treats it as a user
        /// folder. Any failure, including a null result, is logged and returns false with pubFolder
        /// left unchanged.
        /// </summary>
        public bool TryToGetPublicFolder(ref BaseFolderType pubFolder)
        {
            if (m_bIsPublicFolder)
                return false;

            try
            {
                pubFolder = GetWellKnownFolder(DistinguishedFolderIdNameType.publicfoldersroot);
                pubFolder.DisplayName = "Public Folder";
                pubFolder.FolderClass = "IPF";
                return true;
            }
            catch (Exception ex) 
            {
                Logger.WriteLine("[ERROR] Could not to get public folders");
                Logger.WriteError(ex);
            }

            return false;
        }

        /// <summary>
        /// Affects every instance, because the flag is static. The next constructor call resets it
        /// to true.
        /// </summary>
        static public void SetIsThrowMailboxMismatchExceptionFlag(bool flag)
        {
            m_IsThrowMailboxMismatchException = flag;
        }
        /// <summary>
        /// Fetches a distinguished folder with all properties. It returns null when no binding
        /// exists and throws EswException for any response that is not Success, warnings included.
        /// </summary>
        public BaseFolderType GetWellKnownFolder(DistinguishedFolderIdNameType folderType)
        {
            if (m_mailbox == null)
                return null;

            DistinguishedFolderIdType[] parentIdArrayOfType = new DistinguishedFolderIdType[1];
            parentIdArrayOfType[0] = new DistinguishedFolderIdType();
            parentIdArrayOfType[0].Id = folderType;

            FolderResponseShapeType respShape = new FolderResponseShapeType();
            respShape.BaseShape = DefaultShapeNamesType.AllProperties;

            GetFolderType getFolderReq = new GetFolderType();
            getFolderReq.FolderIds = parentIdArrayOfType;
            getFolderReq.FolderShape = respShape;

            GetFolderResponseType getFolderResponse = m_mailbox.GetFolder(getFolderReq);

            FolderInfoResponseMessageType folderInfo = (FolderInfoResponseMessageType)getFolderResponse.ResponseMessages.Items[0];

            if(folderInfo.ResponseClass == ResponseClassType.Success)
            {
                FolderInfoResponseMessageType fInfo = (FolderInfoResponseMessageType)getFolderResponse.ResponseMessages.Items[0];
                return fInfo.Folders[0];
            }
            else
            {
                throw new EswException(folderInfo.MessageText);
            }
        }

        /// <summary>
        /// Returns the immediate subfolders with all properties. When the parent has none it
        /// returns null, not an empty list. An error response throws EswException.
        /// </summary>
        public List<BaseFolderType> GetSubFoldersList(string parentFolderID)
        {
            List<BaseFolderType> folderTypeList = null;

            FindFolderType findFolderReq = new FindFolderType();

            findFolderReq.Traversal = FolderQueryTraversalType.Shallow;

            FolderResponseShapeType respShape = new FolderResponseShapeType();
            respShape.BaseShape = DefaultShapeNamesType.AllProperties;

            findFolderReq.FolderShape = respShape;

            FolderIdType parentFolderId = new FolderIdType();
            parentFolderId.Id = parentFolderID;

            findFolderReq.ParentFolderIds = new BaseFolderIdType[1];
            findFolderReq.ParentFolderIds[0] = parentFolderId;

            FindFolderResponseType findFolderResponse = m_mailbox.FindFolder(findFolderReq);

            foreach (ResponseMessageType respMsg in findFolderResponse.ResponseMessages.Items)
            {
                FindFolderResponseMessageType findFolderResponseMsg = (FindFolderResponseMessageType)respMsg;

                if (findFolderResponseMsg.ResponseClass == ResponseClassType.Success)
                {
                    BaseFolderType[] folders = findFolderResponseMsg.RootFolder.Folders;

                    if (folders.Length > 0)
                    {
                        // A single parent id is sent, so there is one response message and the
                        // list is built once.
                        folderTypeList = new List<BaseFolderType>(folders.Length);
                        foreach (BaseFolderType fType in folders)
                        {
                            folderTypeList.Add(fType);
                        }
                    }
                    continue;
                }
                else
                {
                    throw new EswException(respMsg.MessageText);
                }
            }

            return folderTypeList;
        }

        /// <summary>
        /// Counts items by paging through the folder with the IdOnly shape, up to 1000 per request
        /// from offset 0, and stops at the first page that is short or empty. Example: 2500 items
        /// give pages of 1000, 1000 and 500 and return 2500 after three requests. Exactly 2000
        /// items need a third, empty request before the count returns.
        /// </summary>
        public int GetItemsCntHard(string parentFolderID)
        {
            int currOffset = 0; Int32 SumCnt = 0;
            const Int32 MaxCntToReceive = 1000;	//max records returned per request!
            FindItemResponseType findItemResp;
            FindItemType findItemRequest = new FindItemType();
            findItemRequest.Traversal = ItemQueryTraversalType.Shallow;

            ItemResponseShapeType itemProperties = new ItemResponseShapeType();
            itemProperties.BaseShape = DefaultShapeNamesType.IdOnly;

            findItemRequest.ItemShape = itemProperties;

            FolderIdType folderId = new FolderIdType();
            folderId.Id = parentFolderID;

            findItemRequest.ParentFolderIds = new BaseFolderIdType[1];
            findItemRequest.ParentFolderIds[0] = folderId;

            // The same request object is reused on each pass; only the paging view is replaced.
            do
            {
                IndexedPageViewType view = new IndexedPageViewType();
                view.BasePoint = IndexBasePointType.Beginning;
                view.MaxEntriesReturned = MaxCntToReceive;
                view.MaxEntriesReturnedSpecified = true;
                view.Offset = currOffset;
                findItemRequest.Item = view;

                findItemResp = m_mailbox.FindItem(findItemRequest);

                foreach (ResponseMessageType respMsg in findItemResp.ResponseMessages.Items)
                {
                    FindItemResponseMessageType fListingMsg = (FindItemResponseMessageType)respMsg;

                    if (fListingMsg.ResponseClass == ResponseClassType.Success)
                    {
                        ArrayOfRealItemsType riat = (ArrayOfRealItemsType)fListingMsg.RootFolder.Item;

                        if (riat.Items != null)
                        {
                            SumCnt	+= riat.Items.Length;
                        }
                        // A short page means the end of the folder; this return is the loop's only
                        // exit besides an exception.
                        if (riat.Items == null || riat.Items.Length < MaxCntToReceive)
                            return SumCnt;
                    }
                    else
                    {
                        throw new EswException(fListingMsg.MessageText);
                    }
                }
                // Advances by the page size, not by the number of items received; the two are
                // equal whenever the loop reaches this line.
                currOffset += view.MaxEntriesReturned;
            } while (true);
        }

        /// <summary>
        /// Returns one page of items, count items from offset, using the Default shape plus the
        /// light property list. ItemClass, Subject, DisplayTo and DateTimeCreated on each item are
        /// then overwritten from those extended properties. It returns null when the page is empty
        /// and throws EswException on an error response.
        /// </summary>
        public List<ItemType> FindItems(string parentFolderID, int count = 1000, int offset = 0)
        {            
            List<ItemType> itemTypeList = null;	
            FindItemResponseType findItemResp;
            FindItemType findItemRequest = new FindItemType();
            findItemRequest.Traversal = ItemQueryTraversalType.Shallow;

            ItemResponseShapeType itemProperties = new ItemResponseShapeType();
            itemProperties.BaseShape = DefaultShapeNamesType.Default;

            findItemRequest.ItemShape = itemProperties;

            FolderIdType folderId = new FolderIdType();
            folderId.Id = parentFolderID;

            IndexedPageViewType view = new IndexedPageViewType();
            view.BasePoint = IndexBasePointType.Beginning;
            view.MaxEntriesReturned = count;
            view.MaxEntriesReturnedSpecified = true;
            view.Offset = offset;
            findItemRequest.Item = view;
                        
            findItemRequest.ParentFolderIds = new BaseFolderIdType[1];
            findItemRequest.ParentFolderIds[0] = folderId;


            // Extended properties are added to the shape so the fields filled in below come back
            // with the list response, without a GetItem per item.
            findItemRequest.ItemShape.AdditionalProperties = GetAllPathToExtFldArrayLight();
            findItemResp = m_mailbox.FindItem(findItemRequest);

            foreach (ResponseMessageType respMsg in findItemResp.ResponseMessages.Items)
            {
                FindItemResponseMessageType fListingMsg = (FindItemResponseMessageType)respMsg;

                if (fListingMsg.ResponseClass == ResponseClassType.Success)
                {
                    ArrayOfRealItemsType riat = (ArrayOfRealItemsType)fListingMsg.RootFolder.Item;
                    
                    if (riat.Items != null)
                    {
                        itemTypeList = new List<ItemType>(riat.Items.Length);

                        for (int i = 0; i < riat.Items.Length; i++)
                        {
                            var it = riat.Items[i];

                            ExtendedPropertyType extProp = null;
                            // Looked up by property tag; a missing property yields an empty
                            // string.
                            extProp = ESWUtils.GetExtendedPropertyByID(it.ExtendedProperty, 0x001A);
                            it.ItemClass = extProp == null ? "" : (string)extProp.Item;

                            extProp = ESWUtils.GetExtendedPropertyByID(it.ExtendedProperty, 0x0037);
                            it.Subject = extProp == null ? "" : (string)extProp.Item;

                            extProp = ESWUtils.GetExtendedPropertyByID(it.ExtendedProperty, 0x0E04);//3588
                            it.DisplayTo = extProp == null ? "" : (string)extProp.Item;


                            extProp = ESWUtils.GetExtendedPropertyByID(it.ExtendedProperty, 0x3007);//12295
                            // The creation time comes back as text and is parsed with
                            // DateTime.Parse under the current culture.
                            it.DateTimeCreated = DateTime.Parse(extProp == null ? "" : (string)extProp.Item);

                            itemTypeList.Add(it);
                        }
                    }
                }
                else
                {
                    throw new EswException(fListingMsg.MessageText);
                }
            }

            return itemTypeList;
        }

        /// <summary>
        /// Counts the immediate subfolders that IsSystemFolder does not flag. The request asks for
        /// the IdOnly shape, and IsSystemFolder treats a folder without a class as non-system. An
        /// error response throws EswException.
        /// </summary>
        public Int32 GetSubCnt(string parentFolderID)
        {
            FindFolderType findFolderReq = new FindFolderType();
            findFolderReq.Traversal = FolderQueryTraversalType.Shallow;
            FolderResponseShapeType respShape = new FolderResponseShapeType();
            respShape.BaseShape = DefaultShapeNamesType.IdOnly;
            findFolderReq.FolderShape = respShape;
            FolderIdType parentFolderId = new FolderIdType();
            parentFolderId.Id = parentFolderID;
            findFolderReq.ParentFolderIds = new BaseFolderIdType[1];
            findFolderReq.ParentFolderIds[0] = parentFolderId;
            FindFolderResponseType findFolderResponse = m_mailbox.FindFolder(findFolderReq);
            int folderCnt = 0;

            foreach (ResponseMessageType respMsg in findFolderResponse.ResponseMessages.Items)
            {
                FindFolderResponseMessageType findFolderResponseMsg = (FindFolderResponseMessageType)respMsg;

                if (findFolderResponseMsg.ResponseClass == ResponseClassType.Success)
                {
                    BaseFolderType[] folders = findFolderResponseMsg.RootFolder.Folders;

                    if (folders.Length > 0)
                    {
                        foreach (BaseFolderType fType in folders)
                        {
                            if (!IsSystemFolder(fType))
                                folderCnt++;
                        }
                    }
                    continue;
                }
                else
                {
                    throw new EswException(respMsg.MessageText);
                }
            }

            return folderCnt;
        }

        /// <summary>
        /// Sends every entry's folder id as a parent in a single FindFolder and writes each
        /// parent's count of non-system subfolders into folderCnt. Response messages are assumed to
        /// come back in request order: for entries [A, B], the first message updates entList[0] and
        /// the second entList[1]. An error message throws, leaving the entries already processed
        /// updated.
        /// </summary>
        public void UpdateSubFoldersCnt(ref List<EntityInfo> entList)
        {
            FindFolderType findFolderReq = new FindFolderType();
            findFolderReq.Traversal = FolderQueryTraversalType.Shallow;
            FolderResponseShapeType respShape = new FolderResponseShapeType();
            respShape.BaseShape = DefaultShapeNamesType.AllProperties;
            findFolderReq.FolderShape = respShape;
            FolderIdType[] folderIdType = new FolderIdType[entList.Count];
            for (int i = 0; i < entList.Count; i++)
            {
                folderIdType[i] = new FolderIdType();
                folderIdType[i].Id = entList[i].ID.EWSid;
            }
            findFolderReq.ParentFolderIds = folderIdType;
            FindFolderResponseType findFolderResponse = m_mailbox.FindFolder(findFolderReq);

            int direct = 0;
            int subCount = 0;
            foreach (ResponseMessageType respMsg in findFolderResponse.ResponseMessages.Items)
            {
                FindFolderResponseMessageType findFolderResponseMsg = (FindFolderResponseMessageType)respMsg;

                if (findFolderResponseMsg.ResponseClass == ResponseClassType.Success)
                {
                    subCount = 0;
                    BaseFolderType[] folders = findFolderResponseMsg.RootFolder.Folders;

                    if (folders.Length > 0)
                    {
                        foreach (BaseFolderType fType in folders)
                        {
                            if (!IsSystemFolder(fType))
                                subCount++;
                        }
                    }
                    // The running index pairs this response message with the entry at the same
                    // position in the request.
                    entList[direct++].folderCnt = subCount;
                    continue;
                }
                else
                {
                    throw new EswException(respMsg.MessageText);
                }
            }
        }

        /// <summary>
        /// Fetches one item with all properties plus the full extended property list. It throws
        /// EswException when the response is not Success or holds no item, and returns null when
        /// the first message is not an item info message.
        /// </summary>
        public ItemType GetItem(string itemID)
        {
            ItemType item = new ItemType();

            item.ItemId = new ItemIdType();
            item.ItemId.Id = itemID;


            GetItemType gi = new GetItemType();

            gi.ItemShape = new ItemResponseShapeType();
            gi.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;

            gi.ItemIds = new ItemIdType[1];
            gi.ItemIds[0] = item.ItemId;

            gi.ItemShape.AdditionalProperties = GetAllPathToExtFldArrayFull();

            GetItemResponseType response = m_mailbox.GetItem(gi);						//Get the item

            ItemInfoResponseMessageType msg = response.ResponseMessages.Items[0] as ItemInfoResponseMessageType;

            if (msg != null)
            {
                // Warnings also reach the throw, because only Success with at least one item is
                // accepted.
                if (msg.ResponseClass == ResponseClassType.Success && msg.Items.Items != null && msg.Items.Items.Length > 0)
                {
                    item = msg.Items.Items[0];
                }
                else
                {
                    throw new EswException(msg.MessageText);
                }
            }
            else
            {
                return null;
            }

            return item;
        }

        /// <summary>
        /// Uses the attachment list already on the item and fetches the item again only when that
        /// list is null. Each attachment is then downloaded in full by id, and any attachment whose
        /// download returns null is skipped without error. It returns null when the item has no
        /// attachments, and attachments of every kind are returned, not only images.
        /// </summary>
        public List<AttachmentType> FindAttachments(ItemType item)
        {
            ItemType it = item;

            if (it.Attachments == null)
            {
                GetItemType gi = new GetItemType();

                gi.ItemShape = new ItemResponseShapeType();
                gi.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;

                gi.ItemIds = new ItemIdType[1];
                gi.ItemIds[0] = it.ItemId;


                GetItemResponseType response = m_mailbox.GetItem(gi);						//Get the item

                ItemInfoResponseMessageType msg = response.ResponseMessages.Items[0] as ItemInfoResponseMessageType;

                if (msg != null)
                {
                    if (msg.ResponseClass == ResponseClassType.Success && msg.Items.Items != null && msg.Items.Items.Length > 0)
                    {
                        it = msg.Items.Items[0];
                    }
                    else
                    {
                        throw new EswException(msg.MessageText);
                    }
                }
                else
                {
                    return null;
                }
            }

            // The re-fetched item may still have no attachments, and then null is returned rather
            // than an empty list.
            if (it.Attachments == null)
            {
                return null;
            }

            AttachmentType[] attachments = it.Attachments;

            List<AttachmentType> images = new List<AttachmentType>(attachments.Length);

            for (int i = 0; i < attachments.Length; i++)
            {
                AttachmentType fullAttach = GetAttachment(attachments[i].AttachmentId);

                if (fullAttach != null)
                {
                    // The ContentId from the item's attachment list is copied onto the downloaded
                    // attachment before it is returned.
                    fullAttach.ContentId = attachments[i].ContentId;
                    images.Add(fullAttach);
                }
            }

            return images;
        }

        /// <summary>
        /// Downloads one attachment by id with the full extended property list. It returns null on
        /// any non-Success response or an empty result and never throws for server-side failures.
        /// </summary>
        public AttachmentType GetAttachment(AttachmentIdType AttachID)
        {
            GetAttachmentType getAttachmentType = new GetAttachmentType();

            RequestAttachmentIdType[] attachmentIds = new RequestAttachmentIdType[1];
            attachmentIds[0] = new RequestAttachmentIdType();
            attachmentIds[0].Id = AttachID.Id;

            getAttachmentType.AttachmentIds = attachmentIds;
            getAttachmentType.AttachmentShape = new AttachmentResponseShapeType();

            var pathTypeArray = GetAllPathToExtFldArrayFull();
            getAttachmentType.AttachmentShape.AdditionalProperties = pathTypeArray;

            GetAttachmentResponseType getAttachmentResponse = m_mailbox.GetAttachment(getAttachmentType);

            AttachmentInfoResponseMessageType attInfo = getAttachmentResponse.ResponseMessages.Items[0] as AttachmentInfoResponseMessageType;
            if (attInfo != null && attInfo.ResponseClass == ResponseClassType.Success)
            {
                if (attInfo.Attachments != null && attInfo.Attachments.Length > 0)
                {
                    return attInfo.Attachments[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the raw bytes only for file attachments; item attachments and null give null.
        /// </summary>
        public byte[] GetAttachmentContent(AttachmentType attach)
        {
            if (attach is FileAttachmentType)
            {
                FileAttachmentType fat = attach as FileAttachmentType;
                return fat.Content;
            }
            return null;
        }

        /// <summary>
        /// Checks whether the XML's mailbox GUID equals this mailbox's. The parser always uses
        /// Exchange2013 here, whatever was negotiated, and before GetConnectionFolderId the stored
        /// GUID is null, so a non-null GUID from the XML then compares unequal.
        /// </summary>
        public bool IsOriginal(string inXML)
        {
            XmlItemParser itemParser = new XmlItemParser(inXML, this, ExchangeVersionType.Exchange2013);
            string szGuid = itemParser.GetMailboxGUID();

            // Check Mailbox GUID
            if (szGuid != m_MailboxGUID)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Injects one item: parse the XML, optionally check the mailbox GUID, create the item,
        /// upload its attachments, then move it if a fallback folder was used. Without bNeedItem
        /// the parsed item is returned; with it, the item is re-read from the server. Failures
        /// after creation hard-delete the new item before throwing.
        /// </summary>
        public ItemType CreateNewItem(string inXML, string destFolder, bool bCheckGUID = false, bool bNeedItem = false)
        {
            XmlItemParser itemParser = new XmlItemParser(inXML, this, verES);

            // The GUID check runs only when both the caller asks for it and the static flag is on,
            // so SetIsThrowMailboxMismatchExceptionFlag(false) disables it for every instance.
            if (bCheckGUID && m_IsThrowMailboxMismatchException)
            {
                string szGuid = itemParser.GetMailboxGUID();

                // Check Mailbox GUID
                if (szGuid != m_MailboxGUID)
                {
                    throw new EswMailboxMismatchException("Mismatch mailboxes");
                }
            }

            try
            {
                bool isDestFolderCorrect = false;
                string itemId = string.Empty, itemKey = string.Empty;

                ItemType item = itemParser.GetItem();

                // May change calendar time zone ids to "UTC" before the create request is sent.
                CheckTimeZoneCompability(ref item);

                FolderIdType fit = new FolderIdType();
                fit.Id = destFolder;

                BaseResponseMessageType resultCreate = __CreateItem(item, fit);

                ResponseMessageType respMsg = resultCreate.ResponseMessages.Items[0];

                // When the server rejects the folder type, the item is created in the matching
                // distinguished folder: calendar items in calendar, tasks in tasks, contacts in
                // contacts and post items in drafts. The flag set below records that a move to the
                // requested folder must follow.
                if (respMsg.ResponseClass != ResponseClassType.Success)
                {
                    if (respMsg.ResponseCode == ResponseCodeType.ErrorCannotCreateCalendarItemInNonCalendarFolder ||
                        respMsg.ResponseCode == ResponseCodeType.ErrorCannotCreateTaskInNonTaskFolder ||
                        respMsg.ResponseCode == ResponseCodeType.ErrorCannotCreateContactInNonContactFolder ||
                        respMsg.ResponseCode == ResponseCodeType.ErrorCannotCreatePostItemInNonMailFolder)
                    {
                        var systemFolderId = new DistinguishedFolderIdType();
                        systemFolderId.Id = DistinguishedFolderIdNameType.calendar;
                        switch (respMsg.ResponseCode)
                        {
                            case ResponseCodeType.ErrorCannotCreateCalendarItemInNonCalendarFolder:
                                systemFolderId.Id = DistinguishedFolderIdNameType.calendar;
                                break;

                            case ResponseCodeType.ErrorCannotCreateTaskInNonTaskFolder:
                                systemFolderId.Id = DistinguishedFolderIdNameType.tasks;
                                break;

                            case ResponseCodeType.ErrorCannotCreateContactInNonContactFolder:
                                systemFolderId.Id = DistinguishedFolderIdNameType.contacts;
                                break;

                            case ResponseCodeType.ErrorCannotCreatePostItemInNonMailFolder:
                                systemFolderId.Id = DistinguishedFolderIdNameType.drafts;
                                break;

                            default:
                                return null;
                        }

                        //Forcely create item in another system folder
                        resultCreate = __CreateItem(item, systemFolderId);
                        respMsg = resultCreate.ResponseMessages.Items[0];

                        // Set even if the retry fails; the check below throws in that case, so the
                        // move is never reached.
                        isDestFolderCorrect = true;
                    }

                    // Any other failure, or a failed retry, becomes a typed exception through
                    // GetException, and no item is left to clean up.
                    if (respMsg.ResponseClass != ResponseClassType.Success)
                    {
                        throw GetException(respMsg);
                    }
                }

                ItemInfoResponseMessageType itemCreateResponse = (ItemInfoResponseMessageType)respMsg;
                // A single item is sent, so this loop leaves itemId and itemKey holding that
                // item's id and change key.
                foreach (ItemType createdItem in itemCreateResponse.Items.Items)
                {
                    itemId    = createdItem.ItemId.Id;
                    itemKey = createdItem.ItemId.ChangeKey;
                }

                //Uploading Attachments File/Folder
                AttachmentType[] atts = itemParser.GetAttachments();
                // Attachments are uploaded one per CreateAttachment request, reusing a one-element
                // array. On the first failure the new item is hard-deleted before the exception
                // propagates, so the caller sees either a complete item or none.
                if (atts != null)
                {
                    CreateAttachmentType attachCrType = new CreateAttachmentType();
                    attachCrType.ParentItemId = new ItemIdType();
                    attachCrType.ParentItemId.Id = itemId;
                    attachCrType.Attachments = new AttachmentType[1];

                    foreach (AttachmentType at in atts)
                    {
                        attachCrType.Attachments[0] = at;
                        try
                        {
                            CreateAttachmentResponseType responseCrAt = m_mailbox.CreateAttachment(attachCrType);

                            for (int i = 0; i < responseCrAt.ResponseMessages.Items.Length; i++)
                            {
                                if (responseCrAt.ResponseMessages.Items[i].ResponseClass == ResponseClassType.Success)
                                {
                                    if (i == responseCrAt.ResponseMessages.Items.Length - 1)
                                    {
                                        AttachmentInfoResponseMessageType attResp = responseCrAt.ResponseMessages.Items[0] as AttachmentInfoResponseMessageType;
                                        string attChangeKey = attResp.Attachments[0].AttachmentId.RootItemChangeKey;
                                    }
                                }
                                else
                                {
                                    string errMsg = string.Format("Create attachment error: {0} Name: {1} Item: {2}", 
                                        responseCrAt.ResponseMessages.Items[i].MessageText,
                                        attachCrType.Attachments[i].Name,
                                        item.Subject);

                                    Logger.WriteLine(errMsg);
                                    // Deletes the partly built item before reporting the
                                    // attachment failure.
                                    DeleteItem(itemId);
                                    Logger.WriteLine(string.Format("Item deleted: \"{0}\"", item.Subject));
                                    throw GetException(responseCrAt.ResponseMessages.Items[i]);
                                }
                            }
                        }
                        catch (EswException)
                        {
                            // EswException subclasses pass through unchanged and skip the cleanup
                            // in the next handler.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Transport errors and other exceptions that are not EswException
                            // delete the item and are wrapped in EswBadItemException with the
                            // original as inner exception.
                            DeleteItem(itemId);
                            Logger.WriteLine(string.Format("Item deleted: \"{0}\"", item.Subject));
                            throw new EswBadItemException(ex.Message, ex);
                        }
                    }
                }


                // When bNeedItem is set, the server copy replaces the parsed item here, so
                // FindOneItem below matches on the server's creation time and subject.
                if (bNeedItem)
                    item = GetItem(itemId);

                // The move uses the id from the fallback create response, and its response
                // replaces resultCreate and respMsg.
                if (isDestFolderCorrect)
                {
                    //Moving item to target folder
                    resultCreate = __MoveItem(((ItemInfoResponseMessageType)resultCreate.ResponseMessages.Items[0]).Items.Items[0].ItemId, fit);

                    respMsg = resultCreate.ResponseMessages.Items[0];
                    if (respMsg.ResponseClass != ResponseClassType.Success)
                    {
                        DeleteItem(itemId);
                        // A failed move deletes the item from the fallback folder, so no copy
                        // stays outside the requested destination.
                        throw GetException(respMsg);
                    }

                    // The item's id changes with the move. It is read from the move response or,
                    // when that carries no items, found again with FindOneItem, and then the item
                    // is re-fetched.
                    if (bNeedItem)
                    {
                        ItemInfoResponseMessageType moveResponseItems = respMsg as ItemInfoResponseMessageType;
                        if (moveResponseItems.Items.Items != null)
                        {
                            ItemType movedItem = moveResponseItems.Items.Items[0];
                            itemId = movedItem.ItemId.Id;                            
                        }
                        else
                        {
                            // The search runs in the requested folder, using the subject and
                            // creation time of the item re-read before the move.
                            ItemIdType newItemIdType = FindOneItem(fit.Id, item);
                            if(newItemIdType == null)
                                throw new EswException("Can`t find item after MoveTo()");

                            itemId = newItemIdType.Id;
                        }

                        item = GetItem(itemId);
                    }
                }

                return item;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success and failure alike. When the process working set exceeds 500 MB
                // (524,288,000 bytes), a full garbage collection is forced.
                itemParser = null;

                long l_bytes;
                using (Process current = Process.GetCurrentProcess())
                {
                    l_bytes = current.WorkingSet64;
                }
                if (l_bytes > (500 * 1024 * 1024))
                {
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Hard-deletes one item without sending meeting cancellations and covers all task
        /// occurrences. It throws EswException for Error responses, ignores warnings, and otherwise
        /// returns true.
        /// </summary>
        public bool DeleteItem(string ItemId)
        {
            DeleteItemType request = new DeleteItemType();
            request.DeleteType = DisposalType.HardDelete;

            ItemIdType[] idType = new ItemIdType[1];
            idType[0] = new ItemIdType();
            idType[0].Id = ItemId;
            request.ItemIds = idType;

            request.SendMeetingCancellations = CalendarItemCreateOrDeleteOperationType.SendToNone;
            request.SendMeetingCancellationsSpecified = true;

            request.AffectedTaskOccurrences = AffectedTaskOccurrencesType.AllOccurrences;
            request.AffectedTaskOccurrencesSpecified = true;


            DeleteItemResponseType response = m_mailbox.DeleteItem(request);

            ResponseMessageType[] rmt = response.ResponseMessages.Items;

            foreach (ResponseMessageType rm in rmt)
            {
                if (rm.ResponseClass == ResponseClassType.Error)
                {
                    throw new EswException(rm.MessageText);
                }
            }

            return true;
        }

        /// <summary>
        /// Creates a folder under destFolderId with the name trimmed of spaces. When the server
        /// reports that the name exists, it retries with "name(1)", "name(2)" and so on, and passes
        /// the name that succeeded back through folderName. Example: if "Reports" and "Reports(1)"
        /// exist, the folder becomes "Reports(2)". Any other error throws EswCreateFolderException.
        /// </summary>
        public string CreateFolder(string destFolderId, ref string folderName, string type)
        {
            FolderType ft = new FolderType();
            ft.DisplayName = folderName.Trim(new char[] { ' ' });
            ft.FolderClass = type;
            CreateFolderResponseType response;
            TargetFolderIdType target = new TargetFolderIdType();
            FolderIdType folderId = new FolderIdType();
            folderId.Id = destFolderId;
            target.Item = folderId;

            CreateFolderType cft = new CreateFolderType();
            cft.Folders = new FolderType[] { ft };
            cft.ParentFolderId = target;

            // Call the EWS service.
            int i = 0;
            while(true)
            {
                response = m_mailbox.CreateFolder(cft);

                foreach (ResponseMessageType resp in response.ResponseMessages.Items)
                {
                    FolderInfoResponseMessageType fCrResponse = (FolderInfoResponseMessageType)resp;
                    if (fCrResponse.ResponseClass == ResponseClassType.Error)
                    {
                        Logger.WriteError(ft, fCrResponse.MessageText);
                        // Only a name clash leads to a retry; every other error code stops the
                        // loop with an exception.
                        if (fCrResponse.ResponseCode != ResponseCodeType.ErrorFolderExists)
                        {
                            throw new EswCreateFolderException(fCrResponse.MessageText);
                        }
                        else
                        {
                            // The counter grows across retries, so each attempt tries the next
                            // suffix.
                            ft.DisplayName = string.Format("{0}({1})", folderName, ++i);
                        }
                    }
                    else
                    {
                        // The caller's folderName receives the name the server accepted.
                        folderName = ft.DisplayName;
                        return fCrResponse.Folders[0].FolderId.Id;
                    }
                }
            }
        }

		/// <summary>
		/// Sends the delete, then repeats it up to five more times at 5-second intervals and stops
		/// early once the server answers ErrorItemNotFound, which is taken as proof the folder is
		/// gone. At worst this means six requests and about 25 seconds of waiting. Only the last
		/// response is checked, and it throws only for errors other than ErrorItemNotFound.
		/// </summary>
		public bool DeleteFolder(string folderID)
		{
			DeleteFolderType dft = new DeleteFolderType();
			dft.DeleteType = DisposalType.HardDelete;
			FolderIdType[] fit = new FolderIdType[1];
			fit[0] = new FolderIdType();
			fit[0].Id = folderID;
			dft.FolderIds = fit;
		  
			DeleteFolderResponseType response = m_mailbox.DeleteFolder(dft);
			for (int i = 0; i < 5; i++)
			{
				Thread.Sleep(5000);
				response = m_mailbox.DeleteFolder(dft);
				if (response.ResponseMessages.Items[0].ResponseCode == ResponseCodeType.ErrorItemNotFound)
				{
					break;
				}
			}

			ResponseMessageType[] rmt = response.ResponseMessages.Items;
		  
			foreach(ResponseMessageType rm in rmt)
			{
				// A not-found answer counts as success, because a repeated delete of a folder
				// already removed returns it.
				if(rm.ResponseCode != ResponseCodeType.ErrorItemNotFound && rm.ResponseClass == ResponseClassType.Error)
				{
					throw new EswException(rm.MessageText);
				}
			}

			return true;
		}
              
        /// <summary>
        /// Renames a folder through UpdateFolder, which needs the current change key fetched by
        /// GetFullFolderID first. An error response throws EswEditFolderException; otherwise it
        /// returns true.
        /// </summary>
        public bool RenameFolder(string EWSid, string newName)
        {
            // Costs an extra GetFolder request on every rename, only to read the change key.
            FolderIdType folderId = GetFullFolderID(EWSid);

            FolderChangeType folderChange = new FolderChangeType();
            folderChange.Item = folderId;

            SetFolderFieldType setNameField = new SetFolderFieldType();

            PathToUnindexedFieldType pathToUpdate = new PathToUnindexedFieldType();
            pathToUpdate.FieldURI = UnindexedFieldURIType.folderDisplayName;

            FolderType folder = new FolderType();
            folder.DisplayName = newName;

            setNameField.Item = pathToUpdate;
            setNameField.Item1 = folder;

            folderChange.Updates = new FolderChangeDescriptionType[] { setNameField };

            UpdateFolderType updateFolderRequest = new UpdateFolderType();
            updateFolderRequest.FolderChanges = new FolderChangeType[] { folderChange };

            UpdateFolderResponseType updateFolderResponse = m_mailbox.UpdateFolder(updateFolderRequest);

            ArrayOfResponseMessagesType UpdFldResp = updateFolderResponse.ResponseMessages;
            ResponseMessageType[] resMsg = UpdFldResp.Items;

            if (resMsg[0].ResponseClass == ResponseClassType.Error)
            {
                throw new EswEditFolderException(resMsg[0].MessageText);
            }

            return true;
        }

		/// <summary>
		/// Re-reads the item with the full property set and serializes it with XmlCreator, the
		/// reverse of the parsing done in CreateNewItem.
		/// </summary>
		public string CreateItemXml(string itemID)
        {
            ItemType item = GetItem(itemID);

            XmlCreator xml = new XmlCreator();
            return xml.CreateXml(item, this);
        }

        /// <summary>
        /// Reads only the item path from the XML, with no manager passed to the parser, and
        /// resolves it through GetFolderIdByPath. Missing folders are created and raise
        /// OnFolderCreateInMailbox, and the returned folder id is the destination to pass to
        /// CreateNewItem.
        /// </summary>
        public string CreateItemPath(string inXML)
        {
            XmlItemParser itemParser = new XmlItemParser(inXML, null, ExchangeVersionType.Exchange2013);
            string itemPath = itemParser.GetItemPath();

            return GetFolderIdByPath(itemPath, false);
        }
        #endregion PublicMethods
    }
}
