using System;

namespace ui
{
	/// <summary>
	/// A message shown under a wizard page
	/// </summary>
	public class WizardMessage
	{
		/// <summary>
		/// Only Error changes how messages look (a red label). Info and Warning display alike.
		/// </summary>
		public enum MessageTypes
		{
			Info,
			Warning,
			Error
		}

		public MessageTypes Type { get; private set; }
		public string Text { get; private set; }
		/// <summary>
		/// Further text shown after the message
		/// </summary>
		public string Extra { get; private set; }

		/// <summary>
		/// Extra may be null or empty; then only Text is shown.
		/// </summary>
		public WizardMessage(MessageTypes type, string text, string extra)
		{
			Type = type;
			Text = text;
			Extra = extra;
		}
	}
}
