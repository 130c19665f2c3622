/*
 * Tests the UI localization layer against two string sources: the example window's assembly and
 * the properties file that TestStrings writes. The static constructor registers both with
 * StringTable before any test runs and puts ResourceLocation back in between, so only the test
 * assembly is read from the temporary folder. The tests cover a shown form in two cultures,
 * LocalizedProperty on PropertyGrid descriptors, missing ids, ControlLocalizer's rules,
 * embedded-resource lookup, Martian text, and the locales found from properties file names.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Resources;
using UI.Example;
using UI.Localization;
using Xunit;

namespace UI.Tests
{
	/// <summary>
	/// The test's own strings, read by both StringTables as the test assembly's
	/// dotNetBase.Tests.properties.
	/// </summary>
	public static class TestStrings
	{
		/// <summary>
		/// The static initializer runs once, so every test and both StringTables share one folder
		/// holding one file.
		/// </summary>
		public static readonly string Folder = Write();

		static string Write()
		{
			string dir = PropertiesTests.NewFolder();
			// %1 and %2 are the positional placeholders that StringTable.Format fills, so
			// TEST_FORMAT with 3 and 4 gives "3 of 4".
			File.WriteAllText(Path.Combine(dir, "dotNetBase.Tests.properties"),
				"TEST_FORMAT=%1 of %2\n" +
				"TEST_LABEL=Translated label\n" +
				"TEST_NAME=Translated name\n" +
				"TEST_DESCRIPTION=Translated description\n");
			return dir;
		}
	}

	public class LocalizationTests
	{
		static LocalizationTests()
		{
			// a test process has no entry assembly: the example's strings are added as a plug-in's
			StringTable.DisableEntryAssembly();
			StringTable.AddDynamicallyLoadedAssembly(typeof(MainForm).Assembly);
			string location = StringTable.ResourceLocation;
			StringTable.ResourceLocation = TestStrings.Folder;
			StringTable.AddDynamicallyLoadedAssembly(typeof(LocalizationTests).Assembly);
			StringTable.ResourceLocation = location;
		}

		[Fact]
		public void ExampleWindowShowsItsTextsTranslated()
		{
			CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
			try
			{
				// InvariantCulture selects the base strings; ChangeCulture is called after each
				// switch so StringTable takes up the new culture.
				Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
				StringTable.ChangeCulture();
				// The order is the form title, then mLabel, mButton, mVersion, mPanelLabel and
				// mExcluded; _v1.0 and the excluded label stay as written in both cultures.
				Assert.Equal(new[] { "dotNetBase example", "This window translated itself when it loaded.", "Apply",
					"_v1.0", "A label inside the example's SymPanel", "Excluded from localization" }, ShowAndRead());

				Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
				StringTable.ChangeCulture();
				Assert.Equal(new[] { "Exemple dotNetBase", "Cette fenêtre s'est traduite à son chargement.", "Appliquer",
					"_v1.0", "Une étiquette dans le SymPanel de l'exemple", "Excluded from localization" }, ShowAndRead());
			}
			finally
			{
				// Restoring the culture and calling ChangeCulture together leaves the original
				// strings in place for the other tests.
				Thread.CurrentThread.CurrentUICulture = saved;
				StringTable.ChangeCulture();
			}
		}

		static string[] ShowAndRead()
		{
			using (MainForm form = new MainForm())
			{
				// Show and DoEvents let the form's Load run, which is when the texts are expected
				// to be translated.
				form.Show();
				Application.DoEvents();
				// Find with true searches nested controls, which is how the labels inside
				// ExamplePanel are reached.
				return new[] { form.Text }.Concat(new[] { "mLabel", "mButton", "mVersion", "mPanelLabel", "mExcluded" }
					.Select(name => form.Controls.Find(name, true)[0].Text)).ToArray();
			}
		}

		[Fact]
		public void PropertyGridNamesAndDescriptionsAreTranslated()
		{
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(new ExampleSettings());
			Assert.Equal("User name", props["UserName"].DisplayName);
			Assert.Equal("The name shown to other users.", props["UserName"].Description);
			// a name key alone gives the base description
			Assert.Equal("Favourite colour", props["Colour"].DisplayName);
			Assert.Equal("", props["Colour"].Description);
		}

		[Fact]
		public void StringTableFormatsAndReportsMissingIds()
		{
			Assert.Equal("3 of 4", StringTable.Format("TEST_FORMAT", 3, 4));
			Assert.Equal("Missing String ID: NO_SUCH_ID", StringTable.GetString("NO_SUCH_ID"));
			// Format with a missing id returns the same message and ignores its arguments.
			Assert.Equal("Missing String ID: NO_SUCH_ID", StringTable.Format("NO_SUCH_ID", 5));
		}

		public class CaptionLabel : Label
		{
			public string Caption { get; set; }
		}

		[Fact]
		public void ControlLocalizerRules()
		{
			TextBox box = new TextBox();
			box.Text = "TEST_LABEL";
			CaptionLabel caption = new CaptionLabel();
			caption.Text = "";
			caption.Caption = "TEST_NAME";
			// Registering Caption for CaptionLabel makes LocalizeChildControls translate that
			// property as well.
			ControlLocalizer.AddLocalizablePropertyName(typeof(CaptionLabel), "Caption");
			Panel panel = new Panel();
			panel.Controls.Add(box);
			panel.Controls.Add(caption);
			// After this call the TextBox keeps its typed text, the empty Text stays empty and the
			// registered Caption is translated.
			ControlLocalizer.LocalizeChildControls(panel, null);
			Assert.Equal("TEST_LABEL", box.Text);
			Assert.Equal("", caption.Text);
			Assert.Equal("Translated name", caption.Caption);
		}

		[Fact]
		public void ResourceLocatorFindsEmbeddedResources()
		{
			ResourceLocator.AddDynamicallyLoadedAssembly(typeof(LocalizationTests).Assembly);
			// The resource name is the assembly's default namespace followed by the file name; an
			// unknown name gives null rather than an exception.
			using (StreamReader reader = new StreamReader(ResourceLocator.GetManifestResourceStream("dotNetBase.Tests.runner.json")))
				Assert.Contains("shadowCopy", reader.ReadToEnd());
			Assert.Null(ResourceLocator.GetManifestResourceStream("no.such.resource"));

			Alvovio.Resources.ResourceLocator.AddDynamicallyLoadedAssembly(typeof(LocalizationTests).Assembly);
			Assert.NotNull(Alvovio.Resources.ResourceLocator.GetManifestResourceStream("dotNetBase.Tests.runner.json"));

			// a dotted name that binding cannot find is the file of that whole name beside the referrer
			string plugin = Path.Combine(PropertiesTests.NewFolder(), "Sample.Plugin.dll");
			File.Copy(typeof(ResourceLocator).Assembly.Location, plugin);
			// The reflection-only copy serves as the referring assembly, and its folder is where
			// the dotted name is looked for.
			Assembly referrer = Assembly.ReflectionOnlyLoadFrom(plugin);
			foreach (Type locator in new[] { typeof(ResourceLocator), typeof(Alvovio.Resources.ResourceLocator) })
				Assert.NotNull(locator.GetMethod("LoadReferencedAssembly", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { referrer, new AssemblyName("Sample.Plugin") }));
		}

		[Fact]
		public void MartianIsMarkedAndLonger()
		{
			string english = "Apply to all Users. You should see it begin and end with a mark.";
			foreach (Func<string, string> generate in new Func<string, string>[] { Martian.Generate, Alvovio.UI.Localization.Martian.Generate })
			{
				string martian = generate(english);
				Assert.StartsWith(">", martian);
				Assert.EndsWith("<", martian);
				// The English sentence has 64 characters, so the Martian text must be 81 to 96
				// characters, 28 to 50 percent longer.
				Assert.InRange(martian.Length, (int)(english.Length * 1.28), english.Length * 3 / 2);
				Assert.NotEqual(english, martian.Substring(1, english.Length));
				// every letter has substitutions, whichever turn it falls on
				foreach (char c in "ABEUYoy")
					Assert.StartsWith(">", generate(new string(c, 8)));
				// Empty input gets no marks.
				Assert.Equal("", generate(""));
			}
			// The Martian culture's native name is itself marked Martian text.
			string native = new MartianCultureInfo().NativeName;
			Assert.True(native.StartsWith(">") && native.EndsWith("<"), native);
		}

		[Fact]
		public void SupportedLocalesComeFromPropertiesFileNames()
		{
			string dir = PropertiesTests.NewFolder();
			string bin = Path.GetDirectoryName(typeof(LocalizationTests).Assembly.Location);
			// LocalesProbe runs from a folder of its own with a copy of dotNetBase.dll, so the
			// only properties files it sees are the ones written below.
			foreach (string file in new[] { "LocalesProbe.exe", "dotNetBase.dll" })
				File.Copy(Path.Combine(bin, file), Path.Combine(dir, file));
			// The expected cultures are fr, fr-FR and ma, so App_Main_fr.properties must add none
			// of its own.
			foreach (string file in new[] { "App.properties", "App_fr.properties", "App_fr_FR.properties", "App_ma.properties", "App_Main_fr.properties" })
				File.WriteAllText(Path.Combine(dir, file), "");

			ProcessStartInfo start = new ProcessStartInfo("mono", "LocalesProbe.exe");
			start.WorkingDirectory = dir;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process probe = Process.Start(start))
			{
				// Output is read to the end before WaitForExit so that a full pipe cannot stall
				// the child process.
				string[] lines = probe.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
				probe.WaitForExit();
				Assert.True(probe.ExitCode == 0, probe.StandardError.ReadToEnd());
				Assert.Equal(2, lines.Length);
				foreach (string line in lines)
				{
					string[] names = line.Trim().Split(' ');
					// Each line starts with an English culture; the rest are sorted ordinally
					// because their order is not fixed.
					Assert.StartsWith("en", names[0]);
					Assert.Equal(new[] { "fr", "fr-FR", "ma" }, names.Skip(1).OrderBy(n => n, StringComparer.Ordinal));
				}
			}
			// GetCultureInfo accepts MA in upper case and maps it to the Martian culture.
			Assert.Equal("Martian", ApplicationSupportedLocales.GetCultureInfo("MA").EnglishName);
		}
	}
}
