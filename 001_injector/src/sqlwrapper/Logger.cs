using System;
using System.IO;
using System.Text;

namespace injector.sqlwrapper
{
    /// <summary>
    /// Log file of the SQL Server wrapper (sqlwlog.log in the folder given to SetPath); nothing is
    /// written until SetPath has been called.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// One lock for every writer, so appends from several threads never overlap.
        /// </summary>
        static readonly object csLog = new object();
        static string _filePath = null;

        public static void SetPath(string path)
        {
            // Path.Combine throws on a null path; the folder is not created here.
            _filePath = Path.Combine(path, "sqlwlog.log");
        }

        public static void WriteLine(string str)
        {
            lock (csLog)
            {
                if (_filePath == null)
                    return;
                try
                {
                    // Every failure is swallowed, so logging never throws into the caller.
                    File.AppendAllText(_filePath, str + Environment.NewLine, Encoding.Unicode);
                }
                catch (Exception) { }
            }
        }

        public static void WriteError(Exception ex)
        {
            WriteLine("---------------------------------[ERROR INFO]-------------------------------------------------");
            WriteLine(DateTime.Now.ToString());
            WriteLine(ex.ToString());
            WriteLine("----------------------------------------------------------------------------------------------");
        }

        public static void WriteError(Exception ex, string dbName, FolderTypes folder, string fullItemName)
        {
            WriteLine(string.Format("Database: {0}, {1}: {2}", dbName, folder, fullItemName));
            WriteError(ex);
        }
    }
}
