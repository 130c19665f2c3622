using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace dotNetBase
{
	/// <summary>
	/// Helper class for exporting a DataSet to different formats such as
	/// HTML, XML, CSV and Excel XML.
	/// </summary>
	public class Export
	{

		/// <summary>
		/// This enumeration defines all available export formats
		/// </summary>
		public enum ExportFormat
		{
			/// <summary>
			/// Comma seperated list
			/// </summary>
			CSV,
			/// <summary>
			/// A HTML document in an UTF-8 encoding
			/// </summary>
			HTML,
			/// <summary>
			/// The data as a xml document
			/// </summary>
			XML,
			/// <summary>
			/// Spreadsheet XML that is readable by Microsoft Excel / Open Office 
			/// </summary>
			EXCELXML
		};

		/// <summary>
		/// Carriage Return and Line Feed
		/// </summary>
		private const string CRLF = "\r\n";
		
		/// <summary>
		/// Default width of an Excel column
		/// </summary>
		private const int DEFAULT_COLUMN_WIDTH = 150;
		
		/// <summary>
		/// Decides a split of worksheets
		/// </summary>
		private const int MAXIMUM_ROW_COUNT = 34500;

		/// <summary>
		/// Creates nem instance of Export object.
		/// </summary>
		public Export()
		{}

		/// <summary>
		/// Creates nem instance of Export object.
		/// </summary>
		/// <param name="name">Report Name</param>
		public Export(string name)
		{
			this.reportName = name;
		}
		/// <summary>
		/// Report Name
		/// </summary>
		string reportName = "";


		/// <summary>
		/// The main method used to export data. This method will use the specified
		/// exporter to write the exported data to the given stream.
		/// </summary>
		/// <param name="dsExport">The DataSet that should be exported.</param>
		/// <param name="s">The stream that the exported data should be written to.</param>
		/// <param name="ef">The Exporter (file format) that should be used, if none is specified CSV is used</param>
		/// <param name="summaryTextForHtml">Text for summary in html report</param>
		/// <param name="columnWidths">widths of the excel file columns</param>
		public void ExportDataSet(DataSet dsExport, Stream s, ExportFormat ef, string summaryTextForHtml, int[] columnWidths)
		{
			// The writer closes at the end, which also closes the caller's stream s; the caller
			// cannot write to it afterwards.
			StreamWriter sw = new StreamWriter(s, System.Text.Encoding.UTF8);
			switch(ef)
			{
				case ExportFormat.CSV:
					WriteCSV(dsExport, sw);
					break;
				case ExportFormat.HTML:
					WriteHTML(dsExport, sw, summaryTextForHtml);
					break;
				case ExportFormat.XML:
					WriteXML(dsExport, sw);
					break;
				case ExportFormat.EXCELXML:
					WriteExcelXML(dsExport, sw, columnWidths);
					break;
				default:
					WriteCSV(dsExport, sw);
					break;
			}
			sw.Flush();
			sw.Close();
		}

		/// <summary>
		/// Writes an HTML page. A table with exactly one column is printed as a title div (its
		/// column name) instead of a grid. Other tables get a header row, data rows with
		/// alternating row and altrow classes, and an optional total row.
		/// </summary>
		private void WriteHTML(DataSet dsExport, StreamWriter s, string summaryText)
		{
			StringBuilder sb = new StringBuilder();
			string value = string.Empty;
			
			//Set html page
			sb.Append("<html xmlns=\"http://www.w3.org/1999/xhtml\">" + CRLF);
			sb.Append("<head>" + CRLF);
			sb.Append("<META HTTP-EQUIV=\"Content-Type\" CONTENT=\"text/html; charset=UTF-8\">" + CRLF);
			sb.Append("<title>" + FixString(reportName) + "</title>" + CRLF);
			sb.Append("<style type=\"text/css\">" + CRLF);
			sb.Append(CRLF);
			sb.Append("div.ReportTitle {" + CRLF);
			sb.Append("text-align: left;" + CRLF);
			sb.Append("padding-top: 10px;" + CRLF);
			sb.Append("padding-bottom: 10px;" + CRLF);
			sb.Append("font-family: Arial, sans-serif, Verdana, Helvetica;" + CRLF);
			sb.Append("font-weight: bold;" + CRLF);
			sb.Append("font-size: 14px;" + CRLF);
			sb.Append("color: #404040; }" + CRLF);
			sb.Append(CRLF);
			sb.Append("table.Report {" + CRLF);
			sb.Append("text-align: left;" + CRLF);
			sb.Append("font-family: Arial;" + CRLF);
			sb.Append("font-weight: normal;" + CRLF);
			sb.Append("font-size: 12px;" + CRLF);
			sb.Append("border: 1px #CCCCCC solid;" + CRLF);
			sb.Append("border-collapse: collapse;" + CRLF);
			sb.Append("border-spacing: 0px; }" + CRLF);
			sb.Append(CRLF);
			sb.Append("td.Header {" + CRLF);
			sb.Append("border-bottom: 1px solid #CCCCCC;" + CRLF);
			sb.Append("border-left: 1px solid #CCCCCC;" + CRLF);
			sb.Append("background-color: #F4DC80;" + CRLF);
			sb.Append("text-align: left;" + CRLF);
			sb.Append("padding-left: 10px;" + CRLF);
			sb.Append("padding-right: 10px;" + CRLF);
			sb.Append("font-family: Arial, sans-serif, Verdana, Helvetica;" + CRLF);
			sb.Append("font-weight: bold;" + CRLF);
			sb.Append("font-size: 12px;" + CRLF);
			sb.Append("color: #404040;" + CRLF);
			// On systems whose ANSI code page is not 1252, header cells are kept on one line.
			if(Encoding.Default.CodePage != 1252)
			{
				//Don't break lines for DBCS
				sb.Append("white-space: nowrap;" + CRLF);
			}
			sb.Append("height: 17px }" + CRLF);
			sb.Append(CRLF);
			sb.Append("tr.row {" + CRLF);
			sb.Append("text-align: left;" + CRLF);
			sb.Append("font-family: Arial, sans-serif, Verdana, Helvetica;" + CRLF);
			sb.Append("font-weight: normal;" + CRLF);
			sb.Append("font-size: 12px;" + CRLF);
			sb.Append("background-color: #FFFFFF; }" + CRLF);
			sb.Append(CRLF);
			sb.Append("tr.altrow {" + CRLF);
			sb.Append("text-align: left;" + CRLF);
			sb.Append("font-family: Arial, sans-serif, Verdana, Helvetica;" + CRLF);
			sb.Append("font-weight: normal;" + CRLF);
			sb.Append("font-size: 12px;" + CRLF);
			sb.Append("background-color: #F7F7F7; }" + CRLF);
			sb.Append(CRLF);
			sb.Append("td.cell {" + CRLF);
			sb.Append("padding-left: 10px;" + CRLF);
			sb.Append("padding-right: 10px;" + CRLF);
			sb.Append("border-style: solid;" + CRLF);
			sb.Append("border-bottom: 1px solid #CCCCCC;" + CRLF);
			sb.Append("border-top: 1px;" + CRLF);
			sb.Append("border-left: 1px solid #CCCCCC;" + CRLF);
			sb.Append("border-right: 1px;" + CRLF);
			sb.Append("color: #404040; }" + CRLF);
			
			//Total cell in the grid
			sb.Append("td.totalcell {" + CRLF);
			sb.Append("padding-left: 10px;" + CRLF);
			sb.Append("padding-right: 10px;" + CRLF);
			sb.Append("border-style: solid;" + CRLF);
			sb.Append("border-bottom: 1px solid #CCCCCC;" + CRLF);
			sb.Append("border-top: 1px;" + CRLF);
			sb.Append("border-left: 1px solid #CCCCCC;" + CRLF);
			sb.Append("border-right: 1px;" + CRLF);
			sb.Append("font-weight: bold;" + CRLF);
			sb.Append("color: #404040; }" + CRLF);

			sb.Append("</style>" + CRLF);
			sb.Append("</head>" + CRLF);
			sb.Append("<body>" + CRLF);
			
			// Text is flushed to the stream after each block, so the builder never holds more than
			// one row.
			value = sb.ToString();
			AddText(s, ref value);
			sb.Remove(0, sb.Length);
			
			int i;
			//Set data table
			foreach(DataTable dt in dsExport.Tables)
			{
				if(dt.Columns.Count == 1)
				{
					sb.Append("<div class=\"ReportTitle\">" + FixString(dt.Columns[0].ToString()) + "</div>" + CRLF);
					
					value = sb.ToString();
					AddText(s, ref value);
					sb.Remove(0, sb.Length);
				}
				else
				{
					sb.Append("<table class=\"Report\">" + CRLF);
					
					//add column headers
					sb.Append("<tr>" + CRLF);
					foreach(DataColumn dc in dt.Columns)
					{
						string fixed_dc = FixString(dc.ToString());
						sb.Append("<td class=\"Header\">" + fixed_dc + "</td>" + CRLF);
					}
					sb.Append("</tr>" + CRLF);
					
					value = sb.ToString();
					AddText(s, ref value);
					sb.Remove(0, sb.Length);
					
					//add data rows
					i = 0;
					foreach(DataRow dr in dt.Rows)
					{
						
						//set row type
						if (i % 2 == 0)
						{
							sb.Append("<tr class=\"row\">" + CRLF);
						}
						else
						{
							sb.Append("<tr class=\"altrow\">" + CRLF);
						}
						
						i++;
						
						//set columns data
						object[] items = dr.ItemArray;
						for(int j = 0; j < items.Length; j++)
						{
							string fixedValue = FixString(items.GetValue(j).ToString());
							sb.Append("<td class=\"cell\">" + fixedValue + "</td>" + CRLF);
						}
						sb.Append("</tr>" + CRLF);
						
						value = sb.ToString();
						AddText(s, ref value);
						sb.Remove(0, sb.Length);
					}

					// The summary row is written only when the text is non-empty and the table had
					// at least one row. It shows the text followed by the row count, for example
					// "Total&nbsp;&nbsp;  42". summaryText is inserted without escaping.
					if( summaryText != "" && summaryText != null && i>0)
					{
						sb.Append("<tr class=\"row\">" + CRLF);
						sb.Append("<td class=\"totalcell\" colspan=\"" + dt.Columns.Count.ToString() + "\">" + summaryText + "&nbsp;&nbsp;  " + i.ToString() + "</td>" + CRLF);
						sb.Append("</tr>" + CRLF);
					
						value = sb.ToString();
						AddText(s, ref value);
						sb.Remove(0, sb.Length);
					}
					
					sb.Append("</table>" + CRLF);
					
					value = sb.ToString();
					AddText(s, ref value);
					sb.Remove(0, sb.Length);
				}
			}
			sb.Append("</body>" + CRLF);
			sb.Append("</html>" + CRLF);
			
			value = sb.ToString();
			AddText(s, ref value);
			sb.Remove(0, sb.Length);
		}

		/// <summary>
		/// Writes each table as a quoted header line followed by quoted data lines, all separated
		/// by commas. Embedded quotes are doubled. With several tables, each table's header
		/// follows straight after the previous table's rows.
		/// </summary>
		private void WriteCSV(DataSet dsExport, StreamWriter s)
		{
			string value = "";
			int i;
			//print headings
			foreach(DataTable dt in dsExport.Tables)
			{
				i = 0;
				foreach(DataColumn dc in dt.Columns)
				{
					// value starts empty for each table because AddText clears it after every
					// write.
					value += "\"" +  dc.ToString().Replace("\"", "\"\"") + "\"";
					if(i != dt.Columns.Count - 1)
					{
						value += ",";
					}
					else
					{
						value += CRLF;
					}
					i++;
				}
				AddText(s, ref value);
				
				foreach(DataRow dr in dt.Rows)
				{
					object[] items = dr.ItemArray;
					for(int j = 0; j < items.Length; j++)
					{
						value = value + "\"" + items.GetValue(j).ToString().Replace("\"", "\"\"") + "\"";
						if(j != dt.Columns.Count - 1)
						{
							value += ",";
						}
						else
						{
							value += CRLF;
						}
					}
					AddText(s, ref value);
				}
			}
		}

		private void WriteXML(DataSet dsExport, StreamWriter s)
		{
			//.net already supplies us with an xml exporter, so simply use it directly
			dsExport.WriteXml(s);
		}

		/// <summary>
		/// Writes one Excel spreadsheet XML workbook. When any table has MAXIMUM_ROW_COUNT rows or
		/// more, output is split into several worksheets named reportName followed by 1, 2, 3 and
		/// so on, each repeating the column widths and the latest header row.
		/// </summary>
		private void WriteExcelXML(DataSet dsExport, StreamWriter s,int[] columnWidths)
		{
			string excelHeader = "<?xml version=\"1.0\"?>" + CRLF +
				"<?mso-application progid=\"Excel.Sheet\"?>" + CRLF +
				"<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\"" + CRLF +
				"xmlns:o=\"urn:schemas-microsoft-com:office:office\"" + CRLF +
				"xmlns:x=\"urn:schemas-microsoft-com:office:excel\"" + CRLF +
				"xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"" + CRLF +
				"xmlns:html=\"http://www.w3.org/TR/REC-html40\">"  + CRLF +
				"<DocumentProperties xmlns=\"urn:schemas-microsoft-com:office:office\">" + CRLF +
				"<Title>" + FixString(reportName) + " as of " + DateTime.Now + "</Title>" + CRLF + "</DocumentProperties>" + CRLF;

			string excelStyle = "<Styles>" + CRLF +
				"  <Style ss:ID=\"Default\" ss:Name=\"Normal\">" + CRLF + 
				"    <Alignment ss:Vertical=\"Bottom\"/>" + CRLF + 
				"    <Borders/>" + CRLF + 
				"    <Font/>" + CRLF + 
				"    <Interior/>" + CRLF + 
				"    <NumberFormat/>" + CRLF + 
				"    <Protection/>" + CRLF + 
				"  </Style>" + CRLF + 
				"  <Style ss:ID=\"BoldAndUnderline\">" + CRLF + 
				"    <Font x:Family=\"Swiss\" ss:Bold=\"1\" ss:Underline=\"Single\"/>" + CRLF + 
				"  </Style>" + CRLF + 
				"  <Style ss:ID=\"StringLiteral\">" + CRLF + 
				"    <NumberFormat ss:Format=\"@\"/>" + CRLF + 
				"  </Style>" + CRLF +
				"  <Style ss:ID=\"Decimal\">" + CRLF + 
				"    <NumberFormat ss:Format=\"0.0000\"/>" + CRLF + 
				"  </Style>" + CRLF + 
				"  <Style ss:ID=\"Integer\">" + CRLF + 
				"    <NumberFormat ss:Format=\"0\"/>" + CRLF + 
				"  </Style>" + CRLF +
				"</Styles>" + CRLF;
				
			string excelFooter = "</Worksheet>" + CRLF + 
				"</Workbook>" + CRLF;

			AddText(s, ref excelHeader);
			AddText(s, ref excelStyle);
	
			int rowCount = 0;
			int sheetCount = 1;
			int tableCount = 0;
			
			string colType = "String";
			string colStyle = "StringLiteral";
			
			// Header that will be repeated when there are more than 1 sheets
			string repeatedHeader = string.Empty;
			
			// true if should split to more than 1 sheet
			bool splitToMultiSheets = false;
			
			//Check if row count exceeds MAXIMUM_ROW_COUNT
			int totalRowCount = 0;
			foreach(DataTable dt in dsExport.Tables)
			{
				// The split below fires when the running count of all tables' rows reaches the
				// limit, so the rows of all tables are added up here, and a table of exactly 34500
				// rows already gets a numbered sheet name.
				totalRowCount += dt.Rows.Count;
				if(totalRowCount >= MAXIMUM_ROW_COUNT)
				{
					splitToMultiSheets = true;
					break;
				}
			}
			
			//Create worksheet with title
			string sheetTitle = "<Worksheet ss:Name=\"";
			sheetTitle += FixString(reportName);
			if(splitToMultiSheets)
			{
				sheetTitle += sheetCount.ToString();
			}
			sheetTitle += "\">" + CRLF;
			
			// AddText writes value and then clears it, so value is empty again before "<Table>" is
			// appended.
			string value = sheetTitle;
			AddText(s, ref value);
			
			value += "<Table>" + CRLF;
			foreach(DataTable dt in dsExport.Tables)
			{
				tableCount ++;
				if(tableCount == 1)
				{
					// Column widths are emitted only once, before the first table's header,
					// because Excel expects Column elements before any Row in a Table.
					value += this.PrepareColumnWidthSection(columnWidths);
				}

				// Marks where this table's header row begins in value so that it can be copied out
				// below and repeated on every later sheet.
				int headerStart = value.Length;
				value += "<Row>" + CRLF;
				
				foreach(DataColumn dc in dt.Columns)
				{
					//Considering embedded string formatting
					//Column layout - retrieving the header names
					string fixed_dc = FixString(dc.ColumnName.Trim());

					value += "<Cell ss:StyleID=\"BoldAndUnderline\"><Data ss:Type=\"String\">" + fixed_dc + "</Data></Cell>" + CRLF;
				}

				value +=  "</Row>" + CRLF;
				// Only the most recent table's header is kept, so a split while writing table N
				// repeats the header of table N.
				repeatedHeader = value.Substring(headerStart);
				AddText(s, ref value);

				foreach(DataRow dr in dt.Rows)
				{
					// Checks the number of rows - when reaches MAXIMUM_ROW_COUNT then writes it and create new sheet
					rowCount ++;
					// When the count hits 34500 it goes back to 0, and this row then becomes the
					// first data row of the new sheet. So the first sheet holds 34499 data rows
					// and each later sheet holds 34500, all below the repeated header.
					if(rowCount == MAXIMUM_ROW_COUNT)
					{
						//Add new worksheet with title
						rowCount = 0;
						sheetCount ++;
						
						value += "</Table>" + CRLF;
						value += "</Worksheet>" + CRLF;
						
						//Sheet title
						value += "<Worksheet ss:Name=\"" + FixString(reportName) + sheetCount.ToString() + "\">" + CRLF;
						value += "<Table>" + CRLF;

						//Topic titles
						value += this.PrepareColumnWidthSection(columnWidths);
						value += repeatedHeader;
					}
					
					value += "<Row>" + CRLF;

					foreach(DataColumn dc in dt.Columns)
					{
						//Applying specific style for data type
						switch(dr[dc].GetType().ToString())
						{
							case "System.String":
								colType = "String";
								colStyle = "StringLiteral";
								break;
							case "System.Boolean":
								colType = "String";
								colStyle = "StringLiteral";
								break;
							case "System.Int16":
							case "System.Int32":
							case "System.Int64":
							case "System.Byte":
								colType = "Number";
								colStyle = "Integer";
								break;
							case "System.Decimal":
							case "System.Double":
								colType = "Number";
								colStyle = "Decimal";
								break;
							case "System.DateTime":
								colType = "String";
								colStyle = "StringLiteral";
								break;
							case "System.DBNull":
								colType = "String";
								colStyle = "StringLiteral";
								break;
							default:
								colType = "String";
								colStyle = "StringLiteral";
								break;
						}

						// Trimming and escaping happen after the type is chosen. Number cells
						// carry the invariant culture's text, whose decimal separator is the
						// point that spreadsheet XML reads whatever the current culture.
						string fixedValue = FixString((colType == "Number" ? Convert.ToString(dr[dc], CultureInfo.InvariantCulture) : dr[dc].ToString()).Trim());
						value += "<Cell ss:StyleID=\"" + colStyle + "\"><Data ss:Type=\"" + colType + "\">" + fixedValue + "</Data></Cell>" + CRLF;
					}

					value +=  "</Row>" + CRLF;
					AddText(s, ref value);
				}
			}
			
			// Only the final Table is closed here. The matching Worksheet end tag comes from
			// excelFooter.
			value += "</Table>" + CRLF;
			
			AddText(s, ref value);
			AddText(s, ref excelFooter);
		}
		
		/// <summary>
		/// Builds one Column element per entry in columnWidths, and returns an empty string when
		/// the array is null. Zero or negative widths become DEFAULT_COLUMN_WIDTH, so { 0, 80, -5 }
		/// gives widths 150, 80 and 150.
		/// </summary>
		private string PrepareColumnWidthSection(int[] columnWidths)
		{
			string value = "";
			int i = 0;
			if( columnWidths!=null)
			{
				foreach(int width in columnWidths)
				{
					int columnWidth = DEFAULT_COLUMN_WIDTH;
					
					// i is never incremented, so this is always true while looping.
					if( i < columnWidths.Length)
					{
						columnWidth = width;
						columnWidth = columnWidth <= 0 ? DEFAULT_COLUMN_WIDTH : columnWidth;
					}
					
					value +=  "<Column ss:Width=\""+ columnWidth.ToString()+"\"/>" + CRLF;

					
				}
			}
			return value;

		}

		/// <summary>
		/// This method checks if MS Excel 2003 is installed
		/// </summary>
		/// <returns></returns>
		public static bool IsExcel2003Installed()
		{
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\11.0\Excel\");
			bool checkExcelInstalled = false;
			if(rk != null)
			{
				checkExcelInstalled = true;
				rk.Close();
			}
			return (checkExcelInstalled);
		}

		/// <summary>
		/// This method checks if MS Excel 2007 O 2010 is installed
		/// </summary>
		/// <returns></returns>
		public static bool IsExcelInstalled()
		{
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\excel.exe\");
			bool checkExcelInstalled = false;
			if(rk != null)
			{
				checkExcelInstalled = true;
				rk.Close();
			}
			return(checkExcelInstalled);
		}

		///<summary>
		/// This method checks if MS Excel Interop is installed
		/// </summary>
		/// <param name="version"></param>
		/// <returns></returns>
		public static bool IsExcelInteropInstalled(string version)
		{
			bool checkInterop = false;
			string WinDir = System.Environment.SystemDirectory;
			int i = WinDir.LastIndexOf(@"\");
			// The GAC path is derived from the system directory's parent, for example
			// C:\Windows\System32 gives C:\Windows\Assembly\GAC.
			string interopDir = WinDir.Substring(0, i) + @"\Assembly\GAC";
			string[] interopPath = System.IO.Directory.GetDirectories(interopDir, "Microsoft.Office.Interop.Excel");
			if(interopPath.Length > 0)
			{
				string[] interopVersions = System.IO.Directory.GetDirectories(interopPath[0]);
				foreach(string interopVersion in interopVersions)
				{
					if(interopVersion.Substring(interopVersion.LastIndexOf(@"\") + 1).StartsWith(version + "."))
					{
						checkInterop = true;
						break;
					}
				}
			}
			else
			{
				checkInterop = false;
			}
			return(checkInterop);
		}

		/// <summary>
		/// Starts up Excel.
		/// </summary>
		/// <param name="fullFilePath">file name to open</param>
		/// <returns></returns>
		public static bool StartExcel(string fullFilePath)
		{
			try 
			{

				//We are bringing the excel path from registry using windows api for excel
				string excelPath;
				using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\excel.exe\"))
					excelPath = rk.GetValue("").ToString();

				// The path is quoted so that file names with spaces reach Excel as a single
				// argument.
				string arguments = "\"" + fullFilePath + "\"";

				System.Diagnostics.Process.Start(excelPath, arguments);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return false;
			}			
			
			return true;
		}

		/// <summary>
		/// Writes value to the stream and then empties the caller's variable. Callers rely on this
		/// to reuse value as a fresh buffer after each write.
		/// </summary>
		private void AddText(StreamWriter s, ref string value)
		{
			s.Write(value);
			value = string.Empty;
		}

		/// <summary>
		/// Fixes known problems withing the string
		/// </summary>
		/// <param name="input"></param>
		private static string FixString(string input)
		{
			//Fix know problems; a null report name stays null, which concatenates as empty
			if (input == null)
				return null;
			return input.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}
	}
}
