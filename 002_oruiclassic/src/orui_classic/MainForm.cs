using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("tests")]

namespace orui_classic
{
	/// <summary>
	/// The main window: the wizard (Panels) above a status strip whose label and progress bar
	/// follow the recovery, and the licence label
	/// </summary>
	internal class MainForm : Form
	{
		internal readonly Panels panels;
		internal readonly ToolStripStatusLabel toolStripStatusLabel = new ToolStripStatusLabel();
		internal readonly ToolStripProgressBar toolStripProgressBar = new ToolStripProgressBar();
		readonly ToolStripStatusLabel toolStripStatusLabelLicense = new ToolStripStatusLabel();

		public MainForm(Installation inst, LicenseVersion license)
		{
			// The window title is the product's name from the settings, or the product handle when
			// the settings have none.
			Text = inst.Resource("App/Resources/DllStrings/" + inst.CurrentProduct + "/gen/Product", inst.CurrentProduct);
			ClientSize = new Size(640, 480);

			StatusStrip statusStrip = new StatusStrip();
			// Spring gives the status label the strip's free width, which pushes the progress bar
			// and the licence label to the right.
			toolStripStatusLabel.Spring = true;
			toolStripStatusLabel.TextAlign = ContentAlignment.MiddleLeft;
			// The licence's name picks the element, as in Text[@Name='Demo']; without one the text
			// is "Unknown version".
			toolStripStatusLabelLicense.Text = inst.Resource("App/Resources/ui/statusStrip/toolStripStatusLabelLicense/Text[@Name='" + license + "']", "Unknown version");
			statusStrip.Items.Add(toolStripStatusLabel);
			statusStrip.Items.Add(toolStripProgressBar);
			statusStrip.Items.Add(toolStripStatusLabelLicense);

			panels = new Panels(inst, license);
			panels.Dock = DockStyle.Fill;
			panels.jb += (sender, e) => { toolStripStatusLabel.Text = e.Text; };
			// Percent must lie in the bar's range, 0 to 100 by default, or setting Value throws.
			panels.jc += (sender, e) => { toolStripProgressBar.Value = e.Percent; };
			panels.jd += (sender, e) => { toolStripStatusLabel.Text = panels.ReportPath; };
			// The control added last docks first, so the strip takes the bottom before the Fill
			// panel takes the rest.
			Controls.Add(panels);
			Controls.Add(statusStrip);
		}
	}
}
