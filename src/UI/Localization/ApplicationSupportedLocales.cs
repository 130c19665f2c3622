/*
 * Builds the list of cultures the application offers. It scans the entry assembly's folder for
 * files named like name_locale.properties, turns each locale suffix into a culture name and
 * resolves it through GetCultureInfo. Names that resolve to no culture are dropped, and an English
 * culture is put first whenever none of the found ones is English.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace UI.Localization
{
	public class ApplicationSupportedLocales
	{
		public static List<System.Globalization.CultureInfo> GetSupportedLocales()
		{
			string[] files = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "*_*.properties");
			List<string> localeFileNames = new List<string>(files.Length);
			foreach (string path in files)
			{
				string localeName = Path.GetFileNameWithoutExtension(path);
				// Everything after the first underscore becomes the culture name, with any further
				// underscores turned into hyphens: for example strings_fr_CA gives fr-CA.
				localeName = localeName.Substring(localeName.IndexOf('_') + 1).Replace('_', '-');
				if (!localeFileNames.Contains(localeName))
				{
					localeFileNames.Add(localeName);
				}
			}
			bool isEngFound = false;
			List<System.Globalization.CultureInfo> cultureList = new List<System.Globalization.CultureInfo>(localeFileNames.Count + 1);
			foreach (string localeName in localeFileNames)
			{
				System.Globalization.CultureInfo cultureInfo = GetCultureInfo(localeName);
				if (cultureInfo != null)
				{
					// Any culture whose Windows three-letter name begins with EN counts as
					// English; the Martian culture reports MAT and does not.
					if (cultureInfo.ThreeLetterWindowsLanguageName.ToLower().StartsWith("en"))
					{
						isEngFound = true;
					}
					cultureList.Add(cultureInfo);
				}
			}
			if (!isEngFound)
			{
				if (System.Globalization.CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName.ToLower().StartsWith("en"))
				{
					cultureList.Insert(0, System.Globalization.CultureInfo.CurrentUICulture);
				}
				else
				{
					cultureList.Insert(0, System.Globalization.CultureInfo.CreateSpecificCulture("en"));
				}
			}
			return cultureList;
		}

		public static CultureInfo GetCultureInfo(string localeName)
		{
			// The name ma, in any case, yields a new MartianCultureInfo. Other names go to the
			// framework, and an unknown name returns null instead of throwing. A null name throws
			// at the Equals call.
			if (localeName.Equals("ma", StringComparison.InvariantCultureIgnoreCase))
			{
				return new MartianCultureInfo();
			}
			try
			{
				return System.Globalization.CultureInfo.GetCultureInfo(localeName);
			}
			catch (CultureNotFoundException)
			{
				return null;
			}
		}
	}
}
