using System;
using System.IO;
using AsyncClient.DataTypes.Full;
using injector;
using injector.eswrapper;
using injector.sqlwrapper;

namespace example
{
    /// <summary>
    /// The injector library's example: connects ESWrapper to the Exchange server on localhost, lists the
    /// mailbox's folders, imports one item from a recovery XML file into a folder, lists that folder's
    /// items and reads the item back. With "sql" it connects SQLWrapper to the SQL Server on localhost and
    /// lists a database's tables.
    /// Usage: example.exe recovery.xml [folder] [user] [password] | example.exe sql [database]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // This is checked before the length test, so "sql" alone lists the "Shop" database.
            if (args.Length > 0 && args[0] == "sql")
                return ListTables(args.Length > 1 ? args[1] : "Shop");
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: example.exe recovery.xml [folder] [user] [password] | example.exe sql [database]");
                return 1;
            }
            string folderName = args.Length > 1 ? args[1] : "Inbox";
            ESWrapper wrapper = new ESWrapper();
            ConnectionNodes nodes = wrapper.Connect(new ConnectionParameters("localhost",
                args.Length > 2 ? args[2] : "administrator", args.Length > 3 ? args[3] : "Passw0rd!", null));
            // Only the first root node is used; an empty list throws here.
            NodeInfo mailbox = nodes.RootNodes[0];
            Console.WriteLine("Server: {0}, mailbox: {1}", nodes.ServerNode.Name, mailbox.Name);

            // Stays null when no folder name matches, which ends the run with 1.
            NodeInfo target = null;
            foreach (NodeInfo folder in wrapper.GetSubLayer(mailbox.Description.obj_id))
            {
                Console.WriteLine("Folder: {0} ({1} items)", folder.Name, wrapper.GetItemsCnt(folder.Description.obj_id));
                // Names compare ignoring case, and a later match replaces an earlier one.
                if (string.Equals(folder.Name, folderName, StringComparison.OrdinalIgnoreCase))
                    target = folder;
            }
            if (target == null)
            {
                Console.WriteLine("No folder {0}", folderName);
                return 1;
            }

            // The whole file is read as one string and passed to the wrapper as the item's text.
            ItemInfo imported = wrapper.CreateItemInFolder(target.Description.obj_id, File.ReadAllText(args[0]));
            Console.WriteLine("Imported into {0}: {1}", target.Name, imported.Name);
            foreach (ItemInfo item in wrapper.GetItems(target.Description.obj_id))
                Console.WriteLine("Item: {0}", item.Name);

            foreach (Data view in wrapper.GetDataItem(imported.Description.obj_id).Views)
            {
                Console.WriteLine("View {0}: {1}", view.Type, view.StringValue);
                foreach (AsyncClient.DataTypes.Full.FileInfo file in view.Files)
                    Console.WriteLine("  Attachment: {0} ({1} bytes)", file.Name, file.Body == null ? 0 : file.Body.Length);
                foreach (var row in view.Table.Data)
                    Console.WriteLine("  {0}", string.Join(": ", row));
            }
            return 0;
        }

        static int ListTables(string database)
        {
            SQLWrapper wrapper = new SQLWrapper();
            ConnectionNodes nodes = wrapper.Connect("localhost", "recovery", "Rec0very!", false, database);
            NodeInfo db = nodes.RootNodes[0];
            Console.WriteLine("Server: {0}, database: {1}", nodes.ServerNode.Name, db.Name);
            foreach (NodeInfo folder in wrapper.GetSubLayer(Id(db)))
            {
                // Only the subfolder named exactly "Tables" is opened; the comparison is
                // case-sensitive.
                if (folder.Name == "Tables")
                    foreach (NodeInfo table in wrapper.GetSubLayer(Id(folder)))
                        Console.WriteLine("Table: {0} ({1} rows)", table.Name, wrapper.GetItemsCnt(Id(table)));
            }
            return 0;
        }

        /// <summary>The id passed back for a SQL node: it carries the node's database id as RootId.</summary>
        static ObjId Id(NodeInfo node)
        {
            ObjId id = node.Description.obj_id;
            id.RootId = node.Description.RootId;
            return id;
        }
    }
}
