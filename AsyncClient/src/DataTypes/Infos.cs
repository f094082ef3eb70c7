using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    public class NodeInfo
    {
        public ObjectSourcesTypes ObjectSource { get; set; }
        public ObjectInfo Description { get; set; }
        public SubView CountType { get; set; }
        public ListMode ListMode { get; set; }
        /// <summary>
        /// This holds an IconID value as int.
        /// </summary>
        public int IconId { get; set; }
        public uint Type { get; set; }
        public string Name { get; set; }
        public int ObjectsCount { get; set; }

        public NodeInfo()
        {
            Description = new ObjectInfo();
        }
    }

    public class ItemInfo
    {
        public ObjectSourcesTypes ObjectSource { get; set; }
        public ObjectInfo Description { get; set; }
        public string Name { get; set; }
        /// <summary>List columns: icon, attachment flag, subject, sender, recipients, date.</summary>
        public List<Field> Data { get; set; }

        public ItemInfo()
        {
            Description = new ObjectInfo();
            Data = new List<Field>();
        }
    }

    public class DataInfo
    {
        public ObjectSourcesTypes ObjectSource { get; set; }
        public ObjectInfo Description { get; set; }
        public List<Data> Views { get; set; }

        public DataInfo()
        {
            Description = new ObjectInfo();
            Views = new List<Data>();
        }
    }

    /// <summary>
    /// One view of an item's data: attachment files, a body text or a table.
    /// </summary>
    public class Data
    {
        public ViewMode Type { get; set; }
        public string Caption { get; set; }
        /// <summary>
        /// This is indexed for every view type; Words treats null as no words.
        /// </summary>
        public string StringValue { get; set; }
        /// <summary>
        /// These files are read only when Type is exactly ATTACHMENTS.
        /// </summary>
        public List<FileInfo> Files { get; set; }
        public TableData Table { get; set; }

        /// <summary>
        /// Both members start non-null, so readers iterate without null checks.
        /// </summary>
        public Data()
        {
            Files = new List<FileInfo>();
            Table = new TableData();
        }
    }

    public class TableData
    {
        public List<string> Columns { get; set; }
        public List<List<string>> Data { get; set; }

        public TableData()
        {
            Columns = new List<string>();
            Data = new List<List<string>>();
        }
    }

    public class SimpleField
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// A list column's value. Type: 1 text, 4 icon, 9 date, 16 icon flag.
    /// </summary>
    public class Field : SimpleField
    {
        public string Name { get; set; }
        public int Icon { get; set; }
        /// <summary>
        /// The date column (position 5) is read from Time, not from Text.
        /// </summary>
        public DateTime Time { get; set; }
        public int Type { get; set; }
        public List<int> ColumnMask { get; set; }

        public Field()
        {
            ColumnMask = new List<int>();
        }
    }

    public class FileInfo
    {
        public byte AType { get; set; }
        public IconID Icon { get; set; }
        public string Name { get; set; }
        public byte[] Body { get; set; }
    }

    public class InitParam
    {
        public string Key { get; set; }
    }

    public class ItemPage
    {
        public ObjId Id { get; set; }
        public bool HaveNext { get; set; }
        public bool HavePrev { get; set; }
        public uint ItemsQnt { get; set; }
        public uint PageNum { get; set; }
    }
}
