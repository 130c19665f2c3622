/*
 * Writes a small DataSet through Export in the CSV, HTML, XML and EXCELXML formats into a memory
 * stream and checks the resulting text. The tests cover quoting and escaping, row classes, a
 * summary row, decimal points under any culture, column widths and cell styles, and the split of a
 * large table over two worksheets. The last test points the Mono registry at a folder of its own.
 * It then registers an App Paths entry and expects IsExcelInstalled, StartExcel and
 * IsExcel2003Installed to follow the keys it writes.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using dotNetBase;
using Microsoft.Win32;
using Xunit;

public class ExportTests
{
	/// <summary>
	/// The only column name of the Title table becomes the report's title line; the Data rows hold
	/// a quote, markup characters and a decimal with a fraction.
	/// </summary>
	static DataSet Sample()
	{
		DataSet ds = new DataSet("Sample");
		ds.Tables.Add("Title").Columns.Add("Sales & <Costs>");
		DataTable data = ds.Tables.Add("Data");
		data.Columns.Add("Name");
		data.Columns.Add("Count", typeof(int));
		data.Columns.Add("Price", typeof(decimal));
		data.Rows.Add("c \"q\"", 1, 2m);
		data.Rows.Add("b<c>&", 2, 3m);
		data.Rows.Add("plain", 3, 4.5m);
		return ds;
	}

	static string Write(DataSet ds, Export.ExportFormat format, string summary, int[] widths, string name = "Report")
	{
		MemoryStream stream = new MemoryStream();
		new Export(name).ExportDataSet(ds, stream, format, summary, widths);
		// ToArray works whether or not the export left the memory stream open.
		return new StreamReader(new MemoryStream(stream.ToArray())).ReadToEnd();
	}

	static int Count(string text, string part)
	{
		return Regex.Matches(text, Regex.Escape(part)).Count;
	}

	[Fact]
	public void CsvQuotesEveryFieldAndDoublesInnerQuotes()
	{
		// CSV puts every field in quotes, doubles inner quotes, leaves & and < as they are, ends
		// each line with CRLF and writes 2m and 4.5m without trailing zeros.
		Assert.Equal("\"Sales & <Costs>\"\r\n" +
			"\"Name\",\"Count\",\"Price\"\r\n" +
			"\"c \"\"q\"\"\",\"1\",\"2\"\r\n" +
			"\"b<c>&\",\"2\",\"3\"\r\n" +
			"\"plain\",\"3\",\"4.5\"\r\n", Write(Sample(), Export.ExportFormat.CSV, null, null));
	}

	[Fact]
	public void HtmlHasTitlesAlternatingRowsAndASummary()
	{
		string html = Write(Sample(), Export.ExportFormat.HTML, "Total", null);
		Assert.Contains("<title>Report</title>", html);
		Assert.Contains("<div class=\"ReportTitle\">Sales &amp; &lt;Costs&gt;</div>", html);
		Assert.Contains("<td class=\"Header\">Price</td>", html);
		Assert.Contains("<td class=\"cell\">b&lt;c&gt;&amp;</td>", html);
		Assert.Equal(3, Count(html, "<tr class=\"row\">"));
		Assert.Equal(1, Count(html, "<tr class=\"altrow\">"));
		Assert.Contains("<td class=\"totalcell\" colspan=\"3\">Total&nbsp;&nbsp;  3</td>", html);
		// An empty summary string writes no summary cell at all.
		Assert.DoesNotContain("totalcell\" colspan", Write(Sample(), Export.ExportFormat.HTML, "", null));
	}

	[Fact]
	public void XmlReadsBackAsTheSameDataSet()
	{
		DataSet back = new DataSet();
		back.ReadXml(new StringReader(Write(Sample(), Export.ExportFormat.XML, null, null)));
		Assert.Equal("Sample", back.DataSetName);
		Assert.Equal(3, back.Tables["Data"].Rows.Count);
		Assert.Equal("b<c>&", back.Tables["Data"].Rows[1]["Name"]);
	}

	/// <summary>The Excel XML export, parsed, with the prefix ss for its namespace.</summary>
	static XmlDocument Spreadsheet(DataSet ds, int[] widths, out XmlNamespaceManager ns, string name = "Report")
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(Write(ds, Export.ExportFormat.EXCELXML, null, widths, name));
		ns = new XmlNamespaceManager(doc.NameTable);
		ns.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
		return doc;
	}

	[Fact]
	public void ExcelXmlHasWidthsAndNumberStyles()
	{
		XmlNamespaceManager ns;
		XmlDocument doc;
		// numbers are written with a decimal point whatever the culture
		CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		// fr-FR uses a comma as its decimal separator; the finally restores the thread's culture
		// even if the export throws.
		Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
		try
		{
			// A width of 0 comes out as 150 while 80 is kept; the sheet name is full of characters
			// that need escaping in XML and must come back unchanged.
			doc = Spreadsheet(Sample(), new[] { 0, 80 }, out ns, "R&D <\"Q1\">");
		}
		finally
		{
			Thread.CurrentThread.CurrentCulture = culture;
		}
		XmlNodeList sheets = doc.SelectNodes("//ss:Worksheet", ns);
		Assert.Equal(1, sheets.Count);
		Assert.Equal("R&D <\"Q1\">", ((XmlElement)sheets[0]).GetAttribute("ss:Name"));
		XmlNodeList columns = doc.SelectNodes("//ss:Column", ns);
		Assert.Equal("150", ((XmlElement)columns[0]).GetAttribute("ss:Width"));
		Assert.Equal("80", ((XmlElement)columns[1]).GetAttribute("ss:Width"));
		// In the last row, each cell's StyleID follows its column's type: string, int or decimal.
		XmlNodeList cells = doc.SelectNodes("//ss:Row[last()]/ss:Cell", ns);
		Assert.Equal("StringLiteral", ((XmlElement)cells[0]).GetAttribute("ss:StyleID"));
		Assert.Equal("Integer", ((XmlElement)cells[1]).GetAttribute("ss:StyleID"));
		Assert.Equal("Decimal", ((XmlElement)cells[2]).GetAttribute("ss:StyleID"));
		Assert.Equal("Number", ((XmlElement)cells[2].FirstChild).GetAttribute("ss:Type"));
		Assert.Equal("4.5", cells[2].InnerText);
		// Row 4 is the second data row, after the title and header rows, with its markup
		// characters restored.
		Assert.Equal("b<c>&", doc.SelectSingleNode("//ss:Row[4]/ss:Cell[1]", ns).InnerText);
	}

	[Fact]
	public void ExcelXmlSplitsATableThatReachesTheRowLimit()
	{
		DataSet ds = new DataSet();
		DataTable table = ds.Tables.Add("Big");
		table.Columns.Add("N", typeof(int));
		// A sheet holds at most 34500 rows counting its header, so 34499 data rows fill the first
		// sheet and the last value, 34499, goes to the second.
		for (int i = 0; i < 34500; i++)
			table.Rows.Add(i);
		XmlNamespaceManager ns;
		XmlDocument doc = Spreadsheet(ds, null, out ns);
		XmlNodeList sheets = doc.SelectNodes("//ss:Worksheet", ns);
		Assert.Equal(2, sheets.Count);
		// When the export needs more than one sheet, each sheet takes the export name with a
		// 1-based number appended.
		Assert.Equal("Report1", ((XmlElement)sheets[0]).GetAttribute("ss:Name"));
		Assert.Equal("Report2", ((XmlElement)sheets[1]).GetAttribute("ss:Name"));
		// each sheet starts with the header row; the first holds one data row less
		Assert.Equal("N", sheets[1].SelectSingleNode("ss:Table/ss:Row[1]", ns).InnerText);
		Assert.Equal(34500, sheets[0].SelectNodes("ss:Table/ss:Row", ns).Count);
		Assert.Equal("34499", sheets[1].SelectSingleNode("ss:Table/ss:Row[last()]", ns).InnerText);
	}

	[Fact]
	public void StartExcelOpensTheExportInTheStandIn()
	{
		string dir = PropertiesTests.NewFolder();
		// Mono keeps HKEY_LOCAL_MACHINE in files: a folder of the test's own
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
		// The program registered below is expected to write the path it was opened with into this
		// log.
		Environment.SetEnvironmentVariable("EXCEL_STUB_LOG", Path.Combine(dir, "opened.log"));
		string file = Path.Combine(dir, "my report.xml");
		using (FileStream stream = File.Create(file))
			new Export("Report").ExportDataSet(Sample(), stream, Export.ExportFormat.EXCELXML, null, null);
		// With the private registry still empty, no App Paths key exists, so both calls return
		// false.
		Assert.False(Export.IsExcelInstalled());
		Assert.False(Export.StartExcel(file));

		string bin = Path.GetDirectoryName(typeof(ExportTests).Assembly.Location);
		using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\excel.exe"))
			key.SetValue("", Path.GetFullPath(Path.Combine(bin, "..", "stubs", "excel")));
		Assert.True(Export.IsExcelInstalled());
		Assert.True(Export.StartExcel(file));
		string opened = Path.Combine(dir, "opened.log");
		// The opened program writes its log on its own schedule, so this polls up to 100 times at
		// 100 ms, about ten seconds.
		for (int i = 0; i < 100 && !File.Exists(opened); i++)
			Thread.Sleep(100);
		// The whole path, space included, reaches the opened program as one argument.
		Assert.Equal(file, File.ReadAllText(opened).Trim());

		Assert.False(Export.IsExcel2003Installed());
		// IsExcel2003Installed turns true as soon as the Office 11.0 Excel key exists.
		Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\11.0\Excel").Close();
		Assert.True(Export.IsExcel2003Installed());
	}
}
