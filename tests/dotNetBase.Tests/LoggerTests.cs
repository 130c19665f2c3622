/*
 * Tests TextLogger and XmlLogger, each used through a static Log that every InitInstance call
 * replaces. A TraceSwitch set to Warning drops the info entries. TextLogger writes lines that end
 * in " - Level- message", with an optional category at the front. XmlLogger keeps one well-formed
 * document whose element names are made XML-safe. Each logger moves a file past its size limit to
 * a .old file and starts a new one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using dotNetBase;
using Xunit;

public class LoggerTests
{
	static TraceSwitch WarningsAndErrors()
	{
		TraceSwitch traceSwitch = new TraceSwitch("LoggerTests", "warnings and errors");
		// At Warning level, warnings and errors pass and info entries are dropped.
		traceSwitch.Level = TraceLevel.Warning;
		return traceSwitch;
	}

	[Fact]
	public void TextLoggerWritesWhatItsSwitchAllows()
	{
		string path = Path.Combine(PropertiesTests.NewFolder(), "app.log");
		TextLogger.InitInstance(WarningsAndErrors(), path);
		try
		{
			TextLogger.Log.LogInfo("info line");
			TextLogger.Log.LogInfo("info line", "Disk");
			TextLogger.Log.LogWarning("warning line");
			TextLogger.Log.LogError("error line", "Disk");
			// The object overloads write the object's text with no level word in front of it.
			TextLogger.Log.LogWarning((object)41);
			TextLogger.Log.LogError((object)42, "Count");
		}
		finally
		{
			// StopListening runs even if a log call throws, before the file is read back.
			TextLogger.Log.StopListening();
		}
		string[] lines = File.ReadAllLines(path);
		// Four lines remain because both info calls were filtered; a category adds "Category: " at
		// the start of its line.
		Assert.Equal(4, lines.Length);
		Assert.EndsWith(" - Warning- warning line", lines[0]);
		Assert.StartsWith("Disk: ", lines[1]);
		Assert.EndsWith(" - Error- error line", lines[1]);
		Assert.EndsWith(" - 41", lines[2]);
		Assert.StartsWith("Count: ", lines[3]);
		Assert.EndsWith(" - 42", lines[3]);

		// with no file of its own, the logger writes to the listeners there are
		StringWriter seen = new StringWriter();
		TextWriterTraceListener listener = new TextWriterTraceListener(seen);
		Trace.Listeners.Add(listener);
		TextLogger.InitInstance(WarningsAndErrors(), null);
		TextLogger.Log.LogError("no file of its own");
		// Removing the listener keeps later tests from writing into it.
		Trace.Listeners.Remove(listener);
		Assert.Contains(" - Error- no file of its own", seen.ToString());
	}

	[Fact]
	public void TextLoggerRollsOverAndReinitStopsTheOldFile()
	{
		string dir = PropertiesTests.NewFolder();
		string one = Path.Combine(dir, "one.log");
		string two = Path.Combine(dir, "two.log");
		// The file is one byte over 1024 * 1024; with a limit of 1, the first entry moves it whole
		// to one.log.old and starts one.log afresh.
		File.WriteAllBytes(one, new byte[1024 * 1024 + 1]);
		TextLogger.InitInstance(WarningsAndErrors(), one, 1);
		TextLogger.Log.LogError("after rollover");
		// Re-initializing moves logging to two.log, so nothing written after this reaches one.log.
		TextLogger.InitInstance(WarningsAndErrors(), two);
		TextLogger.Log.LogError("only in two");
		TextLogger.Log.StopListening();

		Assert.Equal(1024 * 1024 + 1, new FileInfo(one + ".old").Length);
		string first = File.ReadAllText(one);
		Assert.Contains("after rollover", first);
		Assert.DoesNotContain("only in two", first);
		Assert.Contains("only in two", File.ReadAllText(two));
	}

	[Fact]
	public void LogFileNamesAreTodaysDate()
	{
		DateTime now = DateTime.Now;
		string day = now.Year + "-" + now.Month + "-" + now.Day;
		// Month and day are not zero-padded, so month 3, day 5 gives a name ending in -3-5.log.
		Assert.Equal(day + ".log", Utilities.GetNewTextLogfileName());
		Assert.Equal(day + ".xml", Utilities.GetNewXmlLogfileName());
	}

	class NestedException : Exception
	{
		public NestedException() : base("nested") { }
	}

	[Fact]
	public void XmlLoggerWritesOneWellFormedDocument()
	{
		string path = Path.Combine(PropertiesTests.NewFolder(), "app.xml");
		XmlLogger.InitInstance(WarningsAndErrors(), path, "AppLog");
		XmlLogger log = XmlLogger.Log;
		// Spaces in names become underscores, so App Name is read back as App_Name.
		log.AddRootAttributes(new string[,] { { "App Name", "tests" } });
		// Info entries fall below the switch and write no element.
		log.WriteInfoMessage("Skipped", "filtered out");
		log.WriteWarningMessage("Disk Check", "disk full");
		log.WriteErrorObject("Count", 42);
		log.WriteException("Failure", new IOException("broken pipe"));
		log.WriteException("Inner", new NestedException());
		log.WriteWarningStringValuePair("Pair", new string[,] { { "Key One", "v1" }, { "Key2", "v2" } });
		XmlDocument fragment = new XmlDocument();
		fragment.LoadXml("<Detail><Item>x</Item></Detail>");
		log.WriteErrorXml("Raw", fragment.DocumentElement);

		XmlDocument doc = new XmlDocument();
		doc.Load(path);
		XmlElement root = doc.DocumentElement;
		Assert.Equal("AppLog", root.Name);
		Assert.Equal("tests", root.GetAttribute("App_Name"));
		Assert.Null(root["Skipped"]);
		// The message text is written after a leading space.
		Assert.Equal(" disk full", root["Disk_Check"].InnerText);
		Assert.Equal("Warning", root["Disk_Check"].GetAttribute("Level"));
		// WriteErrorObject writes the value under an element named for its type, int.
		Assert.Equal("42", root["Count"]["int"].InnerText);
		Assert.Equal("Error", root["Count"].GetAttribute("Level"));
		Assert.Equal("broken pipe", root["Failure"]["System.IO.IOException"]["Message"].InnerText);
		// A nested type's name contains +, which an element name cannot hold, so it is encoded;
		// DecodeName recovers the type name.
		Assert.Equal(typeof(NestedException).ToString(), XmlConvert.DecodeName(root["Inner"].FirstChild.Name));
		Assert.Equal("nested", root["Inner"].FirstChild["Message"].InnerText);
		Assert.Equal("v1", root["Pair"]["Key_One"].InnerText);
		Assert.Equal("v2", root["Pair"]["Key2"].InnerText);
		// WriteErrorXml places the given element whole under the entry.
		Assert.Equal("x", root["Raw"]["Detail"]["Item"].InnerText);
	}

	[Fact]
	public void XmlLoggerMovesAFilePastItsSizeToOld()
	{
		string path = Path.Combine(PropertiesTests.NewFolder(), "big.xml");
		// With a limit of 1, the loop writes at most 20 entries and stops as soon as the .old file
		// appears.
		XmlLogger.InitInstance(WarningsAndErrors(), path, "AppLog", 1);
		XmlLogger.Log.AddRootAttributes(new string[,] { { "Run", "1" } });
		for (int i = 0; i < 20 && !File.Exists(path + ".old"); i++)
			XmlLogger.Log.WriteErrorMessage("Entry", "message number " + i);

		XmlDocument old = new XmlDocument();
		old.Load(path + ".old");
		// The old file is still a complete document, and it is larger than 1024 bytes.
		Assert.True(new FileInfo(path + ".old").Length > 1024);
		XmlDocument current = new XmlDocument();
		current.Load(path);
		// The new file repeats the root attributes and holds exactly one entry.
		Assert.Equal("1", current.DocumentElement.GetAttribute("Run"));
		Assert.Single(current.DocumentElement.ChildNodes);
		// the entry that found the file too big starts the new one
		Assert.Equal(" message number " + old.DocumentElement.ChildNodes.Count, current.DocumentElement.FirstChild.InnerText);
	}
}
