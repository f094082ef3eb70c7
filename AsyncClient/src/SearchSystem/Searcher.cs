using System;
using System.Collections.Generic;
using System.Globalization;
using AsyncClient.DataTypes.Full;

namespace AsyncClient.SearchSystem
{
    /// <summary>
    /// Runs a query over an index; the hits are then read one by one.
    /// </summary>
    public class Searcher
    {
        /// <summary>
        /// Hits are kept from DoSearch and handed out by _next until the next DoSearch replaces
        /// them.
        /// </summary>
        private readonly SearchIndex _index;
        private readonly List<IndexEntry> _found = new List<IndexEntry>();
        private int _next;

        public Searcher(SearchIndex index)
        {
            _index = index;
        }

        /// <summary>Finds the indexed messages in the query's folders that meet all its conditions.</summary>
        public void DoSearch(FindQuery query)
        {
            // Both resets are needed so a new search starts reading at its own first hit, not
            // where the last one stopped.
            _found.Clear();
            _next = 0;
            foreach (IndexEntry entry in _index.Entries)
            {
                // TrueForAll is true for an empty list, so a query with no fields matches every
                // entry in its folders.
                if (InFolders(entry, query.FindIn) && query.FindFields.TrueForAll(field => Matches(entry, field)))
                {
                    _found.Add(entry);
                }
            }
            if (query.DateOrder)
            {
                // List.Sort is not stable: entries with equal dates may not keep their index
                // order.
                _found.Sort((a, b) => a.Date.CompareTo(b.Date));
            }
        }

        /// <summary>Gives the next hit's description; false when there is none left.</summary>
        public bool GetNextSearchValue(ref ObjectInfo info)
        {
            if (_next >= _found.Count)
            {
                return false;
            }
            info = _found[_next++].Item.Description;
            return true;
        }

        private static bool InFolders(IndexEntry entry, List<ObjId> folders)
        {
            // An empty folder list means every folder.
            return folders.Count == 0 || entry.Folders.Exists(folder => folders.Exists(id => id.Equals(folder)));
        }

        private static bool Matches(IndexEntry entry, FindField field)
        {
            string text = field.FindString;
            switch (field.FieldName)
            {
                case FindField.HasWords:
                    return SearchIndex.Words(text).TrueForAll(entry.Words.Contains);
                case FindField.DoesntHaveWords:
                    return !SearchIndex.Words(text).Exists(entry.Words.Contains);
                case FindField.From:
                    return Contains(entry.From, text);
                case FindField.To:
                    return Contains(entry.To, text);
                case FindField.Subject:
                    return Contains(entry.Subject, text);
                case FindField.HasAttach:
                    // Only "1" counts as true; any other text asks for messages without
                    // attachments.
                    return entry.HasAttach == (text == "1");
                case FindField.DateFrom:
                    // Only the day is compared, so DateTo takes in the whole of its day.
                    return entry.Date.Date >= Day(text);
                case FindField.DateTo:
                    return entry.Date.Date <= Day(text);
            }
            // An unknown field name fails the entry, and with it the whole query.
            return false;
        }

        private static bool Contains(string value, string text)
        {
            // Empty text is found at 0 in any value, so it matches everything.
            return value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static DateTime Day(string yyyyMMdd)
        {
            // "20210305" gives 5 March 2021 at midnight; any other shape throws FormatException.
            return DateTime.ParseExact(yyyyMMdd, "yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }
}
