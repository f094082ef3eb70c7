using System.Linq;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using injector.eswrapper;
using Xunit;

namespace Tests.Ews
{
    /// <summary>
    /// Tests of one xUnit collection run one at a time, so tests that change the shared store do
    /// not overlap.
    /// </summary>
    [Collection("EWS stand-in")]
    public class ManageTests
    {
        [Fact]
        public void CreateRenameAndDeleteFolderAndDeleteItemChangeTheStore()
        {
            NodeInfo mailbox;
            ESWrapper wrapper = Ews.Connect(out mailbox);
            NodeInfo inbox = Ews.Folder(wrapper, mailbox, "Inbox");
            NodeInfo created = wrapper.CreateFolder(inbox.Description.obj_id, "Projects", IconID.TREE_IMAGE_EMAIL);
            // Inbox already holds a folder named Projects, so the new one comes back as
            // Projects(1).
            Assert.Equal("Projects(1)", created.Name);
            Assert.True(wrapper.RenameFolder(created.Description.obj_id, "Plans"));
            // The rename keeps the original Projects and the new folder's place in the sub-layer
            // order.
            Assert.Equal(new[] { "Projects", "Plans" }, wrapper.GetSubLayer(inbox.Description.obj_id).Select(n => n.Name));
            Assert.True(wrapper.DeleteFolder(created.Description.obj_id));
            Assert.Equal(new[] { "Projects" }, wrapper.GetSubLayer(inbox.Description.obj_id).Select(n => n.Name));

            NodeInfo drafts = Ews.Folder(wrapper, mailbox, "Drafts");
            Assert.True(wrapper.DeleteItem(Ews.Item(wrapper, drafts, "Unfinished reply").Description.obj_id));
            // Unfinished reply was the only item in Drafts.
            Assert.Empty(wrapper.GetItems(drafts.Description.obj_id));
        }
    }
}
