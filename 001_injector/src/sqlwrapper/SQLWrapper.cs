/*
 * Presents SQL Server instances to the host as a browsable tree of servers, databases, folders,
 * tables, views, programmability objects and table rows, and also writes scripts and data back
 * into a database. Connect registers a server manager and hands out UI ids. The browsing calls
 * (GetSubLayer, GetSubCnt, GetItemsCnt, the item-page methods, GetDataNode and GetDataItem)
 * resolve any UI id by climbing parent links in _objectIdTable to its server manager and database
 * name, so they only find data after Connect has run. Table CREATE scripts and per-row INSERT
 * statements are generated from manager queries and cached in _objectDescriptionTable.
 * CreateObject, ExportRow, ExportRowOriginal and the table checks parse incoming scripts, rename
 * targets and pass buffers to the manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using System.Text;


namespace injector.sqlwrapper
{
    /// <summary>
    /// All state is held per instance in the three dictionaries and the id counter. The methods
    /// shown add entries but never remove any, so every node the host has opened stays resolvable
    /// for the life of the object.
    /// </summary>
    public class SQLWrapper : iInjector
    {
        #region Fields

        #region Private Fields

        /// <summary>
        /// Maps the UI id of each TYPE_ROOT entry to its manager. Connect adds both under the same
        /// key, which is what lets GetServerByChildId index this dictionary once its climb reaches
        /// a root entry.
        /// </summary>
        private readonly Dictionary<ulong, SQLServerManager> _serverManagers = new Dictionary<ulong, SQLServerManager>();
        /// <summary>
        /// Maps each UI id to the object's SQL-side id, type, parent ObjId, name, schema and paging
        /// counters. Keys come only from GetNextUiId, so Add never meets a duplicate key. Reverse
        /// lookups scan every entry, so their cost grows with the number of nodes opened.
        /// </summary>
        private readonly Dictionary<ulong, ObjInfo> _objectIdTable = new Dictionary<ulong, ObjInfo>();
        /// <summary>
        /// Cache of generated scripts. The outer key is a parent UI id: the table's folder for
        /// CREATE TABLE scripts, the table itself for row INSERTs. The inner key is the SQL table
        /// id or the row id.
        /// </summary>
        private readonly Dictionary<ulong, Dictionary<ulong, string>> _objectDescriptionTable = new Dictionary<ulong, Dictionary<ulong, string>>();
        /// <summary>
        /// GetNextUiId returns the value and then increments it, so the first UI id handed out is
        /// 2^60 (1152921504606846976) and the next is 2^60 + 1. The counter starts far from zero,
        /// so 0 stays free as the not-found result of GetUIIdByObjId and GetUIIDByObjectName.
        /// </summary>
        private ulong _currentId = (ulong)1 << 60;  //SqlServer ids = 2^60 + serverId;


        #endregion

        #region Public Fields




        #endregion

        #endregion

        #region Properties

        #region Private Properties
        private bool IsLocalTimeZone { get; set; }
        #endregion

        #region Public Properties





        #endregion

        #endregion

        #region Events 

        #region  Public Events

        /// <summary>
        /// The call of connection attempt
        /// </summary>
        public event ReconnectionDeleg ReconnectionAttempt;

        #endregion

        #endregion

        #region  Public Methods
        /// <summary>
        /// No connection is made here. All tables start empty, and the first Connect call fills
        /// them.
        /// </summary>
        public SQLWrapper(List<InitParam> initParams = null)
        {
        }

        /// <summary>
        /// Connect to SQLServer
        /// </summary>
        /// <param name="connect">Settings to connect</param>
        /// <returns>Container objects</returns>
        public ConnectionNodes Connect(ConnectionParameters connect)
        {
            // The source name of the parameters becomes the database name, and the public-folder
            // flag is passed as false. The call then goes on through the nine-argument overload to
            // the five-argument one.
            return Connect(connect.domain, connect.username, connect.password, connect.sourceName, connect.bUseDefaultCredentials, false);
        }

        /// <summary>
        /// Connect to SQLServer
        /// </summary>
        /// <param name="domain">Server name</param>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="databaseName">Database name</param>
        /// <param name="bDefaultCredential">Use the Default</param>
        /// <param name="bIsPublicFolder">Not used</param>
        /// <param name="truncateDomain">Not used</param>
        /// <returns>Container objects</returns>
        public ConnectionNodes Connect(string domain, string username, string password, string databaseName, bool bDefaultCredential = false, bool bIsPublicFolder = false, 
                                       bool truncateDomain = true,
                                       bool bIsOriginal = false,
                                       string sDBVersion = null)
        {
            // Only the domain, credentials, default-credential flag and database name go on to the
            // working overload. The public-folder, truncate, original and version arguments stop
            // here.
            return Connect(domain, username, password, bDefaultCredential, databaseName);
        }

        /// <summary>
        /// Connect to SQLServer
        /// </summary>
        /// <param name="domain">Server name</param>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="bDefaultCredential">Use the Default</param>
        /// <returns>Container objects</returns>
        public ConnectionNodes Connect(string domain, string username, string password, bool bDefaultCredential)
        {
            return Connect(domain, username, password, bDefaultCredential, "");
        }

        /// <summary>
        /// Connect to SQLServer
        /// </summary>
        /// <param name="domain">Server name</param>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="bDefaultCredential">Use the Default</param>
        /// <param name="dbName">Database name</param>
        /// <returns>Container objects</returns>
        public ConnectionNodes Connect(string domain, string username, string password, bool bDefaultCredential, string dbName) // raise Exception
        {
            // Builds a manager, finds or registers its UI id, and lists the databases. It returns
            // one server node plus one child node per database. The catch blocks rethrow every
            // failure, logging only those that are not SQLWException.
            try
            {
                Logger.WriteLine(string.Format("[{0}] ConnectToSQLServer()>>", DateTime.Now ));

                // Stays 0 only until one of the two branches below sets the server's UI id.
                ulong objUiServerId = 0;

                // A new manager is built on every call. Whether an earlier registration is reused
                // depends only on SQLServerManager.Equals, through ContainsValue and the loop
                // below.
                var server = new SQLServerManager(domain, username, password, bDefaultCredential, dbName);
                
                // The password is left out of this log entry.
                Logger.WriteLine($@"	domain = {domain}
	username = {username}
	DefaultCredential={bDefaultCredential}
	dbName= {dbName}");

                // All-zero placeholder parent for the server node. A climb that passes the server
                // reaches Id 0, which has no entry, so the lookups return null there.
                var parentId = new ObjId { Id = 0, RootId = 0, Type = 0 };
                // The loop keeps the last key whose manager equals the new one. A manager is only
                // added when no equal one is present, so at most one key matches.
                if (_serverManagers.ContainsValue(server))
                {
                    foreach (var item in _serverManagers)
                    {
                        if (item.Value.Equals(server))
                            objUiServerId = item.Key;
                    }
                }
                else
                {
                    // The server's SQL-side id is itself a fresh counter value, so the reverse
                    // lookup never finds it and a second value becomes the key. On the first
                    // connect, objId is 2^60 and the returned UI id is 2^60 + 1.
                    objUiServerId = AddobjectToIdTable(GetNextUiId(), parentId, ObjectTypes.TYPE_ROOT);
                    // Registered under the same UI id as its TYPE_ROOT entry, which is the id
                    // GetServerByChildId uses to index this dictionary.
                    _serverManagers.Add(objUiServerId, server);
                }

                // An empty list aborts the connect with SQLDBNotFoundException. The server entry
                // added above stays in both tables, and a later equal Connect reuses it.
                var serverDBList = server.GetDbList(dbName);
                if (serverDBList.Count == 0)
                    throw new SQLDBNotFoundException("@@ConnectForms/SqlServer/Messages/SpecifiedDatabaseNotFound@@");
                var node = new NodeInfo { ObjectSource = ObjectSourcesTypes.SQL_SERVER_DATA_SOURCE };
                var rootNodes = new List<NodeInfo>();

                // The server's own UI id is the RootId its databases are matched on, so databases of
                // two servers with the same database_id get UI ids of their own.
                var objIdServer = new ObjId { Id = objUiServerId, Parent = parentId, RootId = objUiServerId };
                // The reconnection handler below reads server.Id only when it fires, so the host
                // receives this ObjId for the server.
                server.Id = objIdServer;

                // Each Connect call subscribes one lambda on its own new manager. The lambda
                // forwards the attempt number and lost flag to this class's ReconnectionAttempt
                // only if the host subscribed.
                server.ReconnectionAttempt += (connectionNumber, connectionLost) =>
                {
                    if (ReconnectionAttempt != null)
                        ReconnectionAttempt(server.Id, connectionNumber, connectionLost);
                };
                node.Description.DataState = DataState.OBJ_STATE_LOADED;
                node.Description.obj_id = objIdServer;
                node.Description.Parent = parentId;
                // The server node's Description.RootId is 0 (the placeholder's Id), while its
                // obj_id carries its own UI id as RootId.
                node.Description.RootId = parentId.Id;
                node.Description.Alias = "Server";
                node.CountType = SubView.NONE;
                node.ListMode = ListMode.NONE;
                node.IconId = (int)IconID.TYPE_DB;
                node.Type = (uint)ObjectTypes.TYPE_ROOT;


                node.Name = domain;

                // Each database is recorded under the key (database.Id, TYPE_DB, server RootId).
                // Reconnecting to the same server therefore returns the same database UI ids. A
                // reused entry keeps the name it was first stored with.
                foreach (var database in serverDBList)
                {
                    var dbNode = new NodeInfo { ObjectSource = ObjectSourcesTypes.SQL_SERVER_DATA_SOURCE };
                    var objIddatabase = new ObjId
                    {
                        Id = AddobjectToIdTable(database.Id, objIdServer, ObjectTypes.TYPE_DB, database.Name),
                        Parent = objIdServer,
                    };

                    dbNode.Description.DataState = DataState.OBJ_STATE_LOADED;
                    dbNode.Description.obj_id = objIddatabase;
                    dbNode.Description.Parent = objIdServer;
                    // A database's RootId is its own UI id. GetSubLayer gives the top folders this
                    // value as RootId, and GetSubLayerItems climbs from it to find the server and
                    // database name.
                    dbNode.Description.RootId = objIddatabase.Id;
                    dbNode.Description.Alias = "DataBase";
                    dbNode.CountType = SubView.NONE;
                    dbNode.ListMode = ListMode.NONE;
                    dbNode.IconId = (int)IconID.TYPE_DB;
                    dbNode.Type = (uint)ObjectTypes.TYPE_DB;
                    dbNode.Name = database.Name;
                    rootNodes.Add(dbNode);
                }
                Logger.WriteLine(string.Format("Sending connection nodes. RootNodesCount = {0}", rootNodes.Count));

                // Pairs the server node with the database nodes; the host receives databases as
                // the server's roots.
                var connectionNode = new ConnectionNodes(node, rootNodes);
                
                return connectionNode;
            }
            catch(SQLWException) // do not log handled exceptions
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                throw;

            }
        }

        
        /// <summary>
        /// Generate the object id
        /// </summary>
        private ulong GetNextUiId()
        {
            // Post-increment: returns the current value and moves the counter on by one.
            return _currentId++;
        }

        /// <summary>
        /// Get-or-add keyed on the SQL id, the type and the parent's RootId. Name and schema are
        /// not part of the key, so a later call with the same id and a different name returns the
        /// old entry unchanged. Matching uses the parent's RootId, not its Id, so siblings under
        /// different folders of one database share a scope.
        /// </summary>
        private ulong AddobjectToIdTable(ulong objId, ObjId parentUiObj, ObjectTypes objType, string objName = "", string objSchema = "")
        {
            var objIdGen = GetUIIdByObjId(objId, parentUiObj, objType);
              
            // Zero means no entry matched, because issued UI ids start at 2^60.
            if (objIdGen == 0)
            {
                return AddobjectToIdTable(GetNextUiId(), objId, parentUiObj, objType, objName, objSchema);
            }

            return objIdGen; 
        }

        /// <summary>
        /// Add information object id dictionary
        /// </summary>
        /// <param name="objUiId">Ui id</param>
        /// <param name="objId">Id</param>
        /// <param name="parentUiObj">The parent object</param>
        /// <param name="objType">Type object</param>
        /// <returns>Id container</returns>
        private ulong AddobjectToIdTable(ulong objUiId, ulong objId, ObjId parentUiObj, ObjectTypes objType, string objName, string objSchema)
        {

            // Each entry gets its own ItemLoadInfo. Its TotalCnt and CurrentCnt drive HaveNext and
            // the start index of the next page in GetItemsPage.
            var objInfo = new ObjInfo
            {
                Id = objId,
                ParentUIObj = parentUiObj,
                Type = objType,
                Name = objName,
                Schema = objSchema,
                LoadInfo = new ItemLoadInfo()
            };
            _objectIdTable.Add(objUiId, objInfo);
            return objUiId;
        }

        /// <summary>
        /// Returns the object information ui id
        /// </summary>
        /// <param name="uiId">Id object ui </param>
        /// <returns>Object information</returns>
        private ObjInfo GetObjInfoByUiId(ulong uiId)
        {
            // Unknown ids yield null. Every public caller treats that as nothing to show and
            // returns an empty or default result.
            if (_objectIdTable.ContainsKey(uiId))
                return _objectIdTable[uiId];
            return null;
        }

        /// <summary>
        /// Returns the object information by id
        /// </summary>
        /// <param name="objId">Id object SQLServer</param>
        /// <param name="parentUIObj">The parent object</param>
        /// <param name="type">Type object</param>
        /// <returns>Object information</returns>
        private ObjInfo GetObjInfoByObjId(ulong objId, ObjId parentUIObj, ObjectTypes type)
        {
            // Linear scan that returns the first match in dictionary enumeration order. It uses
            // the same three criteria as GetUIIdByObjId, which CreateObject calls with the same
            // arguments to get the entry and its key.
            foreach (var ui in _objectIdTable.Keys)
            {
                if (_objectIdTable[ui].Id == objId
                    && _objectIdTable[ui].Type == type
                    &&  _objectIdTable[ui].ParentUIObj.RootId == parentUIObj.RootId )
                    return _objectIdTable[ui];
            }

            return null;
        }

        /// <summary>
        /// Returns the object ui id
        /// </summary>
        /// <param name="objId">Id object SQLServer</param>
        /// <param name="parentUIObj">The parent object</param>
        /// <param name="type">Type object</param>
        /// <returns>Object Id</returns>
        private ulong GetUIIdByObjId(ulong objId, ObjId parentUIObj, ObjectTypes type)
        {
            // Same matching as GetObjInfoByObjId, but returns the key. Zero is the not-found
            // value.
            foreach (var ui in _objectIdTable.Keys)
            {
                if (_objectIdTable[ui].Id == objId
                    && _objectIdTable[ui].Type == type
                    && _objectIdTable[ui].ParentUIObj.RootId == parentUIObj.RootId)
                    return ui;
            }
            return 0;
        }

        /// <summary>
        /// Matches by schema and name instead of SQL id, comparing with ordinal, case-sensitive ==.
        /// Entries recorded with the default empty schema match only an empty schema.
        /// </summary>
        private ulong GetUIIDByObjectName(ObjectName objName, ObjId parentUIObj, ObjectTypes type)
        {
            foreach (var ui in _objectIdTable.Keys)
            {
                if (_objectIdTable[ui].Schema == objName.Schema
                    && _objectIdTable[ui].Name == objName.Name
                    && _objectIdTable[ui].Type == type
                    && _objectIdTable[ui].ParentUIObj.RootId == parentUIObj.RootId)
                    return ui;
            }
            return 0;


        }

        /// <summary>
        /// Return the root object 
        /// </summary>
        /// <param name="uiId">Id object ui</param>
        /// <returns>The root object </returns>
        private SQLServerManager GetServerByChildId(ulong uiId)
        {
            // Climbs through ParentUIObj.Id one level per call until it reaches a TYPE_ROOT entry;
            // for example, row, table, folder, database, server. It returns null once the chain
            // reaches an id with no entry, such as the server placeholder's 0. Every TYPE_ROOT
            // entry is created in Connect together with its manager.
            if (_objectIdTable.ContainsKey(uiId))
            {
                if (_objectIdTable[uiId].Type == ObjectTypes.TYPE_ROOT)
                    return _serverManagers[uiId];
                return GetServerByChildId(_objectIdTable[uiId].ParentUIObj.Id);
            }
            return null;
        }

        /// <summary>
        ///  Return the root  DataBase name 
        /// </summary>
        /// <param name="uiId">Id object ui</param>
        /// <returns>The root object name</returns>
        private string GetDbNameByChildId(ulong uiId)
        {
            // The same climb, stopping at the first TYPE_DB entry and returning the name stored
            // when that entry was created. A server id or an unknown id yields null.
            if (_objectIdTable.ContainsKey(uiId))
            {
                if (_objectIdTable[uiId].Type == ObjectTypes.TYPE_DB)
                    return _objectIdTable[uiId].Name;
                return GetDbNameByChildId(_objectIdTable[uiId].ParentUIObj.Id);
            }
            return null;
        }

        /// <summary>
        /// Open DataBase  NodeInfoList
        /// </summary>
        /// <param name="obj">Object identifier</param>
        /// <param name="folder">Folder Type</param>
        /// <returns>The container object</returns>
        private List<NodeInfo> GetSubLayerItems(ObjId obj, FolderTypes folder, ObjectName itemName = null)
        {
            // Server and database are resolved from obj.RootId, not obj.Id. Callers therefore pass
            // folder ObjIds whose RootId is the database's UI id, as GetSubLayer and CreateObject
            // set it.
            var result = new List<NodeInfo>();
            var objInfo = GetServerByChildId(obj.RootId);
            if (objInfo != null)
            {
                var dbName = GetDbNameByChildId(obj.RootId);
                // The folder's numeric enum value selects the kind of object. A non-null itemName
                // narrows the list to one object (CreateObject passes its target name), and null
                // lists them all.
                var serverInfoList = objInfo.GetItemsList(Convert.ToInt32(folder), dbName, itemName);

                foreach (var item in serverInfoList)
                {
                    var node = new NodeInfo { ObjectSource = ObjectSourcesTypes.SQL_SERVER_DATA_SOURCE };
                    // Each item is recorded under the folder ObjId with its own type. Listing the
                    // same folder again returns the same UI ids, because the key (item id, item
                    // type, database RootId) repeats.
                    var objIdItem = new ObjId
                    {
                        Id = AddobjectToIdTable(item.Id, obj, item.Type, item.Name, item.Schema),
                        Parent = obj
                    };

                    node.Description.DataState = DataState.OBJ_STATE_LOADED;
                    node.Description.obj_id = objIdItem;
                    node.Description.Parent = obj;
                    // Items keep the folder's RootId, which is the database UI id, so their own
                    // children can still find the server.
                    node.Description.RootId = obj.RootId;
                    node.Description.Alias = "Folder";
                    node.Description.Type = (uint)folder;
                    node.CountType = item.CountType;
                    node.ListMode = item.ListMode;
                    node.IconId = (int)item.IconId;
                    node.Type = (uint)item.Type;
                    // The display name is the schema-qualified FullName of ObjectName, not the
                    // bare name.
                    node.Name = new ObjectName(item.Schema, item.Name).FullName;
                    result.Add(node);
                }
            }
            return result;
        }

        /// <summary>
        /// Converts a table schema to string
        /// </summary>
        /// <param name="schemaTable">Table schema</param>
        /// <returns>Table schema as string</returns>
        private string CreateDescriptionForTable(ulong tableID, ulong parentId, DataTable schemaTable, List<IndexInfo> indexInfoList, List<ConstraintInfo> constraintInfoList, List<ConstraintInfo> computedColumns, List<ConstraintInfo> userTypesList, List<ConstraintInfo> collationsList)
        {
            //  if we already have the entry in cache do not create a new one
            if (_objectDescriptionTable.ContainsKey(parentId) && _objectDescriptionTable[parentId].ContainsKey(tableID))
            {
                // Returns an empty string when (parentId, tableID) is already cached. GetDataNode
                // reads the cached script through GetDescriptionById first and only calls here
                // when that read is empty.
                return "";
            }

            var str = "";
            var tableFields = "";
            var tablePrimaryKeys = "";

            // Seed and step default to 1 and 1. They are taken from the first primary-key column
            // when the DataTable has one, and apply to every identity column; a key with seed 100
            // and step 5 gives IDENTITY (100,5).
            var seed = 1L;
            var step = 1L;
           
            if (schemaTable.PrimaryKey.Length > 0)
            {
                seed = schemaTable.PrimaryKey[0].AutoIncrementSeed;
                step = schemaTable.PrimaryKey[0].AutoIncrementStep;
            }

            // Each schema row describes one column. The row fields read below must exist in the
            // table, or the indexer throws and GetDataNode logs the error.
            foreach (DataRow row in schemaTable.Rows)
            {

                var sqlClrOptions = "";
                var identityStr = "";

                string dataTypeName = row["DataTypeName"].ToString();
               
                // A user-defined type found for the column by name replaces the base type name.
                // The replacement also blocks the length and precision suffix and clears the
                // collation further down.
                if (userTypesList.Count > 0)
                {
                    var userType = userTypesList.Find(ut => ut.ColumnName == row["ColumnName"].ToString());
                    if (userType != null)
                        dataTypeName = userType.TypeName;
                }
                
                var collationStr = "";
                // Becomes, for example, COLLATE Latin1_General_CI_AS when the lookup has a
                // definition for this column name.
                if (collationsList.Count > 0)
                {
                    var collation = collationsList.Find(ut => ut.ColumnName == row["ColumnName"].ToString());
                    if (collation != null)
                        collationStr = string.Format("COLLATE {0}", collation.Definition);
                }

                // Read-only, non-identity columns with a computed definition are scripted as
                // computed columns; other read-only ones (rowversion) are scripted as columns below.
                if ((bool)row["IsReadOnly"] && !(bool)row["IsAutoIncrement"]  && computedColumns.Count > 0)
                {
                    var computed = computedColumns.Find(cc => cc.ColumnName == (String)row["ColumnName"]);
                    if (computed != null)
                    {
                        tableFields += string.Format("\t\t[{0}] AS {1},\r\n", row["ColumnName"], computed.Definition);
                        continue;
                    }
                }

                // Compares the base DataTypeName, so a user type on a uniqueidentifier column
                // still takes this branch. It writes only ROWGUIDCOL and nullability, with no
                // identity or collation.
                if ((string)row["DataTypeName"] == "uniqueidentifier")
                {
                    tableFields += string.Format("\t\t[{0}] [{1}] ROWGUIDCOL {2},\r\n", row["ColumnName"], dataTypeName, 
                        (bool)row["AllowDBNull"] ? "NULL" : "NOT NULL");
                    continue;
                }

                // Sizes and precisions are added only when no user type replaced the name;
                // otherwise the collation found above is dropped.
                if (dataTypeName == row["DataTypeName"].ToString())
                {
                    // The (n)(var)char and (var)binary types get a length; int.MaxValue means max.
                    if (((string)row["DataTypeName"]).EndsWith("char") || ((string)row["DataTypeName"]).EndsWith("binary"))
                        sqlClrOptions = string.Format("({0})", (int)row["ColumnSize"] == int.MaxValue ? "max" : row["ColumnSize"]);
                    // For example, NumericScale 7 gives time(7).
                    if ((string)row["DataTypeName"] == "time")
                        sqlClrOptions = string.Format("({0})", row["NumericScale"]);
                    // For example, precision 18 and scale 2 give decimal(18,2).
                    if ((string)row["DataTypeName"] == "decimal" || (string)row["DataTypeName"] == "numeric")
                        sqlClrOptions = string.Format("({0},{1})", row["NumericPrecision"], row["NumericScale"]);
                } else
                    collationStr = "";

                // IDENTITY is written only when both flags are set; identity columns reach here,
                // because the computed-column branch skips auto-increment columns.
                if (((bool)row["IsIdentity"]) && ((bool)row["IsAutoIncrement"]))
                    identityStr = string.Format("IDENTITY ({0},{1})", seed, step);

                // Empty parts still leave their separating spaces. A non-null decimal(18,2)
                // without identity or collation becomes [Price] [decimal](18,2) followed by three
                // spaces and NOT NULL,.
                tableFields += string.Format("\t\t[{0}] [{1}]{2} {3} {4} {5},\r\n", row["ColumnName"], dataTypeName,
                    sqlClrOptions, identityStr, collationStr, ((bool)row["AllowDBNull"]) ? "NULL" : "NOT NULL");
            }
            // Removes the comma after the last column line. With no column rows at all,
            // LastIndexOf gives -1 and Remove throws ArgumentOutOfRangeException.
            tableFields = tableFields.Remove(tableFields.LastIndexOf(','), 1);
            // Namespace and TableName must already hold schema and name; GetDataNode sets them
            // from the ObjInfo before calling.
            str = string.Format("CREATE TABLE [{0}].[{1}] \r\n(\r\n{2})\r\nGO\r\n\r\n", schemaTable.Namespace, schemaTable.TableName, tableFields);

            // Primary keys and unique constraints are collected into one ALTER TABLE at the end.
            // All other indexes are written as separate CREATE INDEX batches, with XML indexes
            // marked PRIMARY XML.
            foreach (var indexInfo in indexInfoList)
            {
                if (indexInfo.IsPrimaryKey || indexInfo.IsUniqueConstraint)
                {
                    if (indexInfo.IsPrimaryKey)
                        tablePrimaryKeys += string.Format("\r\n\tCONSTRAINT [{0}] PRIMARY KEY  {1}\r\n\t(", indexInfo.Name,
                            indexInfo.TypeName);
                    else
                        tablePrimaryKeys += string.Format("\r\n\tCONSTRAINT [{0}] UNIQUE\r\n\t(", indexInfo.Name);

                    foreach (var column in indexInfo.ColumnsList)
                    {
                        tablePrimaryKeys += string.Format("\r\n\t\t[{0}],", column);
                    }

                    // Drops the comma after the last key column. Each clause keeps its own
                    // trailing comma until the final trim below.
                    tablePrimaryKeys = tablePrimaryKeys.TrimEnd(',');
                    tablePrimaryKeys += "\r\n\t) ON [PRIMARY],";
                    continue;

                }

                // When IsUnique is false or the index is not XML, the empty word leaves a double
                // space, as in CREATE  INDEX; the output is still valid SQL.
                str += string.Format("CREATE {0} {1} INDEX [{2}] ON [{3}].[{4}]\r\n(",
                    indexInfo.IsUnique ? "UNIQUE" : "", indexInfo.TypeName == "XML" ? "PRIMARY XML" : "",
                    indexInfo.Name, schemaTable.Namespace, schemaTable.TableName);

                foreach (var column in indexInfo.ColumnsList)
                {
                    str += string.Format("\r\n\t\t[{0}],", column);
                }

                str = str.TrimEnd(',');
                str += "\r\n) ON [PRIMARY]\r\n\r\nGO\r\n\r\n";
            }

            // The list may hold constraints of other tables, so only entries whose Id equals this
            // table's id are used. Any type other than CHECK_CONSTRAINT is written as a DEFAULT
            // for its column.
            var objConstraints = constraintInfoList.FindAll(c => c.Id == (decimal)tableID);
            foreach (var constraint in objConstraints)
            {
                if (constraint.TypeName == "CHECK_CONSTRAINT")
                    tablePrimaryKeys += string.Format("\r\n\tCONSTRAINT [{0}] CHECK ({1}),", constraint.Name, constraint.Definition);
                else
                    tablePrimaryKeys += string.Format("\r\n\tCONSTRAINT [{0}] DEFAULT ({1}) FOR [{2}],", constraint.Name, constraint.Definition, constraint.ColumnName);

            }

            // The ALTER TABLE batch is written only if at least one key, unique, check or default
            // clause was gathered.
            if (!string.IsNullOrEmpty(tablePrimaryKeys))
            {
                
                tablePrimaryKeys = tablePrimaryKeys.TrimEnd(',');
                str += string.Format("ALTER TABLE [{0}].[{1}] WITH NOCHECK ADD", schemaTable.Namespace, schemaTable.TableName);
                str += tablePrimaryKeys;
                str += "\r\n\r\nGO\r\n\r\n";
            }
            // The early return at the top guarantees that tableID is not yet under parentId, so
            // the Add below cannot throw.
            if (!_objectDescriptionTable.ContainsKey(parentId))
            {
                _objectDescriptionTable.Add(parentId, new Dictionary<ulong, string>());
            }
            _objectDescriptionTable[parentId].Add(tableID, str);

            return str;

        }

        /// <summary>
        /// Caches one INSERT statement per row under (table UI id, row id). Columns and fields are
        /// matched by position, so each row must have a field for every column. A row id already
        /// cached keeps its first script.
        /// </summary>
        private void CreateDescriptionForTableItem(ulong parentId, TableInfo table)
        {
            foreach (var row in table.Rows)
            {
                var str = "";
                var tableFieldNames = "";
                var tableFieldValues = "";
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    // The same rule as the computed-column branch of CreateDescriptionForTable:
                    // read-only columns are left out unless they are auto-increment, so the INSERT
                    // fits the CREATE script.
                    if (table.Columns[i].IsReadOnly && !table.Columns[i].IsAutoIncrement)
                        continue;

                    // The values follow T-SQL literal forms. A string O'Brien becomes N'O''Brien',
                    // bytes {0x0A, 0xFF} become 0x0AFF, dates become invariant yyyy-MM-dd
                    // HH:mm:ss.fff, and decimals and other values use the invariant culture, so
                    // 1.5 never becomes 1,5.
                    tableFieldNames += string.Format("[{0}], ", table.Columns[i].Name);
                    // Columns with no type are quoted as text, with their quotes doubled.
                    if (table.Columns[i].Type == null)
                        tableFieldValues += string.Format("'{0}', ", row.Fields[i].Value.ToString().Replace("'", "''"));
                    else if (row.Fields[i].Value is DBNull)
                        tableFieldValues += "NULL, ";
                    else if (row.Fields[i].Value is string)
                        tableFieldValues += string.Format("N'{0}', ", ((string)row.Fields[i].Value).Replace("'", "''"));
                    else if (row.Fields[i].Value is DateTime)
                        tableFieldValues += string.Format("'{0}', ", ((DateTime)(row.Fields[i].Value)).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
                    else if (row.Fields[i].Value is DateTimeOffset)
                        tableFieldValues += string.Format("'{0}', ", ((DateTimeOffset)(row.Fields[i].Value)).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF zzz", System.Globalization.CultureInfo.InvariantCulture));
                    else if (row.Fields[i].Value is Guid || row.Fields[i].Value is TimeSpan)
                        tableFieldValues += string.Format("'{0}', ", row.Fields[i].Value);
                    else if (row.Fields[i].Value is decimal)
                        tableFieldValues += string.Format("{0}, ", ((decimal)(row.Fields[i].Value)).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    else if (row.Fields[i].Value is byte[])
                        tableFieldValues += string.Format("0x{0}, ", BitConverter.ToString((byte[])row.Fields[i].Value).Replace("-", ""));
                    else
                        tableFieldValues += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, ", row.Fields[i].Value);


                }

                // Trims trailing spaces, then trailing commas: "[a], [b], " becomes "[a], [b]".
                tableFieldNames = tableFieldNames.TrimEnd(' ');
                tableFieldNames = tableFieldNames.TrimEnd(',');
                tableFieldValues = tableFieldValues.TrimEnd(' ');
                tableFieldValues = tableFieldValues.TrimEnd(',');

                // For example: INSERT [dbo].[T] ([Id], [Name]) then a new line and a tab, then
                // VALUES (1, N'x').
                str = string.Format("INSERT [{0}].[{1}] ({2})\r\n\tVALUES ({3})", table.TableName.Schema, table.TableName.Name, tableFieldNames, tableFieldValues);

                if (!_objectDescriptionTable.ContainsKey(parentId))
                {
                    _objectDescriptionTable.Add(parentId, new Dictionary<ulong, string>());
                }
                // A repeated row id, such as one on a page read twice, keeps the script stored
                // first.
                if (!_objectDescriptionTable[parentId].ContainsKey(row.Id))
                    _objectDescriptionTable[parentId].Add(row.Id, str);

            }
        }

        /// <summary>
        /// Returns the object schema
        /// </summary>
        /// <param name="objDBId">Id object SQLServer</param>
        /// <param name="parentId">The parent object</param>
        /// <returns>Description of the object</returns>
        private string GetDescriptionById(ulong objDBId, ulong parentId)
        {
            // An empty string means not cached; GetDataNode uses this to decide whether to
            // generate the table script.
            if (_objectDescriptionTable.ContainsKey(parentId) && _objectDescriptionTable[parentId].ContainsKey(objDBId))
            {
                return _objectDescriptionTable[parentId][objDBId];
            }
            return "";
        }
        #endregion

        #region iInjector Members

        /// <summary>
        /// Mailbox lookups are not supported here; the call always throws NotSupportedException.
        /// </summary>
        public ConnectionParameters GetConnectionParametersByMailboxGuid(string guid, bool bCheckConnection = true, string username = null, string password = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Open DataBase 
        /// </summary>
        /// <param name="obj">Object identifier</param>
        /// <returns>The container object</returns>
        public List<NodeInfo> GetSubLayer(ObjId obj)
        {
            // Dispatches on the stored type. A database yields its three top folders. A folder
            // yields its items, and Programmability yields four subfolders before its own items.
            // Any other type yields an empty list.
            var result = new List<NodeInfo>();
            try
            {
                var objInfo = GetObjInfoByUiId(obj.Id);
                if (objInfo == null)
                    return result;
                switch (objInfo.Type)
                {

                    case ObjectTypes.TYPE_DB:
                        {
                            // Walks the enum in declaration order, so the nodes appear in that
                            // order. Only Programmability, Tables and Views get past the nested
                            // ifs.
                            foreach (FolderTypes objType in Enum.GetValues(typeof(FolderTypes)))
                            {

                                if (objType != FolderTypes.Programmability)
                                    if (objType != FolderTypes.Tables)
                                        if (objType != FolderTypes.Views)
                                            continue;
                                var node = new NodeInfo { ObjectSource = ObjectSourcesTypes.SQL_SERVER_DATA_SOURCE };
                                // Folder entries are keyed by their enum value, TYPE_FOLDER and
                                // the database's scope. Opening the same database twice returns
                                // the same folder UI ids.
                                var objIdServer = new ObjId
                                {
                                    Id = AddobjectToIdTable(Convert.ToUInt64(objType), obj, ObjectTypes.TYPE_FOLDER),
                                    Parent = obj
                                };
                                node.Description.DataState = DataState.OBJ_STATE_LOADED;
                                node.Description.obj_id = objIdServer;
                                node.Description.Parent = obj;
                                // A top folder's RootId is the database's UI id. GetSubLayerItems
                                // climbs from it to find the server and database name.
                                node.Description.RootId = obj.Id;
                                node.Description.Alias = "Tables";
                                node.CountType = SubView.ONLY_CHILD;
                                node.ListMode = ListMode.NONE;
                                node.IconId = (int)IconID.TYPE_FOLDER;
                                node.Type = (uint)ObjectTypes.TYPE_FOLDER;
                                node.Name = objType.ToString();
                                result.Add(node);
                            }
                            break;
                        }

                    case ObjectTypes.TYPE_FOLDER:
                        {
                            // A folder's SQL-side id holds its FolderTypes value, stored when
                            // GetSubLayer created the entry, so it converts straight back to the
                            // enum.
                            var folder = (FolderTypes)Convert.ToInt32(objInfo.Id);
                            if (folder == FolderTypes.Programmability)
                            {
                                foreach (FolderTypes objType in Enum.GetValues(typeof(FolderTypes)))
                                {
                                    if (objType != FolderTypes.Functions &&
                                        objType != FolderTypes.Procedures &&
                                        objType != FolderTypes.UserTypes &&
                                        objType != FolderTypes.Rules)
                                        continue;

                                    var node = new NodeInfo { ObjectSource = ObjectSourcesTypes.SQL_SERVER_DATA_SOURCE };
                                    // Subfolders are keyed under the Programmability ObjId, but
                                    // matching uses its RootId, which is the database. Their
                                    // distinct enum values keep them apart from the top folders.
                                    var objIdServer = new ObjId
                                    {
                                        Id = AddobjectToIdTable(Convert.ToUInt64(objType), obj, ObjectTypes.TYPE_FOLDER),
                                        Parent = obj
                                    };
                                    node.Description.DataState = DataState.OBJ_STATE_LOADED;
                                    node.Description.obj_id = objIdServer;
                                    node.Description.Parent = obj;
                                    // Subfolders inherit the database UI id as RootId, so their
                                    // item listings resolve the same server and database.
                                    node.Description.RootId = obj.RootId;
                                    node.Description.Alias = "Tables";
                                    node.CountType = SubView.ONLY_CHILD;
                                    node.ListMode = ListMode.NONE;
                                    node.IconId = (int)IconID.TYPE_FOLDER;
                                    node.Type = (uint)ObjectTypes.TYPE_FOLDER;
                                    node.Name = objType.ToString();
                                    result.Add(node);
                                }
                            }
                            // Runs for every folder, Programmability included. Its items are
                            // appended after the four subfolders, using the folder's enum value as
                            // the query kind.
                            result.AddRange(GetSubLayerItems(obj, folder));
                            break;

                        }
                    case ObjectTypes.TYPE_OBJ:
                    default:
                        // Rows and other leaf objects have no children to list.
                        return result;
                }

            }
            catch (Exception ex)
            {
                // The error is logged and the nodes built before the failure are still returned.
                Logger.WriteError(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the items of the object (always empty)
        /// </summary>
        /// <param name="obj">Object identifier</param>
        /// <returns>Empty list</returns>
        public List<ItemInfo> GetItems(ObjId obj)
        {
            // Rows come through GetItemsFirstPage and GetItemsNextPage instead; this list is
            // always empty.
            var result = new List<ItemInfo>();
            return result;
        }

        /// <summary>
        /// Return the number of sub-objects of a given object
        /// </summary>
        /// <param name="obj">Object identifier</param>
        /// <returns>Number folder sub-objects</returns>
        public int GetSubCnt(ObjId obj)
        {
            // Only folders have a count. Programmability reports 4, one per subfolder GetSubLayer
            // adds. Other folders ask the manager for the number of objects of that folder kind in
            // the resolved database. Errors are logged and give 0.
            var count = 0;
            try
            {
                var objInfo = GetObjInfoByUiId(obj.Id);
                if (objInfo == null)
                    return count;
                switch (objInfo.Type)
                {

                    case ObjectTypes.TYPE_FOLDER:
                        {
                            var objManager = GetServerByChildId(obj.Id);
                            if (objManager != null)
                            {
                                var folderType = (FolderTypes)Convert.ToInt32(objInfo.Id);

                                if (folderType == FolderTypes.Programmability)
                                    return 4;

                                var dbName = GetDbNameByChildId(obj.Id);
                                var result = objManager.GetItemsCnt((int)folderType, dbName);
                                count = result;
                            }
                            break;
                        }
                    default:
                        return count;
                }

            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return count;
        }

        /// <summary>
        /// Return the number of subelements of the object
        /// </summary>
        /// <param name="obj">Object identifier</param>
        /// <returns>Folder counter sub-objects</returns>
        public int GetItemsCnt(ObjId obj)
        {
            // Tables, file tables and views query their row count and store it in
            // LoadInfo.TotalCnt. GetItemsPage compares start plus page size against that stored
            // total to set HaveNext, and ExportRow adds inserted rows to it.
            int count = 0;
            try
            {
                var objInfo = GetObjInfoByUiId(obj.Id);
                if (objInfo == null)
                    return count;
                var objManager = GetServerByChildId(obj.Id);
                if (objManager != null)
                {
                    switch (objInfo.Type)
                    {
                        case ObjectTypes.TYPE_FOLDER:
                            // Folders hold objects rather than rows, so their row count is 0.
                            count = 0;
                            break;
                        case ObjectTypes.TYPE_TABLE:
						case ObjectTypes.TYPE_FILETABLE:
                        {
                            var result = objManager.GetTableItemsCnt(GetDbNameByChildId(obj.Id),
                                                                     objInfo.Name, objInfo.Schema);
                            objInfo.LoadInfo.TotalCnt = result;
                            count = result;
                        }
                            break;
                        case ObjectTypes.TYPE_VIEW:
                        {
                            var result = objManager.GetViewItemsCnt(GetDbNameByChildId(obj.Id),
                                                                    objInfo.Name, objInfo.Schema);
                            objInfo.LoadInfo.TotalCnt = result;
                            count = result;
                        }
                            break;
                        default:
                            return count;
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return count;
        }

        /// <summary>
        /// Opens a object
        /// </summary>
        /// <param name="obj">Object identifier</param>
        /// <returns>The value of the object</returns>
        public DataInfo GetDataItem(ObjId obj)
        {
            // Rows (TYPE_OBJ) show the INSERT statement cached when their page was read. Every
            // other type adds a Data with no text set. Errors are logged, and whatever was added
            // before the failure is returned.
            var dataInfo = new DataInfo
            {
                Description = new ObjectInfo(),
                Views = new List<Data>(),
                ObjectSource = ObjectSourcesTypes.SQL_SERVER_DATA_SOURCE
            };
            try
            {
                var objInfo = GetObjInfoByUiId(obj.Id);
                if (objInfo == null)
                    return dataInfo;
                var map = new Data();
                var objManager = GetServerByChildId(obj.Id);


                switch (objInfo.Type)
                {
                    case ObjectTypes.TYPE_OBJ:
                        // The key is the row id under the table's UI id, which is how GetItemsPage
                        // passes obj.Id to CreateDescriptionForTableItem.
                        map.StringValue = GetDescriptionById(objInfo.Id, obj.Parent.Id);

                        map.Type = ViewMode.TEXT_SCRIPT;
                        map.Caption = "@@TabPagesNames/Script@@";
                        break;

                }
                dataInfo.Views.Add(map);
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }

            return dataInfo;
        }

        /// <summary>
        /// Opens a Node
        /// </summary>
        /// <param name="obj">Object identifier</param>
        /// <returns>The value of the object</returns>
        public DataInfo GetDataNode(ObjId obj)
        {
            // Builds one view per node: HTML summaries for servers and databases, a generated
            // CREATE script for tables (built once, then read from cache), and the manager's
            // script for other objects. Folders get no view.
            var dataInfo = new DataInfo
            {
                Description = new ObjectInfo(),
                Views = new List<Data>(),
                ObjectSource = ObjectSourcesTypes.SQL_SERVER_DATA_SOURCE
            };
            try
            {
                var objInfo = GetObjInfoByUiId(obj.Id);
                if (objInfo == null)
                    return dataInfo;
                var map = new Data();
                var objManager = GetServerByChildId(obj.Id);


                switch (objInfo.Type)
                {
                    case ObjectTypes.TYPE_ROOT:
                        // The manager is written through its ToString as the heading, with its
                        // SQLVer value as the version.
                        map.StringValue = string.Format("<H1>{0}</H1>Server version: {1}", objManager, objManager.SQLVer);
                        map.Type = ViewMode.TEXT_HTML;
                        map.Caption = "@@TabPagesNames/ServerInfo@@";
                        break;
                    case ObjectTypes.TYPE_DB:
                        map.StringValue = string.Format("<H1>{0}</H1>Server name: {1}<br>Server version: {2}",
                                                     objInfo.Name, objManager, objManager.SQLVer);
                        map.Type = ViewMode.TEXT_HTML;
                        map.Caption = "@@TabPagesNames/DatabaseInfo@@";
                        break;
                    case ObjectTypes.TYPE_FOLDER:
                        map.StringValue = "folder";
                        map.Type = ViewMode.TEXT_SCRIPT;
                        break;
                    case ObjectTypes.TYPE_TABLE:
                        {
		            // The lookup uses the requested ObjId's Parent.Id, and the generator stores
		            // under the ObjInfo's ParentUIObj.Id. Both are the folder the table was listed
		            // in.
		            var str = GetDescriptionById(objInfo.Id, obj.Parent.Id);
                        if(string.IsNullOrEmpty(str))
                        {
                            var dbName = GetDbNameByChildId(obj.Id);
                            // Six queries against the resolved database: the column schema by
                            // name, then indexes, constraints, user types, computed columns and
                            // collations by the table's SQL id.
                            var schema = objManager.GetTableShema(dbName, new ObjectName(objInfo.Schema, objInfo.Name));
                            var indexInfoList = objManager.GetTableIndexes(dbName, objInfo.Id);
                            var constraintsList = objManager.GetTableConstraints(dbName, objInfo.Id);
                            var userTypesList = objManager.GetTableUserTypes(dbName, objInfo.Id);
                            var columnsExpressionList = objManager.GetTableComputedColumns(dbName, objInfo.Id);
                            var collationsList = objManager.GetTableCollations(dbName, objInfo.Id);
                            // Forces the schema table's name and namespace to the browsed ones,
                            // which CreateDescriptionForTable writes into every statement.
                            schema.TableName = objInfo.Name;
                            schema.Namespace = objInfo.Schema;

                            str = CreateDescriptionForTable(objInfo.Id, objInfo.ParentUIObj.Id, schema, indexInfoList, constraintsList, columnsExpressionList, userTypesList, collationsList);
		            }

                        map.StringValue = str;
                        map.Caption = "@@TabPagesNames/Script@@";
                        map.Type = ViewMode.TEXT_SCRIPT;
                        break;
                    }

                    default:
                        map.Type = ViewMode.TEXT_SCRIPT;
                        map.Caption = "@@TabPagesNames/Script@@";
                        // Covers every type not listed above, such as views and programmability
                        // objects. The manager receives the database name, the SQL id and the
                        // type.
                        map.StringValue = objManager.GetItemScript(GetDbNameByChildId(obj.Id), objInfo.Id, objInfo.Type);
                        break;
                }
                // A folder's placeholder text is built but not added, so folders return an empty
                // Views list.
                if (objInfo.Type != ObjectTypes.TYPE_FOLDER)
                    dataInfo.Views.Add(map);
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return dataInfo;
        }

        /// <summary>
        /// Creates object in the specified folder
        /// </summary>
        /// <param name="objFolder">Container identifier</param>
        /// <param name="inXml">Xml with the data container</param>
        /// <param name="bExportToOriginal">export as original object (defaults false)</param>
        public ItemInfo CreateItemInFolder(ObjId objFolder, string inXml, bool bCheckSid = false, bool bExportToOriginal = false)
        {
            // XML-based item creation is not provided here; the method always returns null.
            return null;
        }
        
        /// <summary>
        /// Create folder
        /// </summary>
        /// <param name="objFolder">Container identifier</param>
        /// <param name="folderName">Name of the new folder</param>
        /// <param name="iconId">Container icon</param>    
        /// <returns>Folder container</returns>
        public NodeInfo CreateFolder(ObjId objFolder, string folderName, IconID iconId = IconID.TYPE_FOLDER)
        {
            // Folder creation, deletion and renaming below all throw NotSupportedException.
            throw new NotSupportedException();
        }


        /// <summary>
        /// Removes the specified object
        /// </summary>
        /// <param name="objItem">Object identifier</param>
        /// <returns>Bolean value</returns>
        public bool DeleteItem(ObjId objItem)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes the specified folder
        /// </summary>
        /// <param name="objFolder">Container identifier</param>
        /// <returns>Bolean value</returns>
        public bool DeleteFolder(ObjId objFolder)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Rename specified container
        /// </summary>
        /// <param name="objFolder">Container identifier</param>
        /// <param name="newName">Container new name</param>
        /// <returns>Bolean value</returns>
        public bool RenameFolder(ObjId objFolder, string newName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets whether the local time zone is used
        /// </summary>
        public void SetLocalTimeZone(bool flag)
        {
            IsLocalTimeZone = flag;

        }

        /// <summary>
        /// Gets the list of diagnostic variables
        /// </summary>
        public List<string> GetDiagnostics(ConnectionParameters connectionParameters)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets the log path
        /// </summary>
        public bool InitLog(string path)
        {
            // Any exception from Logger.SetPath becomes a false result and is not logged.
            try
            {
                Logger.SetPath(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string GetDiagnosticsForExpert(ConnectionParameters connectionParameters)
        {
            throw new NotSupportedException();
        }

        public void CreateFolderOriginal(ObjId objId, string xmlText)
        {
            throw new NotSupportedException();
        }

        public bool IsOriginal(ObjId destination, string p)
        {
            throw new NotSupportedException();
        }

        public event FolderCreateDelegate OnFolderCreate;

        /// <summary>
        /// Raised once per row inside GetItemsPage, before the row joins the result, with the row's
        /// UI id already set.
        /// </summary>
        public event ItemDelegate OnGetItem;

        /// <summary>
        /// Raised after a page of items has been read
        /// </summary>
        public event ItemPageDelegate OnReadedItemsPage;

        /// <summary>
        /// GetItemsFirstPageForm 
        /// </summary>
        /// <param name="obj">ObjId</param>
        /// <param name="itemPage">ItemPage </param>
        /// <returns>List of items</returns>
        public List<ItemInfo> GetItemsFirstPage(ObjId obj, ref ItemPage itemPage)
        {
            // The first page starts at row 0 with a page size of 100.
            return GetItemsPage(obj, ref itemPage, 0, 100);
        }

        /// <summary>
        /// GetItemsNextPageForm 
        /// </summary>
        /// <param name="obj">ObjId</param>
        /// <param name="itemPage">ItemPage </param>
        /// <returns>List of items</returns>
        public List<ItemInfo> GetItemsNextPage(ObjId obj, ref ItemPage itemPage)
        {
            // Continues from the CurrentCnt the previous page stored. After the first page it is
            // 100, so rows 100 to 199 are read next.
            var objInfo = GetObjInfoByUiId(obj.Id);
            if (objInfo == null)
                return new List<ItemInfo>();
            return GetItemsPage(obj, ref itemPage, objInfo.LoadInfo.CurrentCnt, 100);
        }

        /// <summary>
        /// Reads cnt rows starting at startIndex, caches an INSERT per row, and turns each field
        /// into display text. It records each row as a TYPE_OBJ child of the table, raises the
        /// events, and fills itemPage. Errors are logged and give the rows built so far.
        /// </summary>
        private List<ItemInfo> GetItemsPage(ObjId obj, ref ItemPage itemPage, int startIndex, int cnt = 100)
        {
            var result = new List<ItemInfo>();
            try
            {
                var objInfo = GetObjInfoByUiId(obj.Id);
                if (objInfo == null)
                    return result;
                var objManager = GetServerByChildId(obj.Id);

                if (objManager != null)
                {
                    var table = objManager.GetTablePage(GetDbNameByChildId(obj.Id), new ObjectName(objInfo.Schema, objInfo.Name), startIndex,
                                                        cnt);
                    // The INSERT scripts are cached before the display conversion, so GetDataItem
                    // can show any row of the page.
                    CreateDescriptionForTableItem(obj.Id, table);

                    foreach (var row in table.Rows)
                    {
                        var item = new ItemInfo { ObjectSource = ObjectSourcesTypes.SQL_SERVER_DATA_SOURCE };
                        // Fields and columns are matched by position, so a row must not have more
                        // fields than the table has columns.
                        for (var i = 0; i < row.Fields.Count; i++)
                        {
                            var field = new Field();
                            field.Name = table.Columns[i].Name;

                            // Empty arrays show a single space, which is non-empty, so the later
                            // fallbacks leave it alone. Up to 128 bytes show as hex, for example
                            // {1, 2, 255} as 0x0102FF. Longer arrays show a placeholder.
                            if (row.Fields[i].Value is byte[])
                            {
                                if ((row.Fields[i].Value as byte[]).Length > 0)
                                {
                                    if ((row.Fields[i].Value as byte[]).Length > 128)
                                    {
                                        field.Text = "<Binary data>";
                                    }
                                    else
                                        field.Text = string.Format("0x{0}", BitConverter
                                            .ToString((byte[])row.Fields[i].Value).Replace("-", ""));
                                }
                                else
                                {
                                    field.Text = " ";
                                }
                            }

                            if (row.Fields[i].Value is DBNull)
                                field.Text = "NULL";

                            // Unlike the INSERT path, no culture is passed here, so the current
                            // culture formats the pattern.
                            if (row.Fields[i].Value is DateTime)
                                field.Text = ((DateTime)(row.Fields[i].Value)).ToString("yyyy-MM-dd HH:mm:ss.fff");

                            if (row.Fields[i].Value is DateTimeOffset)
                                field.Text = ((DateTimeOffset)(row.Fields[i].Value)).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF zzz");

                            // Money columns and decimals are shown with up to four decimals and no
                            // trailing zeros: 12.5000 becomes 12.5, and 3.00 becomes 3. NULLs
                            // already hold "NULL", so they skip the decimal cast.
                            if (string.IsNullOrEmpty(field.Text))
                            {
                                if ((table.Columns[i].Type != null && table.Columns[i].Type.Contains("money")) || row.Fields[i].Value is decimal)
                                    field.Text = ((decimal)(row.Fields[i].Value)).ToString("0.####");
                            }
                            
                            if (string.IsNullOrEmpty(field.Text) && table.Columns[i].Type == "xml")
                                    field.Text = "<XML data>";

                            // Any value still without text falls back to its own ToString.
                            if (string.IsNullOrEmpty(field.Text))
                                field.Text = row.Fields[i].Value.ToString();
                            
                            
                            field.Type = 1;
                            item.Data.Add(field);

                        }
                        // The row id becomes the SQL-side id of a TYPE_OBJ entry under the table,
                        // so reading the same page again returns the same UI ids.
                        var objIdItem = new ObjId
                         {
                             Id = AddobjectToIdTable(row.Id, obj, ObjectTypes.TYPE_OBJ),
                             Parent = obj
                         };
                        item.Name = table.TableName.FullName;
                        item.Description.DataState = DataState.OBJ_STATE_LOADED;
                        item.Description.obj_id = objIdItem;
                        item.Description.Parent = obj;
                        // A row's RootId is the table's UI id; GetDataItem then finds the row's
                        // script through the row's parent.
                        item.Description.RootId = obj.Id;
                        item.Description.Alias = "Row";
                        item.Description.Type = (uint)ObjectTypes.TYPE_OBJ;
                        if (OnGetItem != null)
                            OnGetItem(item);
                        result.Add(item);
                    }
                    itemPage.Id = obj;
                    // With TotalCnt 250 and pages of 100: start 0 gives 100 < 250, so HaveNext is
                    // true; start 200 gives 300 < 250, so it is false. PageNum is (start + cnt) /
                    // cnt, so start 200 gives page 3.
                    itemPage.HaveNext = startIndex + cnt < objInfo.LoadInfo.TotalCnt;
                    itemPage.HavePrev = startIndex >= cnt;
                    itemPage.ItemsQnt = Convert.ToUInt32(result.Count);
                    itemPage.PageNum = Convert.ToUInt32((startIndex + cnt) / cnt);
                    
                    // The next page starts at start plus cnt even when fewer rows came back.
                    objInfo.LoadInfo.CurrentCnt = startIndex + cnt;
                    if (OnReadedItemsPage != null)
                        OnReadedItemsPage(itemPage);
                }

            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return result;

        }

        #endregion

        /// <summary>
        /// Returns a string list of server names
        /// </summary>
        /// <returns>List of server name </returns>
        public static List<string> GetSQLServersList()
        {
            var result = new List<string>();
            try
            {
                // Browses the network for SQL Server instances through SqlDataSourceEnumerator. A
                // named instance is listed as server\instance, and a default instance by server
                // name alone. Errors are logged, and whatever was gathered is returned.
                var instance = System.Data.Sql.SqlDataSourceEnumerator.Instance;
                var table = instance.GetDataSources();
                foreach (DataRow row in table.Rows)
                {
                    string res;
                    var instanceName = row["InstanceName"].ToString();
                    if (!String.IsNullOrEmpty(instanceName))
                        res = row["ServerName"] + @"\" + row["InstanceName"];
                    else
                        res = row["ServerName"].ToString();
                    result.Add(res);
                }
                result.Sort();
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns a string list of database  names
        /// </summary>
        /// <param name="domain">Server name</param>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="bDefaultCredential">Use the Default</param>
        /// <returns>List of databases </returns>
        public static List<string> GetSQLServerDBList(string domain, string username, string password, bool bDefaultCredential = false) 
        {
            var result = new List<string>();
            try
            {
                // Uses a throwaway manager that is never registered, so nothing here can be
                // browsed afterwards. Handled connection errors are rethrown unlogged; others are
                // logged and give the names read so far.
                var server = new SQLServerManager(domain, username, password, bDefaultCredential, "");
                var serverDBList = server.GetDbList("");

                foreach (var database in serverDBList)
                {
                    result.Add(database.Name);

                }
                result.Sort();
            }
            catch (SQLWException) // do not log handled exceptions
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return result;
        }

        private TableInfo GetTableSchemaFromScript(string script)
        {
            // Splits the script into batches and returns the table name and bracketed column pairs
            // from the first batch whose CREATE statement one of the four patterns matches. It
            // returns null when no batch matches.
            var arrayStr = new List<string>();
            // The separators cover a GO at the start of a line with the line endings this class
            // writes ("GO\r\n") and common LF-only variants; a GO followed by other spacing is not
            // split and stays inside one batch.
            arrayStr.AddRange(script.Split(new[] { "\nGO\r\n", "\nGO\n\n", "\nGO \n", "\nGO\t", "\nGO\n", "\nGO\n\n" }, StringSplitOptions.RemoveEmptyEntries));
            foreach (var strScript in arrayStr)
            {
                Match p = null;
                // Patterns are tried in this order: [schema].[name], then schema.name, then [name]
                // alone, then a bare name. The last two leave group 1 empty. CREATE TABLE
                // [dbo].[Orders] yields dbo and Orders; CREATE TABLE [Orders]( yields an empty
                // schema and Orders.
                for (var r = 0; r < 4; r++)
                {
                    Regex regExp;
                    switch (r)
                    {
                        case 1:
                            regExp = new Regex(@"CREATE\s\w+\s(.+?)\.(.+?)[\s\(]", RegexOptions.IgnoreCase);
                            break;

                        case 2:
                            regExp = new Regex(@"CREATE\s\w+\s()\[(.+?)\][\s\(]", RegexOptions.IgnoreCase);
                            break;
                        case 3:
                            regExp = new Regex(@"CREATE\s\w+\s()(.+?)[\s\(]", RegexOptions.IgnoreCase);
                            break;
                        default:
                            regExp = new Regex(@"CREATE\s\w+\s\[(.+?)\]\.\[(.+?)\]", RegexOptions.IgnoreCase);
                            break;
                    }


                    p = regExp.Match(strScript);
                    if (p.Success)
                        break;

                }
                if (p != null && p.Success)
                {
                    // The word after CREATE is not checked, so a view or procedure batch also
                    // yields a name here.
                    var tableInfo = new TableInfo(new ObjectName(p.Groups[1].Value, p.Groups[2].Value));

                    // Columns are split on a comma at the end of a line, with CRLF (as this class
                    // writes them) or LF line ends.
                    var sqlColumns = strScript.Split(new[] { ",\r\n", ",\n" }, StringSplitOptions.None);
                    foreach (var str in sqlColumns)
                    {
                        // Takes the first two bracketed tokens of each chunk: "[Price]
                        // [decimal](18,2)" yields Price and decimal. Computed columns written as
                        // "[x] AS ..." do not match, so they are not listed.
                        var regExp = new Regex(@"\[(.+?)\]\s+\[(.+?)\]");
                        var m = regExp.Match(str);
                        if (m.Success)
                            tableInfo.Columns.Add(new ColumnItemInfo() { Name = m.Groups[1].Value, Type = m.Groups[2].Value });
                    }
                    // Only the first matching batch is used; any later CREATE statements in the
                    // script are ignored.
                    return tableInfo;


                    
                }
            }
            return null;

        }
        /// <summary>
        /// Renames the scripted table to targetName when the names differ and prefixes its
        /// constraint names. It adds CREATE SCHEMA unless user types are created, and runs the
        /// script through the manager. It then lists the folder filtered to the target name and
        /// returns the new node. Exceptions reach the caller unchanged.
        /// </summary>
        public NodeInfo CreateObject(ObjId databaseId, uint type, string script, string targetName = "")
        {
            try
            {
                // The type value serves both as the folder kind and as the SQL-side id of the
                // folder entry it is looked up by.
                var folder = (FolderTypes)type;
                var targetTableName = new ObjectName(targetName);

                var dbInfo = GetObjInfoByUiId(databaseId.Id);
                if (dbInfo == null)
                    return new NodeInfo();

                // Finds the folder only if the host has already opened this database's folders.
                // Otherwise objDir is null and folderId is 0.
                var objDir = GetObjInfoByObjId(type, databaseId, ObjectTypes.TYPE_FOLDER);
                var folderId = GetUIIdByObjId(type, databaseId, ObjectTypes.TYPE_FOLDER);
                var objManager = GetServerByChildId(databaseId.Id);
                if (objManager != null)
                {
                    var tableInfo = GetTableSchemaFromScript(script);
                    if (tableInfo != null && tableInfo.TableName.FullName != targetTableName.FullName)
                    {
                        var strReg = "";
                        // Picks the first of four patterns, from most to least qualified, that
                        // occurs in the script. If none occurs, the bare-name pattern stays and
                        // the Replace below changes nothing. Group 1 keeps the following space or
                        // parenthesis.
                        for (int i = 0; i < 4; i++)
                        {
                            switch (i)
                            {
                                case 0:
                                    strReg = string.Format(@"\[{0}\]\.\[{1}\]([\s\(])", Regex.Escape(tableInfo.TableName.Schema), Regex.Escape(tableInfo.TableName.Name));
                                    break;
                                case 1:
                                    strReg = string.Format(@"{0}\.{1}([\s\(])", Regex.Escape(tableInfo.TableName.Schema), Regex.Escape(tableInfo.TableName.Name));
                                    break;
                                case 2:
                                    strReg = string.Format(@"\[{0}\]([\s\(])", Regex.Escape(tableInfo.TableName.Name));
                                    break;
                                case 3:
                                    strReg = string.Format(@"{0}([\s\(])", Regex.Escape(tableInfo.TableName.Name));
                                    break;
                            }

                            var regExp = new Regex(strReg);
                            if (regExp.IsMatch(script))
                                break;

                        }

                        // Every occurrence is replaced, including the ON clause of index
                        // statements. [dbo].[Orders] ( with target sales.Orders2 becomes
                        // [sales].[Orders2] (.
                        script = Regex.Replace(script, strReg, m => string.Format("[{0}].[{1}]", targetTableName.Schema, targetTableName.Name) + m.Groups[1].Value);

                        // Each CONSTRAINT [X] becomes CONSTRAINT [Target_X]; PK_Orders with target
                        // Orders2 becomes Orders2_PK_Orders. The matches come from the script as
                        // it was before the loop, and each Replace works on the updated text. The
                        // $ doubling keeps dollar signs in names literal.
                        var regExpCont = new Regex(@"CONSTRAINT\s+\[(.+?)\]\s", RegexOptions.IgnoreCase);
                        foreach (Match m in regExpCont.Matches(script))
                        {
                            var regEx = new Regex(string.Format(@"CONSTRAINT\s+\[{0}\]\s", Regex.Escape(m.Groups[1].Value)));
                            script = regEx.Replace(script, string.Format("CONSTRAINT [{0}_{1}] ", targetTableName.Name, m.Groups[1].Value).Replace("$", "$$"));

                        }

                    }

                    // The CREATE SCHEMA batch uses the target schema and is added even when no
                    // rename took place.
                    if (folder != FolderTypes.UserTypes)
                        script = string.Format("CREATE SCHEMA [{0}]\r\nGO\r\n{1}", targetTableName.Schema, script);
                    objManager.ExecuteSQLScript("", dbInfo.Name, script, folder, targetTableName.FullName);
                    // A folder ObjId rebuilt for the listing. Its RootId is the database UI id, so
                    // GetSubLayerItems can resolve the server and database even when folderId is
                    // 0.
                    var objInfo = new ObjId
                    {
                        Id = folderId,
                        RootId = databaseId.Id,
                        SubId = databaseId.SubId,
                        Type = type,
                        Parent = objDir == null ? null : objDir.ParentUIObj
                    };

                    // The listing records the new object in _objectIdTable as a side effect, so it
                    // is browsable at once.
                    var result = GetSubLayerItems(objInfo, (FolderTypes)type, targetTableName);
                    if (result.Count > 0)
                    {
                        // Only for type value 260 is the node's ObjectsCount filled, through
                        // GetItemsCnt, which also stores that total for paging.
                        if (type == 260)
                            result[0].ObjectsCount = GetItemsCnt(result[0].Description.obj_id);
                        return result[0];
                    }
                }
                
            }
            catch (Exception)
            {
                throw;
            }
            // Returned when no manager resolves or the filtered listing comes back empty.
            return new NodeInfo();
            
        }

        public uint ExportRow(ObjId tableId, byte[] bcpBuffer, ref List<SQLServerInjectionException> errors)
        {
            // Writes a UTF-16 buffer into an already browsed table and adds the inserted count to
            // its TotalCnt so paging includes the new rows. The manager collects per-row failures
            // in errors. Unknown ids or servers give 0, and a negative count makes
            // Convert.ToUInt32 throw OverflowException.
            var objInfo = GetObjInfoByUiId(tableId.Id);
            if (objInfo == null)
                return 0;

            var objManager = GetServerByChildId(tableId.Id);
            if (objManager != null)
            {
                // Encoding.Unicode reads the bytes as UTF-16 little-endian text, so the buffer
                // must be in that encoding.
                var buffer = Encoding.Unicode.GetString(bcpBuffer);
                var rowsCnt = objManager.InsertBCPToTable(GetDbNameByChildId(tableId.Id), new ObjectName(objInfo.Schema, objInfo.Name), ref errors, "", buffer);
                objInfo.LoadInfo.TotalCnt += rowsCnt;
                return Convert.ToUInt32(rowsCnt);
            }
            return 0;
        }

        public uint ExportRowOriginal(ObjId databaseId, byte[] bcpBuffer, string tableScript, ref ObjId destinationTableId, ref List<SQLServerInjectionException> errors, string tableName = "")
        {
            // Like ExportRow, but the target is named by tableName or parsed from tableScript. If
            // tableName is empty and the script yields no table, reading TableName throws
            // NullReferenceException.
            var result = 0;
            var dbInfo = GetObjInfoByUiId(databaseId.Id);
            if (dbInfo == null)
                return 0;

            var objManager = GetServerByChildId(databaseId.Id);
            if (objManager != null)
            {
                var buffer = Encoding.Unicode.GetString(bcpBuffer);
                ObjectName tName;

                if (!String.IsNullOrEmpty(tableName))
                    tName = new ObjectName(tableName);
                else
                {
                    var tableInfo = GetTableSchemaFromScript(tableScript);
                    tName = tableInfo.TableName;
                }
                // Finds the table only if it was already listed under this database, for example
                // by GetSubLayer or by CreateObject's relisting. Without that, rows are still
                // inserted, but destinationTableId is left as the caller passed it.
                var tableId = GetUIIDByObjectName(tName, databaseId, ObjectTypes.TYPE_TABLE);
                if (tableId > 0)
                {
                    var inObjInfo = GetObjInfoByUiId(tableId);
                    // The table's parent entry is its folder. The rebuilt folder and table ObjIds
                    // let the host address the destination table.
                    var folderInfo = GetObjInfoByUiId(inObjInfo.ParentUIObj.Id);
                    var folderId = new ObjId
                        {
                            Id = inObjInfo.ParentUIObj.Id,
                            RootId = databaseId.Id,
                            SubId = databaseId.SubId,
                            Type = (uint) folderInfo.Type,
                            Parent = databaseId
                        };
                    destinationTableId = new ObjId
                        {
                            Id = tableId,
                            RootId = databaseId.Id,
                            SubId = databaseId.SubId,
                            Type = (uint) inObjInfo.Type,
                            Parent = folderId
                        };
                    result = objManager.InsertBCPToTable(dbInfo.Name, tName, ref errors, "", buffer);
                    inObjInfo.LoadInfo.TotalCnt += result;
                }
                else
                {
                    result = objManager.InsertBCPToTable(dbInfo.Name, tName, ref errors, "", buffer);
                }

                return Convert.ToUInt32(result);
            }

            return 0;
        }

        public bool TableIsExists(ObjId databaseId, string script)
        {
            // The table name comes from the script, because the explicit name is empty.
            return TableIsEquals(databaseId, "", script);
        }
        
        public bool ObjectNameIsExists(ObjId databaseId, string name, uint type)
        {
            try
            {
                // Checks a name in the database recorded for databaseId. Unknown databases or
                // servers give false, and exceptions reach the caller.
                var dbInfo = GetObjInfoByUiId(databaseId.Id);
                if (dbInfo == null)
                    return false;

                var objManager = GetServerByChildId(databaseId.Id);
                if (objManager != null)
                {
                    return objManager.ObjectIsExsists(dbInfo.Name, new ObjectName(name));

                }
                return false;
                

            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool TableIsEquals(ObjId databaseId, string tableName, string script)
        {
            try
            {

                var dbInfo = GetObjInfoByUiId(databaseId.Id);
                if (dbInfo == null)
                    return false;

                var objManager = GetServerByChildId(databaseId.Id);
                if (objManager != null)
                {


                    // The target table is read by the explicit name when one is given, otherwise
                    // by the name parsed from the script.
                    var tableInfo = GetTableSchemaFromScript(script);

                    DataTable schemaTable;
                    if (!String.IsNullOrEmpty(tableName))
                        schemaTable = objManager.GetTableShema(dbInfo.Name, new ObjectName(tableName));
                    else
                        schemaTable = objManager.GetTableShema(dbInfo.Name, tableInfo.TableName);

                    var isExists = false;
                    // Each scripted column must exist in the target with the scripted type (a CLR
                    // type's name may come qualified, e.g. "Shop.sys.geography"); any miss returns
                    // false. A script with no parsed columns returns false, and an unparsable
                    // script ends up in the catch and returns false.
                    foreach (var column in tableInfo.Columns)
                    {
                        isExists = false;
                        // Names and types are compared ordinally and case-sensitively. Columns
                        // that exist only in the target are not checked, so the target may have
                        // more columns than the script.
                        foreach (DataRow row in schemaTable.Rows)
                        {
                            if (row["ColumnName"].ToString() == column.Name && (row["DataTypeName"].ToString() == column.Type || row["DataTypeName"].ToString().EndsWith("." + column.Type)))
                            {
                                isExists = true;
                                break;
                            }
                        }
                        if (!isExists)
                            return false;
                    }

                    return isExists;

                }
                return false;

            }
            catch (Exception)
            {
                return false;
            }
            
        }

        /// <summary>
        /// Carries the server's ObjId, set in Connect, together with the manager's attempt number
        /// and whether the connection was lost.
        /// </summary>
        public delegate void ReconnectionDeleg(ObjId serverId, int currentNumber, bool connectionLost);
    }
}
