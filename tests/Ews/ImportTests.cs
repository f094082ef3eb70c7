using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using injector;
using injector.eswrapper;
using Xunit;

namespace Tests.Ews
{
    [Collection("EWS stand-in")]
    public class ImportTests
    {
        const string JdoeGuid = "a3c9e4f1-0b6d-4c2e-8f75-1d9b3e6a0c47";
        const string Jane = "<EmailAddress><Name>Jane Doe</Name><Address>jdoe@localhost</Address></EmailAddress>";
        const string Bob = "<EmailAddress><Name>Bob Roe</Name><Address>bob@example.com</Address></EmailAddress>";
        /// <summary>
        /// Recurrence dates are written day first. 06.04.2020 is 6 April.
        /// </summary>
        const string Weekly = "<Recurrence><Pattern><RecurrenceType>Weekly</RecurrenceType><Interval>1</Interval><Days><Day>Monday</Day><Day>Wednesday</Day></Days></Pattern>"
            + "<Range><EndType>Occurrences</EndType><StartDate>06.04.2020 00:00:00</StartDate><NumberOfOccurrences>10</NumberOfOccurrences></Range></Recurrence>";

        /// <summary>A recovery XML item as the parsers read it, created 03.04.2020 10:00 with a plain body "subject body".</summary>
        static string Recovery(string type, string itemClass, string subject, string typed, string common = "", string guid = EwsServerFixture.MailboxGuid,
            string path = "//Inbox::IPF.Note")
        {
            // Every date in the recovery XML is day first, and creation is 03.04.2020 10:00, which
            // Time(4, 3, 10) expects. By default, the item belongs to the fixture's mailbox and
            // its Inbox.
            return "<Item><MailboxGUID>" + guid + "</MailboxGUID><DBVersion>2013</DBVersion><ItemPath>" + path + "</ItemPath><ItemPathFull>/Inbox</ItemPathFull><ItemType>"
                + type + "</ItemType><ItemClassType>" + itemClass + "</ItemClassType><CommonProps><Subject>" + subject + "</Subject><Body><PlainBody>" + subject
                + " body</PlainBody></Body><DateTimeCreated>03.04.2020 10:00:00</DateTimeCreated>" + common + "</CommonProps><" + type + ">" + typed + "</" + type + "></Item>";
        }

        static string File(string name, string base64, string more = "")
        {
            // The more argument goes inside File after Data, for flags such as IsContactPhoto.
            return "<Attachment><AttachmentType>File</AttachmentType><Name>" + name + "</Name><File><Data>" + base64 + "</Data>" + more + "</File></Attachment>";
        }

        /// <summary>Imports the item into the folder and reads it back with GetDataItem.</summary>
        static DataInfo Import(ESWrapper wrapper, NodeInfo folder, string xml)
        {
            return wrapper.GetDataItem(wrapper.CreateItemInFolder(folder.Description.obj_id, xml).Description.obj_id);
        }

        static Data View(DataInfo data, ViewMode mode)
        {
            // First throws when the item has no view of that mode.
            return data.Views.First(v => v.Type == mode);
        }

        /// <summary>Every expected "name: value" row is in the item's properties view.</summary>
        static void AssertProperties(DataInfo data, params string[] expected)
        {
            // Except only checks that each expected row is present. Extra rows and their order are
            // ignored, and duplicate expectations collapse into one.
            Assert.Empty(expected.Except(View(data, ViewMode.PROPERTIES).Table.Data.Select(row => row[0] + ": " + row[1])));
        }

        static string Time(int month, int day, int hour, int minute = 0)
        {
            // Under en-US, Time(4, 3, 10) gives "03 Apr, 2020 10:00:00". The month abbreviation
            // comes from the current culture.
            return string.Format("{0:dd MMM, yyyy HH:mm:ss}", new DateTime(2020, month, day, hour, minute, 0));
        }

        static IEnumerable<string> Rows(DataInfo data)
        {
            return View(data, ViewMode.PROPERTIES).Table.Data.Select(row => row[0] + ": " + row[1]);
        }

        /// <summary>CreateItemXml on a machine whose culture writes dates month first (en-US).</summary>
        static string CreateItemXmlInEnglish(ESWrapper wrapper, ItemInfo item)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Writing under a month-first culture checks that the exported dates still read back
            // as the same days.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                return wrapper.CreateItemXml(item.Description.obj_id);
            }
            finally
            {
                // The culture is restored even when the export throws, so later code on this
                // thread keeps its culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>The item's XML, written on an en-US machine, imports into the folder as an item with the same properties and XML.</summary>
        static string RoundTrip(ESWrapper wrapper, NodeInfo folder, ItemInfo item)
        {
            string xml = CreateItemXmlInEnglish(wrapper, item);
            ItemInfo again = wrapper.CreateItemInFolder(folder.Description.obj_id, xml);
            // The imported copy must show the same property rows as the source item.
            Assert.Equal(Rows(wrapper.GetDataItem(item.Description.obj_id)), Rows(wrapper.GetDataItem(again.Description.obj_id)));
            // Exporting the copy must give identical XML, so a second round trip changes nothing.
            Assert.Equal(xml, CreateItemXmlInEnglish(wrapper, again));
            return xml;
        }

        [Fact]
        public void ImportsNoteMeetingReportAndPostWithRecipientsAndAttachments()
        {
            NodeInfo mailbox;
            ESWrapper wrapper = Ews.Connect(out mailbox);
            NodeInfo projects = Ews.Folder(wrapper, Ews.Folder(wrapper, mailbox, "Inbox"), "Projects");

            DataInfo note = Import(wrapper, projects, Recovery("Note", "IPM.Note", "Imported note",
                "<Sender>" + Jane + "</Sender><From>" + Jane + "</From><ToRecipients>" + Bob + "</ToRecipients><CcRecipients>" + Jane + "</CcRecipients><BccRecipients>"
                + Bob + "</BccRecipients><IsRead>1</IsRead>",
                "<Importance>High</Importance><Attachments>" + File("a.txt", "aGVsbG8=") + "<Attachment><AttachmentType>Item</AttachmentType><Name>Inner</Name>"
                + Recovery("Note", "IPM.Note", "Inner", "<From>" + Jane + "</From>") + "</Attachment></Attachments>"));
            Assert.Equal("Imported note body", View(note, ViewMode.TEXTBODY).StringValue);
            // Bcc shows only in the MIME form, "name" <address> followed by "; ".
            AssertProperties(note, "Subject: Imported note", "To: Bob Roe", "Cc: Jane Doe", "Created: " + Time(4, 3, 10), "Importance: High", "From: Jane Doe",
                "MIME Bcc: \"Bob Roe\" <bob@example.com>; ", "Attachments: 2");
            List<FileInfo> files = View(note, ViewMode.ATTACHMENTS).Files;
            Assert.Equal(new[] { "a.txt", "Inner" }, files.Select(f => f.Name));
            // The attachment body is the decoded Data, "aGVsbG8=".
            Assert.Equal("hello", Encoding.ASCII.GetString(files[0].Body));
            // The item attachment "Inner" reports attachment type 1.
            Assert.Equal(1, files[1].AType);

            DataInfo meeting = Import(wrapper, projects, Recovery("Meeting", "IPM.Schedule.Meeting.Request", "Meeting request",
                "<Location>Room 2</Location><CommonStart>07.04.2020 09:00:00</CommonStart><CommonEnd>07.04.2020 10:00:00</CommonEnd><From>" + Jane
                + "</From><ToRecipients>" + Bob + "</ToRecipients>"));
            AssertProperties(meeting, "Type: IPM.Schedule.Meeting.Request", "To: Bob Roe", "Text: Meeting request body", "CommonStart: " + Time(4, 7, 9),
                "CommonEnd: " + Time(4, 7, 10));

            DataInfo report = Import(wrapper, projects, Recovery("Report", "REPORT.IPM.Note.NDR", "Undeliverable", "<From>" + Jane + "</From><ToRecipients>" + Bob + "</ToRecipients>"));
            AssertProperties(report, "Type: REPORT.IPM.Note.NDR", "To: Bob Roe", "Text: Undeliverable body");

            DataInfo post = Import(wrapper, projects, Recovery("Post", "IPM.Post", "Posted", "<Sender>" + Jane + "</Sender><From>" + Jane + "</From><IsRead>1</IsRead>"));
            AssertProperties(post, "Type: IPM.Post", "From: Jane Doe", "Text: Posted body");
        }

        [Fact]
        public void ImportsStickyNoteActivityAndPlainItemAsItems()
        {
            NodeInfo mailbox;
            ESWrapper wrapper = Ews.Connect(out mailbox);
            AssertProperties(Import(wrapper, Ews.Folder(wrapper, mailbox, "Notes"), Recovery("StickyNote", "IPM.StickyNote", "Sticky",
                "<NoteColor>3</NoteColor><NoteHeight>200</NoteHeight><NoteWidth>200</NoteWidth><NoteLeft>10</NoteLeft><NoteTop>20</NoteTop><From>" + Jane + "</From>")),
                "Type: IPM.StickyNote", "Text: Sticky body", "From: Jane Doe", "NoteColor: 3", "NoteHeight: 200", "NoteWidth: 200", "NoteLeft: 10", "NoteTop: 20");
            AssertProperties(Import(wrapper, Ews.Folder(wrapper, mailbox, "Journal"), Recovery("Activity", "IPM.Activity", "Phone call",
                "<EntryType>Phone call</EntryType><DateTimeStart>06.04.2020 14:00:00</DateTimeStart><Duration>30</Duration><Companies><Company>Contoso</Company></Companies><From>"
                + Jane + "</From><ToRecipients>" + Bob + "</ToRecipients>")),
                "Type: IPM.Activity", "EntryType: Phone call", "JournalStartTime: " + Time(4, 6, 14), "JournalEndTime: " + Time(4, 6, 14, 30), "JournalDuration: 30",
                "Company: Contoso", "From: Jane Doe");
            AssertProperties(Import(wrapper, Ews.Folder(wrapper, mailbox, "Inbox"), Recovery("Item", "IPM.Custom", "Plain item", "")),
                "Type: IPM.Custom", "Text: Plain item body", "Created: " + Time(4, 3, 10));
        }

        [Fact]
        public void ImportsAnAppointmentWithAttendeesRecurrenceAndTimeZones()
        {
            NodeInfo mailbox;
            ESWrapper wrapper = Ews.Connect(out mailbox);
            NodeInfo calendar = Ews.Folder(wrapper, mailbox, "Calendar");
            string typed = "<Start>06.04.2020 10:00:00</Start><End>06.04.2020 11:00:00</End><Location>Room 1</Location><LegacyFreeBusyStatus>Busy</LegacyFreeBusyStatus>"
                + "<Attendees><EmailAddress><Name>Bob Roe</Name><Address>bob@example.com</Address><AttendeeType>Required</AttendeeType></EmailAddress>"
                + "<EmailAddress><Name>Jane Doe</Name><Address>jdoe@localhost</Address><AttendeeType>Optional</AttendeeType></EmailAddress>"
                + "<EmailAddress><Name>Room 1</Name><Address>room1@localhost</Address><AttendeeType>Resources</AttendeeType></EmailAddress>"
                + "<EmailAddress><Name>Jane Doe</Name><Address>jdoe@localhost</Address><AttendeeType>Organizer</AttendeeType></EmailAddress></Attendees>" + Weekly;
            ItemInfo item = wrapper.CreateItemInFolder(calendar.Description.obj_id, Recovery("Appointment", "IPM.Appointment", "Team meeting",
                typed + "<StartTimeZone>W. Europe Standard Time</StartTimeZone><EndTimeZone>W. Europe Standard Time</EndTimeZone>"));
            // Attendee types map to the view: Required gives RequiredAttendees and MIME To,
            // Optional gives MIME Cc, and Resources gives MIME Bcc. The organizer does not show
            // here but stays in the exported XML.
            AssertProperties(wrapper.GetDataItem(item.Description.obj_id), "Start: " + Time(4, 6, 10), "End: " + Time(4, 6, 11), "Location: Room 1", "BusyStatus: Busy",
                "TimeZone: (UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna", "RequiredAttendees: bob@example.com; ",
                "MIME To: \"Bob Roe\" <bob@example.com>; ", "MIME Cc: \"Jane Doe\" <jdoe@localhost>; ", "MIME Bcc: \"Room 1\" <room1@localhost>; ", "Text: Team meeting body");
            string xml = RoundTrip(wrapper, calendar, item);
            Assert.Contains("<RecurrenceType>Weekly</RecurrenceType>", xml);
            Assert.Contains("<NumberOfOccurrences>10</NumberOfOccurrences>", xml);
            Assert.Contains("<AttendeeType>Organizer</AttendeeType>", xml);
            // A relative yearly recurrence (the second Monday of March) keeps its day.
            Assert.Contains("<DayOfWeek>Monday</DayOfWeek>", RoundTrip(wrapper, calendar, wrapper.CreateItemInFolder(calendar.Description.obj_id, Recovery("Appointment",
                "IPM.Appointment", "Yearly meeting", "<Start>09.03.2020 10:00:00</Start><End>09.03.2020 11:00:00</End><Recurrence><Pattern><RecurrenceType>Yearly</RecurrenceType>"
                + "<DayOfWeek>Monday</DayOfWeek><DayOfWeekIndex>Second</DayOfWeekIndex><Month>March</Month></Pattern><Range><StartDate>09.03.2020 00:00:00</StartDate></Range></Recurrence>"))));

            // A time zone the server does not know is replaced with UTC.
            AssertProperties(Import(wrapper, calendar, Recovery("Appointment", "IPM.Appointment", "Meeting on Mars",
                typed + "<StartTimeZone>Mars Standard Time</StartTimeZone><EndTimeZone>Mars Standard Time</EndTimeZone>")), "TimeZone: (UTC) Coordinated Universal Time");
            // A start time zone alone is enough.
            AssertProperties(Import(wrapper, calendar, Recovery("Appointment", "IPM.Appointment", "Start zone only",
                typed + "<StartTimeZone>W. Europe Standard Time</StartTimeZone>")), "TimeZone: (UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna");
        }

        [Fact]
        public void ImportsATaskWithRecurrence()
        {
            NodeInfo mailbox;
            ESWrapper wrapper = Ews.Connect(out mailbox);
            ItemInfo item = wrapper.CreateItemInFolder(Ews.Folder(wrapper, mailbox, "Tasks").Description.obj_id, Recovery("Task", "IPM.Task", "Write report",
                "<ActualWork>90</ActualWork><BillingInformation>Project X</BillingInformation><Companies><Company>Contoso</Company></Companies><DueDate>10.04.2020 00:00:00</DueDate>"
                + "<Mileage>42 km</Mileage><PercentComplete>50</PercentComplete><Recurrence><Pattern><RecurrenceType>Daily</RecurrenceType><Interval>2</Interval></Pattern>"
                + "<Range><EndType>EndBy</EndType><StartDate>06.04.2020 00:00:00</StartDate><EndDate>30.04.2020 00:00:00</EndDate></Range></Recurrence>"));
            AssertProperties(wrapper.GetDataItem(item.Description.obj_id), "Type: IPM.Task", "Text: Write report body", "DueDate: " + Time(4, 10, 0),
                "PercentComplete: 50", "Mileage: 42 km", "Companies: Contoso; ");
            string xml = RoundTrip(wrapper, Ews.Folder(wrapper, mailbox, "Tasks"), item);
            Assert.Contains("<ActualWork>90</ActualWork>", xml);
            Assert.Contains("<BillingInformation>Project X</BillingInformation>", xml);
            Assert.Contains("<RecurrenceType>Daily</RecurrenceType>", xml);
            Assert.Contains("<Interval>2</Interval>", xml);
        }

        [Fact]
        public void ImportsAContactWithPhotoAndADistributionList()
        {
            NodeInfo mailbox;
            ESWrapper wrapper = Ews.Connect(out mailbox);
            NodeInfo contacts = Ews.Folder(wrapper, mailbox, "Contacts");
            ItemInfo bob = wrapper.CreateItemInFolder(contacts.Description.obj_id, Recovery("Contact", "IPM.Contact", "Bob Roe",
                "<CompleteName><Firstname>Bob</Firstname><LastName>Roe</LastName></CompleteName><FileAs>Roe, Bob</FileAs><CompanyName>Contoso</CompanyName>"
                + "<JobTitle>Engineer</JobTitle><Birthday>01.02.1980 00:00:00</Birthday><WeddingAnniversary>05.06.2005 00:00:00</WeddingAnniversary><Children><Child>Ann</Child></Children>"
                + "<EmailAddresses><DictionaryEntry><Key>EmailAddress1</Key><Value>bob@example.com</Value><Name>Bob Roe</Name></DictionaryEntry></EmailAddresses>"
                + "<PhoneNumbers><DictionaryEntry><Key>BusinessPhone</Key><Value>+49 30 1234</Value></DictionaryEntry></PhoneNumbers><PhysicalAddresses><DictionaryEntry>"
                + "<Key>Business</Key><Street>Main St 1</Street><City>Berlin</City><PostalCode>10115</PostalCode><Country>Germany</Country></DictionaryEntry></PhysicalAddresses>",
                "<Attachments>" + File("ContactPicture.jpg", "/9j/4AAQ", "<IsContactPhoto>1</IsContactPhoto>") + "</Attachments>"));
            DataInfo contact = wrapper.GetDataItem(bob.Description.obj_id);
            AssertProperties(contact, "GivenName: Bob", "Surname: Roe", "FileAs: Roe, Bob", "CompanyName: Contoso", "JobTitle: Engineer", "Children: Ann",
                "Birthday: " + string.Format("{0:dd MMM, yyyy HH:mm:ss}", new DateTime(1980, 2, 1)), "EmailAddress1: bob@example.com", "BusinessPhone: +49 30 1234",
                "BusinessAddressStreet: Main St 1", "BusinessAddressCity: Berlin", "BusinessAddressPostalCode: 10115", "BusinessAddressCountryOrRegion: Germany");
            // These bytes are the Data "/9j/4AAQ" decoded. IsContactPhoto must keep the attachment
            // under its name.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10 }, View(contact, ViewMode.ATTACHMENTS).Files.Single(f => f.Name == "ContactPicture.jpg").Body);
            // Written on an en-US machine, the XML imports with the same birthday and anniversary.
            AssertProperties(Import(wrapper, contacts, CreateItemXmlInEnglish(wrapper, bob)), "Birthday: " + string.Format("{0:dd MMM, yyyy HH:mm:ss}", new DateTime(1980, 2, 1)),
                "Anniversary: " + string.Format("{0:dd MMM, yyyy HH:mm:ss}", new DateTime(2005, 6, 5)));

            ItemInfo list = wrapper.CreateItemInFolder(contacts.Description.obj_id, Recovery("DistList", "IPM.DistList", "Team list",
                "<FileAs>Team list</FileAs><Members><Member><Key>m1</Key><Status>Normal</Status><Mailbox><Name>Bob Roe</Name><Address>bob@example.com</Address>"
                + "<RoutingType>SMTP</RoutingType><MailboxType>OneOff</MailboxType></Mailbox></Member></Members>"));
            // A distribution list shows no member rows here. Only its type, text and creation time
            // are checked.
            AssertProperties(wrapper.GetDataItem(list.Description.obj_id), "Type: IPM.DistList", "Text: Team list body", "Created: " + Time(4, 3, 10));
        }

        [Fact]
        public void AnItemThatDoesNotFitTheFolderIsCreatedInItsWellKnownFolderAndMovedIntoTheAskedOne()
        {
            NodeInfo mailbox;
            ESWrapper wrapper = Ews.Connect(out mailbox);
            NodeInfo projects = Ews.Folder(wrapper, Ews.Folder(wrapper, mailbox, "Inbox"), "Projects");
            NodeInfo calendar = Ews.Folder(wrapper, mailbox, "Calendar");
            // An appointment, a task and a contact do not fit a mail folder. Each must still end
            // in Projects.
            wrapper.CreateItemInFolder(projects.Description.obj_id, Recovery("Appointment", "IPM.Appointment", "Misfiled meeting",
                "<Start>08.04.2020 10:00:00</Start><End>08.04.2020 11:00:00</End>"));
            wrapper.CreateItemInFolder(projects.Description.obj_id, Recovery("Task", "IPM.Task", "Misfiled task", ""));
            wrapper.CreateItemInFolder(projects.Description.obj_id, Recovery("Contact", "IPM.Contact", "Misfiled contact", "<FileAs>Misfiled contact</FileAs>"));
            // A post in Calendar is the opposite case: it must stay where it was asked to go.
            wrapper.CreateItemInFolder(calendar.Description.obj_id, Recovery("Post", "IPM.Post", "Misfiled post", "<From>" + Jane + "</From>"));

            List<string> inProjects = wrapper.GetItems(projects.Description.obj_id).Select(i => i.Name).ToList();
            // Only presence is checked, since Projects also holds items from other tests.
            Assert.Empty(new[] { "Misfiled meeting", "Misfiled task", "Misfiled contact" }.Except(inProjects));
            // The meeting must not be left behind in Calendar after its move.
            Assert.Equal(new[] { "Misfiled post" }, wrapper.GetItems(calendar.Description.obj_id).Select(i => i.Name).Where(n => n.StartsWith("Misfiled")));
            // No misfiled item may stay in the well-known folders it passed through.
            foreach (string folder in new[] { "Tasks", "Contacts", "Drafts" })
                Assert.DoesNotContain(wrapper.GetItems(Ews.Folder(wrapper, mailbox, folder).Description.obj_id), i => i.Name.StartsWith("Misfiled"));
        }

        [Fact]
        public void ExportToTheOriginalMailboxCreatesTheItemPathAndRefusesAnotherMailbox()
        {
            ESWrapper wrapper = new ESWrapper();
            ConnectionParameters original = new ConnectionParameters("exch01.corp.local", EwsServerFixture.User, EwsServerFixture.Password, "jdoe@localhost")
            {
                IsOriginal = true,
                dbVersion = "2013"
            };
            NodeInfo mailbox = wrapper.Connect(original).RootNodes[0];
            // The GUID is the one IsOriginal compares with the connected mailbox. The path holds
            // two folders below Inbox that do not exist yet.
            string xml = Recovery("Note", "IPM.Note", "Original note", "<From>" + Jane + "</From>", "", JdoeGuid, "//Inbox::IPF.Note//Recovered::IPF.Note//2020::IPF.Note");
            // This XML carries the fixture's own mailbox GUID, so it does not belong to the
            // connected mailbox.
            string other = Recovery("Note", "IPM.Note", "Foreign note", "");
            Assert.Equal(JdoeGuid, ESWrapper.GetGuidFromXml(xml));
            Assert.Equal("2013", ESWrapper.GetDBVersionFromXml(xml));
            Assert.True(wrapper.IsOriginal(mailbox.Description.obj_id, xml));
            Assert.False(wrapper.IsOriginal(mailbox.Description.obj_id, other));

            // Created folders are reported under parents the caller has browsed.
            NodeInfo inbox = Ews.Folder(wrapper, mailbox, "Inbox");
            List<string> created = new List<string>();
            // The handler collects created folder names in creation order.
            wrapper.OnFolderCreate += (sender, e) => created.Add(e.Node.Name);
            // The item path has to exist before the original-mode import into the mailbox root
            // below.
            wrapper.CreateFolderOriginal(mailbox.Description.obj_id, xml);
            // The import goes to the item's own path, and the returned item has no EWS id.
            Assert.Null(wrapper.CreateItemInFolder(mailbox.Description.obj_id, xml, true, true).Description.obj_id.EWSid);
            Assert.Equal(new[] { "Recovered", "2020" }, created);
            NodeInfo year = Ews.Folder(wrapper, Ews.Folder(wrapper, inbox, "Recovered"), "2020");
            Assert.Equal(new[] { "Original note" }, wrapper.GetItems(year.Description.obj_id).Select(i => i.Name));

            // In original mode, an item from another mailbox is refused, even into an existing
            // folder.
            Assert.Throws<EswMailboxMismatchException>(() => wrapper.CreateItemInFolder(inbox.Description.obj_id, other, true));
            // Without original mode, importing into the mailbox root is refused.
            Assert.Throws<EswExportToMailboxRootException>(() => wrapper.CreateItemInFolder(mailbox.Description.obj_id, xml));
            // A server of another version is refused, whether its name resolves to several addresses or to one.
            original.dbVersion = "2010";
            Assert.Throws<EswFindMailboxException>(() => new ESWrapper().Connect(original));
            original.domain = "localhost";
            Assert.Throws<EswFindMailboxException>(() => new ESWrapper().Connect(original));
        }

        [Fact]
        public void CreateItemXmlGivesRecoveryXmlThatImportsAsTheSameMessage()
        {
            NodeInfo mailbox;
            ESWrapper wrapper = Ews.Connect(out mailbox);
            NodeInfo inbox = Ews.Folder(wrapper, mailbox, "Inbox");
            ItemInfo report = Ews.Item(wrapper, inbox, "Quarterly report");
            DataInfo original = wrapper.GetDataItem(report.Description.obj_id);
            string xml = CreateItemXmlInEnglish(wrapper, report);
            DataInfo again = Import(wrapper, Ews.Folder(wrapper, inbox, "Projects"), xml);

            Assert.Equal(Rows(original), Rows(again));
            // Attachments without a body compare as empty, since Convert.ToBase64String throws on
            // null.
            Assert.Equal(View(original, ViewMode.ATTACHMENTS).Files.Select(f => f.Name + f.AType + Convert.ToBase64String(f.Body ?? new byte[0])),
                View(again, ViewMode.ATTACHMENTS).Files.Select(f => f.Name + f.AType + Convert.ToBase64String(f.Body ?? new byte[0])));
            Assert.Equal(View(original, ViewMode.HTMLBODY).StringValue, View(again, ViewMode.HTMLBODY).StringValue);
            // The XML has no ItemPathFull or ItemClassType; a refused import of it still ends in the wrapper's error.
            Assert.Throws<EswExportToMailboxRootException>(() => wrapper.CreateItemInFolder(mailbox.Description.obj_id, xml));
        }
    }
}
