/*
 * Builds a recovery report as HTML inside the wizard's web browser control, saves it to disk, and
 * handles the Next step of the file-selection page. Public entry points such as CallStartFile,
 * CallEndFile, WriteDiagLog and SetProgressBar lock _syncObject and post work to the UI thread
 * when needed; private handlers such as OnStartFile and OnEndFile then call the Write* methods.
 * WriteReportHeader replaces the whole document, so anything appended before it is lost. After
 * that, each file gets a coloured section from AppendFileSection and one-row tables from
 * AppendTableSection. AddRightColText appends text to SecondColElement, the right-hand cell of the
 * newest row. WriteEndRecoverInfo adds the footer and calls WriteReportToDisk, which serialises
 * the page with a file list stored in a meta element.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using ui;
using System.Threading;
using Microsoft.Win32;
using orui_classic;
using WELVATOR.UGControls;
using System.Globalization;
using ORDllWrapper;

namespace orui_classic
{
	partial class Panels : UserControl
	{
        #region Add text to log

        /// <summary>
        /// Joins every queued report message, each wrapped in a div of class Info, into one string;
        /// ret starts as null, so with no messages the method returns null rather than an empty
        /// string.
        /// </summary>
        string GetReportMessages()
        {
            string ret = null;
            foreach (string str in pReportMessages)
            {
                ret += "<div class=Info>" + str + "</div>";
            }
            return ret;
        }
        #endregion Add text to log
        #region Fill Log
        /// <summary>
        /// Method to add text to log
        /// </summary>
        /// <param name="text">text to add to the end of log</param>
        /// <param name="newString">if true will add <br> before text</param>
		private void AddRightColText(string text, bool newString)
		{
			// Text is placed in the page only when a current right-hand cell exists and is still
			// attached; otherwise it only reaches the log. AppendFileSection and
			// WriteEndRecoverInfo clear SecondColElement, so text sent after them and before the
			// next AppendTableSection is log-only.
			if (SecondColElement != null)
				if (SecondColElement.Parent != null)
				{
					// The <br> is prefixed only when newString is true and the cell's InnerHtml is
					// non-null; with newString false the text is joined directly to what is
					// already there.
					if (SecondColElement.InnerHtml != null)
					{
						if (newString)
							text = text.Insert(0, "<br>");
					}
					SecondColElement.InnerHtml += text;
				}
			Log(Installation.LogType.info, "AddRightColText: " + text);

            CheckForScroll();
		}
        /// <summary>
        /// This method are used when table section are not empty 
        /// </summary>
        /// <param name="left">String which would be left column</param>
        /// <param name="right">String which would be right column</param>
		private void AppendTableSection(string left, string right)
		{
			// Returns silently while the browser has no document or body yet, so no row can be
			// added before a page has been written.
			WebBrowser bro = wizard.wMessages.wbBrowser;
			if (bro.Document == null || bro.Document.Body == null)
				return;
			
			HtmlElementCollection collection = bro.Document.Body.Children;
			// The table goes into the body's last child, which is the newest block on the page:
			// normally the file section from AppendFileSection, or the header div when no file
			// section exists yet.
			if (collection.Count > 0)
			{
				HtmlElement divEl = collection[collection.Count - 1];
				if (divEl != null)
				{
					// Each call builds a separate one-row table (table, tbody, tr, two td) rather
					// than adding a row to an existing table, so every row carries
					// ReportTableStyle on its own.
					HtmlElement hrElement = bro.Document.CreateElement("table");
					if (hrElement != null)
					{
						hrElement.Style = ReportTableStyle;
						divEl.AppendChild(hrElement);
						// Create a TBODY element
						HtmlElement tableBodyElement = bro.Document.CreateElement("tbody");
						if (tableBodyElement != null)
						{
							hrElement.AppendChild(tableBodyElement);

							// Create a TR element
							HtmlElement trElement = bro.Document.CreateElement("tr");
							if (trElement != null)
							{
								tableBodyElement.AppendChild(trElement);

								// Create first TD element
								HtmlElement tdElementFirst = bro.Document.CreateElement("td");
								if (tdElementFirst != null)
								{
									tdElementFirst.Style = ReportTableFirstColStyle;
									// The label is wrapped in a 17em-wide div, so labels of
									// different lengths line up across the separate tables.
									tdElementFirst.InnerHtml = "<div style=\"width:17em\">" + left + "</div>";
									trElement.AppendChild(tdElementFirst);
								}

								// Create second TD element
								HtmlElement tdElementSecond = bro.Document.CreateElement("td");
								if (tdElementSecond != null)
								{
									trElement.AppendChild(tdElementSecond);
									tdElementSecond.InnerHtml = right;
									// For the file name, log folder, result location and analysis
									// sections, the value is rewrapped with word-break:break-all
									// so long paths without spaces wrap inside the cell; this
									// replaces the InnerHtml set just above.
									if ((left == ReportTableFileSectionName) || (left == ReportTableLocationOfLogFiles) ||
								        (left == ReportTableResultLocationSectionName) || (left == ReportTableAnalysisSectionName))
									{
										tdElementSecond.InnerHtml = "<div style=\"word-break:break-all\">" + right + "</div>";
									}
									// Makes this cell the target of later AddRightColText calls,
									// which is how status text from AddReportText and the result
									// text from WriteEndFileInfo land beside the latest label.
									SecondColElement = tdElementSecond;
								}
							}
						}
					}

				    CheckForScroll();
				}
			}
		}
        /// <summary>
        /// Create new section
        /// </summary>
        /// <param name="color">Section color</param>
        /// <returns>Section block</returns>
		private HtmlElement AppendFileSection(string color)
		{
			WebBrowser bro = wizard.wMessages.wbBrowser;

			// Cleared so that text arriving before this section's first AppendTableSection is not
			// appended to the previous file's last cell.
			SecondColElement = null;
			string tag = "div";

			if (bro.Document.Body != null)
			{
				HtmlElement divEl = bro.Document.CreateElement(tag);	
				// The colour is concatenated straight onto ReportFileSectionStyle, so the rendered
				// style depends on that string ending where a colour value can follow.
				divEl.Style = ReportFileSectionStyle + color;
				// Add divEl as a child to myBodyElement
				bro.Document.Body.AppendChild(divEl);
				CheckForScroll();
				return divEl;
			}

			// Returns null when the document has no body; WriteStartFileInfo, its caller here,
			// ignores the return value.
			return null;
		}
        /// <summary>
        /// Write report to file
        /// </summary>
		private void WriteReportToDisk()
		{
			// Names the file after the current time and passes true for reportCompleted, so the jd
			// call at the end of the other overload runs.
			WriteReportToDisk(DateTime.Now, true);
		}
        /// <summary>
        /// Write report to file
        /// </summary>
		private void WriteReportToDisk(DateTime recoverStartTime, bool reportCompleted)
		{
			// write report to disk
            string path = _inst.AppDataPath;
			// The folder is AppDataPath with a trailing backslash ensured, then the reports folder
			// name from the resource (falling back to "Reports"), then the current product handle.
			// CreateDirectory below makes any missing levels and does nothing when they already
			// exist.
			if (!path.EndsWith(@"\"))
				path += @"\";
			path += _inst.Resource("App/Resources/ui/ReportsFolder", "Reports");
			path += @"\" + _inst.CurrentProduct;

			// create directory if necessary
			Directory.CreateDirectory(path);
			// create filename
			string filename = string.Format("RecoverySession_{0:D2}-{1:D2}-{2:D4}_{3:D2}-{4:D2}-{5:D2}.html",
				recoverStartTime.Day, recoverStartTime.Month, recoverStartTime.Year, recoverStartTime.Hour, recoverStartTime.Minute, recoverStartTime.Second);

			// The file name above uses day-month-year and hour-minute-second, each padded to two
			// digits and the year to four, so a session started at 9:05:03 ends in _09-05-03.html.
			// The directory has already been created even when the method returns here for lack of
			// a document.
			if (wizard.wMessages.Document == null)
				return;
			// The whole html element is serialised, so everything added to the page, including the
			// meta element built below, ends up in the saved file.
			HtmlElementCollection docu = wizard.wMessages.Document.GetElementsByTagName("html");
			if (docu != null)
				if (docu.Count > 0)
				{
                    #region Add file list
					HtmlElement el=docu[0];
					HtmlElementCollection headCollection=wizard.wMessages.Document.GetElementsByTagName("head");
					if (headCollection != null)
						if (headCollection.Count > 0)
						{
							// first: find old meta elem and kill it
							HtmlElementCollection metaCollection = wizard.wMessages.Document.GetElementsByTagName("meta");  
							// Any earlier meta with a non-empty files attribute is emptied out
							// first, so saving the same page twice leaves only one file list.
							foreach (HtmlElement elem in metaCollection)
							{
								string s=elem.GetAttribute("files");
								if (!string.IsNullOrEmpty(s))
									elem.OuterHtml = "";
							}
							// second: Create a meta element
							HtmlElement makeMetaElem = wizard.wMessages.Document.CreateElement("meta");
						   
							// Each selected path is followed by a semicolon, e.g. two files give
							// "a.doc;b.xls;"; with no items s1 stays null.
							string s1=null;
							foreach(FileToRecover f in _limit.Items)
							{
								s1=s1+f.Path+";";
							}
							makeMetaElem.SetAttribute("files",s1);
							headCollection[headCollection.Count-1].AppendChild(makeMetaElem);
							// The content attribute stores the offset of the closing </HTML> tag
							// within the serialised page. Writing that number can itself move the
							// tag, for example going from 999 to 1000 adds a character. The loop
							// therefore rewrites it until a read taken after writing matches the
							// value just written; the starting values 1 and 0 force at least one
							// pass.
							int currIndex=1;
							int oldIndex=0;
							while (oldIndex!=currIndex)
							{
								currIndex=el.OuterHtml.IndexOf("</HTML>");
								makeMetaElem.SetAttribute("content",currIndex.ToString(CultureInfo.InvariantCulture));	
								oldIndex=el.OuterHtml.IndexOf("</HTML>");
							}

						}
					#endregion Add file list
					// From here on only this string is changed; the live page keeps its openfile:
					// links.
					string stroutputhtml = el.OuterHtml;

                    #region Remove <A href="openfile:
                    try
                    {
                        // Skips mask2.Length - 5 = 4 characters after href=", turning
                        // href="openfile:path into href="file:path in the saved copy. Only the
                        // first and the last such link are rewritten; with a single link the
                        // second search finds nothing, because the first rewrite already removed
                        // it.
                        string mask1 = "<A href=\"";
                        string mask2 = "openfile:";
                        int indx = stroutputhtml.IndexOf(mask1 + mask2);
                        if (indx != -1)
                        {
                            stroutputhtml = stroutputhtml.Substring(0, indx + mask1.Length) +
                                             stroutputhtml.Substring(indx + mask1.Length + (mask2.Length - 5));

                        }
                        indx = stroutputhtml.LastIndexOf(mask1 + mask2);
                        if (indx != -1)
                        {
                            stroutputhtml = stroutputhtml.Substring(0, indx + mask1.Length) +
                                              stroutputhtml.Substring(indx + mask1.Length + (mask2.Length - 5));

                        }
                    }
                    catch(Exception e)
                    {
                        // Only the link rewrite is guarded; a failure there is logged, and the
                        // report is still written with whatever was rewritten so far.
                        Log(Installation.LogType.error, "WriteReportToDisk Error: " + e.Message + " "+ e.StackTrace);
                    }
                    #endregion Remove <A href="openfile:
                    // Written as UTF-16, which matches the charset meta that WriteReportHeader
                    // inserts into the head.
                    System.IO.File.WriteAllText(Path.Combine(path, filename), stroutputhtml, Encoding.Unicode);
					// ReportPath keeps the full path of the last saved report; with
					// reportCompleted false the file is saved without the jd call.
					ReportPath = Path.Combine(path, filename);
					if (reportCompleted) 
                        jd(this, null);
				}
		}
        /// <summary>
        /// Writes information at the end of recover process
        /// </summary>
		private void WriteEndRecoverInfo()
		{
			// A separator and a footer close the report; SecondColElement is cleared so no further
			// status text lands in the last file's table.
			WebBrowser bro = wizard.wMessages.wbBrowser;
			SecondColElement=null;

			if (bro.Document.Body != null)
			{
				HtmlElement divel = bro.Document.CreateElement("hr");
				divel.Style=ReportFooterSeparatorStyle;
				bro.Document.Body.AppendChild(divel);

				string tag = "<div class=\"page\">";
				divel = bro.Document.CreateElement(tag);	
				divel.Style=ReportPageClassStyle;
				divel.InnerHtml = "<p>"+RecoveryFooterRemark;
				divel.InnerHtml += "<p>"+ReportFooterEndReport+"<p>";
				
				// Add divEl as a child to myBodyElement
				bro.Document.Body.AppendChild(divel);
				// The file is named after _recoverySessionStartTime rather than the current time,
				// so the name reflects when the session began.
				WriteReportToDisk(_recoverySessionStartTime, true);
			}

            CheckForScroll();
		}

		/// <summary>
		/// Writes information about recovered file at report
		/// </summary>
		private void WriteEndFileInfo(int i,int result,string product,string path,string resultpath, string[] AsscociatedFiles,ORDllWrapper.ORWrapper.RecoveryResults results)
		{
			// Adds the per-file rows in a fixed order: the result text into the current cell, then
			// associated files, elapsed time, analysis, result location, launch link,
			// recoverability, log folder and, in demo mode, a purchase link.
			string s;
			bool demoMode = false;
			bool isSuccessCode=false;
            string resultCode = "";

			if (_license==LicenseVersion.Demo)
				demoMode=true;
			
			// resultCode and isSuccessCode are set through ref here; the text goes into the
			// current cell just below, and the flag decides which of the later rows appear.
			ORRetCodeAnalyzer.GetCodeInfo(result,_inst,ref resultCode,ref isSuccessCode);
            if (_inst != null)
            {
                if (isSuccessCode)
                    Log(Installation.LogType.info, "Source file:" + path + "; Recovered to:" + resultpath + "; With code:" + result.ToString(CultureInfo.InvariantCulture));
                else
                    Log(Installation.LogType.error, "Source file:" + path + "; Failed with code:" + result.ToString(CultureInfo.InvariantCulture));
            }

			//recovery result body
			AddRightColText(resultCode,true);
			// From here resultCode is reused as the HTML for each row. Associated files are
			// HTML-encoded one per line, and their row is added only when the array has at least
			// one entry.
			int tableIndex=0;
			if (isSuccessCode)
			{
				resultCode="<DIV style=\"WORD-BREAK: break-all\">";
				if (AsscociatedFiles != null)
				{
					s = ReportTableAssociatedFileSectionName;
					for (tableIndex=0;tableIndex<AsscociatedFiles.Length;tableIndex++)
					{
						resultCode=resultCode+System.Net.WebUtility.HtmlEncode(AsscociatedFiles[tableIndex]);
						if (tableIndex!=AsscociatedFiles.Length-1)
							resultCode+="<br>";
					}
					resultCode+="</DIV>";
					if (AsscociatedFiles.Length>0){
						AppendTableSection(s, resultCode);
						Log(Installation.LogType.info, s + "  " + resultCode);
					}
                }
			}

            #region AppendTableSection

			// Elapsed time is shown as hh:mm:ss, with a day count in front only when it is above
			// zero; "0#" pads single digits, so 1 day 2 h 3 min 4 s gives 01:02:03:04 and 45
			// seconds gives 00:00:45.
			s = ReportTableFileRecoveryTime;
			resultCode = "";
			if (_timeElapsed.Days > 0)
				resultCode = _timeElapsed.Days.ToString("0#")+":";
			resultCode = resultCode+_timeElapsed.Hours.ToString("0#")+":"+_timeElapsed.Minutes.ToString("0#")+":"
			             +_timeElapsed.Seconds.ToString("0#");
			AppendTableSection(s, resultCode);

			// The analysis and recoverability rows are skipped for codes that
			// ORRetCodeAnalyzer.IsCodeNdr flags and for -1000, and both also require a success
			// code.
			if ((!ORRetCodeAnalyzer.IsCodeNdr(result))&&(result!=-1000))
				if(isSuccessCode)
				{
					s=ReportTableAnalysisSectionName;
					resultCode="";
					if ((results.ArrNames!=null)&&(results.ArrNames.Length>0)&&(results.ArrDesc!=null)&&(results.ArrDesc.Length>0))
					{
						// Pairs come from ArrNames and ArrValues at the same index, and an entry
						// is kept only if its ArrDesc item is non-empty. All three arrays are
						// indexed up to ArrNames.Length, so each must be at least that long.
						for (tableIndex=0;tableIndex<results.ArrNames.Length;tableIndex++)
						{
							if (results.ArrDesc[tableIndex].Length>0)
								resultCode=resultCode+System.Net.WebUtility.HtmlEncode(results.ArrNames[tableIndex])+": "+System.Net.WebUtility.HtmlEncode(results.ArrValues[tableIndex])+"<br>";
						
						}
					
						AppendTableSection(s, resultCode);
						Log(Installation.LogType.info, s + "  " + resultCode);
					}
				}
			resultCode = "";
			s=ReportTableResultLocationSectionName;
            
              // On success the result location becomes an openfile: link, with resultpath possibly
              // adjusted through ref by SetPathEnd first. The row is skipped when the current
              // product handle, lower-cased, is adr.
              if (resultpath!=null)
				{	
					if (isSuccessCode)
					{
						SetPathEnd(ref resultpath);
						Byte[] pathBytes = System.Text.Encoding.UTF8.GetBytes(resultpath);
						string strUTF = System.Text.Encoding.UTF8.GetString(pathBytes);
						string tmp = string.Format("<a href=\"openfile:{0}\"> {1} </a>", System.Net.WebUtility.HtmlEncode(strUTF), System.Net.WebUtility.HtmlEncode(resultpath));					
						resultCode+=tmp;
						// fix bug 2425 - no result loc for ADR
						if (_inst.CurrentProduct.ToLower() != "adr")
							AppendTableSection(s, resultCode);
					}

				}
             s="";
             resultCode="";
             if ((product=="lnr")||(product=="myr")||(product=="ibr")||(product=="msr")||(product=="ora")||(product=="sar")||(product=="qbr")&&!(_inst.IsSuite))
             {
                 if (resultpath!=null)
                     if (isSuccessCode)
                     {
                         // The link target is launchexec: followed by the encoded path, a
                         // semicolon and the product, with {1} as the visible text:
                         // QbrLaunchSetCompanyTime for qbr, LaunchExecText for the others. The
                         // label column stays empty.
                         resultCode="<a class=\"mainlink\" href=\"launchexec:{0};{2}\"> {1} </a>";
						if (product.ToLower() == "qbr")
							resultCode = string.Format(resultCode, System.Net.WebUtility.HtmlEncode(resultpath), QbrLaunchSetCompanyTime, product);
						else
							resultCode = string.Format(resultCode,System.Net.WebUtility.HtmlEncode(resultpath),LaunchExecText,product);
                         AppendTableSection(s, resultCode);
                     }
             }
             // A first rating entry of "3" shows RatingGood, "2" shows RatingAverage and anything
             // else shows RatingLow. Only ArrRating[0] is read, and the row appears only when the
             // array has at least one entry.
             if ((!ORRetCodeAnalyzer.IsCodeNdr(result)) &&(result!=-1000))
                 if ((isSuccessCode)&&(results.ArrRating!=null))
                 {
                     resultCode="";
                     s=ReportTableRecoverabilitySectionName;
                     resultCode=RatingNotSupported;
                     if (results.ArrRating.Length>0)
                     {
                         if (String.Compare(results.ArrRating[0],"3")==0)
                             resultCode=RatingGood;
                         else if (String.Compare(results.ArrRating[0],"2")==0)
                             resultCode=RatingAverage;
                         else resultCode=RatingLow;
						 AppendTableSection(s, resultCode);
                      }
                 }
             // The log-folder link points at the product folder, with a trailing backslash added
             // when missing.
             s=ReportTableLocationOfLogFiles;
             string tempPath=_inst.GetProductFolder();
			if (!tempPath.EndsWith("\\"))
				tempPath += "\\";
             
             string buttStr = string.Format("<a href=\"openfile:{0}\">{1}</a>", tempPath, tempPath);
             resultCode=buttStr;
             AppendTableSection(s, resultCode);
             resultCode="";

			 // In demo mode a final row links to OrderUrl and names the product, taken from the
			 // DllStrings resource with the product handle as fallback.
			 if (demoMode)
				{
					s="";
					resultCode=String.Format("<a href=\"{0}\">{1} {2}<a>",OrderUrl,PurchaseProduct,_inst.Resource(@"App/Resources/DllStrings/"+_inst.CurrentProduct+"/gen/Product",_inst.CurrentProduct)); 
					AppendTableSection(s, resultCode);
				}
			CheckForScroll();
            #endregion AppendTableSection
		}

		/// <summary>
		/// Writes information about file which recovery will start.
		///	Writes header, filename, file create/modify time
		///	and file size information
		/// </summary>
		private void WriteStartFileInfo(int i,string path)
		{
            // Everything sits inside one try. If the file cannot be read (FileInfo.Length throws
            // FileNotFoundException for a missing file), the error is logged and the rows written
            // up to that point remain, including the new section.
            try
            {
                Log(Installation.LogType.info, "Start recover of file: " + path);
                // Sections alternate: an even i gets a #E0E0E0 background; an odd i gets black
                // when the system window-text colour equals white in all four channels, and white
                // otherwise. With default colours, i = 0, 1, 2 give grey, white, grey.
                if (i % 2 == 0)
                    AppendFileSection("#E0E0E0");
                else if (SystemColors.WindowText.A == System.Drawing.Color.White.A
                    && SystemColors.WindowText.R == System.Drawing.Color.White.R
                    && SystemColors.WindowText.G == System.Drawing.Color.White.G
                    && SystemColors.WindowText.B == System.Drawing.Color.White.B)
                    AppendFileSection("black");
                else
                    AppendFileSection("white");
                // file name
                string s = ReportTableFileSectionName;
                string text = "<b>";
				text = text + System.Net.WebUtility.HtmlEncode(path) + "</b><br>";

				// file time
				FileInfo fileInf = new FileInfo(path);
				DateTime fileTime = fileInf.LastWriteTime;
				// set tmp culture
				CultureInfo tempCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
				// The thread culture is switched to the UI language only while the modification
				// time is formatted, so ReportTableFileTimeFormat uses that language's names and
				// separators; the previous culture is then put back.
				System.Threading.Thread.CurrentThread.CurrentCulture = GetCulture(Installation.CurrentLanguage);
				string format = ReportTableFileTimeFormat;
				text = text + fileTime.ToString(format);
				System.Threading.Thread.CurrentThread.CurrentCulture = tempCulture;
				text = text + "<br>";

				// file size
				long fileSize = fileInf.Length;
				// The "#,#" format renders zero as an empty string, hence the literal "0".
				// Grouping uses invariant commas in every language, so 1234567 becomes "1,234,567
				// bytes".
				string fileSzStr = fileSize.ToString("#,#", CultureInfo.InvariantCulture);
				if (fileSzStr.Length == 0 && fileSize == 0)
					fileSzStr = "0";
				fileSzStr = fileSzStr + " bytes";
				text = text + fileSzStr;
				AppendTableSection(s, text);
  
				Log(Installation.LogType.info, "File Size: " + text);

				s = ReportTableTypeSectionName;
                text = FileToRecover.GetFileType(path); 
				AppendTableSection(s, text);
				Log(Installation.LogType.info, "File Type: " + text);

				CheckForScroll();
            }
            catch(Exception e)
            {
                Log(Installation.LogType.error, "WriteStartFileInfo Error:" + e.Message);
            }
		}
		/// <summary>
		/// Write information about current recovery task
		/// </summary>
		private void WriteRecoveryInProgress()
		{
			// Adds a label row with an empty value cell, which becomes SecondColElement, so text
			// that AddReportText sends afterwards collects in this cell.
			string s = ReportTableRecoverySectionName;
			string text = "";
			AppendTableSection(s, text);
		}
		/// <summary>
		/// Returns culture shortname by given language description
		/// </summary>
		/// <param name="language">language description (en, fr, it)</param>
		/// <returns></returns>
		private System.Globalization.CultureInfo GetCulture(string language)
		{
			// Maps the short language code to a specific culture ("cn" gives zh-CN); null or any
			// unlisted code falls back to en-US.
			switch(language)
			{
				case "en":
					return new CultureInfo("en-US"); 
				case "de":
					return new CultureInfo("de-DE");
				case "fr":
					return new CultureInfo("fr-FR");
				case "es":
					return new CultureInfo("es-ES");
				case "it":
					return new CultureInfo("it-IT");
				case "pt":
					return new CultureInfo("pt-PT");
				case "cn":
					return new CultureInfo("zh-CN");
				default:
					return new CultureInfo("en-US");
			}
		}
		/// <summary>
		/// Creates initial HTML codes and fill report header
		///	standart MS IE html with CSS to make printable text
		/// </summary>
		private void WriteReportHeader()
		{
			// Builds the page from template with a UTF-16 charset meta inserted after <head>. The
			// page div holds the title, generation time, product name, build stamps and license
			// line.
			WebBrowser bro = wizard.wMessages.wbBrowser;
			template = template.Replace("<head>","<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-16\"/>");
			string str = template + "<body><div class=\"page\" style=\""+ReportPageClassStyle+"\">";
			DateTime t = DateTime.Now;
			
			// The same temporary culture switch as in WriteStartFileInfo, so the header time
			// follows the UI language.
			CultureInfo tmpCulture=System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = GetCulture(Installation.CurrentLanguage);
			string format = ReportHederTimeFormat;
			
			string headstr="<p>"+ReportHederName;
			headstr+="<br>";
			headstr+=t.ToString(format);
			
			
			System.Threading.Thread.CurrentThread.CurrentCulture = tmpCulture;
			
			headstr+="<p>";
			headstr=headstr+ReportHeaderCreatedBy + " " + _inst.Resource(@"App/Resources/DllStrings/"+_inst.CurrentProduct+"/gen/Product",_inst.CurrentProduct);
			// buildtime and buildtimeui start at the current time and are only overwritten when
			// RetrieveLinkerTimestamp returns true; a stamp is appended only in that case.
			DateTime buildtime = DateTime.Now;
			DateTime buildtimeui = DateTime.Now;
			
			format = ReportHeaderBuildFormat;

			string programName = "";

			string buildString = "";
			
			// buildString collects " / UI <stamp>" and then " / <PRODUCT> <stamp>", the product
			// handle upper-cased, so a full result reads like " / UI x / ABC y".
			if (Misc.RetrieveLinkerTimestamp(Application.ExecutablePath,ref buildtimeui, ref programName))
				buildString = buildString + " / UI " + buildtimeui.ToString(format);

			// The library read depends on _recoverLicense. Each branch tries its second file name
			// first and falls back to the first only if that file does not exist; when neither
			// exists, no product stamp is added.
			if (_recoverLicense==LicenseVersion.Demo)
			{
				string pathdemo=_inst.ProductPath(_inst.CurrentProduct)+"\\"+_inst.CurrentProduct+"demo.dll";
				string pathnondemo=_inst.ProductPath(_inst.CurrentProduct)+"\\"+_inst.CurrentProduct+"dd.dll";
				if (System.IO.File.Exists(pathnondemo))
				{
					if (Misc.RetrieveLinkerTimestamp(pathnondemo,ref buildtime, ref programName))
					{
						buildString = buildString + " / "+_inst.CurrentProduct.ToUpper()+" " + buildtime.ToString(format);
					}
				}
				else
				{
					if (System.IO.File.Exists(pathdemo))
					{
						if (Misc.RetrieveLinkerTimestamp(pathdemo,ref buildtime, ref programName))
						{
							buildString = buildString + " / "+_inst.CurrentProduct.ToUpper()+" " + buildtime.ToString(format);
						}
					}
				}
			}
			else
			{
				string pathdemo=_inst.ProductPath(_inst.CurrentProduct)+"\\"+_inst.CurrentProduct+"dll.dll";
				string pathnondemo=_inst.ProductPath(_inst.CurrentProduct)+"\\"+_inst.CurrentProduct+"df.dll";
				if (System.IO.File.Exists(pathnondemo))
				{
					if (Misc.RetrieveLinkerTimestamp(pathnondemo,ref buildtime, ref programName))
					{
						buildString = buildString + " / "+_inst.CurrentProduct.ToUpper()+" " + buildtime.ToString(format);
					}
				}
				else
				{
					if (System.IO.File.Exists(pathdemo))
					{
						if (Misc.RetrieveLinkerTimestamp(pathdemo,ref buildtime, ref programName))
						{
							buildString = buildString + " / "+_inst.CurrentProduct.ToUpper()+" " + buildtime.ToString(format);
						}
					}
				}
			}

			if (_inst!=null)
				Log(orui_classic.Installation.LogType.info, "Buildinfo info:|" + buildString);
			headstr = headstr + buildString;

			//User detail 
			string str1 = Enum.GetName(typeof(LicenseVersion), _license);

			// The license line comes from a status-strip resource chosen by the enum name of
			// _license (for example Text[@Name='Demo']), with "Unknown version" as fallback.
			headstr = headstr+"<br>"+_inst.Resource(@"App/Resources/ui/statusStrip/toolStripStatusLabelLicense/Text[@Name='"+str1+"']","Unknown version");

			str = str + headstr + "</div></body></html>";
			// Open a new document, and put our newly updated HTML in it
			bro.Document.OpenNew(false);
			bro.Document.Write(str);

			CheckForScroll();
		}
/// <summary>
/// Checks is scroll the end of html text needed
/// </summary>
		private void CheckForScroll()
		{
			// Scrolls the last element of the document into view, aligned to the bottom, but only
			// when the messages control has scroll bars enabled.
			if (wMessages.ScrollBarsEnabled)
				wMessages.Document.All[wMessages.Document.All.Count - 1].ScrollIntoView(false);
		}

		/// <summary>
		/// Add message to report
		///	It must be in RESX resource
		/// </summary>
		private void AddReportText(string str)
		{
			// The raw string is stored before any lookup, so GetReportMessages returns
			// untranslated text.
			pReportMessages.Add(str);
			// try to get string from RESX resource
			string check = str;
			check = check.Trim();
			// str serves as both the resource key and the fallback; a result equal to str is taken
			// to mean no translation was found.
			string newStr=_inst.Resource(str,str);

			// Untranslated text gets a trailing space, and strings starting with "Pass " have
			// their casing normalised. It starts a new line unless its trimmed original matches
			// ReportTableRecoveryPassEnd ignoring case, in which case it continues the current
			// line.
			if (String.Compare(newStr,str)==0)
			{
				if (!str.EndsWith(" "))
					str=str+" ";

				// normalize pass n string
				if (str.StartsWith("Pass "))
					Recoverer.CorrectPassCasing(ref str);

				if (String.Compare(check, ReportTableRecoveryPassEnd, true) == 0)
					AddRightColText(str,false);
				else
					AddRightColText(str,true);
				
				return;
			}

			// Translated text has its newlines turned into <br> and is always appended without a
			// leading break.
			newStr=newStr.Replace("\n","<br>");
			AddRightColText(newStr,false);
		}
		/// <summary>
		/// Add recover error to report
		/// </summary>
		/// <param name="message"></param>
		private void WriteFileErrorInfo(string message)
		{
            // The error becomes its own row, labelled with the RecoveryFailed resource or
            // "Recovery failed:", and the message is HTML-encoded before display.
            string prefixText = _inst.Resource(@"App/Resources/ui/Errors/RecoveryFailed", @"Recovery failed:");
			string s = prefixText;
            string text = System.Net.WebUtility.HtmlEncode(message);
            
			AppendTableSection(s, text);
		}

		#endregion Fill Log
		#region calldelegate
        /// <summary>
        /// Add to log text
        /// </summary>
        /// <param name="text">Text to add</param>
        public void WriteDiagLog(string text)
        {
            // Default value
            WriteDiagLog(text, 0);

        }
        /// <summary>
        /// Each public entry point below follows this pattern: nothing happens while _syncObject is
        /// null. Otherwise, under the lock, a call from a non-UI thread is queued with BeginInvoke
        /// and returns at once. The lock therefore only orders the queuing, and the work runs later
        /// on the UI thread.
        /// </summary>
        public void WriteDiagLog(string text, int id)
        {
            // add to end of log
            if (_syncObject != null)
                lock (_syncObject)
                    if (InvokeRequired)
                        BeginInvoke((EmptyDelegate)(() => { AddReportText(text); }));
                    else
                        AddReportText(text);
        }
        private void OnStartRecover()
        {
            WriteReportHeader();
        }
        private void OnStartFile(int i, string path)
        {
            WriteStartFileInfo(i, path);
        }
        /// <summary>
        /// i is the file's position, which WriteStartFileInfo uses to alternate section colours.
        /// </summary>
        public void CallStartFile(int i, string path)
        {
            if (_syncObject != null)
                lock (_syncObject)
                    if (InvokeRequired)
                        BeginInvoke((EmptyDelegate)(() => { OnStartFile(i, path); }));
                    else
                        OnStartFile(i, path);
        }
        private void OnEndFile(int i, int result, string product, string path, string resultpath, string[] AsscociatedFiles, ORWrapper.RecoveryResults results)
        {
            WriteEndFileInfo(i, result, product, path,resultpath, AsscociatedFiles,results);
        }

        /// <summary>
        /// asscociatedFiles is captured by the queued lambda, so the UI thread reads the array when
        /// the call runs, not when it was posted.
        /// </summary>
        public void CallEndFile(int i, int res, string product, string path, string resultpath, string[] asscociatedFiles, ORWrapper.RecoveryResults results)
        {
            if (_syncObject != null)
                // sync
                lock (_syncObject)
                    if (InvokeRequired)
                        BeginInvoke((EmptyDelegate)(() => { OnEndFile(i, res, product, path, resultpath, asscociatedFiles, results); }));
                    else
                        OnEndFile(i, res, product, path, resultpath, asscociatedFiles, results);
        }
        /// <summary>
        /// Writes the report header on the UI thread, which must happen before any file rows are
        /// added.
        /// </summary>
        private void CallStartRecover()
        {
            if (_syncObject != null)
                lock (_syncObject)
                    if (InvokeRequired)
                        BeginInvoke((EmptyDelegate)OnStartRecover);
                    else
                        OnStartRecover();
        }

        public void CallEndRecover(string text, int RecoverCode, string lastRecoveryProduct)
        {
            if (_syncObject != null)
                lock (_syncObject)
                    if (InvokeRequired)
                        BeginInvoke((EmptyDelegate)(() => { OnEndRecover(text, RecoverCode, lastRecoveryProduct); }));
                    else
                        OnEndRecover(text, RecoverCode, lastRecoveryProduct);
        }

        /// <summary>
        /// Change text on status strip
        /// </summary>
        /// <param name="text"></param>
        public void SetStatusLabel(string text)
        {
            // Default value
            SetStatusLabel(text, 0);

        }
        
        /// <summary>
        /// Builds a StatusChangeArg from text and passes it, with this control as sender, to jb, on
        /// the UI thread.
        /// </summary>
        public void SetStatusLabel(string text, int id)
        {
            StatusTextEventHandler handler;
            if (_syncObject != null)
                lock (_syncObject)
                    if (InvokeRequired)
                        BeginInvoke((EmptyDelegate)(() => { StatusChangeArg args = new StatusChangeArg(text); jb(this, args); }));
                    else
                    {
                        handler = jb;
                        StatusChangeArg args = new StatusChangeArg(text);
                        handler(this, args);
                    }
        }

        /// <summary>
        /// Wrapper messages go only to the application log, with a "Wrapper: " prefix, and not into
        /// the report.
        /// </summary>
        public void OnWrapperLog(string strToLog)
        {
            if (_syncObject!=null)
                lock (_syncObject)
                    if (InvokeRequired)
                        BeginInvoke((EmptyDelegate)(() => { Log(orui_classic.Installation.LogType.info, "Wrapper: " + strToLog); }));
                    else
                        Log(orui_classic.Installation.LogType.info, "Wrapper: " + strToLog);
        }

        /// <summary>
        /// Routes an empty string through AddReportText on the UI thread.
        /// </summary>
        public void OnRecoverEnds(int res)
        {
            if (_syncObject != null)
                lock (_syncObject)
                    if (InvokeRequired)
                        BeginInvoke((EmptyDelegate)(() => { AddReportText(""); }));
                    else
                        AddReportText("");
        }

        public void SetProgressBar(int percent)
        {
            // Default value
            SetProgressBar(percent, 0);

        }
        /// <summary>
        /// Builds a ProgressChangeArg from percent and passes it to jc unchanged; there is no range
        /// check here.
        /// </summary>
        public void SetProgressBar(int percent, int id)
        {

            ProgressChangeEventHandler handler;
            if (_syncObject != null)
                lock (_syncObject)
                    if (InvokeRequired)
                        BeginInvoke((EmptyDelegate)(() => { ProgressChangeArg args = new ProgressChangeArg(percent); jc(this, args); }));
                    else
                    {
                        handler = jc;
                        ProgressChangeArg args = new ProgressChangeArg(percent);
                        handler(this, args);
                    }
        }

        /// <summary>
        /// Call for writing file error to report
        /// </summary>
        /// <param name="errorMessage"></param>
        private void OnFileRecoverError(string errorMessage)
        {
            WriteFileErrorInfo(errorMessage);
        }

        public void CallFileErrorInfo(string errorMessage)
        {
            if (_syncObject != null)
                // sync
                lock (_syncObject)
                    if (InvokeRequired)
                        BeginInvoke((EmptyDelegate)(() => { OnFileRecoverError(errorMessage); }));
                    else
                        OnFileRecoverError(errorMessage);
        }
        #endregion

		void pFiles_Next(object sender,EventArgs e)
		{   
			
			// Validates the selection, rebuilds _limit from the grid, and for a suite adjusts the
			// option pages. Any exception is logged and swallowed, leaving the page's valid flag
			// as last set.
			try
			{
				Log(orui_classic.Installation.LogType.info, "[PanelsNavigation] Moving to backup page...");
                // Ignores the event unless the file page is current. valid is set true first, so
                // each failing check below can flip it back.
                if (wizard.currentpage.controls != pFiles)
					return;
				wizard.currentpage.valid=true;

				#region No files selected
				if( _gridFiles.Count==0)
				{
					// The no-files error is added only once and kept in pFiles_Error, so repeated
					// clicks do not stack messages; it is removed again as soon as files exist.
					if (pFiles_Error == null)
					{
                        pFiles_Error = wizard.currentpage.AddMessage(WizardMessage.MessageTypes.Error, NoFilesSelectedError, string.Empty);
					}
					wizard.currentpage.valid=false;
					wizard.Draw();
					Log(Installation.LogType.warning, NoFilesSelectedError);
					return;
				}

				wizard.currentpage.RemoveMessage(pFiles_Error);
				pFiles_Error = null;
				#endregion

				CheckAccessErrors();

				// After CheckAccessErrors, any limit result other than Ok keeps the user on this
				// page.
				if( _pFilesLimitResult!=Limitation.LimitResult.Ok )
				{
					Log(orui_classic.Installation.LogType.warning, String.Format("Limit result: {0}",_pFilesLimitResult));
					wizard.currentpage.valid=false;
				    return;
				}

			    // _limit is refilled from the grid on each call, so going back and forward again
			    // does not duplicate files.
			    _limit.ClearFiles();

			    if( _inst.IsSuite )
				{
					if ( CheckRecoveryProducts() == false ) return;
				}		   
			    SetOutputFormats();
			    
				Log(orui_classic.Installation.LogType.info, "Adding rows to limit...");
			    // A row is queued only if it has no access error, is not associated, has a
			    // recovery product other than Recoverer.EmptyProduct (compared by Handle), and has
			    // no note or a note whose type is not Error. Each row's Tag must hold a
			    // FileToRecover.
			    foreach(DataGridViewRow gridrow in pFiles_dgvFiles.Rows)
			    {
			        FileToRecover tempfile = (FileToRecover)gridrow.Tag;
			        if (!tempfile.AccessError)
			        {
                        if (!tempfile.IsAssociated)
                        {		
                            // if recovery product is empty there is an error in validating the file
			                if (!(tempfile.RecoveryProduct.Handle == Recoverer.EmptyProduct.Handle))
			                {
								if (tempfile.Note == null || (tempfile.Note != null && tempfile.Note.Type != NoteType.Error))
								{
									_limit.AddFileToRecover(tempfile);
								}
			                }
                        }
			        }
			    }

			    string s1 = "";
			    foreach (FileToRecover ft in _limit.Items)
			    {
			        s1 = s1 + ft.Path + Environment.NewLine;
			    }

                // In a suite, exactly one queued file reloads the wrapper for that file's product
                // under the current license and inserts its option pages right after the backup
                // page. Any other count removes the option pages.
                if (_inst.IsSuite)
                {
                    if (_limit.Items.Count == 1)
                    {

                        Wizard.Page p = wizard.GetPage(pBackup);
                        if (p != null)
                        {
                            string product = _limit.Items[0].RecoveryProduct.Handle;
                            ReloadWrapper(product, _license);
                            InsertOptions(product, p.number + 1);
                        }
                    }
                    else
                    {
                        RemoveOptionsPages();
                    }
                }

			    Log(orui_classic.Installation.LogType.info, "pFiles_Next: Files: " + s1);

			    UpdateBackupReminder();

			    UpdateSavePage();
			}
			catch(Exception ex)
			{
				Log(orui_classic.Installation.LogType.error, "PanelsNavigation pFiles_Next error:"+ex.Message + " "+ex.StackTrace);
			}
		}

	}
}
