using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ORDllWrapper;
using ui;
using WELVATOR.UGControls;

namespace orui_classic
{
	/// <summary>
	/// Panels' wizard: the files, backup, options, save and messages pages, the report strings,
	/// and the recovery run, whose report the other part writes into the messages page's browser
	/// </summary>
	partial class Panels
	{
		/// <summary>
		/// Cleared at the start of each run in pSave_Next.
		/// </summary>
		List<string> pReportMessages = new List<string>();
		HtmlElement SecondColElement;
		internal Wizard wizard;
		/// <summary>
		/// The messages page's browser
		/// </summary>
		WebBrowser wMessages;
		Installation _inst;
		internal Limitation _limit = new Limitation();
		/// <summary>
		/// NoAccess only when no grid file can be opened; CheckAccessErrors sets it.
		/// </summary>
		Limitation.LimitResult _pFilesLimitResult = Limitation.LimitResult.Ok;
		LicenseVersion _license;
		/// <summary>
		/// Licence of the loaded recovery DLL
		/// </summary>
		LicenseVersion _recoverLicense;
		/// <summary>
		/// Recovery time of the file that ended last
		/// </summary>
		TimeSpan _timeElapsed;
		DateTime _recoverySessionStartTime;
		/// <summary>
		/// The report's HTML up to its head, from ReportTemplate.html
		/// </summary>
		string template;
		/// <summary>
		/// Held around each BeginInvoke that the recovery thread makes.
		/// </summary>
		object _syncObject = new object();
		ORWrapper _wrapper;
		/// <summary>
		/// The pages that InsertOptions added; RemoveOptionsPages takes them out again.
		/// </summary>
		List<Wizard.Page> _optionsPages = new List<Wizard.Page>();

		internal Panel pFiles;
		DataGridView pFiles_dgvFiles;
		WizardMessage pFiles_Error;
		internal Panel pBackup;
		Label pBackup_lblFiles;
		ComboBox pOptions_cbFormat;
		internal Panel pSave;
		TextBox pSave_tbFolder;

		/// <summary>
		/// Path of the report saved last
		/// </summary>
		public string ReportPath { get; private set; }

		/// <summary>
		/// New status strip text
		/// </summary>
		public event StatusTextEventHandler jb;
		/// <summary>
		/// New progress bar position
		/// </summary>
		public event ProgressChangeEventHandler jc;
		/// <summary>
		/// The completed report is saved (ReportPath)
		/// </summary>
		public event EventHandler jd;

		DataGridViewRowCollection _gridFiles
		{
			get { return pFiles_dgvFiles.Rows; }
		}

		public Panels(Installation inst, LicenseVersion license)
		{
			_inst = inst;
			_license = license;
			// Read once here; if the file is missing this throws and no Panels is made.
			template = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportTemplate.html"));

			wizard = new Wizard();
			wizard.Dock = DockStyle.Fill;
			Controls.Add(wizard);
			wMessages = wizard.wMessages.wbBrowser;

			pFiles_dgvFiles = new DataGridView();
			// No empty new-row line: every row must carry a FileToRecover in its Tag, since the
			// page's checks cast it.
			pFiles_dgvFiles.AllowUserToAddRows = false;
			pFiles_dgvFiles.ReadOnly = true;
			pFiles_dgvFiles.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			pFiles_dgvFiles.Columns.Add("File", PanelsString("FilesColumnFile", "File"));
			pFiles_dgvFiles.Columns.Add("Type", PanelsString("FilesColumnType", "Type"));
			pFiles = NewPage(pFiles_dgvFiles, PanelsString("FilesText", "Add the files to recover, then press Next."));
			Button add = new Button();
			add.Text = PanelsString("FilesAdd", "Add files...");
			add.Dock = DockStyle.Bottom;
			add.Click += pFiles_Add_Click;
			pFiles.Controls.Add(add);

			pBackup_lblFiles = new Label();
			pBackup = NewPage(pBackup_lblFiles, PanelsString("BackupText", "Make a copy of these files before they are recovered:"));

			pSave_tbFolder = new TextBox();
			pSave = NewPage(new Panel(), PanelsString("SaveText", "Folder for the recovered files:"));
			pSave_tbFolder.Dock = DockStyle.Top;
			pSave.Controls.Add(pSave_tbFolder);
			pSave_tbFolder.BringToFront();

			wizard.AddPage(pFiles, PanelsString("FilesTitle", "Files to recover"));
			wizard.AddPage(pBackup, PanelsString("BackupTitle", "Backup"));
			wizard.AddPage(pSave, PanelsString("SaveTitle", "Output folder"));
			wizard.AddPage(wizard.wMessages, PanelsString("MessagesTitle", "Recovery report"));
			wizard.Next += pFiles_Next;
			// Every Next reaches both handlers, so pSave_Next checks the current page itself.
			wizard.Next += pSave_Next;
			// One product: its wrapper and options pages are there from the start. A suite loads
			// them in pFiles_Next for the chosen file.
			if (!_inst.IsSuite)
			{
				ReloadWrapper(_inst.CurrentProduct, _license);
				// The options go right after the backup page.
				InsertOptions(_inst.CurrentProduct, wizard.GetPage(pBackup).number + 1);
			}
			wizard.GoTo(wizard.GetPage(pFiles));
		}

		/// <summary>
		/// A page: its text at the top, the control filling the rest
		/// </summary>
		static Panel NewPage(Control fill, string text)
		{
			Panel page = new Panel();
			fill.Dock = DockStyle.Fill;
			page.Controls.Add(fill);
			Label label = new Label();
			label.Text = text;
			label.Dock = DockStyle.Top;
			label.Height = 40;
			// Added after the fill control, so the label docks first and the fill control gets the
			// space below it.
			page.Controls.Add(label);
			return page;
		}

		void pFiles_Add_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Multiselect = true;
				// Cancel adds nothing.
				if (dialog.ShowDialog(this) == DialogResult.OK)
					AddFiles(dialog.FileNames);
			}
		}

		/// <summary>
		/// Adds rows to the files grid. A file that does not exist gets no product.
		/// </summary>
		internal void AddFiles(string[] paths)
		{
			foreach (string path in paths)
			{
				// Existence is checked only now. A file removed later keeps its product and shows
				// up at the access check.
				FileToRecover file = new FileToRecover(path, File.Exists(path) ? new RecoveryProduct(_inst.CurrentProduct) : Recoverer.EmptyProduct);
				// Rows.Add returns the new row's index; the row's Tag holds the file that the
				// page's checks read back.
				pFiles_dgvFiles.Rows[pFiles_dgvFiles.Rows.Add(path, FileToRecover.GetFileType(path))].Tag = file;
			}
		}

		#region Report strings
		string PanelsString(string name, string defaultText)
		{
			// Every page and report text can be replaced in the settings through
			// App/Resources/ui/Panels/ followed by the name.
			return _inst.Resource("App/Resources/ui/Panels/" + name, defaultText);
		}

		string ReportTableStyle { get { return PanelsString("ReportTableStyle", "width:100%;border-collapse:collapse"); } }
		string ReportTableFirstColStyle { get { return PanelsString("ReportTableFirstColStyle", "vertical-align:top;font-weight:bold;padding-right:1em"); } }
		string ReportFooterSeparatorStyle { get { return PanelsString("ReportFooterSeparatorStyle", "border:0;border-top:1px solid #808080"); } }
		/// <summary>
		/// The band colour is appended
		/// </summary>
		string ReportFileSectionStyle { get { return PanelsString("ReportFileSectionStyle", "padding:4px;margin:4px 0;background-color:"); } }
		string ReportPageClassStyle { get { return PanelsString("ReportPageClassStyle", "font-family:Arial,sans-serif;font-size:10pt"); } }
		string ReportTableFileSectionName { get { return PanelsString("ReportTableFileSectionName", "File"); } }
		string ReportTableLocationOfLogFiles { get { return PanelsString("ReportTableLocationOfLogFiles", "Log files"); } }
		string ReportTableResultLocationSectionName { get { return PanelsString("ReportTableResultLocationSectionName", "Recovered file"); } }
		string ReportTableAnalysisSectionName { get { return PanelsString("ReportTableAnalysisSectionName", "Analysis"); } }
		string ReportTableAssociatedFileSectionName { get { return PanelsString("ReportTableAssociatedFileSectionName", "Associated files"); } }
		string ReportTableFileRecoveryTime { get { return PanelsString("ReportTableFileRecoveryTime", "Recovery time"); } }
		string ReportTableRecoverabilitySectionName { get { return PanelsString("ReportTableRecoverabilitySectionName", "Recoverability"); } }
		string ReportTableTypeSectionName { get { return PanelsString("ReportTableTypeSectionName", "Type"); } }
		string ReportTableRecoverySectionName { get { return PanelsString("ReportTableRecoverySectionName", "Recovery"); } }
		/// <summary>
		/// The text a DLL sends at the end of a pass
		/// </summary>
		string ReportTableRecoveryPassEnd { get { return PanelsString("ReportTableRecoveryPassEnd", "completed"); } }
		string RecoveryFooterRemark { get { return PanelsString("RecoveryFooterRemark", "Check the recovered files before they replace the originals."); } }
		string ReportFooterEndReport { get { return PanelsString("ReportFooterEndReport", "End of report"); } }
		string QbrLaunchSetCompanyTime { get { return PanelsString("QbrLaunchSetCompanyTime", "Open the recovered file and set the company time"); } }
		string LaunchExecText { get { return PanelsString("LaunchExecText", "Open the recovered file"); } }
		string RatingNotSupported { get { return PanelsString("RatingNotSupported", "Not supported"); } }
		string RatingGood { get { return PanelsString("RatingGood", "Good"); } }
		string RatingAverage { get { return PanelsString("RatingAverage", "Average"); } }
		string RatingLow { get { return PanelsString("RatingLow", "Low"); } }
		string OrderUrl { get { return PanelsString("OrderUrl", ""); } }
		string PurchaseProduct { get { return PanelsString("PurchaseProduct", "Purchase"); } }
		/// <summary>
		/// Standard DateTime format strings: "G" gives the short date with the long time, and "F"
		/// gives the full date and time.
		/// </summary>
		string ReportTableFileTimeFormat { get { return PanelsString("ReportTableFileTimeFormat", "G"); } }
		string ReportHederTimeFormat { get { return PanelsString("ReportHederTimeFormat", "F"); } }
		string ReportHederName { get { return PanelsString("ReportHederName", "Recovery report"); } }
		string ReportHeaderCreatedBy { get { return PanelsString("ReportHeaderCreatedBy", "Created by"); } }
		string ReportHeaderBuildFormat { get { return PanelsString("ReportHeaderBuildFormat", "yyyy-MM-dd HH:mm"); } }
		string NoFilesSelectedError { get { return PanelsString("NoFilesSelectedError", "No files are selected. Add the files to recover."); } }
		#endregion Report strings

		void Log(Installation.LogType type, string text)
		{
			_inst.Log(type, text);
		}

		/// <summary>
		/// A folder gets a closing separator, so that its link opens the folder
		/// </summary>
		void SetPathEnd(ref string path)
		{
			// Only a folder that exists gets the separator; a file path, or a folder not yet made,
			// is left as it is.
			if (Directory.Exists(path) && !path.EndsWith(Path.DirectorySeparatorChar.ToString()))
				path += Path.DirectorySeparatorChar;
		}

		#region Files page
		/// <summary>
		/// Marks the grid's files that cannot be opened; the limit result is NoAccess when none can
		/// </summary>
		void CheckAccessErrors()
		{
			// Starts at NoAccess and turns Ok at the first file that opens, so an empty grid stays
			// NoAccess.
			_pFilesLimitResult = Limitation.LimitResult.NoAccess;
			foreach (DataGridViewRow row in pFiles_dgvFiles.Rows)
			{
				FileToRecover file = (FileToRecover)row.Tag;
				try
				{
					// Opened and closed at once, since only the read access is tested.
					using (File.OpenRead(file.Path))
					{
					}
					file.AccessError = false;
					row.ErrorText = "";
					_pFilesLimitResult = Limitation.LimitResult.Ok;
				}
				catch (Exception ex)
				{
					file.AccessError = true;
					row.ErrorText = ex.Message;
					Log(Installation.LogType.warning, "No access to " + file.Path + ": " + ex.Message);
				}
			}
		}

		/// <summary>
		/// In a suite, at least one file must have a product that recovers it
		/// </summary>
		bool CheckRecoveryProducts()
		{
			foreach (DataGridViewRow row in pFiles_dgvFiles.Rows)
				if (((FileToRecover)row.Tag).RecoveryProduct.Handle != Recoverer.EmptyProduct.Handle)
					return true;
			// An empty grid also ends here.
			wizard.currentpage.valid = false;
			return false;
		}

		/// <summary>
		/// The options page offers the types of the grid's files: a recovered file keeps its type
		/// </summary>
		void SetOutputFormats()
		{
			// Rebuilt from the grid each time. Each type is listed once, so two PST files give a
			// single "PST file" entry.
			pOptions_cbFormat.Items.Clear();
			foreach (DataGridViewRow row in pFiles_dgvFiles.Rows)
			{
				string type = FileToRecover.GetFileType(((FileToRecover)row.Tag).Path);
				if (!pOptions_cbFormat.Items.Contains(type))
					pOptions_cbFormat.Items.Add(type);
			}
			// An empty grid leaves nothing selected.
			if (pOptions_cbFormat.Items.Count > 0)
				pOptions_cbFormat.SelectedIndex = 0;
		}

		/// <summary>
		/// Loads the product's recovery DLL for the licence and routes its reports to the report,
		/// the status strip, the progress bar and the log
		/// </summary>
		void ReloadWrapper(string handle, LicenseVersion lic)
		{
			_wrapper = new ORWrapper(_inst, handle, lic);
			// The licence of the DLL loaded last.
			_recoverLicense = lic;
			_wrapper.Report += WriteDiagLog;
			_wrapper.Status += SetStatusLabel;
			_wrapper.Progress += SetProgressBar;
			_wrapper.Log += OnWrapperLog;
			Log(Installation.LogType.info, "Recovery DLL loaded: " + _wrapper.DllPath);
		}

		/// <summary>
		/// Puts the product's options page at the page index, in place of earlier ones
		/// </summary>
		void InsertOptions(string handle, int pageIndex)
		{
			// The earlier options pages go first, so a product change leaves a single options
			// page.
			RemoveOptionsPages();
			string product = _inst.Resource("App/Resources/DllStrings/" + handle + "/gen/Product", handle);
			// A new combo box each time; SetOutputFormats fills the one on the page inserted last.
			pOptions_cbFormat = new ComboBox();
			pOptions_cbFormat.DropDownStyle = ComboBoxStyle.DropDownList;
			Panel page = NewPage(new Panel(), string.Format(PanelsString("OptionsText", "Output format of {0}:"), product));
			pOptions_cbFormat.Dock = DockStyle.Top;
			page.Controls.Add(pOptions_cbFormat);
			pOptions_cbFormat.BringToFront();
			// Kept so that the next call can remove it.
			_optionsPages.Add(wizard.InsertPage(pageIndex, page, PanelsString("OptionsTitle", "Options")));
		}

		void RemoveOptionsPages()
		{
			foreach (Wizard.Page page in _optionsPages)
				wizard.RemovePage(page);
			_optionsPages.Clear();
		}

		void UpdateBackupReminder()
		{
			string text = "";
			foreach (FileToRecover file in _limit.Items)
				text += file.Path + Environment.NewLine;
			pBackup_lblFiles.Text = text;
		}

		/// <summary>
		/// Until a folder is chosen, the output folder is the first file's default one
		/// </summary>
		void UpdateSavePage()
		{
			// A folder the user typed is kept; only an empty box gets the first file's default.
			if (_limit.Items.Count > 0 && pSave_tbFolder.Text.Length == 0)
				pSave_tbFolder.Text = Recoverer.DefaultOutputFolder(_limit.Items[0].Path);
		}
		#endregion Files page

		#region Recovery
		/// <summary>
		/// Next on the save page starts the recovery of the session's files into the folder
		/// </summary>
		void pSave_Next(object sender, EventArgs e)
		{
			try
			{
				// Only the save page starts a run.
				if (wizard.currentpage.controls != pSave)
					return;
				string folder = pSave_tbFolder.Text;
				// Made before the run starts. A folder that cannot be made throws here, and the
				// page is marked not valid.
				Directory.CreateDirectory(folder);
				// Navigation stays off until OnEndRecover turns it back on.
				wizard.EnableNavigation(false);
				_recoverySessionStartTime = DateTime.Now;
				pReportMessages.Clear();
				// A copy, so the thread's list does not change even if the session's files change
				// during the run.
				List<FileToRecover> files = new List<FileToRecover>(_limit.Items);
				Thread thread = new Thread(() => RecoverFiles(files, folder));
				// A background thread, so closing the window does not wait for the run to end.
				thread.IsBackground = true;
				thread.Start();
			}
			catch (Exception ex)
			{
				wizard.currentpage.valid = false;
				Log(Installation.LogType.error, "pSave_Next error:" + ex.Message + " " + ex.StackTrace);
			}
		}

		/// <summary>
		/// The recovery run, on its own thread. The report calls are queued on the UI thread in
		/// this order: header, per file its section, the recovery row (which receives the DLL's
		/// pass texts), an error row, its result; then the footer, which saves the report.
		/// </summary>
		void RecoverFiles(List<FileToRecover> files, string outputFolder)
		{
			// At the end this holds the last file's code, which picks the closing status text, so
			// codes 3 and then 0 end as success.
			int code = ORRetCodeAnalyzer.Success;
			string product = _inst.CurrentProduct;
			try
			{
				CallStartRecover();
				for (int i = 0; i < files.Count; i++)
				{
					product = files[i].RecoveryProduct.Handle;
					// Reloaded only when the file's product differs from the loaded one, so files
					// of the same product share one wrapper.
					if (_wrapper == null || _wrapper.Product != product)
						ReloadWrapper(product, _license);
					CallStartFile(i, files[i].Path);
					lock (_syncObject)
						BeginInvoke((EmptyDelegate)WriteRecoveryInProgress);
					DateTime start = DateTime.Now;
					string resultPath;
					string[] associatedFiles;
					ORWrapper.RecoveryResults results;
					string error;
					code = _wrapper.Recover(files[i].Path, outputFolder, out resultPath, out associatedFiles, out results, out error);
					// Measured with the local clock, so a clock change during the file shifts it.
					_timeElapsed = DateTime.Now - start;
					OnRecoverEnds(code);
					// The error row is written only when the wrapper gave an error text.
					if (error != null)
						CallFileErrorInfo(error);
					CallEndFile(i, code, product, files[i].Path, resultPath, associatedFiles, results);
					lock (_syncObject)
						BeginInvoke((EmptyDelegate)(() => { WriteReportToDisk(_recoverySessionStartTime, false); }));
				}
				string text = "";
				bool isSuccess = false;
				// The return value is ignored, since an unknown code still gets its text.
				ORRetCodeAnalyzer.GetCodeInfo(code, _inst, ref text, ref isSuccess);
				SetStatusLabel(text);
				CallEndRecover(text, code, product);
			}
			catch (Exception ex)
			{
				Log(Installation.LogType.error, "RecoverFiles error:" + ex.Message + " " + ex.StackTrace);
				// A failure still ends the run through CallEndRecover, with the exception's
				// message and the code of the last file that finished.
				CallEndRecover(ex.Message, code, product);
			}
		}

		/// <summary>
		/// Turns navigation back on, after pSave_Next turned it off.
		/// </summary>
		void OnEndRecover(string text, int recoverCode, string lastRecoveryProduct)
		{
			Log(Installation.LogType.info, "Recovery ended with code " + recoverCode + " (" + lastRecoveryProduct + "): " + text);
			wizard.EnableNavigation(true);
			WriteEndRecoverInfo();
		}
		#endregion Recovery
	}
}
