using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ui
{
	/// <summary>
	/// Wizard: a title, the current page, its messages, and Back/Next buttons. Next raises the
	/// Next event, whose handlers check the current page and may clear its valid flag; a valid
	/// page moves on to the following one. Next on the last page closes the form.
	/// </summary>
	public class Wizard : UserControl
	{
		/// <summary>
		/// A wizard page: its control, title, validity and messages
		/// </summary>
		public class Page
		{
			public Control controls;
			public string title;
			/// <summary>
			/// Next handlers clear this to keep the wizard on the page. The wizard itself never
			/// sets it back to true.
			/// </summary>
			public bool valid = true;
			/// <summary>
			/// Index of the page in the wizard
			/// </summary>
			public int number;
			internal readonly List<WizardMessage> messages = new List<WizardMessage>();

			public Page(Control control, string title)
			{
				controls = control;
				this.title = title;
			}

			public WizardMessage AddMessage(WizardMessage.MessageTypes type, string text, string extra)
			{
				WizardMessage message = new WizardMessage(type, text, extra);
				messages.Add(message);
				return message;
			}

			public void RemoveMessage(WizardMessage message)
			{
				messages.Remove(message);
			}
		}

		readonly List<Page> pages = new List<Page>();
		readonly Label lblTitle = new Label();
		readonly Label lblMessages = new Label();
		readonly Panel pnlContent = new Panel();
		readonly Button btnBack = new Button();
		readonly Button btnNext = new Button();
		bool _navigationEnabled = true;

		/// <summary>
		/// This is null until the first GoTo, and Draw does nothing while it is.
		/// </summary>
		public Page currentpage;
		/// <summary>
		/// The messages page, whose browser shows the recovery report
		/// </summary>
		public readonly WizardMessages wMessages = new WizardMessages();

		public event EventHandler Next;

		public Wizard()
		{
			lblTitle.Dock = DockStyle.Top;
			lblTitle.Height = 32;
			lblTitle.Font = new Font(Font.FontFamily, 12, FontStyle.Bold);
			lblTitle.TextAlign = ContentAlignment.MiddleLeft;

			lblMessages.Dock = DockStyle.Bottom;
			lblMessages.Height = 40;

			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.Dock = DockStyle.Bottom;
			buttons.Height = 36;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			btnNext.Name = "btnNext";
			btnBack.Name = "btnBack";
			btnBack.Text = "< Back";
			btnNext.Click += delegate { OnNext(); };
			// Back is enabled only when number > 0, so index number - 1 is always in range when
			// clicked.
			btnBack.Click += delegate { GoTo(pages[currentpage.number - 1]); };
			// With right-to-left flow the first control added sits at the right, so Next ends up
			// right of Back.
			buttons.Controls.Add(btnNext);
			buttons.Controls.Add(btnBack);

			pnlContent.Dock = DockStyle.Fill;
			// Docking is laid out from the last control added back to the first. The content
			// panel, added first, therefore fills only what the title, messages and buttons leave.
			// The buttons sit below the messages.
			Controls.Add(pnlContent);
			Controls.Add(lblMessages);
			Controls.Add(buttons);
			Controls.Add(lblTitle);
		}

		public Page AddPage(Control control, string title)
		{
			return InsertPage(pages.Count, control, title);
		}

		public Page InsertPage(int index, Control control, string title)
		{
			Page page = new Page(control, title);
			// The index may range from 0 to pages.Count; List.Insert throws outside that range.
			pages.Insert(index, page);
			Renumber();
			return page;
		}

		public void RemovePage(Page page)
		{
			pages.Remove(page);
			Renumber();
		}

		/// <summary>
		/// The page showing the control, or null
		/// </summary>
		public Page GetPage(Control control)
		{
			// Controls are compared by reference, and the first matching page wins.
			return pages.Find(p => p.controls == control);
		}

		public void GoTo(Page page)
		{
			currentpage = page;
			Draw();
		}

		/// <summary>
		/// Back and Next stay disabled while a recovery runs
		/// </summary>
		public void EnableNavigation(bool enabled)
		{
			_navigationEnabled = enabled;
			Draw();
		}

		/// <summary>
		/// Shows the current page with its title, messages and buttons
		/// </summary>
		public void Draw()
		{
			if (currentpage == null)
				return;
			// Redrawing the same page leaves its control in place; only a page change replaces the
			// panel's content.
			if (pnlContent.Controls.Count == 0 || pnlContent.Controls[0] != currentpage.controls)
			{
				pnlContent.Controls.Clear();
				currentpage.controls.Dock = DockStyle.Fill;
				pnlContent.Controls.Add(currentpage.controls);
			}
			lblTitle.Text = currentpage.title;
			string text = "";
			lblMessages.ForeColor = SystemColors.ControlText;
			foreach (WizardMessage message in currentpage.messages)
			{
				// Example: text "Cannot read" with extra "a.edb" gives the line "Cannot read
				// a.edb". A single Error message turns the whole label red.
				text += message.Text + (string.IsNullOrEmpty(message.Extra) ? "" : " " + message.Extra) + Environment.NewLine;
				if (message.Type == WizardMessage.MessageTypes.Error)
					lblMessages.ForeColor = Color.Red;
			}
			lblMessages.Text = text;
			btnBack.Enabled = _navigationEnabled && currentpage.number > 0;
			btnNext.Enabled = _navigationEnabled;
			btnNext.Text = currentpage.number == pages.Count - 1 ? "Finish" : "Next >";
		}

		void OnNext()
		{
			// The page is captured before the handlers run, because a handler may move the wizard
			// with GoTo. In that case the wizard stays where the handler put it.
			Page page = currentpage;
			if (Next != null)
				Next(this, EventArgs.Empty);
			if (!page.valid || page != currentpage)
				return;
			// On the last page Next closes the form that contains the wizard.
			if (page.number == pages.Count - 1)
				FindForm().Close();
			else
				GoTo(pages[page.number + 1]);
		}

		void Renumber()
		{
			for (int i = 0; i < pages.Count; i++)
				pages[i].number = i;
		}
	}

	/// <summary>
	/// The wizard's messages page: a browser showing the recovery report
	/// </summary>
	public class WizardMessages : UserControl
	{
		public readonly WebBrowser wbBrowser = new WebBrowser();

		public HtmlDocument Document
		{
			get { return wbBrowser.Document; }
		}

		public WizardMessages()
		{
			wbBrowser.Dock = DockStyle.Fill;
			Controls.Add(wbBrowser);
		}
	}
}
