using System;

namespace orui_classic
{
	/// <summary>
	/// Meaning of the result codes the recovery DLLs return
	/// </summary>
	internal static class ORRetCodeAnalyzer
	{
		public const int Success = 0;
		/// <summary>
		/// No data recovered: the file holds nothing readable
		/// </summary>
		public const int NoDataRecovered = 1;
		public const int CannotOpenSource = 2;
		public const int CannotWriteOutput = 3;

		/// <summary>
		/// Gives the text shown for a result code and whether it counts as success.
		/// Returns false for a code no DLL gives.
		/// </summary>
		public static bool GetCodeInfo(int code, Installation inst, ref string text, ref bool isSuccess)
		{
			string name;
			string defaultText;
			// Set first, so every path, unknown codes included, leaves it false unless the code is
			// Success.
			isSuccess = false;
			switch (code)
			{
				case Success:
					name = "Success";
					defaultText = "The file was recovered successfully.";
					isSuccess = true;
					break;
				case NoDataRecovered:
					name = "NoDataRecovered";
					defaultText = "No data could be recovered from the file.";
					break;
				case CannotOpenSource:
					name = "CannotOpenSource";
					defaultText = "The file cannot be opened.";
					break;
				case CannotWriteOutput:
					name = "CannotWriteOutput";
					defaultText = "The recovered file cannot be written.";
					break;
				default:
					// The settings' text is a format whose {0} takes the code, so 7 gives
					// "Recovery failed with code 7.".
					text = string.Format(inst.Resource("App/Resources/ui/RetCodes/Unknown", "Recovery failed with code {0}."), code);
					return false;
			}
			// The settings' element named after the code, such as
			// App/Resources/ui/RetCodes/CannotOpenSource, replaces the default.
			text = inst.Resource("App/Resources/ui/RetCodes/" + name, defaultText);
			return true;
		}

		/// <summary>
		/// Only NoDataRecovered counts.
		/// </summary>
		public static bool IsCodeNdr(int code)
		{
			return code == NoDataRecovered;
		}
	}
}
