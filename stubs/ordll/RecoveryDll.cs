// Stand-in for the per-product native recovery DLL ("esrdemo.dll", the demo build for the "esr"
// product) that ORDllWrapper.ORWrapper loads from the product folder. The real DLL repairs a
// damaged mailbox database. This one reads the file in 4 KB blocks, counts the blocks that hold
// only zeros as damaged, writes the file into the output folder and reports passes, status,
// progress, log lines, an analysis and a result code as the real one does.
using System;
using System.IO;

namespace ORDll
{
	public static class Exports
	{
		const int BlockSize = 4096;

		// Result codes, as orui_classic.ORRetCodeAnalyzer reads them
		const int Success = 0, NoDataRecovered = 1, CannotOpenSource = 2, CannotWriteOutput = 3;

		public static int Recover(string file, string outputFolder, Action<string> report, Action<string> status,
			Action<int> progress, Action<string> log, out string resultPath, out string[] associatedFiles,
			out string[] names, out string[] descriptions, out string[] values, out string[] rating, out string error)
		{
			resultPath = null;
			associatedFiles = new string[0];
			names = descriptions = values = rating = null;
			error = null;
			log("Recover " + file + " to " + outputFolder);

			report("Pass 1 of 2: reading the file");
			status("Reading " + Path.GetFileName(file));
			byte[] data;
			try
			{
				data = File.ReadAllBytes(file);
			}
			catch (Exception e)
			{
				error = e.Message;
				log("Cannot read " + file + ": " + e.Message);
				return CannotOpenSource;
			}
			int blocks = (data.Length + BlockSize - 1) / BlockSize;
			int damaged = 0;
			int percent = -1;
			for (int b = 0; b < blocks; b++)
			{
				bool zero = true;
				for (int k = b * BlockSize; k < Math.Min(data.Length, (b + 1) * BlockSize) && zero; k++)
					zero = data[k] == 0;
				if (zero)
					damaged++;
				if ((b + 1) * 50 / blocks != percent)
				{
					percent = (b + 1) * 50 / blocks;
					progress(percent);
				}
			}
			report("completed");
			log(string.Format("{0} blocks read, {1} damaged", blocks, damaged));
			if (damaged == blocks)
				return NoDataRecovered;

			report("Pass 2 of 2: writing the recovered file");
			status("Writing " + Path.GetFileName(file));
			try
			{
				Directory.CreateDirectory(outputFolder);
				resultPath = Path.Combine(outputFolder, Path.GetFileName(file));
				File.WriteAllBytes(resultPath, data);
			}
			catch (Exception e)
			{
				error = e.Message;
				log("Cannot write " + resultPath + ": " + e.Message);
				return CannotWriteOutput;
			}
			progress(100);
			report("completed");

			names = new string[] { "Blocks read", "Damaged blocks" };
			descriptions = new string[] { "4 KB blocks in the file", "Blocks holding only zeros" };
			values = new string[] { blocks.ToString(), damaged.ToString() };
			rating = new string[] { damaged == 0 ? "3" : damaged * 10 < blocks ? "2" : "1" };
			log("Recovered to " + resultPath);
			return Success;
		}
	}
}
