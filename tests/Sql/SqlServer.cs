using AsyncClient.DataTypes.Full;
using injector.sqlwrapper;
using Xunit;

namespace Tests.Sql
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/tds/tds_server.py, seeded from stubs/tds/seed.sql) on
    /// localhost:1433 for the tests of this collection and stops it after them.
    /// </summary>
    public class SqlServerFixture : StandInServer
    {
        /// <summary>
        /// The login every test connection uses. The failure tests change the password or the user
        /// name.
        /// </summary>
        public const string User = "recovery", Password = "Rec0very!";

        public SqlServerFixture()
            : base("SQL Server", CheckoutFile("stubs", "tds", "tds_server.py"), CheckoutFile("stubs", "tds", "seed.sql"))
        {
        }
    }

    /// <summary>
    /// This name must match the Collection attribute strings exactly, or those tests get no
    /// fixture.
    /// </summary>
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
            // Each call copies RootId from the description, so a node from any depth resolves
            // within its own database.
            id.RootId = node.Description.RootId;
            return id;
        }

        public static SQLWrapper Connect(string database, out NodeInfo databaseNode)
        {
            SQLWrapper wrapper = new SQLWrapper();
            // Connects without a database name so that every user database is listed. Gives null
            // if none has that name.
            databaseNode = wrapper.Connect("localhost", SqlServerFixture.User, SqlServerFixture.Password, false).RootNodes.Find(n => n.Name == database);
            return wrapper;
        }

        public static NodeInfo Child(SQLWrapper wrapper, NodeInfo parent, string name)
        {
            // Gives null when the parent has no child of that name.
            return wrapper.GetSubLayer(Id(parent)).Find(n => n.Name == name);
        }
    }
}
