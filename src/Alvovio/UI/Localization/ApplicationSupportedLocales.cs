using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Globalization;

namespace Alvovio.UI.Localization
{
    /// <summary>
    /// Builds the offered locales from "&lt;name&gt;_&lt;locale&gt;.properties" files placed beside
    /// the entry assembly.
    /// </summary>
    public class ApplicationSupportedLocales
    {
        public static List<CultureInfo> GetSupportedLocales()
        {
            // Needs an entry assembly; when GetEntryAssembly returns null, this line throws
            // NullReferenceException.
            string appDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string[] localeFiles = Directory.GetFiles(appDir, "*_*.properties");

	    /// <summary>
	    /// Use the List generic to store strings, one for each file in localeFiles.
	    /// </summary>
            List<String> localeFileNames = new List<string>(localeFiles.Length);
	    /// <summary>
	    /// Iterate through the localeFiles, file by file, and get the file and locale name.
	    /// If the locale name from the file isn't contained within the List<>, add it to
	    /// keep track of which locales are supported.
	    /// </summary>
            foreach (string file in localeFiles) {
                string localeName = Path.GetFileNameWithoutExtension(file);
                // Everything after the first underscore is the locale, with later underscores
                // turned into hyphens: "app_pt_BR.properties" gives "pt-BR". The file filter
                // guarantees at least one underscore.
                localeName = localeName.Substring(localeName.IndexOf('_') + 1).Replace('_', '-');
                // Several files for one locale add it once. Contains compares ordinally, so
                // "pt-BR" and "pt-br" count as two entries.
                if (!localeFileNames.Contains(localeName)) {
                    localeFileNames.Add(localeName);
                }
            }

            bool isEngFound = false;

	    /// <summary>
	    /// After getting the different locales, attempt to iterate over cultureList and
	    /// compare the locale to the appropriate starting letters.  If the start
	    /// of the locale matches 'en', set the isEngFound flag to true.  Otherwise, place
	    /// the culture onto the current List<>.  
	    /// </summary>
	    List<CultureInfo> cultureList = new List<CultureInfo>(localeFileNames.Count + 1);
	     foreach (string locale in localeFileNames) {
                 // Names unknown to .NET come back null and are skipped.
                 CultureInfo localeCultureInfo = Alvovio.UI.Localization.ApplicationSupportedLocales.GetCultureInfo(locale);
                 if (localeCultureInfo != null)
                 {
                     // English is detected from the three-letter Windows name, lower-cased first,
                     // e.g. "ENU" becomes "enu".
                     if (localeCultureInfo.ThreeLetterWindowsLanguageName.ToLower().StartsWith("en")) {
                         isEngFound = true;
                     }
                     cultureList.Add(localeCultureInfo);
                 }
             }

	     /// <summary>
	     /// After populating the cultureList with the produced values, attempt to look at the
	     /// current culture information and determine if the currentUICulture starts
	     /// with an "en".  If so, insert the currentUICulture into the List<> at
	     /// position 0.  Otherwise, insert the new constructed CultureInfo with the
	     /// passed 'en', which is for English. 
	     /// </summary>
                   if (!isEngFound)
                   {
		    /// <summary>
		    /// Current UI Culture info retrieved and now determining if the culture is 'en' start.
		    /// </summary>
                       if (System.Globalization.CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName.ToLower().StartsWith("en")) {
			   /// <summary>
			   /// Culture information is 'en' based, so insert into the cultureList.
			   /// </summary>
                           cultureList.Insert(0, System.Globalization.CultureInfo.CurrentUICulture);
                       } else {
			   /// <summary>
			   /// Culture information is NOT 'en' based, so insert New Culture into the cultureList.
			   /// </summary>
                           cultureList.Insert(0, System.Globalization.CultureInfo.CreateSpecificCulture("en"));
                    }
                /// <summary>
		/// End of processing and always return the cultureList.
		/// </summary>
	       } 
               // An English culture is always in the list. If no file supplied one, it sits at
               // index 0, and the current UI culture is preferred when it is English.
               return cultureList;
        }

	/// <summary>
	/// "ma" in any case gives the custom culture. Any other unknown name gives null instead of
	/// throwing.
	/// </summary>
	public static CultureInfo GetCultureInfo(string localeName) {
            if (localeName.Equals("ma", StringComparison.InvariantCultureIgnoreCase)) {
		/// <summary>
		/// Culture is Martian.
		/// </summary>
                return new MartianCultureInfo();
			   
            } else {
		/// <summary>
		/// Retrieve culture that is not Martian.
		/// </summary>
                try {
                    return System.Globalization.CultureInfo.GetCultureInfo(localeName);
                } catch (CultureNotFoundException) {
                    return null;
                }
	    }
       }
   }
}
