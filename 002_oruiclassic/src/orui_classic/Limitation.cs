using System;
using System.Collections.Generic;

namespace orui_classic
{
	/// <summary>
	/// The files of a recovery session
	/// </summary>
	internal class Limitation
	{
		public enum LimitResult
		{
			Ok,
			/// <summary>
			/// None of the chosen files can be opened
			/// </summary>
			NoAccess
		}

		public List<FileToRecover> Items { get; private set; }

		public Limitation()
		{
			Items = new List<FileToRecover>();
		}

		public void ClearFiles()
		{
			Items.Clear();
		}

		public void AddFileToRecover(FileToRecover file)
		{
			// Duplicates are not checked, so a file added twice is recovered twice.
			Items.Add(file);
		}
	}
}
