using System;
using System.Diagnostics;
using System.IO;

namespace orui_classic
{
	internal static class Misc
	{
		/// <summary>
		/// Reads the link time from a PE file's header (a program or a DLL).
		/// Returns false when the file is missing or is no PE file.
		/// </summary>
		public static bool RetrieveLinkerTimestamp(string file, ref DateTime t, ref string programName)
		{
			const int peHeaderOffset = 60;
			const int linkerTimestampOffset = 8;
			// The PE header must start within these 2048 bytes; a header that starts later fails
			// the bounds check and gives false.
			byte[] buffer = new byte[2048];
			try
			{
				using (FileStream stream = File.OpenRead(file))
					stream.Read(buffer, 0, buffer.Length);
			}
			catch (IOException)
			{
				return false;
			}
			// The DOS header's field at offset 60 gives the offset of the PE header.
			int pe = BitConverter.ToInt32(buffer, peHeaderOffset);
			if (buffer[0] != 'M' || buffer[1] != 'Z' || pe < 0 || pe + linkerTimestampOffset + 4 > buffer.Length
				|| BitConverter.ToUInt32(buffer, pe) != 0x00004550)
				return false;
			// Seconds since 1970 in UTC, so 86400 gives 2 January 1970 before the change to local
			// time.
			int seconds = BitConverter.ToInt32(buffer, pe + linkerTimestampOffset);
			t = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
			programName = FileVersionInfo.GetVersionInfo(file).ProductName;
			// Without a product name in the version info, the file's name is used, so "x.dll"
			// gives "x".
			if (string.IsNullOrEmpty(programName))
				programName = Path.GetFileNameWithoutExtension(file);
			return true;
		}
	}
}
