using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AsyncClient.DataTypes.Full;
using injector.sqlwrapper;
using Xunit;

namespace Tests.Sql
{
    /// <summary>
    /// Tests of one collection run one at a time, because these tests create databases on the
    /// shared server.
    /// </summary>
    [Collection("SQL Server stand-in")]
    public class RowsAndObjectsTests
    {
        const string User = SqlServerFixture.User, Password = SqlServerFixture.Password;
        /// <summary>
        /// The markers of the bcp text: Field between fields, Row after each row, Null in place of
        /// a NULL value.
        /// </summary>
        const string Field = "\t*\t&\t^", Row = "\t^\t&\t*", Null = "\t^N^\t";

        static List<string> Texts(ItemInfo item)
        {
            return item.Data.Select(f => f.Text).ToList();
        }

        [Fact]
        public void RowPagesRaiseTheirEventsAndARowGivesItsInsertScript()
        {
            NodeInfo shop;
            SQLWrapper wrapper = Sql.Connect("Shop", out shop);
            ObjId orders = Sql.Id(Sql.Child(wrapper, Sql.Child(wrapper, shop, "Tables"), "sales.Orders"));
            Assert.Equal(150, wrapper.GetItemsCnt(orders));
            List<ItemInfo> raised = new List<ItemInfo>();
            List<ItemPage> pages = new List<ItemPage>();
            // One OnGetItem per row and one OnReadedItemsPage per page.
            wrapper.OnGetItem += raised.Add;
            wrapper.OnReadedItemsPage += pages.Add;

            ItemPage page = new ItemPage();
            List<ItemInfo> first = wrapper.GetItemsFirstPage(orders, ref page);
            // A page holds 100 rows, so 150 rows make pages of 100 and 50.
            Assert.Equal(100, first.Count);
            Assert.True(page.HaveNext);
            // PageNum counts from 1.
            Assert.Equal(1u, page.PageNum);
            // Bit columns read as 1 or 0.
            Assert.Equal(new[] { "1", "1", "item 1", "1" }, Texts(first[0]));
            List<ItemInfo> next = wrapper.GetItemsNextPage(orders, ref page);
            Assert.Equal(50, next.Count);
            Assert.False(page.HaveNext);
            Assert.Equal(2u, page.PageNum);
            Assert.True(page.HavePrev);
            Assert.Equal(new[] { "150", "1", "item 150", "0" }, Texts(next[49]));
            // Events must fire for every row of both pages, in page order.
            Assert.Equal(first.Concat(next), raised);
            Assert.Equal(2, pages.Count);

            Data script = wrapper.GetDataItem(next[0].Description.obj_id).Views[0];
            // nvarchar values get the N prefix, and bit values are written as 1.
            Assert.Equal("INSERT [sales].[Orders] ([Id], [CustomerId], [Item], [Paid])\r\n\tVALUES (101, 1, N'item 101', 1)", script.StringValue);

            // A float, a time and a datetimeoffset, read on a machine whose culture writes a decimal comma.
            SQLServerManager manager = new SQLServerManager("localhost", User, Password, false);
            manager.CreateDb("Readings");
            manager.ExecuteSQLScript("", "Readings", "CREATE TABLE [dbo].[Values] ([Value] [float] NULL, [At] [time] NULL, [On] [datetimeoffset] NULL)\r\nGO\r\n"
                + "INSERT [dbo].[Values] ([Value], [At], [On]) VALUES (1.5, '10:30:00', '2020-04-03 10:00:00 +02:00')\r\nGO\r\n");
            NodeInfo readings;
            wrapper = Sql.Connect("Readings", out readings);
            ObjId values = Sql.Id(Sql.Child(wrapper, Sql.Child(wrapper, readings, "Tables"), "dbo.Values"));
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes a decimal comma. The script must still use a point and culture-free
            // time and offset text.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                script = wrapper.GetDataItem(wrapper.GetItemsFirstPage(values, ref page)[0].Description.obj_id).Views[0];
            }
            finally
            {
                // The culture is restored even on failure, so later tests on this thread are not
                // affected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal("INSERT [dbo].[Values] ([Value], [At], [On])\r\n\tVALUES (1.5, '10:30:00', '2020-04-03 10:00:00 +02:00')", script.StringValue);
        }

        [Fact]
        public void CreateObjectAndTheChecksBuildARecoveredDatabase()
        {
            new SQLServerManager("localhost", User, Password, false).CreateDb("Restored");
            NodeInfo restored;
            SQLWrapper wrapper = Sql.Connect("Restored", out restored);
            ObjId db = Sql.Id(restored);
            // A new, empty database still gets the three folders and the four Programmability
            // subfolders.
            Assert.Equal(3, wrapper.GetSubLayer(db).Count);
            Assert.Equal(4, wrapper.GetSubLayer(Sql.Id(Sql.Child(wrapper, restored, "Programmability"))).Count);

            // The type goes in before the table, because the Customers script uses it for a
            // column.
            NodeInfo phone = wrapper.CreateObject(db, (uint)FolderTypes.UserTypes, "CREATE TYPE [dbo].[Phone] FROM varchar(20) NULL", "dbo.Phone");
            Assert.Equal("dbo.Phone", phone.Name);
            string customers = "CREATE TABLE [dbo].[Customers] (\n[Id] [int] IDENTITY (1,1) NOT NULL,\n[Name] [nvarchar](50) NOT NULL,\n[Phone] [Phone] NULL)\nGO\n"
                + "ALTER TABLE [dbo].[Customers] WITH NOCHECK ADD CONSTRAINT [PK_Customers] PRIMARY KEY CLUSTERED ([Id])\nGO\n";
            // The name argument overrides the script's schema and table name.
            NodeInfo table = wrapper.CreateObject(db, (uint)FolderTypes.Tables, customers, "old.Customers2");
            Assert.Equal("old.Customers2", table.Name);
            // The new table has no rows yet.
            Assert.Equal(0, table.ObjectsCount);
            // Constraint names get the new table name as a prefix, so they do not clash with the
            // original table's constraints.
            Assert.Contains("CONSTRAINT [Customers2_PK_Customers] PRIMARY KEY", wrapper.GetDataNode(Sql.Id(table)).Views[0].StringValue);
            // The later scripts already refer to old.Customers2, so these objects bind to the
            // renamed table.
            Assert.Equal("dbo.RichCustomers", wrapper.CreateObject(db, (uint)FolderTypes.Views,
                "CREATE VIEW [dbo].[RichCustomers] AS SELECT [Id], [Name] FROM [old].[Customers2] WHERE [Id] > 5", "dbo.RichCustomers").Name);
            Assert.Equal("dbo.GetCustomer", wrapper.CreateObject(db, (uint)FolderTypes.Procedures,
                "CREATE PROCEDURE [dbo].[GetCustomer] @id int AS SELECT * FROM [old].[Customers2] WHERE [Id] = @id", "dbo.GetCustomer").Name);
            Assert.Equal("dbo.Twice", wrapper.CreateObject(db, (uint)FolderTypes.Functions,
                "CREATE FUNCTION [dbo].[Twice] (@x int) RETURNS int AS BEGIN RETURN @x * 2 END", "dbo.Twice").Name);
            Assert.Equal("dbo.Positive", wrapper.CreateObject(db, (uint)FolderTypes.Rules, "CREATE RULE [dbo].[Positive] AS @value > 0", "dbo.Positive").Name);
            // A second run over the same objects is quiet: the server's 2714 is ignored.
            Assert.Equal("dbo.Positive", wrapper.CreateObject(db, (uint)FolderTypes.Rules, "CREATE RULE [dbo].[Positive] AS @value > 0", "dbo.Positive").Name);
            // Any other server error throws SQLServerInjectionException carrying the server's
            // error number.
            Assert.Equal(2715, Assert.Throws<SQLServerInjectionException>(() => wrapper.CreateObject(db, (uint)FolderTypes.Tables,
                "CREATE TABLE [dbo].[Broken] ([Id] [NoSuchType] NULL)", "dbo.Broken")).Number);

            // Name matching ignores case but not schema.
            Assert.True(wrapper.ObjectNameIsExists(db, "old.customers2", (uint)FolderTypes.Tables));
            Assert.True(wrapper.ObjectNameIsExists(db, "dbo.Phone", (uint)FolderTypes.UserTypes));
            Assert.False(wrapper.ObjectNameIsExists(db, "dbo.Customers2", (uint)FolderTypes.Tables));
            // The original script names dbo.Customers, which was created as old.Customers2, so it
            // is not found.
            Assert.False(wrapper.TableIsExists(db, customers));
            string columns = "CREATE TABLE [dbo].[Customers] (\n[Id] [int] NOT NULL,\n[Name] [nvarchar](50) NOT NULL)";
            // A script with a subset of the columns and no IDENTITY still matches. A renamed
            // column breaks the match, whatever the line endings.
            Assert.True(wrapper.TableIsEquals(db, "old.Customers2", columns));
            Assert.False(wrapper.TableIsEquals(db, "old.Customers2", columns.Replace("[Name]", "[Fax]")));
            Assert.False(wrapper.TableIsEquals(db, "old.Customers2", columns.Replace("[Name]", "[Fax]").Replace("\n", "\r\n")));

            string folder = Path.Combine(Path.GetTempPath(), "sqlbundle");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "1 items.sql"), "CREATE TABLE [dbo].[Items] ([Id] [int] NOT NULL, [Name] [nvarchar](20) NULL)\r\nGO\r\n");
            File.WriteAllText(Path.Combine(folder, "2 data_[Items].bcp"), "1" + Field + "pen" + Row + "2" + Field + Null + Row);
            // bundle.txt lists the files in run order: the .sql creates Items, then the .bcp named
            // after [Items] fills it.
            File.WriteAllLines(Path.Combine(folder, "bundle.txt"), new[] { "1 1 items.sql", "2 2 data_[Items].bcp" });
            new SQLServerManager("localhost", User, Password, false).ExecuteScripts(Path.Combine(folder, "bundle.txt"), "Restored");
            NodeInfo items = Sql.Child(wrapper, Sql.Child(wrapper, restored, "Tables"), "dbo.Items");
            Assert.Equal(2, wrapper.GetItemsCnt(Sql.Id(items)));
            ItemPage page = new ItemPage();
            // The Null marker loads as a NULL, which reads back as the text NULL.
            Assert.Equal(new[] { "2", "NULL" }, Texts(wrapper.GetItemsFirstPage(Sql.Id(items), ref page)[1]));
        }

        [Fact]
        public void ExportRowsLoadABcpBufferAndABadRowTakesThePerRowFallback()
        {
            NodeInfo archive;
            SQLWrapper wrapper = Sql.Connect("Archive", out archive);
            NodeInfo tables = Sql.Child(wrapper, archive, "Tables");
            NodeInfo imports = Sql.Child(wrapper, tables, "dbo.Imports");
            string rows = "1" + Field + "Ann" + Field + "12.34" + Field + "2020-04-03 10:00:00.000" + Field + "1" + Row
                + "2" + Field + "Bob" + Field + Null + Field + Null + Field + "0" + Row;
            List<SQLServerInjectionException> errors = new List<SQLServerInjectionException>();
            // The buffer is UTF-16. The return value is the number of rows added.
            Assert.Equal(2u, wrapper.ExportRow(Sql.Id(imports), Encoding.Unicode.GetBytes(rows), ref errors));
            Assert.Empty(errors);

            // Row 3 repeats the key of row 1: the whole load fails, then each row is loaded on its own.
            rows = "3" + Field + "Cid" + Field + "1.5" + Field + Null + Field + Null + Row
                + "1" + Field + "Dup" + Field + Null + Field + Null + Field + Null + Row
                + "4" + Field + "Dan" + Field + Null + Field + Null + Field + Null + Row;
            ObjId destination = null;
            // The two-column script is matched to the existing five-column dbo.Imports, and
            // destination is set to that table's id.
            uint added = wrapper.ExportRowOriginal(Sql.Id(archive), Encoding.Unicode.GetBytes(rows),
                "CREATE TABLE [dbo].[Imports] (\n[Id] [int] NOT NULL,\n[Name] [nvarchar](20) NOT NULL)", ref destination, ref errors);
            // Rows 3 and 4 load. Row 1's duplicate key is reported once, as error 2627.
            Assert.Equal(2u, added);
            Assert.Equal(2627, errors.Single().Number);
            Assert.Equal(imports.Description.obj_id.Id, destination.Id);
            // The destination's parent is the Tables folder.
            Assert.Equal(tables.Description.obj_id.Id, destination.Parent.Id);

            Assert.Equal(4, wrapper.GetItemsCnt(destination));
            ItemPage page = new ItemPage();
            List<ItemInfo> loaded = wrapper.GetItemsFirstPage(destination, ref page);
            Assert.Equal(new[] { "1", "Ann", "12.34", "2020-04-03 10:00:00.000", "1" }, Texts(loaded[0]));
            Assert.Equal(new[] { "2", "Bob", "NULL", "NULL", "0" }, Texts(loaded[1]));
            // The failed load left none of its rows behind: only 3 and 4 follow the earlier rows.
            Assert.Equal(new[] { "3", "4" }, loaded.Skip(2).Select(i => i.Data[0].Text));

            // The list still holds the key violation: the next load counts its own row.
            rows = "5" + Field + "Eve" + Field + Null + Field + Null + Field + Null + Row;
            // The count covers only this call's rows, although the error list from the earlier
            // call is still there.
            Assert.Equal(1u, wrapper.ExportRow(destination, Encoding.Unicode.GetBytes(rows), ref errors));
        }
    }
}
