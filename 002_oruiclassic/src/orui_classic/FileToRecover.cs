using System;

namespace orui_classic
{
	/// <summary>
	/// A file chosen on the files page, with the product that recovers it
	/// </summary>
	internal class FileToRecover
	{
		public string Path { get; private set; }
		/// <summary>
		/// AddFiles sets Recoverer.EmptyProduct here for a path that did not exist when it was
		/// added.
		/// </summary>
		public RecoveryProduct RecoveryProduct { get; set; }
		/// <summary>
		/// Set when the file cannot be opened for reading
		/// </summary>
		public bool AccessError { get; set; }
		/// <summary>
		/// Set for a file that belongs to another selected file and is recovered with it
		/// </summary>
		public bool IsAssociated { get; set; }
		public Note Note { get; set; }

		public FileToRecover(string path, RecoveryProduct product)
		{
			Path = path;
			RecoveryProduct = product;
		}

		/// <summary>
		/// Returns the file type shown in the grid and the report, taken from the extension
		/// </summary>
		public static string GetFileType(string path)
		{
			// GetExtension gives "" for a name without an extension, which gives "Unknown". For
			// example, "a.pst" gives "PST file", and "a." gives "Unknown".
			string ext = System.IO.Path.GetExtension(path).TrimStart('.').ToUpperInvariant();
			return ext.Length == 0 ? "Unknown" : ext + " file";
		}
	}

	/// <summary>
	/// A recovery product, named by its handle ("esr"...)
	/// </summary>
	internal class RecoveryProduct
	{
		public string Handle { get; private set; }

		public RecoveryProduct(string handle)
		{
			Handle = handle;
		}
	}

	internal enum NoteType
	{
		Info,
		Warning,
		Error
	}

	/// <summary>
	/// A remark on a file; files with an Error note are not recovered
	/// </summary>
	internal class Note
	{
		public NoteType Type { get; set; }
		public string Text { get; set; }
	}
}
