// Stand-in for ZetaLongPaths.ZlpIOHelper (the package is not served here): the members the
// program calls, handing on to System.IO.
using System;
using System.IO;

namespace ZetaLongPaths
{
    public static class ZlpIOHelper
    {
        /// <summary>False for a null or empty path.</summary>
        public static bool DirectoryExists(string path)
        {
            return !string.IsNullOrEmpty(path) && Directory.Exists(path);
        }

        /// <summary>Creates the directory and its parents; a null path throws.</summary>
        public static void CreateDirectory(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            Directory.CreateDirectory(path);
        }

        public static bool FileExists(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }
    }
}
