using System;
using System.IO;

namespace orui_classic
{
	/// <summary>
	/// What the wizard and the console recovery share
	/// </summary>
	internal static class Recoverer
	{
		/// <summary>
		/// The product of a file that failed validation
		/// </summary>
		public static readonly RecoveryProduct EmptyProduct = new RecoveryProduct("");

		/// <summary>
		/// The DLLs write pass texts in mixed casing ("Pass 2 Of 3 Started"): only the leading
		/// capital stays.
		/// </summary>
		public static void CorrectPassCasing(ref string text)
		{
			// The text must hold at least one character, since Substring(0, 1) throws on an empty
			// string. Example: "Pass 2 Of 3 Started" becomes "Pass 2 of 3 started".
			text = text.Substring(0, 1) + text.Substring(1).ToLowerInvariant();
		}

		/// <summary>
		/// Folder the recovered files go to unless another is chosen: "Recovered" beside the file
		/// </summary>
		public static string DefaultOutputFolder(string file)
		{
			// GetFullPath resolves a relative name against the current directory, so a bare file
			// name gets "Recovered" in the working directory.
			return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), "Recovered");
		}
	}
}
