using System.IO;
using injector.eswrapper;
using Xunit;

namespace Tests.Injector
{
    public class RecoveryXmlTests
    {
        const string RecoveryXml =
            "<Items><Item><MailboxGUID>0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0</MailboxGUID>" +
            "<DBVersion>2013 Service Pack 1</DBVersion><ItemPath>//Inbox::IPF.Note</ItemPath>" +
            "<ItemPathFull>/Inbox</ItemPathFull><ItemType>Note</ItemType><ItemClassType>IPM.Note</ItemClassType>" +
            "<CommonProps><Subject>s</Subject></CommonProps></Item></Items>";

        [Fact]
        public void GuidAndDBVersionComeFromTheItemOfTheRecoveryXml()
        {
            // Both values come from children of the Item element.
            Assert.Equal("0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0", ESWrapper.GetGuidFromXml(RecoveryXml));
            Assert.Equal("2013 Service Pack 1", ESWrapper.GetDBVersionFromXml(RecoveryXml));
        }

        [Fact]
        public void RecoveryXmlIsReadFromAFilePathAndBadXmlIsRefused()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, RecoveryXml);
                // The same method takes either XML text or the path of a file that holds it.
                Assert.Equal("0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0", ESWrapper.GetGuidFromXml(path));
            }
            finally
            {
                File.Delete(path);
            }
            // Unclosed XML throws EswBadXMLException.
            Assert.Throws<EswBadXMLException>(() => ESWrapper.GetGuidFromXml("<Item><MailboxGUID>"));
            // A missing DBVersion element gives null, not an exception.
            Assert.Null(ESWrapper.GetDBVersionFromXml("<Item><MailboxGUID>x</MailboxGUID></Item>"));
        }
    }
}
