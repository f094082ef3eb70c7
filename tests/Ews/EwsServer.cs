using AsyncClient.DataTypes.Full;
using injector;
using injector.eswrapper;
using Xunit;

namespace Tests.Ews
{
    /// <summary>
    /// Starts the EWS stand-in (stubs/ews/ews_server.py, seeded from stubs/ews/seed.xml) on port 443 for the
    /// tests of this collection and stops it after them. The machine must trust its certificate
    /// (stubs/ews/setup.sh, run by .ci/run).
    /// </summary>
    public class EwsServerFixture : StandInServer
    {
        public const string User = "administrator", Password = "Passw0rd!", Smtp = "administrator@localhost";
        public const string MailboxGuid = "5b1e0c2a-7d3f-4e8a-9c61-2f4b8d0a6e13";

        public EwsServerFixture()
            : base("EWS", CheckoutFile("stubs", "ews", "ews_server.py"))
        {
        }
    }

    /// <summary>
    /// The name must match the [Collection] attribute of each test class exactly, or that class
    /// gets no server.
    /// </summary>
    [CollectionDefinition("EWS stand-in")]
    public class EwsCollection : ICollectionFixture<EwsServerFixture>
    {
    }

    /// <summary>What the tests share: a connected wrapper and lookups by name through it.</summary>
    public static class Ews
    {
        public static ESWrapper Connect(out NodeInfo mailbox)
        {
            ESWrapper wrapper = new ESWrapper();
            // With no mailbox given, the first root node is the user's own mailbox.
            mailbox = wrapper.Connect(new ConnectionParameters("localhost", EwsServerFixture.User, EwsServerFixture.Password, null)).RootNodes[0];
            return wrapper;
        }

        public static NodeInfo Folder(ESWrapper wrapper, NodeInfo parent, string name)
        {
            // Find returns null when no folder has the name, so a caller then fails with a
            // NullReferenceException on Description.
            return wrapper.GetSubLayer(parent.Description.obj_id).Find(n => n.Name == name);
        }

        public static ItemInfo Item(ESWrapper wrapper, NodeInfo folder, string name)
        {
            return wrapper.GetItems(folder.Description.obj_id).Find(i => i.Name == name);
        }
    }
}
