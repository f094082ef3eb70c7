/*
 * Wraps one SQLConnection and turns requests for catalog listings, object counts, table data
 * pages, object scripts and data loads into T-SQL text sent through it. Most commands are built
 * with String.Format and start with USE [db], so each runs against the named database; names pass
 * through EscapeIdentifier or EscapeIdentifierLiteral before they are placed in the text.
 * ExecuteScripts reads a list file and passes .sql entries to ExecuteSQLScript and .bcp entries to
 * InsertBCPToTable, which takes its column types from GetTableShema. Reconnection events raised by
 * the connection are passed on to this class's own ReconnectionAttempt subscribers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using injector.sqlwrapper;
using System.Net;
using DataTypes = AsyncClient.DataTypes;
using AsyncClient.DataTypes.Full;
using AsyncClient.DataTypes.Enums;

namespace injector.sqlwrapper
{
    public class SQLServerManager
    {
        /// <summary>
        /// Signature of the forwarded reconnection notice; both arguments are handed through
        /// exactly as SQLConnection raised them.
        /// </summary>
        public delegate void ReconnectionDeleg(int currentNumber, bool connectionLost);
        /// <summary>
        /// Raised only from the handler the constructor attaches to the connection's own
        /// ReconnectionAttempt event.
        /// </summary>
        public event ReconnectionDeleg ReconnectionAttempt;
        /// <summary>
        /// Set once in the constructor and read by every member. The constructor rethrows on
        /// failure, so no instance exists without a connection.
        /// </summary>
        SQLConnection ActiveConnection { get; set; }

        /// <summary>
        /// Decides which table queries GetItemsList and GetItemsCnt send, because the is_filetable
        /// filter is added only at SQL110 or above.
        /// </summary>
        public SQLVersions SQLVer
        {
            get
            {
                return ActiveConnection.SQLVer;
            }
        }
        public DataTypes.Full.ObjId Id { get; set; }

        /// <summary>
        /// Two managers are equal when their SQLVer values match and their DataSource values either
        /// match as text or name hosts that share an IP address, with matching instance names.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SQLServerManager))
                return false;
            var connection = obj as SQLServerManager;
            // An empty DataSource on either side gives false, even when obj is this same instance.
            if (string.IsNullOrEmpty(connection.ActiveConnection.DataSource) || string.IsNullOrEmpty(ActiveConnection.DataSource))
                return false;
            if (connection.ActiveConnection.SQLVer == ActiveConnection.SQLVer)
            {
                // Identical text matches at once, without any DNS lookup.
                if (connection.ActiveConnection.DataSource == ActiveConnection.DataSource)
                    return true;
                else
                {
                    // Splits on the backslash into host and instance, so "alpha\A" gives two parts
                    // and a default instance "alpha" gives one. Differing part counts never match,
                    // so a named instance and a default instance on one host are not equal.
                    string[] downParts = connection.ActiveConnection.DataSource.Split('\\');
                    string[] upParts = this.ActiveConnection.DataSource.Split('\\');
                    if (downParts.Length == upParts.Length)
                    {
                        // Both hosts are resolved through DNS on every comparison that reaches
                        // this line; a host that cannot be resolved makes Equals throw.
                        IPAddress[] downIps = Dns.GetHostAddresses(downParts[0]);
                        IPAddress[] upIps = Dns.GetHostAddresses(upParts[0]);
                        bool equalFlag = false;
                        // Compares every pair of addresses; one shared address is enough to set
                        // the flag.
                        foreach (var downIp in downIps)
                        {
                            foreach (var upIp in upIps)
                            {
                                if (downIp.Equals(upIp))
                                    equalFlag = true;
                            }
                        }
                        if (equalFlag)
                        {
                            // The part counts are equal here, so this branch means both sides
                            // carry an instance name, compared case-sensitively. For example
                            // "alpha\A" and "beta\A" are equal when alpha and beta resolve to a
                            // common address, but "alpha\A" and "beta\a" are not.
                            if (downParts.Length == 2 || upParts.Length == 2)
                            {
                                if (downParts[1] == upParts[1])
                                    return true;
                            }
                            else
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the connection through SQLConnection; dbName defaults to empty and is handed on
        /// unchanged.
        /// </summary>
        public SQLServerManager(string domain, string username, string password, bool bDefaultCredential, string dbName = "")
        {
            try
            {
                ActiveConnection = new SQLConnection(domain, username, password, bDefaultCredential, dbName);
                // Passes each reconnection attempt of the connection to this object's subscribers.
                // The event is copied to a local first, so a subscriber removed between the null
                // check and the call cannot cause a null invocation.
                ActiveConnection.ReconnectionAttempt += (connectionNumber, connectionLost) =>
                {
                    var tmp = ReconnectionAttempt;
                    if (tmp != null)
                    {
                        tmp(connectionNumber, connectionLost);
                    }
                };
            }
            catch (Exception e)
            {
                // Logs the failure and rethrows it with its stack trace intact, so the caller
                // never receives a half-built manager.
                Logger.WriteError(e);
                throw;
            }
        }

        /// <summary>
        /// Returns one ServerInfo per database, with Id from database_id and Name from name. An
        /// empty dbName lists every database that passes the filter; otherwise only the database
        /// with that exact name is returned, giving an empty list when it does not exist or is
        /// filtered out.
        /// </summary>
        public List<ServerInfo> GetDbList(string dbName = "")
        {
            List<ServerInfo> list = new List<ServerInfo>();
            // Only databases with state 0 and an owner_sid other than 0x01 are listed. The name
            // goes inside an N'...' literal, so its single quotes are doubled: a name a'b is sent
            // as N'a''b'.
            SqlDataReader reader = ActiveConnection.ExecuteReader(String.IsNullOrEmpty(dbName) ? "SELECT database_id, name  FROM sys.databases WHERE owner_sid <> 0x01 and state = 0" : string.Format("SELECT database_id, name  FROM sys.databases WHERE name = N'{0}' and owner_sid <> 0x01 and state = 0", dbName.Replace("'", "''")), CommandBehavior.Default);
            while (reader.Read())
            {
                ServerInfo row = new ServerInfo()
                {
                    Id = Convert.ToUInt64(reader[0]),
                    Name = reader[1].ToString()
                };
                list.Add(row);
            }
            // The reader is closed only after all rows are copied into the list.
            reader.Close();
            return list;
        }

        /// <summary>
        /// Chooses a catalog query and the display attributes (object type, icon, list mode, count
        /// mode) for the folder type, then returns one ServerInfo per object, carrying its id, name
        /// and schema. When the folder type matches no case and no itemName filter is given, the
        /// query text stays empty and the list is empty.
        /// </summary>
        public List<ServerInfo> GetItemsList(int folderType, string dbName, ObjectName itemName)
        {
            List<ServerInfo> list = new List<ServerInfo>();
            var selectStr = "";
            // Defaults that are kept when the folder type matches no case of the switch.
            var objType = ObjectTypes.TYPE_ROOT;
            IconID iconID = IconID.Primary_key_48px;
            ListMode listMode = ListMode.OnlyForFolders;
            SubView countMode = SubView.ShowByFolders;
            // The int argument is cast to FolderTypes; each case's query returns id, object name
            // and schema name, in that order.
            switch ((FolderTypes)folderType)
            {
                case FolderTypes.Tables:
                    // The {0} placeholder is filled with the database name further down. Tables
                    // and views use OnlyForItems and ShowByItems, while every other folder uses
                    // OnlyForFolders and ShowByFolders.
                    selectStr = ActiveConnection.SQLVer >= SQLVersions.SQL110 ? "USE [{0}] SELECT object_id, i.name, s.name FROM sys.tables i left join sys.schemas s on i.schema_id = s.schema_id WHERE is_filetable =0 and type='U'" : "USE [{0}] SELECT object_id, i.name, s.name FROM sys.tables i left join sys.schemas s on i.schema_id = s.schema_id WHERE type='U'";
                    objType = ObjectTypes.TYPE_TABLE;
                    iconID = IconID.Image_32px_1;
                    listMode = ListMode.OnlyForItems;
                    countMode = SubView.ShowByItems;

                    break;
                case FolderTypes.Views:
                    // Views, procedures, functions, foreign keys, triggers, defaults and rules are
                    // all read from sys.objects by their type code, so each of these queries has
                    // the same three columns.
                    selectStr = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type = 'V'";
                    objType = ObjectTypes.TYPE_VIEW;
                    iconID = IconID.Table_48px;
                    listMode = ListMode.OnlyForItems;
                    countMode = SubView.ShowByItems;
                    break;
                case FolderTypes.Procedures:
                    selectStr = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type = 'P'";
                    objType = ObjectTypes.TYPE_PROCEDURE;
                    iconID = IconID.Process_32px;
                    listMode = ListMode.OnlyForFolders;
                    countMode = SubView.ShowByFolders;
                    break;
                case FolderTypes.Functions:
                    selectStr = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type in ('FN','TF')";
                    objType = ObjectTypes.TYPE_FUNCTION;
                    iconID = IconID.Function_52px;
                    listMode = ListMode.OnlyForFolders;
                    countMode = SubView.ShowByFolders;
                    break;
                case FolderTypes.ForeignKeys:
                    selectStr = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type = 'F'";
                    objType = ObjectTypes.TYPE_FOREIGNKEY;
                    iconID = IconID.External_Link_32px;
                    listMode = ListMode.OnlyForFolders;
                    countMode = SubView.ShowByFolders;
                    break;
                case FolderTypes.UserTypes:
                    // User types come from sys.types, so their Id is the user_type_id, not an
                    // object_id.
                    selectStr = "USE [{0}] SELECT i.user_type_id, i.name, s.name FROM sys.types i left join sys.schemas s on i.schema_id = s.schema_id WHERE is_user_defined =1";
                    objType = ObjectTypes.TYPE_USERTYPE;
                    iconID = IconID.Tag_32px_1;
                    listMode = ListMode.OnlyForFolders;
                    countMode = SubView.ShowByFolders;
                    break;
                case FolderTypes.Triggers:
                    selectStr = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type = 'TR'";
                    objType = ObjectTypes.TYPE_TRIGGER;
                    iconID = IconID.Inspection_52px;
                    listMode = ListMode.OnlyForFolders;
                    countMode = SubView.ShowByFolders;
                    break;
                case FolderTypes.Defaults:
                    selectStr = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type = 'D'";
                    objType = ObjectTypes.TYPE_DEFAULTCONSTRAINT;
                    iconID = IconID.Tag_32px_1;
                    listMode = ListMode.OnlyForFolders;
                    countMode = SubView.ShowByFolders;
                    break;
                case FolderTypes.Rules:
                    selectStr = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type = 'R'";
                    objType = ObjectTypes.TYPE_RULE;
                    iconID = IconID.Primary_key_48px;
                    listMode = ListMode.OnlyForFolders;
                    countMode = SubView.ShowByFolders;
                    break;
            }
            // The filter is appended after the WHERE clause, so every query in the switch must end
            // with a WHERE condition. Values come from the Quoted properties of ObjectName and are
            // placed inside N'...' literals; their braces are doubled, as the text is formatted
            // again below.
            if (itemName != null && !string.IsNullOrEmpty(itemName.Name))
                selectStr += string.Format(" and s.name = N'{0}' and i.name = N'{1}'", itemName.QuotedSchema, itemName.QuotedName).Replace("{", "{{").Replace("}", "}}");
            if (!String.IsNullOrEmpty(selectStr))
            {
                // The database name has its closing brackets doubled before it replaces {0} inside
                // USE [{0}].
                SqlDataReader reader = ActiveConnection.ExecuteReader(String.Format(selectStr, EscapeIdentifier(dbName)), CommandBehavior.Default);
                while (reader.Read())
                {
                    // Schema falls back to an empty string when the query returns fewer than three
                    // columns.
                    ServerInfo row = new ServerInfo() { Id = Convert.ToUInt64(reader[0]), Name = reader[1].ToString(), Schema = reader.FieldCount < 3 ? "" : reader[2].ToString(), Type = objType, IconId = iconID, CountType = countMode, ListMode = listMode };
                    list.Add(row);
                }
                reader.Close();
            }
            return list;
        }

        /// <summary>
        /// Returns the number of objects in one folder of the database. Views, procedures, foreign
        /// keys and defaults are counted from their own catalog views, while GetItemsList reads
        /// them from sys.objects by type code.
        /// </summary>
        public Int32 GetItemsCnt(int folderType, string dbName)
        {
            Int32 cnt = 0;
            string formatStr = "";
            switch ((FolderTypes)folderType)
            {
                case FolderTypes.Tables:
                    formatStr = ActiveConnection.SQLVer >= SQLVersions.SQL110 ? "USE [{0}] SELECT count(*) FROM sys.tables WHERE is_filetable =0 and type='U'" : "USE [{0}] SELECT count(*) FROM sys.tables WHERE type='U'";
                    break;
                case FolderTypes.Views:
                    formatStr = "USE [{0}] SELECT count(*) FROM sys.views";
                    break;
                case FolderTypes.Procedures:
                    formatStr = "USE [{0}] SELECT count(*) FROM sys.procedures";
                    break;
                case FolderTypes.Functions:
                    formatStr = "USE [{0}] SELECT count(*) FROM sys.objects WHERE type in ('FN','TF')";
                    break;
                case FolderTypes.ForeignKeys:
                    formatStr = "USE [{0}] SELECT count(*) FROM sys.foreign_keys";
                    break;
                case FolderTypes.Triggers:
                    formatStr = "USE [{0}] SELECT count(*) FROM sys.objects WHERE type ='TR'";
                    break;
                case FolderTypes.UserTypes:
                    formatStr = "USE [{0}] SELECT count(*) FROM sys.types WHERE is_user_defined =1";
                    break;
                case FolderTypes.Defaults:
                    formatStr = "USE [{0}] SELECT count(*) FROM sys.default_constraints";
                    break;
                case FolderTypes.Rules:
                    formatStr = "USE [{0}] SELECT count(*) FROM sys.objects WHERE type ='R'";
                    break;
            }
            // A folder the switch does not count (Programmability) counts 0.
            if (!String.IsNullOrEmpty(formatStr))
                cnt = (Int32)ActiveConnection.ExecuteScalar(String.Format(formatStr, EscapeIdentifier(dbName)));
            return cnt;
        }

        /// <summary>
        /// Reads the row count kept in sysindexes for the heap or clustered index (indid below 2)
        /// instead of scanning the table. Schema and name sit inside brackets within an N'...'
        /// literal, so both ] and ' are doubled: a table a]b'c is sent as [a]]b''c].
        /// </summary>
        public Int32 GetTableItemsCnt(string dbName, string tableName, string tableSchema)
        {
            Int32 cnt = 0;
            cnt = (Int32)ActiveConnection.ExecuteScalar(String.Format("USE [{0}] SELECT CONVERT(int, rows) FROM sysindexes WHERE id = OBJECT_ID(N'[{1}].[{2}]') AND indid < 2", EscapeIdentifier(dbName), EscapeIdentifierLiteral(tableSchema), EscapeIdentifierLiteral(tableName)));
            return cnt;
        }

        /// <summary>
        /// Counts a view's rows with a full count(*); the view's schema and name are
        /// bracket-escaped only, since they are not inside a string literal.
        /// </summary>
        public Int32 GetViewItemsCnt(string dbName, string viewName, string viewSchema)
        {
            Int32 cnt = 0;
            cnt = (Int32)ActiveConnection.ExecuteScalar(String.Format("USE [{0}] SELECT count(*) FROM [{1}].[{2}]", EscapeIdentifier(dbName), EscapeIdentifier(viewSchema), EscapeIdentifier(viewName)));
            return cnt;
        }
        /// <summary>
        /// Reads one page of a table into a TableInfo. ROW_NUMBER over a constant order numbers the
        /// rows in whatever order the server returns them; rows numbered above startRow are kept,
        /// and TOP cnt limits them. With startRow 100 and cnt 50, rows 101 to 150 are read and get
        /// Ids 100 to 149. Column metadata is built from the first row only, so an empty page
        /// yields no columns.
        /// </summary>
        public TableInfo GetTablePage(string dbName, ObjectName tableName, int startRow, int cnt)
        {
            TableInfo ti = new TableInfo(tableName);
            try
            {
                if (!String.IsNullOrEmpty(dbName) && !String.IsNullOrEmpty(tableName.Name))
                {
                    // startRow and cnt are ints and are written straight into the text; the schema
                    // comes from tableName.Schema and the table name from tableName.ToString().
                    SqlDataReader reader = ActiveConnection.ExecuteReader(String.Format(@"USE [{0}] select top {4} * from
                                                (select ROW_NUMBER() OVER (ORDER BY (SELECT 1)) AS _ROW_NUM_, *
                                                  FROM [{1}].[{2}]) x
                                                  WHERE _ROW_NUM_ > {3}", EscapeIdentifier(dbName), EscapeIdentifier(tableName.Schema), EscapeIdentifier(tableName.ToString()), startRow, cnt), CommandBehavior.Default);
                    // True only while the first row is read; the column list of ti is filled
                    // during that pass.
                    bool isFirstCol = true;
                    int i = 0;
                    DataTable schemaTable = reader.GetSchemaTable();
                    while (reader.Read())
                    {
                        RowItemInfo ri = new RowItemInfo();
                        ri.Id = Convert.ToUInt64(startRow + i);
                        for (int j = 0; j < reader.FieldCount; j++)
                        {
                            // The numbering column is skipped for both the column list and the
                            // fields, so each row's Fields line up with ti.Columns.
                            if (reader.GetName(j) == "_ROW_NUM_")
                                continue;
                            if (isFirstCol)
                            {
                                ColumnItemInfo cinfo = new ColumnItemInfo();
                                // Row j of the schema table describes reader column j, so reader
                                // ordinals are used directly as indexes into it.
                                cinfo.Name = (string)schemaTable.Rows[j]["ColumnName"];
                                cinfo.Type = (string)schemaTable.Rows[j]["DataTypeName"];
                                cinfo.IsReadOnly = (bool)schemaTable.Rows[j]["IsReadOnly"];
                                cinfo.IsAutoIncrement = (bool)schemaTable.Rows[j]["IsAutoIncrement"];
                                ti.Columns.Add(cinfo);
                            }
                            FieldItemInfo fi = new FieldItemInfo();
                            try
                            {
                                string dtType = reader.GetDataTypeName(j);
                                if (!reader.IsDBNull(j))
                                {
                                    if (dtType.Contains("sys.geography") || dtType.Contains("sys.geometry") || dtType.Contains("sys.hierarchyid"))
                                    {
                                        // Calling GetBytes with a null buffer returns the value's
                                        // length, which sizes the array filled by the second call.
                                        long nb = reader.GetBytes(j, 0, null, 0, 0);
                                        fi.Value = new byte[nb];
                                        reader.GetBytes(j, 0, (byte[])fi.Value, 0, Convert.ToInt32(nb));
										// _ROW_NUM_ is the reader's first column, so reader column
										// j is entry j - 1 of ti.Columns; that column is shown as
										// binary because its values are raw bytes.
										ti.Columns[j - 1].Type = "binary";
                                    }
                                    // Bit values become 0 or 1 instead of a bool.
                                    if (dtType == "bit")
                                    {
                                        fi.Value = Convert.ToInt32(reader.GetBoolean(j));
                                    }
                                    // A value still unset here had no special handling and is read
                                    // as the reader's default CLR value.
                                    if (fi.Value == null)
                                        fi.Value = reader.GetValue(j);
                                }
                                else
                                    fi.Value = DBNull.Value;
                            }
                            catch (Exception)
                            {
                                // A field that cannot be read gets a placeholder text, and the
                                // rest of the row is still read.
                                fi.Value = "<Unsupported type>";
                            }
                            ri.Fields.Add(fi);
                        }
                        ti.Rows.Add(ri);
                        isFirstCol = false;
                        i += 1;
                    }
                    reader.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return ti;
        }

        /// <summary>
        /// Turns each pair of hex digits into one byte, so "0A1F" gives { 0x0A, 0x1F }. A string of
        /// odd length throws on its last character.
        /// </summary>
        private static byte[] StringToByteArray(String hex)
        {
            int numberChars = hex.Length;
            byte[] bytes = new byte[numberChars / 2];
            for (int i = 0; i < numberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Doubles ] so the name can sit inside [...]; null is returned as null and String.Format
        /// then writes nothing in its place.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Also doubles single quotes, for a bracketed name placed inside an N'...' string literal.
        /// </summary>
        private static string EscapeIdentifierLiteral(string name)
        {
            return name == null ? null : name.Replace("]", "]]").Replace("'", "''");
        }

        /// <summary>
        /// Does nothing for an empty name. Without a folder the server places the files itself;
        /// with one, the data file is folder\name.mdf and the log folder\name_log.ldf, their
        /// logical names being the bracketed database name and name_log. Path.ChangeExtension
        /// replaces any existing extension, so a database sales.v2 gets the file sales.mdf.
        /// </summary>
        public void CreateDb(string dbName, string folder = "")
        {
            try
            {
                if (String.IsNullOrEmpty(dbName))
                    return;
                if (String.IsNullOrEmpty(folder))
                    ActiveConnection.ExecuteNonQuery(String.Format("CREATE DATABASE [{0}]", EscapeIdentifier(dbName)));
                else
                    ActiveConnection.ExecuteNonQuery(String.Format(@"CREATE DATABASE [{0}] ON (Name = [{1}], Filename='{2}') LOG ON (Name=[{3}], Filename='{4}')", EscapeIdentifier(dbName), EscapeIdentifier(dbName), Path.Combine(folder, Path.ChangeExtension(dbName, ".mdf")).Replace("'", "''"), EscapeIdentifier(dbName + "_log"), Path.Combine(folder, Path.ChangeExtension(dbName + "_log", ".ldf")).Replace("'", "''")));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads a list file line by line, dropping the first two characters of each line and
        /// resolving the rest against the list file's folder: ".\001.sql" becomes 001.sql. .sql
        /// entries are run as scripts and .bcp entries are loaded into a table. A line shorter than
        /// two characters makes Remove throw.
        /// </summary>
        public void ExecuteScripts(string scriptPath, string dbName)
        {
            try
            {
                if (String.IsNullOrEmpty(scriptPath))
                    return;
                string folder = Path.GetDirectoryName(scriptPath);
                string[] scriptLinks = File.ReadAllLines(scriptPath);
                foreach (var link in scriptLinks)
                {
                    string tLink = link.Remove(0, 2);
                    // The extension test is case-sensitive, so an entry ending in .SQL matches
                    // neither branch.
                    if (Path.GetExtension(tLink) == ".sql" && !String.IsNullOrEmpty(tLink))
                        ExecuteSQLScript(Path.Combine(folder, tLink), dbName);
                    if (Path.GetExtension(tLink) == ".bcp")
                    {
                        var errors = new List<SQLServerInjectionException>();
                        if (!String.IsNullOrEmpty(tLink))
                        {
                            // The table name is the text between the first [ and the first ] of
                            // the entry, so "data\[Orders].bcp" is loaded into dbo.Orders. Each
                            // file gets a new error list.
                            string tableName = tLink.Substring(tLink.IndexOf('[') + 1, tLink.IndexOf(']') - (tLink.IndexOf('[') + 1));
                            InsertBCPToTable(dbName, new ObjectName("dbo", tableName), ref errors, Path.Combine(folder, tLink));
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads text into a table and returns the number of rows loaded. Column types come from
        /// GetTableShema; the text is read from filePath when one is given, otherwise from bcp.
        /// Errors are added to the caller's list with a stage code: 1 for schema columns, 2 for
        /// field conversion, 3 for adding a row, 4 for a failure of the whole call.
        /// </summary>
        public int InsertBCPToTable(string dbName, ObjectName tableName, ref List<SQLServerInjectionException> errors, string filePath = "", string bcp = "")
        {
            int cnt = 0;
            // The caller's list may hold errors of earlier calls; only this call's count below.
            int earlierErrors = errors.Count;
            try
            {
                // GetTableShema returns an empty table when it fails, so no columns are added and
                // every row later fails to add.
                DataTable schemaTable = GetTableShema(dbName, tableName);
                // The bulk copy opens its own connection on the connection string's database, so the
                // destination names the database too.
                DataTable _table = new DataTable(String.Format("[{0}].{1}", EscapeIdentifier(dbName), tableName.FullNameSQL));
                // Each schema row describes one destination column; its name, nullability and CLR
                // type define a column of _table.
                foreach (DataRow row in schemaTable.Rows)
                {
                    try
                    {
                        DataColumn nameCol = new DataColumn((string)row["ColumnName"]);
                        nameCol.AllowDBNull = (bool)row["AllowDBNull"];
                        // A column whose schema row has no CLR DataType is typed as byte[].
                        nameCol.DataType = row["DataType"] != DBNull.Value ? (Type)row["DataType"] : typeof(Byte[]);
                        // Read-only columns are left out, so later fields line up only with
                        // writable columns. Identity columns are read-only in the schema but are
                        // kept, so their values are loaded too.
                        if (!(bool)row["IsReadOnly"] || (bool)row["IsIdentity"])
                            _table.Columns.Add(nameCol);
                    }
                    catch (Exception e)
                    {
                        errors.Add(new SQLServerInjectionException(e.Message, 1));
                        Logger.WriteError(e, dbName, FolderTypes.Tables, tableName.FullName);
                    }
                }
                if (!String.IsNullOrEmpty(filePath))
                    bcp = File.ReadAllText(filePath);
                if (!String.IsNullOrEmpty(bcp))
                {
                    // Trailing NUL characters are removed before the text is split.
                    bcp = bcp.TrimEnd(new char[] { '\0' });
                    // Rows are separated by "\t^\t&\t*". The piece after the last separator is
                    // never loaded, so the text must end with one: "r1SEPr2SEP" splits into three
                    // pieces and loads two rows.
                    string[] rows = bcp.Split(new string[] { "\t^\t&\t*" }, StringSplitOptions.None);
                    for (int i = 0; i < rows.Length - 1; i++)
                    {
                        // Fields are separated by "\t*\t&\t^", and field j goes into
                        // _table.Columns[j], so field order must match the kept columns.
                        string[] colsArray = rows[i].Split(new string[] { "\t*\t&\t^" }, StringSplitOptions.None);
                        object[] cols = new object[colsArray.Length];
                        for (int j = 0; j < colsArray.Length; j++)
                        {
                            try
                            {
                                // The marker "\t^N^\t" becomes null only for a nullable column;
                                // for any other column it goes on to type conversion.
                                if (colsArray[j] == "\t^N^\t" && _table.Columns[j].AllowDBNull)
                                {
                                    cols[j] = null;
                                    continue;
                                }
                                switch (_table.Columns[j].DataType.FullName)
                                {
                                    case "System.Boolean":
                                        // Boolean fields hold a number, so "1" gives true and "0"
                                        // gives false.
                                        cols[j] = Convert.ToBoolean(Convert.ToInt32(colsArray[j]));
                                        break;
                                    case "System.Guid":
                                        // GUID text is handed to the row as it is, without parsing
                                        // here.
                                        cols[j] = colsArray[j];
                                        break;
                                    case "Microsoft.SqlServer.Types.SqlGeometry":
                                    case "Microsoft.SqlServer.Types.SqlHierarchyId":
                                    case "Microsoft.SqlServer.Types.SqlGeography":
                                        // Spatial and hierarchy columns are switched to byte[] and
                                        // filled from hex text, the same way as binary columns.
                                        _table.Columns[j].DataType = typeof(byte[]);
                                        cols[j] = SQLServerManager.StringToByteArray(colsArray[j]);
                                        break;
                                    case "System.Byte[]":
                                        cols[j] = SQLServerManager.StringToByteArray(colsArray[j]);
                                        break;
                                    case "System.DateTimeOffset":
                                        // DateTimeOffset, float and the default conversions all
                                        // use the en-US culture, so the decimal separator in the
                                        // text must be a dot.
                                        cols[j] = DateTimeOffset.Parse(colsArray[j], new System.Globalization.CultureInfo("en-US"));
                                        break;
                                    case "System.TimeSpan":
                                        cols[j] = TimeSpan.Parse(colsArray[j]);
                                        break;
                                    case "System.Single":
                                        // Single columns are parsed with Double.Parse, leaving a
                                        // double in the row value.
                                        cols[j] = Double.Parse(colsArray[j], new System.Globalization.CultureInfo("en-US"));
                                        break;
                                    default:
                                        cols[j] = Convert.ChangeType(colsArray[j], _table.Columns[j].DataType, new System.Globalization.CultureInfo("en-US"));
                                        break;
                                }
                            }
                            catch (Exception e)
                            {
                                // The failed field stays null in cols and the row is still offered
                                // to Rows.Add.
                                errors.Add(new SQLServerInjectionException(e.Message, 2));
                                Logger.WriteError(e, dbName, FolderTypes.Tables, tableName.FullName);
                            }
                        }
                        // A row that DataTable rejects, for example one with too many fields or a
                        // null in a non-nullable column, is skipped with error code 3.
                        try
                        { _table.Rows.Add(cols); }
                        catch (Exception e)
                        {
                            errors.Add(new SQLServerInjectionException(e.Message, 3));
                            Logger.WriteError(e, dbName, FolderTypes.Tables, tableName.FullName);
                        }
                    }
                    // The write receives the same list by ref, so the errors it adds are counted
                    // in the result below.
                    ActiveConnection.WriteBulcDataToServer(_table, ref errors);
                    // Every error recorded by this call is subtracted, including schema and field
                    // conversion errors, not only rejected rows. For example, 100 rows with 3
                    // field errors give 97.
                    cnt = _table.Rows.Count - (errors.Count - earlierErrors);
                }
            }
            catch (Exception e)
            {
                // Any failure outside the per-field and per-row handlers adds code 4 and reports
                // no rows loaded.
                errors.Add(new SQLServerInjectionException(e.Message, 4));
                Logger.WriteError(e, dbName, FolderTypes.Tables, tableName.FullName);
                cnt = 0;
            }
            return cnt;
        }

        /// <summary>
        /// Returns the schema table of a KeyInfo reader over the table, then reads IDENT_SEED and
        /// IDENT_INCR. When both are non-null and the schema table has no primary key, its first
        /// column becomes the primary key, carrying that seed and step. Any failure returns what
        /// was built so far, possibly an empty table.
        /// </summary>
        public DataTable GetTableShema(string dbName, ObjectName tableName)
        {
            DataTable schemaTable = new DataTable();
            try
            {
                SqlDataReader reader = ActiveConnection.ExecuteReader(String.Format("USE [{0}] SELECT top 1 * FROM [{1}].[{2}]", EscapeIdentifier(dbName), EscapeIdentifier(tableName.Schema), EscapeIdentifier(tableName.ToString())), CommandBehavior.KeyInfo);
                schemaTable = reader.GetSchemaTable();
                reader.Close();
                // QuotedFullName is placed inside N'...' literals, the same value being used for
                // both functions.
                reader = ActiveConnection.ExecuteReader(String.Format("USE [{0}] SELECT IDENT_SEED(N'{1}') AS Seed, IDENT_INCR(N'{1}') AS IncrementStep", EscapeIdentifier(dbName), tableName.QuotedFullName), CommandBehavior.Default);
                // The query always yields one row; the two values are NULL when the table has no
                // identity column.
                reader.Read();
                var sdv = reader["Seed"];
                var stv = reader["IncrementStep"];
                if (sdv != DBNull.Value && stv != DBNull.Value && schemaTable.PrimaryKey.Length == 0)
                {
                    schemaTable.PrimaryKey = new DataColumn[] { schemaTable.Columns[0] };
                    schemaTable.PrimaryKey[0].AutoIncrementSeed = Convert.ToInt64(sdv);
                    schemaTable.PrimaryKey[0].AutoIncrementStep = Convert.ToInt64(stv);
                }
                reader.Close();
                return schemaTable;
            }
            catch (Exception)
            {
                return schemaTable;
            }

        }

        /// <summary>
        /// Returns true when any object or type with that schema and name exists in the database.
        /// </summary>
        public bool ObjectIsExsists(string dbName, ObjectName tableName)
        {
            try
            {
                // The schema must match exactly, while the object name is compared in lower case.
                // User types are included through the UNION; a query failure reaches the caller.
                object tableExists = ActiveConnection.ExecuteScalar(String.Format("USE [{0}] Select * from (SELECT i.name as ObjectName,s.name as SchemaName FROM sys.all_objects i left join sys.schemas s on i.schema_id = s.schema_id UNION SELECT t.name as ObjectName,s1.name as SchemaName FROM  sys.types t left join sys.schemas s1 on t.schema_id = s1.schema_id) z  WHERE z.SchemaName = N'{1}' and LOWER(z.ObjectName) = N'{2}'", EscapeIdentifier(dbName), tableName.Schema == null ? null : tableName.Schema.Replace("'", "''"), tableName.QuotedName.ToLower()));
                // ExecuteScalar returns null when no row matches, which gives false.
                if (tableExists != null)
                    return true;
                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Runs SQL text batch by batch, reading it from filePath when one is given, otherwise from
        /// sql; empty text does nothing. When a database is named, a USE command is sent first as
        /// its own command. folder and fullItemName are only used for logging.
        /// </summary>
        public void ExecuteSQLScript(string filePath, string dbName = "", string sql = "", FolderTypes folder = FolderTypes.Programmability, string fullItemName = "")
        {
            try
            {
                if (!String.IsNullOrEmpty(filePath))
                    sql = File.ReadAllText(filePath);
                if (String.IsNullOrEmpty(sql))
                    return;
                List<string> commands = new List<string>();
                if (!String.IsNullOrEmpty(dbName))
                    commands.Add(String.Format("USE [{0}]", EscapeIdentifier(dbName)));
                // Batches are split only on a GO at the start of a line followed by one of these
                // exact endings. A GO at the very end of the text, or one followed by other
                // whitespace, stays inside the batch and is sent to the server.
                commands.AddRange(sql.Split(new string[] { "\nGO\r\n", "\nGO\n\n", "\nGO \n", "\nGO\t", "\nGO\n", "\nGO\n\n"}, StringSplitOptions.RemoveEmptyEntries));
                // Each batch is a separate call, and RemoveEmptyEntries drops empty pieces, such
                // as those between two GO lines in a row.
                foreach (var item in commands)
                {
                    try
                    {
                        ActiveConnection.ExecuteScalar(item);
                    }
                    catch (SqlException e)
                    {
                        // SQL errors 2714 and 2760 are skipped and the next batch runs. Any other
                        // is logged and rethrown as SQLServerInjectionException carrying the SQL
                        // error number; the outer catch then logs it a second time.
                        if (e.Number != 2714 && e.Number != 2760)
                        {
                            Logger.WriteError(e, dbName, folder, fullItemName);
                            throw new SQLServerInjectionException(e.Message, e.Number);
                        }
                   }
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(e, dbName, folder, fullItemName);
                throw;
            }
        }
        /// <summary>
        /// Produces the creation script of one object: user types and foreign keys are assembled
        /// from catalog rows, and other objects use OBJECT_DEFINITION.
        /// </summary>
        public string GetItemScript(string dbName, UInt64 itemID, ObjectTypes type)
        {
            string retVal = "";
            SqlDataReader reader;
            try
            {
                switch (type)
                {
                    case ObjectTypes.TYPE_USERTYPE:
                        // The (n)(var)char and (var)binary base types take prec as their length
                        // (-1 means max), for example varchar with prec 50 becomes "varchar(50)";
                        // decimal and numeric take prec and scale; other base types take none.
                        reader = ActiveConnection.ExecuteReader(String.Format(@"USE [{0}] SELECT name, SCHEMA_NAME(uid) as schemaname, (SELECT name FROM sys.systypes s2 where s2.xtype = s2.xusertype and s2.xtype = s1.xtype) AS typename, prec, scale, allownulls FROM sys.systypes s1 WHERE s1.xusertype = '{1}'", EscapeIdentifier(dbName), itemID), CommandBehavior.Default);
                        // When no type matches the id, the result stays an empty string.
                        if (reader.Read())
                        {
                            string baseType = reader["typename"].ToString();
                            string typeOptions = "";
                            if (baseType.EndsWith("char") || baseType.EndsWith("binary"))
                                typeOptions = String.Format("({0})", Convert.ToInt32(reader["prec"]) == -1 ? "max" : reader["prec"]);
                            if (baseType == "decimal" || baseType == "numeric")
                                typeOptions = String.Format("({0},{1})", reader["prec"], reader["scale"]);
                            // For example, schema dbo, name Phone, base type varchar, prec 20 and
                            // no nulls gives CREATE TYPE [dbo].[Phone] FROM varchar(20) NOT NULL.
                            retVal = String.Format(@"CREATE TYPE [{0}].[{1}] 
	 FROM {2}{3} {4}", EscapeIdentifier(reader["schemaname"].ToString()), EscapeIdentifier(reader["name"].ToString()), reader["typename"], typeOptions, (bool)reader["allownulls"] ? "NULL" : "NOT NULL");
                        }
                        reader.Close();
                        break;
                    case ObjectTypes.TYPE_FOREIGNKEY:
                        // A key over several columns returns one row per column pair.
                        reader = ActiveConnection.ExecuteReader(String.Format(@"USE [{0}] SELECT 
                                                        f.name AS foreign_key_name
                                                       ,SCHEMA_NAME(f.schema_id) as schemaname
                                                       ,OBJECT_NAME(f.parent_object_id) AS table_name
                                                       ,COL_NAME(fc.parent_object_id, fc.parent_column_id) AS constraint_column_name
                                                       ,OBJECT_NAME (f.referenced_object_id) AS referenced_object
                                                       ,OBJECT_SCHEMA_NAME(f.referenced_object_id) as referenced_object_schema
                                                       ,COL_NAME(fc.referenced_object_id, fc.referenced_column_id) AS referenced_column_name
                                                       ,is_disabled
                                                       ,delete_referential_action_desc
                                                       ,update_referential_action_desc
                                                    FROM sys.foreign_keys AS f
                                                    INNER JOIN sys.foreign_key_columns AS fc 
                                                       ON f.object_id = fc.constraint_object_id 
                                                    WHERE f.object_id ={1}", EscapeIdentifier(dbName), itemID), CommandBehavior.Default);
                        string tableName = "";
                        string schemaName = "";
                        string keyName = "";
                        string constraint_column_name = "";
                        string referenced_column_name = "";
                        string referenced_table_name = "";
                        string referenced_table_schema = "";
                        string referentialActions = "";
                        bool isDisabled = false;
                        // Name, table and action values are overwritten with the same data on each
                        // row, while both column lists grow by one bracketed name per row.
                        while (reader.Read())
                        {
                            schemaName = EscapeIdentifier(reader["schemaname"].ToString());
                            tableName = EscapeIdentifier(reader["table_name"].ToString());
                            keyName = EscapeIdentifier(reader["foreign_key_name"].ToString());
                            constraint_column_name += String.Format("\r\n\t\t[{0}],", EscapeIdentifier(reader["constraint_column_name"].ToString()));
                            referenced_column_name += String.Format("\r\n\t\t[{0}],", EscapeIdentifier(reader["referenced_column_name"].ToString()));
                            referenced_table_name = EscapeIdentifier(reader["referenced_object"].ToString());
                            referenced_table_schema = EscapeIdentifier(reader["referenced_object_schema"].ToString());
                            // NO_ACTION, CASCADE, SET_NULL or SET_DEFAULT, written with a space.
                            referentialActions = String.Format(" ON DELETE {0} ON UPDATE {1}", reader["delete_referential_action_desc"].ToString().Replace('_', ' '), reader["update_referential_action_desc"].ToString().Replace('_', ' '));
                            isDisabled = (bool)reader["is_disabled"];
                        }
                        // Only the trailing comma is removed; each name keeps its leading line
                        // break and tabs.
                        constraint_column_name = constraint_column_name.TrimEnd(new char[] { ',' });
                        referenced_column_name = referenced_column_name.TrimEnd(new char[] { ',' });
                        reader.Close();
                        // WITH NOCHECK adds the key without checking existing rows. A one-column
                        // key gives ALTER TABLE [s].[t] WITH NOCHECK ADD CONSTRAINT [k] FOREIGN
                        // KEY ([c]) REFERENCES [s].[r] ([id]) ON DELETE NO ACTION ON UPDATE NO
                        // ACTION.
                        retVal = String.Format(@"ALTER TABLE [{0}].[{1}] WITH NOCHECK ADD CONSTRAINT [{2}]
	FOREIGN KEY
	({3}
	) REFERENCES [{4}].[{5}]
	({6}
	){7}", schemaName, tableName, keyName, constraint_column_name, referenced_table_schema, referenced_table_name, referenced_column_name, referentialActions);
                        // A disabled key is added, then disabled.
                        if (isDisabled)
                            retVal += String.Format("\r\nALTER TABLE [{0}].[{1}] NOCHECK CONSTRAINT [{2}]", schemaName, tableName, keyName);
                        break;
                    default:
                        // When OBJECT_DEFINITION returns NULL, the scalar is DBNull and the result
                        // is an empty string.
                        retVal = ActiveConnection.ExecuteScalar(String.Format(@"USE [{0}] SELECT OBJECT_DEFINITION('{1}')", EscapeIdentifier(dbName), itemID)).ToString();
                        break;
                }
                return retVal;
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
                throw;
            }
        }

        /// <summary>
        /// Returns one IndexInfo per index of the table, each with its column names. Because of the
        /// ORDER BY, key columns come first in key order and included columns last, in one shared
        /// list. Rows (1,a), (1,b), (2,c) give two entries: index 1 with a and b, index 2 with c.
        /// </summary>
        internal List<IndexInfo> GetTableIndexes(string dbName, ulong tableId)
        {
            List<IndexInfo> retVal = new List<IndexInfo>();
            SqlDataReader reader = ActiveConnection.ExecuteReader(String.Format(@"USE [{0}] select ic.index_id, i.name as indexName, c.name as columnName, i.type_desc, i.is_unique, i.is_primary_key, i.is_unique_constraint
                                                    from sys.index_columns ic join sys.columns c 
                                                    on ic.column_id=c.column_id and ic.object_id=c.object_id 
                                                    join sys.indexes i
                                                    on ic.object_id=i.object_id and ic.index_id = i.index_id
                                                    where ic.object_id = {1}
                                                    order by ic.index_id, ic.is_included_column, ic.key_ordinal", EscapeIdentifier(dbName), tableId), CommandBehavior.Default);
            int lastIndex = 0;
            IndexInfo ci = new IndexInfo();
            while (reader.Read())
            {
                // Rows arrive grouped by index_id, key columns in key order. The starting value 0
                // cannot match, because the heap entry (index_id 0) has no key columns in
                // sys.index_columns.
                if (lastIndex == (int)reader["index_id"])
                {
                    ci.ColumnsList.Add((string)reader["columnName"]);
                }
                else
                {
                    ci = new IndexInfo()
                    {
                        Id = (int)reader["index_id"],
                        Name = (string)reader["indexName"],
                        TypeName = (string)reader["type_desc"],
                        IsPrimaryKey = (bool)reader["is_primary_key"],
                        IsUnique = (bool)reader["is_unique"],
                        IsUniqueConstraint = (bool)reader["is_unique_constraint"]
                    };
                    ci.ColumnsList.Add((string)reader["columnName"]);
                    retVal.Add(ci);
                    lastIndex = ci.Id;
                }
            }
            reader.Close();
            return retVal;
        }
        /// <summary>
        /// Returns one entry per computed column, holding the column id in Id, its name and its
        /// definition text.
        /// </summary>
        internal List<ConstraintInfo> GetTableComputedColumns(string dbName, ulong tableId)
        {
            List<ConstraintInfo> retVal = new List<ConstraintInfo>();
            SqlDataReader reader = ActiveConnection.ExecuteReader(String.Format(@"USE [{0}] SELECT column_id, name, definition FROM sys.computed_columns WHERE object_id = {1}", EscapeIdentifier(dbName), tableId), CommandBehavior.Default);
            while (reader.Read())
            {
                ConstraintInfo ci = new ConstraintInfo()
                {
                    Id = (int)reader["column_id"],
                    ColumnName = (string)reader["name"],
                    Definition = (string)reader["definition"]
                };
                retVal.Add(ci);
            }
            reader.Close();
            return retVal;
        }

        /// <summary>
        /// Two passes: the first reads default constraints, the second check constraints, and both
        /// fill the same list. Id holds the owning table's id.
        /// </summary>
        internal List<ConstraintInfo> GetTableConstraints(string dbName, ulong tableId)
        {
            List<ConstraintInfo> retVal = new List<ConstraintInfo>();
            for (int i = 0; i < 2; i++)
            {
                // The check query uses a left join because a table-level check has no column; its
                // column name then reads as an empty string.
                SqlDataReader reader = ActiveConnection.ExecuteReader(String.Format(i == 0 ? @"USE [{0}] SELECT dc.parent_object_id, dc.name, dc.type_desc, dc.definition, c.name as columnName
                                                            FROM sys.default_constraints dc join sys.columns c
                                                        ON dc.parent_object_id = c.object_id and dc.parent_column_id = c.column_id
                                                        WHERE dc.parent_object_id = {1}" : @"USE [{0}] SELECT cc.parent_object_id, cc.name, cc.type_desc, cc.definition, c.name as columnName
                                                        FROM sys.check_constraints cc left join sys.columns c
                                                        ON cc.parent_object_id = c.object_id and cc.parent_column_id = c.column_id
                                                        WHERE cc.parent_object_id = {1}", EscapeIdentifier(dbName), tableId), CommandBehavior.Default);
            while (reader.Read())
            {
                ConstraintInfo ci = new ConstraintInfo()
                {
                    Id = (int)reader["parent_object_id"],
                    Name = (string)reader["name"],
                    TypeName = (string)reader["type_desc"],
                    Definition = (string)reader["definition"],
                    ColumnName = reader["columnName"].ToString()
                };
                retVal.Add(ci);
            }
            reader.Close();
            }
            return retVal;
        }

        /// <summary>
        /// Returns one entry per column of the table that uses a type from sys.types, holding the
        /// type name and column name.
        /// </summary>
        internal List<ConstraintInfo> GetTableUserTypes(string dbName, ulong tableId)
        {
            List<ConstraintInfo> retVal = new List<ConstraintInfo>();
                SqlDataReader reader = ActiveConnection.ExecuteReader(String.Format(@"USE [{0}] select ctu.object_id, c.name as ColumnName, t.name as UserTypeName, SCHEMA_NAME(t.schema_id) as SchemaName from sys.column_type_usages ctu inner join sys.columns c on c.object_id = ctu.object_id and c.column_id = ctu.column_id inner join sys.types t on c.user_type_id=t.user_type_id WHERE ctu.object_id={1}", EscapeIdentifier(dbName), tableId), CommandBehavior.Default);
                while (reader.Read())
                {
                    ConstraintInfo ci = new ConstraintInfo()
                    {
                        Id = (int)reader["object_id"],
                        TypeName = (string)reader["UserTypeName"],
                        ColumnName = reader["ColumnName"].ToString()
                    };
                    retVal.Add(ci);
                }
                reader.Close();
            return retVal;
        }

        /// <summary>
        /// Lists each column that has a collation, with its name and collation name; columns with
        /// no collation are left out by the query.
        /// </summary>
        internal List<ConstraintInfo> GetTableCollations(string dbName, ulong tableId)
        {
            List<ConstraintInfo> retVal = new List<ConstraintInfo>();
            SqlDataReader reader = ActiveConnection.ExecuteReader(String.Format(@"USE [{0}] select name,collation_name from sys.columns where object_id = {1} and  collation_name is not null", EscapeIdentifier(dbName), tableId), CommandBehavior.Default);
            while (reader.Read())
            {
                ConstraintInfo ci = new ConstraintInfo()
                {
                    Definition = (string)reader["collation_name"],
                    ColumnName = reader["name"].ToString()
                };
                retVal.Add(ci);
            }
            reader.Close();
            return retVal;
        }
        /// <summary>
        /// Delegates to the connection's own text form.
        /// </summary>
        public override string ToString()
        {
            return ActiveConnection.ToString();
        }
    }
}
