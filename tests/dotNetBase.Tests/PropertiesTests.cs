/*
 * Tests the reading of .properties text files into key/value tables, and the lookup of their
 * strings by culture, folder and facility through ResManagerEx. Read drains a
 * PropertiesResourceReader's enumerator into a Hashtable so the parser's output can be checked key
 * by key. NewFolder gives each test a fresh temporary directory, so file names never collide
 * between tests. The culture test changes the static ResManagerEx.Culture and restores it in a
 * finally block, because that setting is shared across the whole process.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Threading.Tasks;
using Xunit;

public class PropertiesTests
{
	/// <summary>A new empty folder for a test's own files.</summary>
	public static string NewFolder()
	{
		// The GUID in "N" format is 32 hex digits with no dashes, which makes the folder name
		// unique for each call.
		string dir = Path.Combine(Path.GetTempPath(), "dotNetBase.Tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	static Hashtable Read(string path)
	{
		Hashtable read = new Hashtable();
		IDictionaryEnumerator e = new PropertiesResourceReader(path).GetEnumerator();
		while (e.MoveNext())
			read[e.Key] = e.Value;
		return read;
	}

	[Fact]
	public async Task PropertiesFilesAreReadAndLookedUpByCulture()
	{
		string dir = NewFolder();
		File.WriteAllText(Path.Combine(dir, "propjob.properties"),
			"# a comment line\n" +
			"GREETING = Hello %1 and %2\n" +
			"LONG = first \\\n    second\n" +
			"ESCAPES = a\\tb\\u0041c\\=d\n" +
			"KEY =\n" +
			"UNTRANSLATED=only in base\n");
		File.WriteAllText(Path.Combine(dir, "propjob_fr.properties"), "GREETING=Bonjour %1 et %2\n");

		Hashtable read = Read(Path.Combine(dir, "propjob.properties"));
		// The comment line gives no entry and the continued LONG line counts as one, so the text
		// yields GREETING, LONG, ESCAPES, KEY and UNTRANSLATED.
		Assert.Equal(5, read.Count);
		// Placeholders %1 and %2 are expected as the .NET format items {0} and {1}, one less than
		// the written number.
		Assert.Equal("Hello {0} and {1}", read["GREETING"]);
		// The trailing backslash joins the next line and drops that line's leading spaces, leaving
		// only the space before the backslash.
		Assert.Equal("first second", read["LONG"]);
		Assert.Equal("a\tbAc=d", read["ESCAPES"]);
		Assert.Equal("", read["KEY"]);

		CultureInfo saved = ResManagerEx.Culture;
		try
		{
			ResManagerEx.Culture = new CultureInfo("fr-FR");
			ResManagerEx rm = new ResManagerEx("propjob", dir, "propjob.Strings", typeof(PropertiesTests).Assembly);
			// Only the fr file translates GREETING, so UNTRANSLATED must fall back to the neutral
			// file.
			Assert.Equal("Bonjour {0} et {1}", rm.GetString("GREETING"));
			Assert.Equal("only in base", rm.GetString("UNTRANSLATED"));

			// the invariant culture reads the neutral file as its own set
			File.Copy(Path.Combine(dir, "propjob.properties"), Path.Combine(dir, "propinv.properties"));
			ResManagerEx.Culture = CultureInfo.InvariantCulture;
			// The lookup runs on its own task so that a call which never returns shows up as a
			// timeout below instead of blocking the test run.
			Task<Exception> lookup = Task.Run(() =>
			{
				ResManagerEx inv = new ResManagerEx("propinv", dir, "propinv.Strings", typeof(PropertiesTests).Assembly);
				Assert.Equal("Hello {0} and {1}", inv.GetString("GREETING"));
				// Record.Exception captures the throw inside the task, so its type can be asserted
				// after awaiting.
				return Record.Exception(() => inv.GetString("NOT_IN_ANY_FILE"));
			});
			// a missing key under the invariant culture must throw, not hang
			Assert.Same(lookup, await Task.WhenAny(lookup, Task.Delay(TimeSpan.FromSeconds(30))));
			Assert.IsType<MissingManifestResourceException>(await lookup);
		}
		finally
		{
			ResManagerEx.Culture = saved;
		}
	}

	[Fact]
	public void LineSyntaxRules()
	{
		string path = Path.Combine(NewFolder(), "rules.properties");
		File.WriteAllText(path,
			"! bang comment\n" +
			"a\\=b = c\n" +
			"k==v\n" +
			"spaced    value here\n" +
			"colon:x\n" +
			"percent = 100%% of %3\n" +
			"trailing = ends in escaped backslash \\\\\n" +
			"next = n\n" +
			"dup = first\n" +
			"dup = second\n" +
			"bare\n");
		Hashtable read = Read(path);
		// An escaped = belongs to the key, so the first unescaped separator splits a=b from c.
		Assert.Equal("c", read["a=b"]);
		// Only the first = separates; the second stays in the value.
		Assert.Equal("=v", read["k"]);
		// Whitespace alone can separate key and value, and a run of it before the value is
		// skipped.
		Assert.Equal("value here", read["spaced"]);
		Assert.Equal("x", read["colon"]);
		// %% gives a literal percent sign and %3 maps to {2}.
		Assert.Equal("100% of {2}", read["percent"]);
		// The doubled backslash is an escaped backslash, not a continuation, so next stays its own
		// entry.
		Assert.Equal("ends in escaped backslash \\", read["trailing"]);
		Assert.Equal("n", read["next"]);
		// Read keeps the last value it is given, so the expected "first" shows the reader passes
		// on only the earlier dup.
		Assert.Equal("first", read["dup"]);
		// A key with no separator maps to an empty string.
		Assert.Equal("", read["bare"]);
		// A line starting with ! is a comment, like one starting with #.
		Assert.False(read.ContainsKey("! bang comment"));
	}

	[Fact]
	public void FileNamesAndArgumentCounts()
	{
		// The culture's hyphen becomes an underscore and is joined to the base name with _; a null
		// culture gives the neutral file name.
		Assert.Equal("msg_fr_FR.properties", PropertiesResourceReader.GetFileNameForBasePlusCulture("msg", "fr-FR"));
		Assert.Equal("msg.properties", PropertiesResourceReader.GetFileNameForBasePlusCulture("msg", null));
		// Chinese cultures map to a region file: zh-SG to zh_CN and zh-HK to zh_TW.
		Assert.Equal("zh_CN", PropertiesResourceReader.GetLocaleFromCultureInfo("zh-SG"));
		Assert.Equal("zh_TW", PropertiesResourceReader.GetLocaleFromCultureInfo("zh-HK"));
		Assert.Equal("fr", PropertiesResourceReader.GetLocaleFromCultureInfo(new CultureInfo("fr")));
		// The count is the highest placeholder index plus one, not the number of placeholders, so
		// {0} and {2} count as 3.
		Assert.Equal(3, ResManagerEx.CountArguments("{0} and {2}"));
		Assert.Equal(0, ResManagerEx.CountArguments("none"));
	}

	[Fact]
	public void ManagersAreFoundByNameFolderAndFacility()
	{
		string dir = NewFolder();
		File.WriteAllText(Path.Combine(dir, "FacOne.properties"), "FACONE_FACILITY_NUMBER=777\nFAC_KEY=one\n");
		File.WriteAllText(Path.Combine(dir, "FacTwo.properties"), "ONLY_IN_TWO=two\n");
		File.WriteAllText(Path.Combine(dir, "Other.txt"), "not a properties file\n");
		// Both .properties files match Fac.* and Other.txt does not count. A second call adds
		// nothing because both are already registered, and a missing folder gives 0 rather than an
		// exception.
		Assert.Equal(2, ResManagerEx.AddMatchingRscMgrs("Fac.*", dir));
		Assert.Equal(0, ResManagerEx.AddMatchingRscMgrs("Fac.*", dir));
		Assert.Equal(0, ResManagerEx.AddMatchingRscMgrs("Fac.*", Path.Combine(dir, "missing")));

		ResManagerEx one = ResManagerEx.GetRscMgr("FacOne", dir);
		// The facility number comes from the file's FACONE_FACILITY_NUMBER entry, giving 777.
		Assert.Equal(777u, one.Facility);
		Assert.Equal(2, ResManagerEx.GetRscMgrs("^Fac", dir).Length);
		// a key of another manager is found through this one
		Assert.Equal("two", one.GetString("ONLY_IN_TWO"));
		Assert.Equal("FacTwo", one.GetFacilityName("ONLY_IN_TWO"));
		// A key found in no file gives facility number 0.
		Assert.Equal(0u, one.GetFacilityNumber("NOT_IN_ANY_FILE"));
		// The static lookup picks the manager by facility number, and a number that no manager has
		// throws.
		Assert.Equal("one", ResManagerEx.GetString("FAC_KEY", 777u));
		Assert.Throws<MissingManifestResourceException>(() => ResManagerEx.GetString("FAC_KEY", 0xABCu));
	}
}
