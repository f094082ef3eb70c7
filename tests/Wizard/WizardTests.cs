using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using orui_classic;
using Xunit;

namespace Tests.Wizard
{
    /// <summary>
    /// The wizard window from the program's start (W1-W3). Mono's WebBrowser has no HTML engine
    /// here, so the report's DOM stays empty; the report calls are seen in the program's log.
    /// </summary>
    public class WizardTests
    {
        static byte[] Data(int length)
        {
            // Values run from 1 to 251 and are never zero, so the file is not taken as empty.
            return Enumerable.Range(0, length).Select(i => (byte)(i % 251 + 1)).ToArray();
        }

        [Fact]
        public void W1_FilesPageNext_ErrorOnceWithoutFiles_SkipsMissingFiles_BuildsTheListAndMovesOn()
        {
            using (WizardWindow window = new WizardWindow())
            {
                Panels panels = window.Panels;
                window.Ui(() => Assert.Same(panels.pFiles, panels.wizard.currentpage.controls));

                // Pressing Next twice with no files must still leave exactly one message, not one
                // per press.
                window.Next();
                window.Next();
                window.Ui(() =>
                {
                    Assert.Same(panels.pFiles, panels.wizard.currentpage.controls);
                    Assert.False(panels.wizard.currentpage.valid);
                    Assert.Single(panels.wizard.currentpage.messages);
                });

                string missing = Path.Combine(window.Folder, "missing.edb");
                // A path that does not exist is skipped. The page stays on files and the earlier
                // message is cleared.
                window.Ui(() => panels.AddFiles(new[] { missing }));
                window.Next();
                window.Ui(() =>
                {
                    Assert.Same(panels.pFiles, panels.wizard.currentpage.controls);
                    Assert.Empty(panels.wizard.currentpage.messages);
                });

                string file = window.NewFile("w1.edb", Data(10000));
                window.Ui(() => panels.AddFiles(new[] { file }));
                window.Next();
                window.Ui(() =>
                {
                    Assert.Same(panels.pBackup, panels.wizard.currentpage.controls);
                    // Only the existing file reaches the list. The missing one added earlier is
                    // absent.
                    Assert.Equal(new[] { file }, panels._limit.Items.Select(f => f.Path));
                });
            }
        }

        [Fact]
        public void W2_RecoveryOfOneFile_CallsTheReportInOrder_AndRecoversIntoTheOutputFolder()
        {
            using (WizardWindow window = new WizardWindow())
            {
                string file = window.NewFile("w2.edb", Data(20000));
                string log = window.Recover(file);

                string[] calls =
                {
                    "Buildinfo info:|",
                    "Start recover of file: " + file,
                    "AddRightColText: Pass 1 of 2",
                    "AddRightColText: Pass 2 of 2",
                    "Source file:" + file + "; Recovered to:" + Path.Combine(window.Folder, "Recovered", "w2.edb") + "; With code:0",
                    "Recovery ended with code 0"
                };
                // Each search starts at the previous hit, so a call logged out of order, or not at
                // all, gives -1.
                int position = 0;
                foreach (string call in calls)
                {
                    position = log.IndexOf(call, position, StringComparison.Ordinal);
                    Assert.True(position >= 0, "not logged in order: " + call);
                }
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(window.Folder, "Recovered", "w2.edb")));
                // The report folder lives under the installation's app data, not the temp folder.
                Assert.True(Directory.Exists(Path.Combine(new Installation().AppDataPath, "Reports", "esr")));
            }
        }

        [Fact]
        public void W3_StatusStripAndProgressBarFollowTheRun_WrapperLogIsWritten()
        {
            using (WizardWindow window = new WizardWindow())
            {
                List<string> texts = new List<string>();
                List<int> percents = new List<int>();
                window.Ui(() =>
                {
                    // Handlers are attached on the UI thread before Recover starts the run, so no
                    // early event is lost.
                    window.Panels.jb += (sender, e) => texts.Add(e.Text);
                    window.Panels.jc += (sender, e) => percents.Add(e.Percent);
                });
                string file = window.NewFile("w3.edb", Data(40000));
                string log = window.Recover(file);

                Assert.Equal(new[] { "Reading w3.edb", "Writing w3.edb", "The file was recovered successfully." }, texts);
                // The exact sequence is expected, so a skipped or repeated step fails.
                Assert.Equal(new[] { 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 100 }, percents);
                window.Ui(() =>
                {
                    Assert.Equal("The file was recovered successfully.", window.Form.toolStripStatusLabel.Text);
                    Assert.Equal(100, window.Form.toolStripProgressBar.Value);
                });
                Assert.Contains("Wrapper: Recovered to " + Path.Combine(window.Folder, "Recovered", "w3.edb"), log);
            }
        }
    }
}
