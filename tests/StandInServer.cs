using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// A server stand-in of stubs/ (a Python 3 script), started for the tests of a collection and
    /// stopped after them.
    /// </summary>
    public abstract class StandInServer : IDisposable
    {
        readonly Process server;

        /// <summary>A file of the checkout, found in the first folder above the test binaries that holds it.</summary>
        public static string CheckoutFile(params string[] path)
        {
            string file = Path.Combine(path);
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // If the file is in no folder above, GetDirectoryName reaches null at the root and
            // Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, file)))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, file);
        }

        protected StandInServer(string name, params string[] scriptAndArguments)
        {
            // Each argument is quoted so that paths with spaces stay single arguments.
            server = Process.Start(new ProcessStartInfo("python3", "\"" + string.Join("\" \"", scriptAndArguments) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // The server prints its first line once it listens; a server that cannot start ends instead.
            if (server.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException(name + " stand-in did not start: " + server.StandardError.ReadToEnd());
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}
