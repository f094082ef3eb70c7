using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using AsyncClient.DataTypes.Enums;

namespace injector.sqlwrapper
{
    /// <summary>
    /// Server version: major version times ten plus the first minor digit ("10.50" is 105).
    /// </summary>
    public enum SQLVersions
    {
        /// <summary>
        /// The values rise with the version, so version checks can compare with &lt; and &gt;=.
        /// </summary>
        SQL90 = 90,
        SQL100 = 100,
        SQL105 = 105,
        SQL110 = 110,
        SQL120 = 120,
        SQL130 = 130,
        SQL140 = 140,
        SQL150 = 150,
        SQL160 = 160
    }

    /// <summary>
    /// Folders of a database tree; the value is the folder's id, the name its caption.
    /// </summary>
    public enum FolderTypes
    {
        /// <summary>
        /// Ids run from 260 to 269 in order. Renaming a member changes its caption.
        /// </summary>
        Tables = 260,
        Views = 261,
        Programmability = 262,
        Procedures = 263,
        Functions = 264,
        UserTypes = 265,
        Rules = 266,
        Defaults = 267,
        ForeignKeys = 268,
        Triggers = 269
    }

    /// <summary>
    /// TYPE_ROOT is 0 and each member is one more than the last, so inserting a member renumbers
    /// all that follow.
    /// </summary>
    public enum ObjectTypes : uint
    {
        TYPE_ROOT,
        TYPE_DB,
        TYPE_FOLDER,
        TYPE_TABLE,
        TYPE_FILETABLE,
        TYPE_VIEW,
        TYPE_OBJ,
        TYPE_PROCEDURE,
        TYPE_FUNCTION,
        TYPE_FOREIGNKEY,
        TYPE_USERTYPE,
        TYPE_TRIGGER,
        TYPE_DEFAULTCONSTRAINT,
        TYPE_RULE
    }

    /// <summary>
    /// Schema-qualified object name. ToString gives the bare name.
    /// </summary>
    public class ObjectName
    {
        public string Schema { get; private set; }
        public string Name { get; private set; }

        public ObjectName(string schema, string name)
        {
            Schema = schema;
            Name = name;
        }

        /// <summary>
        /// Parses "schema.name" or "[schema].[name]"; a bare name is in dbo.
        /// </summary>
        public ObjectName(string fullName)
        {
            // A null name parses as an empty bare name in dbo.
            fullName = fullName ?? "";
            // For "[a.b].[c]", IndexOf("].") is 4 and dot is 5, so the schema is "[a.b]". Without
            // "]." the result is -1, dot is 0, and the whole text becomes the name.
            int dot = fullName.StartsWith("[") ? fullName.IndexOf("].") + 1 : fullName.IndexOf('.');
            Schema = dot > 0 ? Unbracket(fullName.Substring(0, dot)) : "dbo";
            // Only the first dot splits, so "a.b.c" gives schema "a" and name "b.c".
            Name = Unbracket(dot > 0 ? fullName.Substring(dot + 1) : fullName);
        }

        static string Unbracket(string s)
        {
            // Strips one pair of brackets and undoes doubling: "[a]]b]" gives "a]b". Text without
            // both outer brackets is returned unchanged.
            return s.StartsWith("[") && s.EndsWith("]") ? s.Substring(1, s.Length - 2).Replace("]]", "]") : s;
        }

        static string Bracket(string s)
        {
            // Reverse of Unbracket: "a]b" gives "[a]]b]", and null gives "[]".
            return "[" + (s ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>Schema with ' doubled, for use inside N'...'.</summary>
        public string QuotedSchema { get { return (Schema ?? "").Replace("'", "''"); } }
        /// <summary>Name with ' doubled, for use inside N'...'.</summary>
        public string QuotedName { get { return (Name ?? "").Replace("'", "''"); } }
        /// <summary>[schema].[name] with ' doubled, for use inside N'...'.</summary>
        public string QuotedFullName { get { return FullNameSQL.Replace("'", "''"); } }
        /// <summary>[schema].[name], a multipart name for SQL.</summary>
        public string FullNameSQL { get { return String.IsNullOrEmpty(Schema) ? Bracket(Name) : Bracket(Schema) + "." + Bracket(Name); } }
        /// <summary>schema.name, for display and comparison.</summary>
        public string FullName { get { return String.IsNullOrEmpty(Schema) ? Name : Schema + "." + Name; } }

        public override string ToString()
        {
            // Only the bare name, so objects in different schemas show alike; FullName tells them
            // apart.
            return Name;
        }
    }

    public class ServerInfo
    {
        public ulong Id { get; set; }
        public string Name { get; set; }
        public string Schema { get; set; }
        public ObjectTypes Type { get; set; }
        public IconID IconId { get; set; }
        public SubView CountType { get; set; }
        public ListMode ListMode { get; set; }
    }

    public class TableInfo
    {
        public ObjectName TableName { get; set; }
        public List<ColumnItemInfo> Columns { get; set; }
        public List<RowItemInfo> Rows { get; set; }

        public TableInfo(ObjectName tableName)
        {
            TableName = tableName;
            Columns = new List<ColumnItemInfo>();
            Rows = new List<RowItemInfo>();
        }
    }

    public class ColumnItemInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsAutoIncrement { get; set; }
    }

    public class RowItemInfo
    {
        public ulong Id { get; set; }
        public List<FieldItemInfo> Fields { get; set; }

        public RowItemInfo()
        {
            Fields = new List<FieldItemInfo>();
        }
    }

    public class FieldItemInfo
    {
        public object Value { get; set; }
    }

    public class IndexInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsUnique { get; set; }
        public bool IsUniqueConstraint { get; set; }
        public List<string> ColumnsList { get; set; }

        public IndexInfo()
        {
            ColumnsList = new List<string>();
        }
    }

    public class ConstraintInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public string Definition { get; set; }
        public string ColumnName { get; set; }
    }

    /// <summary>
    /// A browser-tree entry: the database-side id, its parent's UI id, type, name and paging state.
    /// </summary>
    public class ObjInfo
    {
        public ulong Id { get; set; }
        public ObjId ParentUIObj { get; set; }
        public ObjectTypes Type { get; set; }
        public string Name { get; set; }
        public string Schema { get; set; }
        public ItemLoadInfo LoadInfo { get; set; }
    }

    public class ItemLoadInfo
    {
        public int TotalCnt { get; set; }
        public int CurrentCnt { get; set; }
    }
}
