using System;
using System.Diagnostics;
using System.IO;
using AsyncClient.DataTypes.Full;
using injector.sqlwrapper;
using Xunit;

namespace Tests.Sql
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/tds/tds_server.py, seeded from stubs/tds/seed.sql) on
    /// localhost:1433 for the tests of this collection and stops it after them.
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        public const string User = "recovery", Password = "Rec0very!";
        readonly Process server;

        public SqlServerFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "tds", "tds_server.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            string tds = Path.Combine(dir, "stubs", "tds");
            server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(tds, "tds_server.py") + "\" \"" + Path.Combine(tds, "seed.sql") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // The server prints its first line once it listens; a server that cannot start ends instead.
            if (server.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("SQL Server stand-in did not start: " + server.StandardError.ReadToEnd());
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }

    [CollectionDefinition("SQL Server stand-in")]
    public class SqlCollection : ICollectionFixture<SqlServerFixture>
    {
    }

    /// <summary>What the tests share: a connected wrapper and lookups by name through it.</summary>
    public static class Sql
    {
        /// <summary>
        /// The id a caller passes back for a node: the wrapper hands the id of the node's database
        /// in Description.RootId, and the caller keeps it as the id's RootId.
        /// </summary>
        public static ObjId Id(NodeInfo node)
        {
            ObjId id = node.Description.obj_id;
            id.RootId = node.Description.RootId;
            return id;
        }

        public static SQLWrapper Connect(string database, out NodeInfo databaseNode)
        {
            SQLWrapper wrapper = new SQLWrapper();
            databaseNode = wrapper.Connect("localhost", SqlServerFixture.User, SqlServerFixture.Password, false).RootNodes.Find(n => n.Name == database);
            return wrapper;
        }

        public static NodeInfo Child(SQLWrapper wrapper, NodeInfo parent, string name)
        {
            return wrapper.GetSubLayer(Id(parent)).Find(n => n.Name == name);
        }
    }
}
