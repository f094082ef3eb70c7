using System;
using System.Linq;
using System.Text;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using injector.eswrapper;
using Xunit;

namespace Tests.Ews
{
    /// <summary>
    /// Tests of one xUnit collection run one at a time.
    /// </summary>
    [Collection("EWS stand-in")]
    public class ReadItemTests
    {
        [Fact]
        public void GetDataItemGivesAttachmentsHtmlBodyWithInlineImagesAndProperties()
        {
            NodeInfo mailbox;
            ESWrapper wrapper = Ews.Connect(out mailbox);
            ItemInfo report = Ews.Item(wrapper, Ews.Folder(wrapper, mailbox, "Inbox"), "Quarterly report");
            DataInfo data = wrapper.GetDataItem(report.Description.obj_id);

            // Single fails if a view type is missing or appears twice, so each view is checked as
            // unique.
            Data attachments = data.Views.Single(v => v.Type == ViewMode.ATTACHMENTS);
            Assert.Equal(new[] { "figures.csv", "chart.png", "Earlier figures" }, attachments.Files.Select(f => f.Name));
            Assert.Equal("Q3 revenue;12\nQ3 costs;7\n", Encoding.ASCII.GetString(attachments.Files[0].Body));
            // The two files carry AType 0; the third entry, which has no file extension, carries
            // 1.
            Assert.Equal(new byte[] { 0, 0, 1 }, attachments.Files.Select(f => f.AType));
            string html = data.Views.Single(v => v.Type == ViewMode.HTMLBODY).StringValue;
            Assert.Contains("Figures attached.", html);
            // The inline image's cid: reference must be gone from the HTML body, while the body
            // text stays.
            Assert.DoesNotContain("cid:chart1", html);
            Assert.Contains(data.Views.Single(v => v.Type == ViewMode.PROPERTIES).Table.Data, row => row[0] == "Subject" && row[1] == "Quarterly report");
        }

        [Fact]
        public void GetDataItemDecodesAnRtfBody()
        {
            NodeInfo mailbox;
            ESWrapper wrapper = Ews.Connect(out mailbox);
            ItemInfo memo = Ews.Item(wrapper, Ews.Folder(wrapper, mailbox, "Inbox"), "RTF memo");
            // The RTF view holds the decompressed RTF as Base64 text, so the test decodes it
            // before comparing.
            Data rtf = wrapper.GetDataItem(memo.Description.obj_id).Views.Single(v => v.Type == ViewMode.RTFBODY);
            Assert.Equal(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0\fs20 Quarterly figures attached.\par}",
                Encoding.ASCII.GetString(Convert.FromBase64String(rtf.StringValue)));
        }
    }
}
