/*
 * Appends text lines to one log file through static methods, opening a new append-mode Unicode
 * StreamWriter for each line and closing it right after. SetPath has to run before any
 * single-argument WriteLine, because those open the file named by _filePath; SetPath also discards
 * an oversized old log. The WriteError overloads build multi-line blocks from an exception, and
 * the XML overload first pulls two tag values out of the item XML for context. Each line is
 * written under csLog, and the exception blocks also hold synch so that two blocks do not
 * interleave.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper
{
    public class Logger
    {
        /// <summary>
        /// Held for a whole exception block; a plain WriteLine from another thread takes only csLog
        /// and can still land between the lines of a block.
        /// </summary>
        static string synch = "synch";
        /// <summary>
        /// Stays null until SetPath completes without an exception.
        /// </summary>
        static string _filePath = null;
        static string lofFileName = "eswlog.log";
        /// <summary>
        /// 209715200 bytes is 200 × 1024 × 1024; the size is checked only in SetPath, so the file
        /// can grow past it while the program runs.
        /// </summary>
        static int logSize = 209715200; //200 MB default log size

        public static void SetPath(string path)
        {
            string pathToLog = null;
            try
            {
                pathToLog = Path.Combine(path, lofFileName);
                FileInfo fInfo = new FileInfo(pathToLog);
                if (fInfo.Exists && fInfo.Length > logSize)
                {
                    File.Delete(pathToLog);
                }
                // Assigned after the size check, so a failure in Path.Combine or File.Delete
                // leaves the previous path in place and is only traced.
                _filePath = pathToLog;
            }
            catch (Exception _e) { Trace.WriteLine(_e); }
        }


        public static void WriteError(Exception ex)
        {
            lock (synch)
            {
                // Write failures, including a null ex, are swallowed here so logging never throws
                // into the caller's error handling.
                try
                {
                    WriteLine("---------------------------------[ERROR INFO]-------------------------------------------------");
                    WriteLine(DateTime.Now.ToString());
                    string str = "Exception Type: " + ex.GetType().ToString();
                    WriteLine(str);
                    str = "Source: " + ex.Source;
                    WriteLine(str);
                    str = "Message: " + ex.Message;
                    WriteLine(str);
                    str = "Target Site: " + ex.TargetSite;
                    WriteLine(str);

                    WriteLine(ex.ToString());
                    WriteLine("----------------------------------------------------------------------------------------------");
                }
                catch (Exception) { }
            }
        }

        public static void WriteError(Exception ex, String xml)
        {
            // The +14 and +15 are the lengths of the opening tags. A missing tag leaves its value
            // empty.
            int bin = xml.IndexOf("<ItemPathFull>") + 14;
            // Example: for "<ItemPathFull>A/B</ItemPathFull>" at index 0, bin is 14 and ein is 17,
            // giving "A/B". This extraction runs outside the try, so a null xml throws to the
            // caller.
            int ein = bin < 14 ? -1 : xml.IndexOf("</ItemPathFull>", bin);
            String ItemPathFull = "ItemPathFull: " + (ein < 0 ? "" : xml.Substring(bin, ein - bin));
            bin = xml.IndexOf("<ItemClassType>") + 15;
            ein = bin < 15 ? -1 : xml.IndexOf("</ItemClassType>", bin);
            String ItemClassType = "ItemClassType: " + (ein < 0 ? "" : xml.Substring(bin, ein - bin));

            lock (synch)
            {
                try
                {
                    WriteLine("------------------------------[EXPORT ERROR INFO]---------------------------------------------");
                    WriteLine(DateTime.Now.ToString());
                    WriteLine(ItemPathFull);
                    WriteLine(ItemClassType);
                    string str = "Exception Type: " + ex.GetType().ToString();
                    WriteLine(str);
                    str = "Source: " + ex.Source;
                    WriteLine(str);
                    str = "Message: " + ex.Message;
                    WriteLine(str);
                    str = "Target Site: " + ex.TargetSite;
                    WriteLine(str);

                    WriteLine(ex.ToString());
                    WriteLine("----------------------------------------------------------------------------------------------");
                }
                catch (Exception) { }
            }
        }

        public static void WriteError(FolderType item, string msg)
        {
            // Takes csLog so the folder name and message stay adjacent; unlike
            // WriteError(Exception) there is no try, so a failure to open the file reaches the
            // caller.
            lock (csLog)
            {
                WriteLine("Folder Name: " + item.DisplayName);
                WriteLine(msg);
            }
        }

        public static void WriteLine(String str, String filepath)
        {
            lock (csLog)
            {
                // Same append and encoding rules as the single-argument form, but writes to the
                // given file instead of _filePath.
                StreamWriter str_writer = new StreamWriter(filepath, true, Encoding.Unicode);
                WriteLine(str_writer, str);
            }
        }

        public static void WriteLine(String str)
        {
            lock (csLog)
            {
                // Append mode with UTF-16 encoding; StreamWriter throws here if SetPath never set
                // a path.
                StreamWriter str_writer = new StreamWriter(_filePath, true, Encoding.Unicode);
                WriteLine(str_writer, str);
            }
        }

        /// <summary>
        /// maxLength 0 means the whole string, and any value below 128 is raised to 512. Example: a
        /// 2000-character xml with maxLength 300 is cut to 300 characters, and with maxLength 100
        /// it is cut to 512.
        /// </summary>
        public static void WriteInputXML(String xml, int maxLength=0)
        {
            if(maxLength == 0)
                maxLength = xml.Length;
            if (maxLength < 128)
                maxLength = 512;
            WriteLine("============================ Input XML ============================");
            WriteLine(string.Format("Time: {0}", DateTime.Now.ToString("HH:mm:ss")));
            WriteLine(xml.Length > maxLength ? xml.Substring(0, maxLength):xml.Substring(0, xml.Length));
            WriteLine("===================================================================");
        }

        /// <summary>
        /// Closes the writer in finally even when the write fails, so the file handle is released
        /// before the next call opens it again.
        /// </summary>
        private static void WriteLine(StreamWriter m_log, String str)
        {
            try
            {
                m_log.WriteLine(string.Format("{0}", str));
            }
            catch (Exception) { }
            finally
            {
                m_log.Flush();
                m_log.Close();
            }
        }

        /// <summary>
        /// Guards each single line write; the lock is re-entrant, so WriteError(FolderType) can
        /// hold it across its nested WriteLine calls.
        /// </summary>
        static object csLog = new object();
    }
}
