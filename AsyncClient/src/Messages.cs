using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using AsyncClient.SearchSystem;

namespace AsyncClient
{
    /// <summary>
    /// What a callback tells the client when it returns.
    /// </summary>
    public enum QueryState
    {
        /// <summary>
        /// Client discards the value its handlers return.
        /// </summary>
        Finishing
    }

    public enum NotifyCode
    {
        /// <summary>The root is known: requested IDs can be checked.</summary>
        CheckItems,
        /// <summary>The root's children are delivered: indexing may start.</summary>
        StartIndexing,
        /// <summary>The database cannot be opened or read.</summary>
        Error
    }

    public class Notify
    {
        public NotifyCode Code { get; set; }
    }

    /// <summary>
    /// A request to export items into the folder Fname; Encoding: 1 ANSI, 2 Unicode, 0 default.
    /// </summary>
    public struct Recover
    {
        public string Fname { get; set; }
        public List<ObjId> Items { get; set; }
        public int Encoding { get; set; }
    }

    /// <summary>
    /// Client always passes "" as toElement.
    /// </summary>
    public delegate QueryState NodeGotHandler(NodeInfo node, string toElement);
    public delegate QueryState CountGotHandler(ObjId id, int count, string toElement);
    public delegate QueryState ItemGotHandler(ItemInfo item, string toElement);
    public delegate QueryState NotifyGotHandler(Notify data);
    public delegate QueryState RecoverFinishedHandler();
    /// <summary>
    /// GetDataItem always passes false for is_node.
    /// </summary>
    public delegate QueryState DataGotHandler(ObjId id, DataInfo data, bool is_node, string toElement);
    public delegate QueryState StartedSearchHandler(Searcher searcher);
    public delegate QueryState IndexEndedHandler(IndexTask task);
}
