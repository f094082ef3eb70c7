using System.Collections.Generic;
using System.Linq;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using injector;
using injector.sqlwrapper;
using Xunit;

namespace Tests.Sql
{
    [Collection("SQL Server stand-in")]
    public class ConnectAndBrowseTests
    {
        const string User = SqlServerFixture.User, Password = SqlServerFixture.Password;

        /// <summary>
        /// Names in the order the wrapper returns them, so tests can assert order.
        /// </summary>
        static List<string> Names(SQLWrapper wrapper, NodeInfo node)
        {
            return wrapper.GetSubLayer(Sql.Id(node)).Select(n => n.Name).ToList();
        }

        [Fact]
        public void GetSQLServerDBListListsTheUsersDatabasesAndTheServerListDoesNotThrow()
        {
            List<string> databases = SQLWrapper.GetSQLServerDBList("localhost", User, Password);
            Assert.Contains("Shop", databases);
            Assert.Contains("Archive", databases);
            // System databases such as master must not be listed.
            Assert.DoesNotContain("master", databases);
            // The list must already be in current-culture order.
            Assert.Equal(databases.OrderBy(n => n, System.StringComparer.CurrentCulture), databases);
            // Mono's SqlDataSourceEnumerator throws NotImplementedException: the list comes back empty.
            Assert.Empty(SQLWrapper.GetSQLServersList());
        }

        [Fact]
        public void EveryConnectOverloadGivesTheServerNodeAndItsDatabaseNodes()
        {
            // sourceName limits the connection to one database, as the database argument does in
            // the other overloads.
            ConnectionParameters pars = new ConnectionParameters("localhost", User, Password, null) { sourceName = "Shop" };
            List<ConnectionNodes> connections = new List<ConnectionNodes>
            {
                new SQLWrapper().Connect(pars),
                new SQLWrapper().Connect("localhost", User, Password, "Shop"),
                new SQLWrapper().Connect("localhost", User, Password, false, "Shop")
            };
            // Every overload must give a root-type server node and exactly the named database as
            // the only root node.
            foreach (ConnectionNodes nodes in connections)
            {
                Assert.Equal("localhost", nodes.ServerNode.Name);
                Assert.Equal((uint)ObjectTypes.TYPE_ROOT, nodes.ServerNode.Type);
                Assert.Equal(new[] { "Shop" }, nodes.RootNodes.Select(n => n.Name));
                Assert.Equal((uint)ObjectTypes.TYPE_DB, nodes.RootNodes[0].Type);
            }
            // Without a database name, every user database comes back.
            ConnectionNodes all = new SQLWrapper().Connect("localhost", User, Password, false);
            Assert.Contains("Archive", all.RootNodes.Select(n => n.Name));
            Assert.Contains("Shop", all.RootNodes.Select(n => n.Name));

            // A second server (the stand-in again, at its IPv6 address) has database ids the first has too.
            SQLWrapper two = new SQLWrapper();
            two.Connect("127.0.0.1", User, Password, false, "Shop");
            NodeInfo second = two.Connect("::1", User, Password, false, "Shop").RootNodes[0];
            // The page must name ::1. The one wrapper holds both connections and must keep them
            // apart even though their ids match.
            Assert.Equal("<H1>Shop</H1>Server name: ::1<br>Server version: SQL110", two.GetDataNode(Sql.Id(second)).Views[0].StringValue);
        }

        [Fact]
        public void ConnectMapsALoginFailureAnUnknownDatabaseAndAnUnreachableServer()
        {
            // A bad password and an unknown login both throw SQLAuthException.
            Assert.Throws<SQLAuthException>(() => new SQLWrapper().Connect("localhost", User, "wrong", false));
            Assert.Throws<SQLAuthException>(() => SQLWrapper.GetSQLServerDBList("localhost", "nobody", Password));
            // A database the server lacks throws SQLDBNotFoundException, not an auth error.
            Assert.Throws<SQLDBNotFoundException>(() => new SQLWrapper().Connect("localhost", User, Password, false, "NoSuchDb"));
            // Mono's managed network layer reports a refused connection with error number 0, not 2 or 53,
            // so it maps to the base SQLWException with the same message.
            SQLWException unreachable = Assert.ThrowsAny<SQLWException>(() => new SQLWrapper().Connect("localhost,1", User, Password, false));
            // Only the message is asserted, because the exception's type depends on the error
            // number the network layer reports.
            Assert.Equal("@@ConnectForms/SqlServer/Messages/CantConnectToServer@@", unreachable.Message);
        }

        [Fact]
        public void GetSubLayerAndCountsGiveTheFoldersTheirObjectsAndRowCounts()
        {
            NodeInfo shop;
            SQLWrapper wrapper = Sql.Connect("Shop", out shop);
            // A database always has these three folders, in this order.
            Assert.Equal(new[] { "Tables", "Views", "Programmability" }, Names(wrapper, shop));

            NodeInfo tables = Sql.Child(wrapper, shop, "Tables");
            // GetSubCnt counts child nodes. GetItemsCnt counts rows: sales.Orders holds 150.
            Assert.Equal(2, wrapper.GetSubCnt(Sql.Id(tables)));
            // Table names carry their schema.
            Assert.Equal(new[] { "dbo.Customers", "sales.Orders" }, Names(wrapper, tables));
            Assert.Equal(150, wrapper.GetItemsCnt(Sql.Id(Sql.Child(wrapper, tables, "sales.Orders"))));

            NodeInfo views = Sql.Child(wrapper, shop, "Views");
            Assert.Equal(1, wrapper.GetSubCnt(Sql.Id(views)));
            // Only one seed row passes the view's Balance > 5 filter.
            Assert.Equal(1, wrapper.GetItemsCnt(Sql.Id(Sql.Child(wrapper, views, "dbo.RichCustomers"))));

            NodeInfo programmability = Sql.Child(wrapper, shop, "Programmability");
            // Programmability always has these four subfolders.
            Assert.Equal(4, wrapper.GetSubCnt(Sql.Id(programmability)));
            Assert.Equal(new[] { "Procedures", "Functions", "UserTypes", "Rules" }, Names(wrapper, programmability));
            Assert.Equal(new[] { "dbo.GetCustomer" }, Names(wrapper, Sql.Child(wrapper, programmability, "Procedures")));
            Assert.Equal(new[] { "dbo.Twice" }, Names(wrapper, Sql.Child(wrapper, programmability, "Functions")));
            Assert.Equal(new[] { "dbo.Phone" }, Names(wrapper, Sql.Child(wrapper, programmability, "UserTypes")));
            Assert.Equal(new[] { "dbo.Positive" }, Names(wrapper, Sql.Child(wrapper, programmability, "Rules")));
            Assert.Equal(1, wrapper.GetSubCnt(Sql.Id(Sql.Child(wrapper, programmability, "Rules"))));
        }

        [Fact]
        public void GetDataNodeGivesServerAndDatabasePagesTheTableScriptAndObjectDefinitions()
        {
            SQLWrapper wrapper = new SQLWrapper();
            ConnectionNodes nodes = wrapper.Connect("localhost", User, Password, false, "Shop");
            // The server page gives only the version. The database page adds the server name.
            Assert.Equal("<H1>localhost</H1>Server version: SQL110", wrapper.GetDataNode(Sql.Id(nodes.ServerNode)).Views[0].StringValue);
            NodeInfo shop = nodes.RootNodes[0];
            Assert.Equal("<H1>Shop</H1>Server name: localhost<br>Server version: SQL110", wrapper.GetDataNode(Sql.Id(shop)).Views[0].StringValue);

            Data table = wrapper.GetDataNode(Sql.Id(Sql.Child(wrapper, Sql.Child(wrapper, shop, "Tables"), "dbo.Customers"))).Views[0];
            Assert.Equal(ViewMode.TEXT_SCRIPT, table.Type);
            // The script is compared character for character. The double spaces left by empty
            // identity or collation slots and the CR LF breaks are part of the expected output.
            Assert.Equal("CREATE TABLE [dbo].[Customers] \r\n(\r\n"
                + "\t\t[Id] [int] IDENTITY (1,1)  NOT NULL,\r\n"
                + "\t\t[Name] [nvarchar](50)  COLLATE SQL_Latin1_General_CP1_CI_AS NOT NULL,\r\n"
                + "\t\t[Phone] [Phone]   NULL,\r\n"
                + "\t\t[Code] [varchar](10)  COLLATE SQL_Latin1_General_CP1_CI_AS NULL,\r\n"
                + "\t\t[Balance] [decimal](10,2)   NULL,\r\n"
                + "\t\t[Created] [datetime]   NULL,\r\n"
                + "\t\t[Total] AS ([Balance] * 2)\r\n)\r\nGO\r\n\r\n"
                + "CREATE UNIQUE  INDEX [IX_Customers_Name] ON [dbo].[Customers]\r\n(\r\n\t\t[Name]\r\n) ON [PRIMARY]\r\n\r\nGO\r\n\r\n"
                + "ALTER TABLE [dbo].[Customers] WITH NOCHECK ADD\r\n"
                + "\tCONSTRAINT [PK_Customers] PRIMARY KEY  CLUSTERED\r\n\t(\r\n\t\t[Id]\r\n\t) ON [PRIMARY],\r\n"
                + "\tCONSTRAINT [DF_Customers_Balance] DEFAULT (((0))) FOR [Balance],\r\n"
                + "\tCONSTRAINT [CK_Customers_Balance] CHECK (([Balance] >= 0))\r\n\r\nGO\r\n\r\n", table.StringValue);

            // Tables and types the seed lacks, in a database of their own.
            SQLServerManager manager = new SQLServerManager("localhost", User, Password, false);
            // CreateDb comes first, because the script runs inside that database. GO splits the
            // script into batches.
            manager.CreateDb("Scripted");
            manager.ExecuteSQLScript("", "Scripted", "CREATE TABLE [dbo].[Makers] ([Id] [int] NOT NULL PRIMARY KEY)\r\nGO\r\n"
                + "CREATE TABLE [dbo].[Parts] ([Id] [int] NOT NULL, [MakerId] [int] NULL, [Version] [rowversion], [Double] AS ([Id] * 2),"
                + " CONSTRAINT [FK_Parts_Makers] FOREIGN KEY ([MakerId]) REFERENCES [dbo].[Makers] ([Id]) ON DELETE CASCADE)\r\nGO\r\n"
                + "CREATE TYPE [dbo].[Qty] FROM int NOT NULL\r\nGO\r\nCREATE TYPE [dbo].[Price] FROM decimal(10, 2) NULL\r\nGO\r\n");
            NodeInfo scripted;
            SQLWrapper other = Sql.Connect("Scripted", out scripted);
            // rowversion is scripted as timestamp NOT NULL. With no primary key or index, no ALTER
            // or INDEX section follows, and the foreign key is left out.
            Assert.Equal("CREATE TABLE [dbo].[Parts] \r\n(\r\n\t\t[Id] [int]   NOT NULL,\r\n\t\t[MakerId] [int]   NULL,\r\n\t\t[Version] [timestamp]   NOT NULL,\r\n\t\t[Double] AS ([Id] * 2)\r\n)\r\nGO\r\n\r\n",
                other.GetDataNode(Sql.Id(Sql.Child(other, Sql.Child(other, scripted, "Tables"), "dbo.Parts"))).Views[0].StringValue);
            NodeInfo types = Sql.Child(other, Sql.Child(other, scripted, "Programmability"), "UserTypes");
            // Type scripts use a LF and tab before FROM, and the decimal precision loses its
            // space: 10, 2 becomes 10,2.
            Assert.Equal("CREATE TYPE [dbo].[Qty] \n\t FROM int NOT NULL", other.GetDataNode(Sql.Id(Sql.Child(other, types, "dbo.Qty"))).Views[0].StringValue);
            Assert.Equal("CREATE TYPE [dbo].[Price] \n\t FROM decimal(10,2) NULL", other.GetDataNode(Sql.Id(Sql.Child(other, types, "dbo.Price"))).Views[0].StringValue);
            // No folder of the tree lists foreign keys: the server manager scripts them.
            ServerInfo key = manager.GetItemsList((int)FolderTypes.ForeignKeys, "Scripted", null).Single();
            // ON UPDATE NO ACTION is written out even though the DDL gave only ON DELETE CASCADE.
            Assert.EndsWith("\n\t) ON DELETE CASCADE ON UPDATE NO ACTION", manager.GetItemScript("Scripted", key.Id, ObjectTypes.TYPE_FOREIGNKEY));

            NodeInfo programmability = Sql.Child(wrapper, shop, "Programmability");
            // Unlike table scripts, view and procedure pages have no GO and no trailing line
            // break.
            Assert.Equal("CREATE VIEW [dbo].[RichCustomers] AS SELECT [Id], [Name] FROM [dbo].[Customers] WHERE [Balance] > 5",
                wrapper.GetDataNode(Sql.Id(Sql.Child(wrapper, Sql.Child(wrapper, shop, "Views"), "dbo.RichCustomers"))).Views[0].StringValue);
            Assert.Equal("CREATE PROCEDURE [dbo].[GetCustomer] @id int AS\n  SELECT * FROM [dbo].[Customers] WHERE [Id] = @id",
                wrapper.GetDataNode(Sql.Id(Sql.Child(wrapper, Sql.Child(wrapper, programmability, "Procedures"), "dbo.GetCustomer"))).Views[0].StringValue);
            Assert.Equal("CREATE TYPE [dbo].[Phone] \n\t FROM varchar(20) NULL",
                wrapper.GetDataNode(Sql.Id(Sql.Child(wrapper, Sql.Child(wrapper, programmability, "UserTypes"), "dbo.Phone"))).Views[0].StringValue);
        }
    }
}
