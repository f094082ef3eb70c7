using System;
using System.IO;
using System.Reflection;
using orui_classic;

namespace ORDllWrapper
{
	/// <summary>
	/// Loads a product's recovery DLL from the product folder and calls it. The DLL reports
	/// report texts (passes), status texts, progress and log lines while it recovers.
	/// </summary>
	internal class ORWrapper
	{
		/// <summary>
		/// The DLL's analysis of a recovered file: parallel arrays of names, descriptions and
		/// values, and the recoverability rating ("3" good, "2" average, other low)
		/// </summary>
		public struct RecoveryResults
		{
			public string[] ArrNames;
			public string[] ArrDesc;
			public string[] ArrValues;
			public string[] ArrRating;
		}

		delegate int RecoverProc(string file, string outputFolder, Action<string> report, Action<string> status,
			Action<int> progress, Action<string> log, out string resultPath, out string[] associatedFiles,
			out string[] names, out string[] descriptions, out string[] values, out string[] rating, out string error);

		readonly RecoverProc _recover;

		public string Product { get; private set; }
		public string DllPath { get; private set; }

		public event Action<string> Report;
		public event Action<string> Status;
		public event Action<int> Progress;
		public event Action<string> Log;

		/// <summary>
		/// Demo licences load "{product}dd.dll", else "{product}demo.dll"; full licences
		/// "{product}df.dll", else "{product}dll.dll".
		/// </summary>
		public ORWrapper(Installation inst, string product, LicenseVersion license)
		{
			Product = product;
			string prefix = Path.Combine(inst.ProductPath(product), product);
			// The first suffix is preferred. The second is used only when the first file does not
			// exist.
			string[] suffixes = license == LicenseVersion.Demo ? new string[] { "dd", "demo" } : new string[] { "df", "dll" };
			DllPath = prefix + suffixes[0] + ".dll";
			if (!File.Exists(DllPath))
				DllPath = prefix + suffixes[1] + ".dll";
			// GetType with true throws if ORDll.Exports is absent. If there is no Recover,
			// GetMethod gives null and CreateDelegate throws. Recover must be static and match
			// RecoverProc exactly.
			MethodInfo recover = Assembly.LoadFrom(DllPath).GetType("ORDll.Exports", true).GetMethod("Recover");
			_recover = (RecoverProc)Delegate.CreateDelegate(typeof(RecoverProc), recover);
		}

		/// <summary>
		/// Recovers a file into the output folder and returns the DLL's result code
		/// (see ORRetCodeAnalyzer). error is the DLL's reason for a failure, or null.
		/// </summary>
		public int Recover(string file, string outputFolder, out string resultPath, out string[] associatedFiles,
			out RecoveryResults results, out string error)
		{
			results = new RecoveryResults();
			// Each callback reads its event when it fires, so handlers added mid-recovery are
			// called from then on. With no handler, the message is dropped.
			return _recover(file, outputFolder,
				s => { if (Report != null) Report(s); },
				s => { if (Status != null) Status(s); },
				p => { if (Progress != null) Progress(p); },
				s => { if (Log != null) Log(s); },
				out resultPath, out associatedFiles,
				out results.ArrNames, out results.ArrDesc, out results.ArrValues, out results.ArrRating, out error);
		}
	}
}
