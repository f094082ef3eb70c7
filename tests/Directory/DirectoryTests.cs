using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using injector;
using injector.eswrapper;
using Xunit;

namespace Tests.Ldap
{
    /// <summary>
    /// ESWrapper's directory lookups against the directory stand-in (stubs/ldap, started by .ci/run).
    /// One class, so that its tests, which stop the stand-in for a while, run one after another.
    /// </summary>
    public class DirectoryTests
    {
        const string AliceGuid = "7f3c2a10-5b6e-4d21-9a8c-0e1f2a3b4c5d";
        const string Cas = "EXCH01.corp.local";

        [Fact]
        public void GetCasPrefersTheAdminAndClientAccessServer()
        {
            // EXCH02 (ClientAccess only) comes last in the directory; EXCH01 has the roles 0x4001.
            Assert.Equal(Cas, new ESWrapper().GetCAS());
        }

        [Fact]
        public void GetCasThrowsWhenNoDirectoryAnswers()
        {
            ESWrapper es = new ESWrapper();
            Stub("stop");
            try
            {
                Assert.Throws<EswADException>(() => es.GetCAS());
            }
            finally
            {
                Stub("start");
            }
        }

        [Fact]
        public void PublicFolderParametersUseTheCas()
        {
            ConnectionParameters pars = new ESWrapper().GetConnectionParametersByMailboxGuid("PublicFolder");

            Assert.True(pars.IsConnected);
            Assert.True(pars.IsPublicFolder);
            // A public folder connection carries this fixed GUID instead of a mailbox GUID, and
            // its domain is the CAS found in the directory.
            Assert.Equal("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF", pars.guid);
            Assert.Equal(Cas, pars.domain);
        }

        [Fact]
        public void MailboxGuidReachesTheDirectorySearch()
        {
            // Mono's DirectorySearcher cannot search without a SearchRoot (NullReferenceException), so
            // the lookup stops at the search, after the default naming context was read.
            ESWrapper es = new ESWrapper();
            string log = Path.Combine(Path.GetTempPath(), "eswlog.log");
            // FileInfo.Length throws if the log does not exist yet, so this test needs a log an
            // earlier lookup has written. Only text after this byte offset is checked, so lines
            // from earlier tests do not count.
            long start = new FileInfo(log).Length;

            ConnectionParameters pars = es.GetConnectionParametersByMailboxGuid(AliceGuid, false);

            Assert.False(pars.IsConnected);
            Assert.Equal(AliceGuid, pars.guid);
            Assert.Equal("unknown", pars.sourceName);
            // FileShare.ReadWrite lets this read share the file with a writer that still has it
            // open.
            using (FileStream fs = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Position = start;
                // The log is UTF-16, two bytes per character, so the start offset must be even for
                // the text to decode from a character boundary.
                string written = new StreamReader(fs, Encoding.Unicode).ReadToEnd();
                Assert.Contains("aDE: LDAP://DC=corp,DC=local", written);
                Assert.Contains("System.NullReferenceException", written);
            }
        }

        [Fact]
        public void DiagnosticsReportTheFirstFailingCheck()
        {
            ConnectionParameters pars = new ConnectionParameters("localhost", "user", "pwd", "alice@corp.local") { guid = AliceGuid };

            List<string> tokens = new ESWrapper().GetDiagnostics(pars);

            // Mono has no System.DirectoryServices.ActiveDirectory, so the domain controller lookup
            // fails and the report ends with its error.
            Assert.Equal(new[]
            {
                "@@ESDiagnostics/CurrentUserText|user@@",
                "@@ESDiagnostics/MailboxGUIDText|" + AliceGuid + "@@",
                "@@ESDiagnostics/ADConnectionText@@@@##RESDiagnostics/FailText@@",
                "@@##RESDiagnostics/ErrorMessageParamText|The method or operation is not implemented.@@"
            }, tokens);
        }

        static void Stub(string command)
        {
            string script = StandInServer.CheckoutFile("stubs", "ldap", "setup.sh");
            // The script path is quoted so that a checkout path with spaces stays one bash
            // argument.
            using (Process p = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\" " + command) { UseShellExecute = false }))
            {
                // The one-minute bound makes a hung script fail the test instead of blocking the
                // run.
                Assert.True(p.WaitForExit(60000), "stubs/ldap/setup.sh " + command + " hangs");
            }
        }
    }
}
