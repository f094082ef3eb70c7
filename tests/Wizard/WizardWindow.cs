using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using orui_classic;

namespace Tests.Wizard
{
    /// <summary>
    /// The program started with no arguments (its Main on an STA thread, under the X display in
    /// DISPLAY, e.g. xvfb-run), its main window found and driven on its UI thread.
    /// </summary>
    sealed class WizardWindow : IDisposable
    {
        readonly Thread _thread;
        public readonly MainForm Form;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N"));
        public readonly string LogFile = Path.Combine(new Installation().GetProductFolder(), "orui_classic.log");
        readonly long _logStart;

        public WizardWindow()
        {
            Directory.CreateDirectory(Folder);
            // The log file is shared across runs, and its length here lets Log return only this
            // window's entries.
            _logStart = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // Main is non-public and is given no arguments. A file argument would run the console
            // recovery instead of the wizard.
            _thread = new Thread(() => main.Invoke(null, new object[] { new string[0] }));
            // Windows Forms needs an STA thread, and the apartment can only be set before Start.
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            DateTime end = DateTime.Now.AddSeconds(30);
            // Invoke throws until the window handle exists, so this waits for the form and its
            // handle.
            while ((Form = Application.OpenForms.OfType<MainForm>().FirstOrDefault()) == null || !Form.IsHandleCreated)
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("The main window did not open.");
                Thread.Sleep(100);
            }
        }

        public Panels Panels
        {
            get { return Form.panels; }
        }

        public void Ui(Action action)
        {
            Form.Invoke(action);
        }

        public void Next()
        {
            Ui(() => ((Button)Form.Controls.Find("btnNext", true)[0]).PerformClick());
        }

        public string NewFile(string name, byte[] data)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>What the program logged since the window opened</summary>
        public string Log()
        {
            // ReadWrite sharing is needed because the program keeps the log open for writing.
            using (FileStream stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Position = _logStart;
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// Adds the file on the files page and presses Next through the backup, options and save
        /// pages, which starts the recovery; returns the log once the recovery has ended.
        /// </summary>
        public string Recover(string file)
        {
            Ui(() => Panels.AddFiles(new[] { file }));
            // Four presses cover the files, backup, options and save pages.
            for (int page = 0; page < 4; page++)
                Next();
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!Log().Contains("Recovery ended with code"))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("The recovery did not end.");
                Thread.Sleep(100);
            }
            // An empty Invoke waits until the UI thread has handled the work queued before it, so
            // status and progress updates land before callers assert.
            Ui(() => { });
            return Log();
        }

        public void Dispose()
        {
            // Closing the form ends Main's message loop. The thread can then be joined before the
            // folder is deleted.
            Ui(() => Form.Close());
            _thread.Join();
            Directory.Delete(Folder, true);
        }
    }
}
