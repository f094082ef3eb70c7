using System;
using System.Diagnostics;
using System.IO;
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
    public class EwsServerFixture : IDisposable
    {
        public const string User = "administrator", Password = "Passw0rd!", Smtp = "administrator@localhost";
        public const string MailboxGuid = "5b1e0c2a-7d3f-4e8a-9c61-2f4b8d0a6e13";
        readonly Process server;

        public EwsServerFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "ews", "ews_server.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            server = Process.Start(new ProcessStartInfo("python3", Path.Combine(dir, "stubs", "ews", "ews_server.py"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // The server prints its first line once it listens; a server that cannot start ends instead.
            if (server.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("EWS stand-in did not start: " + server.StandardError.ReadToEnd());
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }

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
            mailbox = wrapper.Connect(new ConnectionParameters("localhost", EwsServerFixture.User, EwsServerFixture.Password, null)).RootNodes[0];
            return wrapper;
        }

        public static NodeInfo Folder(ESWrapper wrapper, NodeInfo parent, string name)
        {
            return wrapper.GetSubLayer(parent.Description.obj_id).Find(n => n.Name == name);
        }

        public static ItemInfo Item(ESWrapper wrapper, NodeInfo folder, string name)
        {
            return wrapper.GetItems(folder.Description.obj_id).Find(i => i.Name == name);
        }
    }
}
