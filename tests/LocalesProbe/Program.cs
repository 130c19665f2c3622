using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Test helper: ApplicationSupportedLocales reads the folder of the entry assembly, which a test
/// process lacks, so the tests run this program beside the files and read the culture names that
/// both versions print.
/// </summary>
class Program
{
	static void Main()
	{
		Print(UI.Localization.ApplicationSupportedLocales.GetSupportedLocales());
		Print(Alvovio.UI.Localization.ApplicationSupportedLocales.GetSupportedLocales());
	}

	static void Print(List<CultureInfo> cultures)
	{
		Console.WriteLine(string.Join(" ", cultures.ConvertAll(c => c.Name).ToArray()));
	}
}
