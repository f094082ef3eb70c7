using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Wizard
{
    /// <summary>
    /// C10: "mono orui_classic.exe file" recovers the file through the product's recovery DLL into
    /// the Recovered folder beside it and exits with the recovery's result code.
    /// </summary>
    public class ConsoleRecoveryTests
    {
        [Fact]
        public void C10_RecoversIntoTheOutputFolder_ExitCodeIsTheResult()
        {
            // A fresh folder per run means the Recovered folder starts empty, and parallel runs
            // never share files.
            string folder = Path.Combine(Path.GetTempPath(), "c10-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string file = Path.Combine(folder, "c10.edb");
                // Bytes cycle through 1 to 7 and are never zero, so this file counts as holding
                // data.
                File.WriteAllBytes(file, Enumerable.Range(0, 9000).Select(i => (byte)(i % 7 + 1)).ToArray());
                string empty = Path.Combine(folder, "empty.edb");
                // All 9000 bytes are zero.
                File.WriteAllBytes(empty, new byte[9000]);

                Assert.Equal(0, Run(file));
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(folder, "Recovered", "c10.edb")));
                // A file of zeros only: no data recovered, nothing written
                Assert.Equal(1, Run(empty));
                Assert.False(File.Exists(Path.Combine(folder, "Recovered", "empty.edb")));
            }
            finally
            {
                // The recursive delete also removes the Recovered folder.
                Directory.Delete(folder, true);
            }
        }

        static int Run(string file)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "orui_classic.exe") + "\" \"" + file + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Standard output is drained before WaitForExit so the child never blocks on a
                // full pipe.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
