using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;

namespace AsyncClient.SearchSystem
{
    /// <summary>
    /// The messages of some folders and their subfolders, read through the engine, with the words
    /// of their subject, body and attachment names.
    /// </summary>
    public class SearchIndex
    {
        internal readonly List<IndexEntry> Entries = new List<IndexEntry>();
        /// <summary>
        /// This uses BaseId equality. An item reached twice, within one folder or through several,
        /// is indexed once, with the folder path of its first visit.
        /// </summary>
        private readonly HashSet<BaseId> _indexed = new HashSet<BaseId>();

        public static SearchIndex Build(IEngine engine, List<ObjId> folders)
        {
            SearchIndex index = new SearchIndex();
            foreach (ObjId folder in folders)
            {
                // The set is shared by the whole Build, so duplicates across top folders are
                // dropped too.
                index.Add(engine, folder, new List<BaseId>());
            }
            return index;
        }

        /// <summary>The indexed item whose description has the given ID, or null.</summary>
        public ItemInfo Find(ObjectInfo info)
        {
            // This is a linear scan in indexing order; the first match wins.
            foreach (IndexEntry entry in Entries)
            {
                if (entry.Item.Description.obj_id.Equals(info.obj_id))
                {
                    return entry.Item;
                }
            }
            return null;
        }

        private void Add(IEngine engine, ObjId folder, List<BaseId> path)
        {
            // The path is copied so sibling folders do not share it. Example: items of B under top
            // folder A get Folders [A, B]. Items of one folder share one list.
            path = new List<BaseId>(path) { folder };
            foreach (ItemInfo item in engine.GetItems(folder))
            {
                if (_indexed.Add(item.Description.obj_id))
                {
                    // This makes one GetData call per message, so indexing costs a full read of
                    // every message.
                    Entries.Add(new IndexEntry(item, engine.GetData(item.Description.obj_id), path));
                }
            }
            // Recursion goes as deep as the folder tree.
            foreach (NodeInfo node in engine.GetSubLayer(folder))
            {
                Add(engine, node.Description.obj_id, path);
            }
        }

        /// <summary>Lower-case words of a text: runs of letters and digits.</summary>
        internal static List<string> Words(string text)
        {
            List<string> words = new List<string>();
            int start = -1;
            // The trailing space flushes a word that ends the text. Example: "Re: Q3-report" gives
            // "re", "q3", "report".
            text = (text ?? "") + " ";
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsLetterOrDigit(text[i]))
                {
                    if (start < 0) start = i;
                }
                else if (start >= 0)
                {
                    words.Add(text.Substring(start, i - start).ToLowerInvariant());
                    start = -1;
                }
            }
            return words;
        }
    }

    /// <summary>
    /// One indexed message. The list columns are read as ItemInfo.Data documents them: icon,
    /// attachment flag, subject, sender, recipients, date.
    /// </summary>
    internal class IndexEntry
    {
        public readonly ItemInfo Item;
        public readonly List<BaseId> Folders;
        public readonly string Subject, From, To;
        public readonly DateTime Date;
        public readonly bool HasAttach;
        public readonly HashSet<string> Words = new HashSet<string>();

        public IndexEntry(ItemInfo item, DataInfo data, List<BaseId> folders)
        {
            Item = item;
            Folders = folders;
            // Columns are read by position; null texts become "".
            Subject = item.Data[2].Text ?? "";
            From = item.Data[3].Text ?? "";
            To = item.Data[4].Text ?? "";
            Date = item.Data[5].Time;
            Words.UnionWith(SearchIndex.Words(Subject));
            foreach (Data view in data.Views)
            {
                Words.UnionWith(SearchIndex.Words(view.StringValue));
                if (view.Type == ViewMode.ATTACHMENTS)
                {
                    foreach (FileInfo file in view.Files)
                    {
                        // This is set only by an attachments view with at least one file; an empty
                        // view leaves it false.
                        HasAttach = true;
                        Words.UnionWith(SearchIndex.Words(file.Name));
                    }
                }
            }
        }
    }
}
