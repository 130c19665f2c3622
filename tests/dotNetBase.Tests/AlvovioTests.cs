/*
 * Checks that the Alvovio StringTable, pointed at the folder TestStrings writes, translates
 * formatted ids, reports missing ids, translates a SymPanel's child labels and supplies the
 * display names and descriptions of a LocalizableObject's properties. The entry assembly is
 * disabled and the test assembly is added as a dynamically loaded one, so the strings are read
 * from the test's own properties file.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Alvovio.Resources;
using Alvovio.UI.Localization;
using Xunit;

namespace Alvovio.Tests
{
	/// <summary>
	/// A public type in the Alvovio namespace makes the test assembly one that Alvovio's
	/// StringTable accepts; its strings are the test's own (UI.Tests.TestStrings).
	/// </summary>
	public class AlvovioLocalizationTests
	{
		public class TestPanel : Alvovio.UI.Controls.SymPanel
		{
			public TestPanel()
			{
				Controls.Add(new Label { Name = "translated", Text = "TEST_LABEL" });
				Controls.Add(new Label { Name = "excluded", Text = "TEST_LABEL" });
				// The assertions after LocalizeText expect this label to keep its raw id,
				// TEST_LABEL.
				ExcludeControlFromLocalization(Controls["excluded"]);
			}
		}

		public class TestSettings : LocalizableObject
		{
			[LocalizedProperty("TEST_NAME", "TEST_DESCRIPTION")]
			public string Described { get; set; }

			[LocalizedProperty("TEST_NAME")]
			public string NameOnly { get; set; }
		}

		[Fact]
		public void AlvovioStringTableTranslatesPanelsAndProperties()
		{
			// ResourceLocation is set before the assembly is added, the same order the static
			// constructor of LocalizationTests keeps.
			StringTable.DisableEntryAssembly();
			StringTable.ResourceLocation = global::UI.Tests.TestStrings.Folder;
			StringTable.AddDynamicallyLoadedAssembly(typeof(AlvovioLocalizationTests).Assembly);

			Assert.Equal("3 of 4", StringTable.Format("TEST_FORMAT", 3, 4));
			Assert.Equal("Missing String ID: NO_SUCH_ID", StringTable.GetString("NO_SUCH_ID"));

			TestPanel panel = new TestPanel();
			panel.LocalizeText();
			Assert.Equal("Translated label", panel.Controls["translated"].Text);
			Assert.Equal("TEST_LABEL", panel.Controls["excluded"].Text);

			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(new TestSettings());
			Assert.Equal("Translated name", props["Described"].DisplayName);
			Assert.Equal("Translated description", props["Described"].Description);
			Assert.Equal("Translated name", props["NameOnly"].DisplayName);
			// A key with no description id gives an empty Description rather than null.
			Assert.Equal("", props["NameOnly"].Description);
		}
	}
}
