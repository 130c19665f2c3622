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
			List<string> list = new List<string>(files.Length);
			foreach (string path in files)
			{
				string text = Path.GetFileNameWithoutExtension(path);
				text = text.Substring(text.IndexOf('_') + 1).Replace('_', '-');
				if (!list.Contains(text))
				{
					list.Add(text);
				}
			}
			bool flag = false;
			List<System.Globalization.CultureInfo> list2 = new List<System.Globalization.CultureInfo>(list.Count + 1);
			foreach (string localeName in list)
			{
				System.Globalization.CultureInfo cultureInfo = GetCultureInfo(localeName);
				if (cultureInfo != null)
				{
					if (cultureInfo.ThreeLetterWindowsLanguageName.ToLower().StartsWith("en"))
					{
						flag = true;
					}
					list2.Add(cultureInfo);
				}
			}
			if (!flag)
			{
				if (System.Globalization.CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName.ToLower().StartsWith("en"))
				{
					list2.Insert(0, System.Globalization.CultureInfo.CurrentUICulture);
				}
				else
				{
					list2.Insert(0, System.Globalization.CultureInfo.CreateSpecificCulture("en"));
				}
			}
			return list2;
		}

		public static CultureInfo GetCultureInfo(string localeName)
		{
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
