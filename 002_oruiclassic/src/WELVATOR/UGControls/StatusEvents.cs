using System;

namespace WELVATOR.UGControls
{
	/// <summary>
	/// Parameterless callback, used to queue work on the UI thread
	/// </summary>
	public delegate void EmptyDelegate();

	/// <summary>
	/// New text for the status strip
	/// </summary>
	public class StatusChangeArg : EventArgs
	{
		/// <summary>
		/// Fixed at construction, so one argument can be passed to several handlers.
		/// </summary>
		public string Text { get; private set; }

		public StatusChangeArg(string text)
		{
			Text = text;
		}
	}

	/// <summary>
	/// New position of the progress bar, in percent
	/// </summary>
	public class ProgressChangeArg : EventArgs
	{
		/// <summary>
		/// Stored as passed; no range check is made here.
		/// </summary>
		public int Percent { get; private set; }

		public ProgressChangeArg(int percent)
		{
			Percent = percent;
		}
	}

	public delegate void StatusTextEventHandler(object sender, StatusChangeArg e);

	public delegate void ProgressChangeEventHandler(object sender, ProgressChangeArg e);
}
