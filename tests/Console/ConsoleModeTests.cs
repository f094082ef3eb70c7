using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Tests.Console
{
    /// <summary>
    /// The console mode from the program's start: orui_classic.exe run by mono on Console/store.xml.
    /// Its IDs: 1 the root; folders 2 Inbox, 5 Projects (in Inbox), 7 Archive (in Projects),
    /// 8 Calendar, 9 Sent Items; messages 3 and 4 in Inbox, 6 in Projects, A in Sent Items.
    /// </summary>
    public class ConsoleModeTests
    {
        /// <summary>
        /// The part before ':' is Inbox (Id 2); the part after it is its parent, the root, as C1
        /// prints it.
        /// </summary>
        const string Inbox = "2-0-0-3-0:1-0-0-2";

        [Fact]
        public void C1_ListsEveryFolderRecursively()
        {
            var run = Run("/lh", "/items:{1}", "/r");

            Assert.Equal(0, run.ExitCode);
            // Children follow their parent in document order: Projects and Archive come before
            // Calendar.
            Assert.Equal(new[]
            {
                "2-0-0-3-0:1-0-0-2\tInbox\t1-0-0-2-0:0-0-0-0",
                "5-0-0-3-0:2-0-0-3\tProjects\t2-0-0-3-0:1-0-0-2",
                "7-0-0-3-0:5-0-0-3\tArchive\t5-0-0-3-0:2-0-0-3",
                "8-0-0-3-0:1-0-0-2\tCalendar\t1-0-0-2-0:0-0-0-0",
                "9-0-0-3-0:1-0-0-2\tSent Items\t1-0-0-2-0:0-0-0-0"
            }, run.Results);
        }

        [Fact]
        public void C2_ListsTheMessagesOfAPrintedFolderId()
        {
            var run = Run("/lm", "/items:{" + Inbox + "}");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(new[] { "3-0-0-4-1:2-0-0-3\tQuarterly report", "4-0-0-4-1:2-0-0-3\tLunch" }, run.Results);
        }

        [Fact]
        public void C3_PrintsFolderDetails()
        {
            var run = Run("/fd", "/items:{" + Inbox + ", 8-0-0-3-0:1-0-0-2}");

            Assert.Equal(0, run.ExitCode);
            // The third column is the folder's message count: Inbox holds messages 3 and 4.
            Assert.Equal(new[] { Inbox + "\tInbox\t2\tFolder", "8-0-0-3-0:1-0-0-2\tCalendar\t0\tCalendar" }, run.Results);
        }

        [Fact]
        public void C4_ExportsFolderAndMessageInTheChosenEncoding()
        {
            string dir = TempDir();

            // The items switch comes first: the mode that follows still lets it take a message ID.
            var run = Run("/items:{" + Inbox + ", A-0-0-4-1:9-0-0-3}", "/e", "/outdir:" + Win(dir), "/pstencoding:unicode");

            Assert.Equal(0, run.ExitCode);
            // Exporting Inbox takes in message 6 from its subfolder; file names are
            // Id-RootId-SubId in hex, hence "A-0-0.txt".
            Assert.Equal(new[] { "3-0-0.txt", "4-0-0.txt", "6-0-0.txt", "A-0-0.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            byte[] bytes = File.ReadAllBytes(Path.Combine(dir, "A-0-0.txt"));
            // The unicode choice writes UTF-16 little-endian with its byte order mark FF FE first.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
            Assert.StartsWith("Subject: Re: Lunch", Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2));
        }

        [Fact]
        public void C5_SavesTheAttachmentsUnderCleanedNames()
        {
            string dir = TempDir();

            var run = Run("/ea", "/items:{" + Inbox + "}", "/outdir:" + Win(dir), "/r");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(new[] { "notes_.txt", "plan.txt", "report.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("Revenue: 100", File.ReadAllText(Path.Combine(dir, "report.txt")));
        }

        [Fact]
        public void C6_PageExportSavesInBatchesAndPrintsItsTimes()
        {
            string dir = TempDir();

            var run = Run("/pm", "/items:{" + Inbox + "}", "/itemscount:3", "/outdir:" + Win(dir));

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(new[] { "Starting opening EDB: ", "EDB open time: ", "Starting indexing: ", "Indexing time: ", "Starting saving: ", "Save time: " },
                run.Lines.Select(line => line.Substring(0, line.IndexOf(": ") + 2)));
            // Without /r only Inbox's own messages are saved.
            Assert.Equal(new[] { "3-0-0.txt", "4-0-0.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));

            // Recursive: saving starts once, after the subfolders' items too, and ends once.
            dir = TempDir();
            run = Run("/pm", "/items:{1}", "/r", "/itemscount:10", "/outdir:" + Win(dir));
            Assert.Equal(0, run.ExitCode);
            // Skip(4) passes the open and indexing lines.
            Assert.Equal(new[] { "Starting saving", "Save time" }, run.Lines.Skip(4).Select(line => line.Substring(0, line.IndexOf(':'))));
            Assert.Equal(new[] { "3-0-0.txt", "4-0-0.txt", "6-0-0.txt", "A-0-0.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Theory]
        [InlineData("8-0-0-3-0:1-0-0-2")]
        [InlineData("7-0-0-3-0:5-0-0-3")]
        public void C6_PageExportOfAnEmptyFolderEndsWithNoItems(string folder)
        {
            var run = Run("/pm", "/items:{" + folder + "}", "/itemscount:3", "/outdir:" + Win(TempDir()));

            // Calendar holds no messages, and Archive holds none either.
            Assert.Equal(1, run.ExitCode);
            Assert.Equal("No items for exporting.", run.Lines.Last());
        }

        [Theory]
        [InlineData("/query:{has_words=pizza}", "4 A")]
        [InlineData("/items:{" + Inbox + "} /query:{has_words=pizza}", "4")]
        [InlineData("/query:{from=alice|has_attach=true}", "3 6")]
        [InlineData("/query:{no_words=pizza|to=bob}", "3")]
        [InlineData("/query:{datefrom=2021-03-10|dateto=2021-04-01}", "4 6 A")]
        public void C7_SearchFindsTheMessagesThatMeetTheQuery(string switches, string hits)
        {
            // Switches are split on spaces, so query values here must hold none.
            var run = Run(new[] { "/s" }.Concat(switches.Split(' ')).ToArray());

            Assert.Equal(0, run.ExitCode);
            // Each hit's hex Id is the text before its first '-'; the order must match as well.
            Assert.Equal(hits.Split(' '), run.Results.Select(line => line.Substring(0, line.IndexOf('-'))));
        }

        [Fact]
        public void C8_OutputFileHoldsEveryPrintedLine()
        {
            string file = Path.Combine(TempDir(), "out.txt");

            var run = Run("/lh", "/items:{1, 99}", "/outputfile:" + Win(file));

            Assert.Equal(1, run.ExitCode);
            Assert.Equal("Incorrect item ID.", run.Lines[0]);
            // The count is of all printed lines, timings included, and the file must hold the
            // same.
            Assert.Equal(5, run.Lines.Length);
            Assert.Equal(run.Lines, File.ReadAllLines(file));
        }

        /// <summary>
        /// A message ID (as message 3's) is refused where a folder is expected, and an ID needs its
        /// ':' parent part.
        /// </summary>
        [Theory]
        [InlineData("/e /items:{1}", "Enter output path and try again.", 3)]
        [InlineData("/ea /items:{1} /outdir", "Invalid value in the /outdir parameter. The path to specified directory is incorrect or directory does not exist.", 3)]
        [InlineData("/s /query:{color=red}", "Invalid search query parameter.", 1)]
        [InlineData("/s /query:{datefrom=2021-04-01|dateto=2021-03-01}", "The date range provided is not valid. Parameter will be ignored.", 1)]
        [InlineData("/s /query:{datefrom=2021-04-01}", "Invalid date range submitted. Parameter will be ignored.", 1)]
        [InlineData("/lh /items:{1} /bogus", "Invalid parameter: /bogus", 3)]
        [InlineData("/lh /lm /items:{1}", "Wrong number of parameters.", 3)]
        [InlineData("/lh /items:{3-0-0-4-1:2-0-0-3}", "Cannot use email IDs in this parameter.", 3)]
        [InlineData("/lh", "Empty /items parameter.", 3)]
        [InlineData("/lh /items:{2-0-0-3-0}", "Incorrect item ID.", 3)]
        [InlineData("/fd /items:{63-0-0-3-0:1-0-0-2}", "Item(s) not found.", 1)]
        [InlineData("/ea /items:{63-0-0-3-0:1-0-0-2} /outdir:\\tmp", "Item(s) not found.", 1)]
        [InlineData("/pm /items:{63-0-0-3-0:1-0-0-2} /itemscount:3 /outdir:\\tmp", "Item(s) not found.", 1)]
        public void C9_UsageErrorsPrintTheirMessageAndCode(string switches, string message, int exitCode)
        {
            var run = Run(switches.Split(' '));

            Assert.Equal(exitCode, run.ExitCode);
            // Contains, since other lines may come before the message.
            Assert.Contains(message, run.Lines);
        }

        [Fact]
        public void AFileThatIsNoStoreEndsWithTheEngineError()
        {
            string file = Path.Combine(TempDir(), "broken.xml");
            File.WriteAllText(file, "not a store");

            var run = RunOn(file, "/lh", "/items:{1}");

            Assert.Equal(2, run.ExitCode);
            Assert.StartsWith("The database cannot be opened", run.Lines[0]);
        }

        class Result
        {
            public int ExitCode;
            public string[] Lines;

            /// <summary>The lines that are not timings.</summary>
            public string[] Results
            {
                // "ndexing" catches both "Starting indexing" and "Indexing time".
                get { return Lines.Where(line => !line.StartsWith("EDB open time") && !line.Contains("ndexing")).ToArray(); }
            }
        }

        static Result Run(params string[] switches)
        {
            return RunOn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Console", "store.xml"), switches);
        }

        static Result RunOn(string store, params string[] switches)
        {
            var args = new List<string> { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "orui_classic.exe"), store, "/auto" };
            args.AddRange(switches);
            // Every argument is quoted so paths with spaces stay whole; an argument holding '"'
            // would break this.
            var start = new ProcessStartInfo("mono", string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Lets Mono resolve the Windows-style paths that Win makes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Output is read while the process runs; waiting first could block once the pipe
                // buffer fills.
                var output = process.StandardOutput.ReadToEndAsync();
                bool exited = process.WaitForExit(60000);
                // A hung run is killed so it outlives no test.
                if (!exited) process.Kill();
                Assert.True(exited, "the run hangs");
                // Blank lines are dropped, so line counts and indexes ignore them.
                return new Result { ExitCode = process.ExitCode, Lines = output.Result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries) };
            }
        }

        static string TempDir()
        {
            // A fresh folder per call keeps files of other runs out of the listings.
            string dir = Path.Combine(Path.GetTempPath(), "orui_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Switch values may hold no '/': Mono (MONO_IOMAP=all) takes '\' for it.</summary>
        static string Win(string path)
        {
            return path.Replace('/', '\\');
        }
    }
}
