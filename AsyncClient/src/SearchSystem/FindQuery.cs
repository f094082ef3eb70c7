using System.Collections.Generic;
using AsyncClient.DataTypes.Full;

namespace AsyncClient.SearchSystem
{
    /// <summary>
    /// Folders to index. IndexLevel and SearchId name the index the caller asks for.
    /// </summary>
    public class IndexTask
    {
        /// <summary>
        /// An empty list makes StartRealtimeSearch index from the database root.
        /// </summary>
        public List<ObjId> Id { get; set; }
        /// <summary>
        /// Client does not read these two. The same task object comes back in RealtimeIndexEnded,
        /// so callers can match the reply.
        /// </summary>
        public int IndexLevel { get; set; }
        public int SearchId { get; set; }

        public IndexTask()
        {
            Id = new List<ObjId>();
        }
    }

    /// <summary>
    /// One condition of a search. FieldName is one of the names below; dates are yyyyMMdd,
    /// HasAttach is "1" or "0".
    /// </summary>
    public class FindField
    {
        public const string HasWords = "HasWords";
        public const string DoesntHaveWords = "DoesntHaveWords";
        public const string From = "From";
        public const string To = "To";
        public const string Subject = "Subject";
        public const string HasAttach = "HasAttach";
        public const string DateFrom = "DateFrom";
        public const string DateTo = "DateTo";

        /// <summary>
        /// This is compared with the constants above, so the spelling must match exactly.
        /// </summary>
        public string FieldName { get; set; }
        public string FindString { get; set; }
    }

    /// <summary>
    /// A search: the folders to search in (all indexed ones when empty), the conditions that must
    /// all hold, and whether hits come in date order.
    /// </summary>
    public class FindQuery
    {
        /// <summary>
        /// These are public fields, initialised non-null.
        /// </summary>
        public List<ObjId> FindIn = new List<ObjId>();
        public List<FindField> FindFields = new List<FindField>();
        public bool DateOrder;
    }
}
