using System.Collections.Generic;
using AsyncClient.DataTypes.Full;

namespace AsyncClient
{
    /// <summary>
    /// The mailbox-database engine behind the client: it opens a database and answers each request
    /// at once. The client calls it from its own worker thread only.
    /// </summary>
    public interface IEngine
    {
        /// <summary>Opens the database and returns its root node (Description.Id 1); throws on failure.</summary>
        NodeInfo Open(string path);

        /// <summary>Child folders of a node; empty for an unknown ID.</summary>
        List<NodeInfo> GetSubLayer(ObjId id);

        /// <summary>Messages of a folder; empty for an unknown ID.</summary>
        List<ItemInfo> GetItems(ObjId id);

        /// <summary>A message's data views; no views when the message is not found.</summary>
        DataInfo GetData(ObjId id);

        /// <summary>Writes the messages (a folder means its messages) into a folder; encoding 1 ANSI, 2 Unicode, 0 default.</summary>
        void Export(List<ObjId> items, string folder, int encoding);
    }
}
