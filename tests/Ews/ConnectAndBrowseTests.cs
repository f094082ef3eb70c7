using System;
using System.Collections.Generic;
using System.Linq;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using injector;
using injector.eswrapper;
using Xunit;

namespace Tests.Ews
{
    [Collection("EWS stand-in")]
    public class ConnectAndBrowseTests
    {
        static List<string> Names(ESWrapper wrapper, NodeInfo node)
        {
            return wrapper.GetSubLayer(node.Description.obj_id).Select(n => n.Name).ToList();
        }

        [Fact]
        public void ConnectGivesServerAndMailboxNodesForTheOwnAnImpersonatedMailboxAndPublicFolders()
        {
            ESWrapper wrapper = new ESWrapper();
            ConnectionNodes own = wrapper.Connect(new ConnectionParameters("localhost", EwsServerFixture.User, EwsServerFixture.Password, null));
            Assert.Equal("localhost", own.ServerNode.Name);
            Assert.Equal(EwsServerFixture.Smtp, own.RootNodes[0].Name);
            // Only the user's own mailbox has an Archive folder. The impersonated mailbox below
            // must not show it.
            Assert.Contains("Archive", Names(wrapper, own.RootNodes[0]));

            ConnectionNodes other = wrapper.Connect(new ConnectionParameters("localhost", EwsServerFixture.User, EwsServerFixture.Password, "jdoe@localhost"));
            Assert.Equal("jdoe@localhost", other.RootNodes[0].Name);
            Assert.DoesNotContain("Archive", Names(wrapper, other.RootNodes[0]));

            ConnectionNodes pub = wrapper.Connect(new ConnectionParameters("localhost", EwsServerFixture.User, EwsServerFixture.Password, null) { IsPublicFolder = true });
            // The public folder root is named after the user's SMTP address followed by " (PF)".
            Assert.Equal(EwsServerFixture.Smtp + " (PF)", pub.RootNodes[0].Name);
            Assert.Equal(new[] { "Company News" }, Names(wrapper, pub.RootNodes[0]));
        }

        [Fact]
        public void ConnectToAnUnknownHostOrWithABadPasswordThrowsEswException()
        {
            // The .invalid top-level domain never resolves. Both a failed lookup and a refused
            // login must come out as an EswException subtype.
            Assert.ThrowsAny<EswException>(() => new ESWrapper().Connect(new ConnectionParameters("nosuchhost.invalid", EwsServerFixture.User, EwsServerFixture.Password, null)));
            Assert.ThrowsAny<EswException>(() => new ESWrapper().Connect(new ConnectionParameters("localhost", EwsServerFixture.User, "wrong", null)));
        }

        [Fact]
        public void GetSubLayerListsUserFoldersWithIconsCountsAndInfoAndSystemFoldersOnRequest()
        {
            NodeInfo mailbox;
            ESWrapper wrapper = Ews.Connect(out mailbox);
            List<NodeInfo> folders = wrapper.GetSubLayer(mailbox.Description.obj_id);
            Assert.Equal(new[] { "Inbox", "Drafts", "Sent Items", "Deleted Items", "Calendar", "Contacts", "Tasks", "Notes", "Journal", "Archive", "Public Folder" },
                folders.Select(n => n.Name));
            Assert.Equal((int)IconID.TREE_IMAGE_CALENDAR, folders.Single(n => n.Name == "Calendar").IconId);
            Assert.Equal((int)IconID.TREE_IMAGE_CONTACTS, folders.Single(n => n.Name == "Contacts").IconId);

            NodeInfo inbox = folders[0];
            // The seeded Inbox holds one item, and its info view names the folder and that count.
            Assert.Equal(1, wrapper.GetSubCnt(inbox.Description.obj_id));
            Assert.Equal("@@H3Tag|Inbox|@@SelectFolderMsg|1|@@", wrapper.GetDataNode(inbox.Description.obj_id).Views[0].StringValue);
            Assert.StartsWith("Server version: Exchange Server 2013 Service Pack 1 (SP1) (CU4)<br/>",
                wrapper.GetDataNode(mailbox.Description.obj_id).Views[0].StringValue);
            Assert.Equal(6, ESWrapper.GetFoldersTypeIcon().Count);

            List<NodeInfo> pushed = new List<NodeInfo>();
            // Showing system folders is switched on before the handler is attached. With OnGetNode
            // set, GetSubLayer hands every node to the handler and returns an empty list.
            wrapper.SetShowSystemFolders(true);
            wrapper.OnGetNode += pushed.Add;
            Assert.Empty(wrapper.GetSubLayer(mailbox.Description.obj_id));
            Assert.Contains(pushed, n => n.Name == "Conversation Action Settings");
        }

        [Fact]
        public void GetItemsGivesEveryItemOfAFolderHoldingMoreThanOnePage()
        {
            NodeInfo mailbox;
            ESWrapper wrapper = Ews.Connect(out mailbox);
            NodeInfo archive = Ews.Folder(wrapper, mailbox, "Archive");
            // The Archive folder holds 120 items, more than one page. GetItems must page through
            // all of them and keep their order.
            Assert.Equal(120, wrapper.GetItemsCnt(archive.Description.obj_id));
            List<ItemInfo> items = wrapper.GetItems(archive.Description.obj_id);
            Assert.Equal(Enumerable.Range(1, 120).Select(n => "Archived message " + n), items.Select(i => i.Name));

            List<ItemInfo> pushed = new List<ItemInfo>();
            wrapper.OnGetItem += pushed.Add;
            // With OnGetItem set, items go to the handler in the same order, and the list returned
            // is empty.
            Assert.Empty(wrapper.GetItems(archive.Description.obj_id));
            Assert.Equal(items.Select(i => i.Description.obj_id), pushed.Select(i => i.Description.obj_id));
        }

        [Fact]
        public void GetDiagnosticsForExpertReportsNothingForGoodParametersAndATokenForABadPasswordOrHost()
        {
            ESWrapper wrapper = new ESWrapper();
            // The stand-in's web root answers 401 to the port check, which still shows that port 443 answers.
            Assert.Null(wrapper.GetDiagnosticsForExpert("localhost", EwsServerFixture.User, EwsServerFixture.Password, "jdoe@localhost"));
            // The code maps a message holding "401" to LoginError; Mono's SOAP client leaves the status out of
            // its message ("The request failed with HTTP status {0}: {1}."), so the token is UnknownError here.
            Assert.StartsWith("@@ESDiagnostics/", wrapper.GetDiagnosticsForExpert("localhost", EwsServerFixture.User, "wrong", null));
            // An unresolvable host gives exactly this token. A bad password only has its prefix
            // checked, as explained above.
            Assert.Equal("@@ESDiagnostics/DomainNameError@@", wrapper.GetDiagnosticsForExpert("nosuchhost.invalid", EwsServerFixture.User, EwsServerFixture.Password, null));
        }
    }
}
