using System;
using System.Security.Principal;
using injector.eswrapper;

namespace injector
{
    /// <summary>
    /// Collects connection check results; every flag starts false and every string null until a
    /// check fills it in.
    /// </summary>
    public class DiagnosticsInfo
    {
        public string sMailboxGUID;
        public string sCurrentUser;
        public string sHost;

        public bool bADConnected;
        public bool bADMailboxFound;

        public bool bServerPinged;
        public bool bServerPingedWithPort;

        public string impersonationLevel = null;
        public bool bMailboxMatched;
        public string sMbUsername;
        public string sUsername;
        public string SMTP;
        public string sDomainController;
        public bool bUsingImpersonation;
        public string errMessage;

        public DiagnosticsInfo()
        {
            sMailboxGUID = null;
            sCurrentUser = null;
            sHost = null;
            bADConnected = bADMailboxFound = false;
            bServerPinged = bServerPingedWithPort = false;
            impersonationLevel = null;
            bMailboxMatched = false;
            sMbUsername = sUsername = SMTP = null;
            bUsingImpersonation = false;
            errMessage = null;
            sDomainController = null;
        }

        /// <summary>
        /// Copies identity fields from the connection settings; sHost takes the domain, not a
        /// server name.
        /// </summary>
        public DiagnosticsInfo(ConnectionParameters pars): this()
        {
                sMailboxGUID = pars.guid;
                sUsername = pars.username;
                sMbUsername = pars.mbUsername;
                SMTP = pars.sourceName;
                sHost = pars.domain;
                bUsingImpersonation = pars.bUseImpersonation;
                // With default credentials the reported user is the current Windows account,
                // otherwise the configured username.
                sCurrentUser = (pars.bUseDefaultCredentials) ? WindowsIdentity.GetCurrent().Name : pars.username;
        }
    }

    public class EntityInfo
    {
        public AsyncClient.DataTypes.Full.ObjId ID;
        public string name;
        public int itemCnt;
        public int folderCnt;

        public EntityInfo()
        {
        }

        /// <summary>
        /// Parent is set through an object initializer on the existing Parent, so ObjId must create
        /// its Parent before this runs.
        /// </summary>
        public EntityInfo(ulong idObj, ulong idParent, ulong idMailbox, string idEWS, string name, int cntItem = 0, int cntFolder = 0, uint typeObj = 0)
        {
            ID = new AsyncClient.DataTypes.Full.ObjId()
            {
                Id = idObj,
                Parent = { Id = idParent },
                RootId = idMailbox, 
                EWSid = idEWS,
                Type = typeObj
            };
            this.name = name;
            this.itemCnt = cntItem;
            this.folderCnt = cntFolder;
        }
    }

    public class ConnectionNodes
    {
        public AsyncClient.DataTypes.Full.NodeInfo ServerNode { get; set; }
        public System.Collections.Generic.List<AsyncClient.DataTypes.Full.NodeInfo> RootNodes { get; set; }

        public ConnectionNodes(AsyncClient.DataTypes.Full.NodeInfo server, System.Collections.Generic.List<AsyncClient.DataTypes.Full.NodeInfo> rootnodes)
        {
            this.ServerNode = server;
            this.RootNodes = rootnodes;
        }
    }
}
