using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Globalization;
using System.Text;
using dotNetBase;

/////////////////////////////////////////////////////////////////////////////

/// <remarks>
/// PropertiesResourceReader implements IResourceReader to allow reading
/// a file.properties file instead of a file.resources file in a .net project.
/// Similar to ResourceReader.
/// <para />
/// PropertiesResourceReader presents a series of non-interface functions
/// in addition to the IResourceReader interface. The non-interface functions 
/// are needed to allow wrappers to be written around PropertiesResourceReader 
/// and PropertiesResourceSet.
/// </remarks>
public class PropertiesResourceReader : IResourceReader
{
    ///////////////////////////////////////////////////////////////////////////
    // Public properties.

    /// <summary>
    /// Get the path of the properties file the reader is processing.
    /// </summary>
    public string Path { get { return mPath; } }

    /// <summary>
    /// Get the properties extension string
    /// </summary>
    public static string Extension { get { return kExtension; } }

    ///////////////////////////////////////////////////////////////////////////
    // Public methods.

    /// <summary>
    /// Create a new reader for the given properties file.
    /// </summary>
    /// <param name="path">Local path to the properties file for reading.</param>
    /// <remarks> 
    /// Characters that cannot be directly represented in the file can be 
    /// written using Unicode escapes; only a single 'u' character is allowed 
    /// in an escape sequence. By default, <see cref="Load(StreamReader)"/> 
    /// interprets the file as UTF8 encoded.
    /// </remarks>
    public PropertiesResourceReader (string path)
    {
        // The full path is stored so that PropertiesResourceSet.BaseName and the set cache compare
        // stable names regardless of the working directory.
        mPath = System.IO.Path.GetFullPath(path);

        // The whole file is read into this table during construction. An unreadable or missing
        // file throws from the StreamReader constructor.
        mDict = new Hashtable();

        // Create stream reader with UTF8 default encoding and BOM test enabled
        using (StreamReader sr = new StreamReader(mPath, new System.Text.UTF8Encoding(), true))
            Load(sr);
    }

    /// <summary>
    /// Create a properties filename for the associated culture
    /// </summary>
    /// <param name="baseName">baseName specified when creating a ResourceManager</param>
    /// <param name="cultureName">culture name normally retrieved by CurrentUICulture</param>
    /// <returns>baseName_locale.properties</returns>
    public static string GetFileNameForBasePlusCulture (string baseName, string cultureName)
    {
        string s = baseName;
        // For example, ("messages", "fr-FR") gives "messages_fr_FR.properties", and ("messages",
        // null) gives "messages.properties".
        string localeName = GetLocaleFromCultureInfo(cultureName);
        if (localeName.Length > 0)
            s += '_' + localeName;
        s += Extension;
        return s;
    }

    /// <summary>
    /// Create a string usable for the locale portion of the GetString. This string
    /// can be used to assemble the file name with the baseName and the Extension prop.
    /// </summary>
    /// <param name="cultureName"></param>
    /// <returns>empty = neutral, otherwise: localeisoLangCountry</returns>
    public static string GetLocaleFromCultureInfo (string cultureName)
    {
        // Both null and the invariant name map to the neutral file, which has no locale suffix.
        if (cultureName == CultureInfo.InvariantCulture.Name || cultureName == null)
            return "";

        // "en-US" becomes "en_US". Chinese script and region names are folded onto the two file
        // locales used, so "zh-CHS", "zh-SG" and "zh-MO" map to "zh_CN", and "zh-CHT" and "zh-HK"
        // map to "zh_TW".
        string locale = cultureName.Replace("-", "_");
        // Hack for chinese cultures since .NET doesn't use well known abbreviations
        if (locale.StartsWith("zh"))
        {
            // Chinese_China/Singapore/Simplified
            if (locale.EndsWith("CHS") || locale.EndsWith("SG") || locale.EndsWith("MO"))
                locale = "zh_CN";
            // Chinese_Taiwan/HongKongSAR/Traditional
            else if (locale.EndsWith("CHT") || locale.EndsWith("HK"))
                locale = "zh_TW";
        }
        return locale;
    }

    /// <summary>
    /// Create a string usable for the locale portion of the GetString. This string
    /// can be used to assemble the file name with the baseName and the Extension prop.
    /// </summary>
    /// <param name="cultureInfo"></param>
    /// <returns>empty = neutral, otherwise: localeisoLangCountry</returns>
    public static string GetLocaleFromCultureInfo (CultureInfo cultureInfo)
    {
        if (cultureInfo == null || cultureInfo == CultureInfo.InvariantCulture)
            return "";
        // A neutral culture such as French yields just "fr". A specific one goes through the
        // string mapping, so fr-FR yields "fr_FR".
        if (! cultureInfo.IsNeutralCulture)
            return GetLocaleFromCultureInfo(cultureInfo.Name);
        else 
            return cultureInfo.TwoLetterISOLanguageName;
    }

    ///////////////////////////////////////////////////////////////////////////
    // Private methods.

    /// <summary>Replaces cplusplus params by dotnet format
    /// </summary>
    static string ReplaceCppParams(string txt)
    {
        int percentIndex;
        int startIndex = 0;

        while (true)
        {
            // Converts printf-style positional markers to .NET format items. The digit is shifted
            // down by one, so "%1 of %2" becomes "{0} of {1}". A doubled "%%" collapses to one
            // "%", and because startIndex already points past it, that remaining "%" is not
            // scanned again: "100%%" becomes "100%".
            percentIndex = txt.IndexOf('%', startIndex);
            if (percentIndex == -1 || percentIndex == (txt.Length - 1)) break;
            // Scanning resumes after the marker, so the brace text just inserted is never
            // reparsed.
            startIndex = percentIndex + 1;
            char next = txt[percentIndex + 1];
            if (next == '%')
                txt = txt.Substring(0, percentIndex) + txt.Substring(percentIndex + 1);
            else if (char.IsDigit(next))
                txt = txt.Substring(0, percentIndex) + "{" + ((char)(next - '\x0001')) + "}" + txt.Substring(percentIndex + 2);
        }
        return txt;
    }
    
    /// <summary>Helper for load to separate the keys from values
    /// </summary>
    static string[] ParseLine(string line)
    {
        // Splits a logical line into key and value. A line with no separator becomes a key with an
        // empty value.
        string[] sArray = new string[2];
        sArray[1] = "";

        for (int index = 0; index < line.Length; index++)
        {
            char c = line[index];
            
            // A backslash protects the next character from being read as a separator, so "a\=b =
            // c" gives the key "a\=b" (later unescaped to "a=b") and the value "c".
            if (c == '\\')
            {
                // skip the escaped character
                index++;
                continue;
            }
            if (kKeyValueSeparators.IndexOf(c) != -1)
            {
                sArray[0] = line.Substring(0, index);
                // After a strict separator ('=' or ':') only whitespace is skipped. After a
                // whitespace separator, more whitespace and at most one strict separator are
                // skipped, so both "key  =  value" and "key value" give the value "value".
                bool TrimEquals = kStrictKeyValueSeparators.IndexOf(c) != -1;
                if ((index + 1) == line.Length)
                    break;
                index++;
                c = line[index];
                while ((TrimEquals && (kWhiteSpaceChars.IndexOf(c) != -1))
                    || (!TrimEquals && (kKeyValueSeparators.IndexOf(c) != -1)))
                {
                    // Once a strict separator has been consumed while skipping, the mode flips to
                    // whitespace-only, so a second '=' is kept as part of the value: "k==v" gives
                    // the value "=v".
                    TrimEquals = kStrictKeyValueSeparators.IndexOf(c) != -1;
                    
                    if (++index >= line.Length)
                        break;
                    
                    c = line[index];
                }
                
                if (index >= line.Length)
                    break;
                
                // Any trailing whitespace was already removed by GetLogicalLine, so the value runs
                // to the end of the line unchanged.
                sArray[1] = line.Substring(index);
                break;
            }
        }
        
        // No separator was found outside an escape, so the whole line is the key.
        if (sArray[0] == null)
            sArray[0] = line;
        return sArray;
    }

    /// <summary>Helper function that chomps the escape characters into the 
    /// dotnet world
    /// </summary>
    static string ReplaceEscapes(string txt)
    {
        int escapeIndex;
        int startIndex = 0;
        while (true)
        {
            // Each pass handles one backslash escape. startIndex is set to just past the escape's
            // output, so a produced backslash or character is not re-read: "\\\\" yields "\\".
            escapeIndex = txt.IndexOf('\\', startIndex);
            if (escapeIndex == -1 || escapeIndex == (txt.Length - 1)) break;
            startIndex = escapeIndex + 1;
            char escapedChar = txt[startIndex];
            // Newlines and tabs are common with Java based printf strings,
            // so convert these strings to the native representation.
            switch (escapedChar)
            {
                case 'r' :
                    txt = txt.Substring(0, escapeIndex) + '\r' + txt.Substring(escapeIndex + 2);
                    break;
                case 'n' :
                    txt = txt.Substring(0, escapeIndex) + '\n' + txt.Substring(escapeIndex + 2);
                    break;
                case 't' :
                    txt = txt.Substring(0, escapeIndex) + '\t' + txt.Substring(escapeIndex + 2);
                    break;
                case '\"' :
                    txt = txt.Substring(0, escapeIndex) + '\"' + txt.Substring(escapeIndex + 2);
                    break;
                case 'x' : // convert hex to unicode
                    // \xHH takes exactly two hex digits; "\x41" becomes 'A'. If fewer than two
                    // characters follow, the text is left as it is.
                    if (escapeIndex < (txt.Length - 3))
                    {
                        // A non-hex digit makes Parse throw. Load catches that, and the whole line
                        // is dropped.
                        int codeInt = Int32.Parse(txt.Substring(escapeIndex + 2, 2), 
                            System.Globalization.NumberStyles.AllowHexSpecifier);
                        txt = txt.Substring(0, escapeIndex) + new string((char) codeInt, 1) + txt.Substring(escapeIndex + 4);
                    }
                    break;
                case 'u' : // convert unicode to unicode
                    if (escapeIndex < (txt.Length - 5))
                    {
                        int codeInt = Int32.Parse(txt.Substring(escapeIndex + 2, 4),
                            System.Globalization.NumberStyles.AllowHexSpecifier);
                        txt = txt.Substring(0, escapeIndex) + new string((char) codeInt, 1) + txt.Substring(escapeIndex + 6);
                    }
                    break;
                case 'v' :
                case 's' :
                case 'w' :
                default :
                    // Any other escaped character is kept literally with its backslash removed, so
                    // "\=" becomes "=" and "\#" becomes "#".
                    txt = txt.Substring(0, escapeIndex) + txt.Substring(startIndex);
                    break;
            }
        }
        return txt;
    }

    /// <summary>Helper for GetLogicalLine to detect and keep track
    /// of continuation lines.
    /// </summary>
    static bool IsContinued(string line)
    {
        // A line continues only when it ends in an odd number of backslashes. "abc\" continues,
        // but "abc\\" ends with an escaped backslash and does not.
        bool escaped = false;
        if (line != null && line.Length > 0)
        {
            // track escape state. Each escape reversed the state
            // so a '\' resets the escape state and two '\' sets it
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (escaped)
                {
                    escaped = false;
                    continue;
                }

                if (c == '\\')
                {
                    escaped = true;
                    continue;
                }
            }
        }
        return escaped;
    }

    /// <summary>
    /// Read and trim the next line from the stream. Empty lines and
    /// comment lines (begins with # or !) before the line are skipped.
    /// 
    /// Logical lines are continued on a subsequent line if the current
    /// line ends with a single slash.
    /// </summary>
    static string GetLogicalLine(StreamReader sr)
    {
        // An empty return value signals end of stream to Load. Blank lines before content are
        // skipped, so content never comes back empty.
        string line = "";
        bool eatEmptyAndComment = true;
        string pline; // physical line

        while (true)
        {
            pline = sr.ReadLine();
            if (pline == null)
                break;

            // Trimming both ends means the indentation of a continuation line is discarded, and
            // whitespace before the trailing backslash is kept, as the Java format expects.
            pline = pline.Trim();

            // Skip empty lines until we hit non-empty line
            if (pline.Length == 0)
            {
                // A blank line reached after a continuation ends the logical line rather than
                // being skipped.
                if (eatEmptyAndComment)
                    continue;
                else
                    break;
            }

            char c = pline[0];
            
            // Comment markers count only before the first content line. A continuation line
            // starting with '#' or '!' is data.
            if (eatEmptyAndComment)
            {
                if (c == kCommentChar)
                    continue;
                if (c == kAltCommentChar)
                    continue;
            }
            eatEmptyAndComment = false;

            if (! IsContinued(pline))
                break;

            // Formatted line is ...\
            // strip the '\' and read the continuation
            line += pline.Substring(0, pline.Length - 1);
        }
        // Concat pline in either break condition
        line += pline;
        return line;
    }

    /// <summary>Reads the key/value pairs in the stream
    /// </summary>
    public void Load(StreamReader sr)
    {
        // Increment the line count of the underlying read stream
        int lineCount = 1;

        // For every non-comment line: parse the data
        while (true)
        {
            // The reader is never closed here. The loop ends only when GetLogicalLine returns the
            // empty string at end of stream.
            string line = GetLogicalLine(sr);
            try
            {
                if (line.Length == 0)
                    break;

                lineCount++;
                // Escapes are replaced after the split so that escaped separators survive into the
                // key. Format-marker conversion is applied to values only.
                string[] kvStr = ParseLine(line);
                
                kvStr[0] = ReplaceEscapes(kvStr[0]);
                kvStr[1] = ReplaceCppParams(ReplaceEscapes(kvStr[1]));
                
                // Hashtable.Add throws on a duplicate key, so the first definition of a key in a
                // file wins and later ones are ignored.
                try
                {
                    // Find the key/value pair
                    mDict.Add(kvStr[0], kvStr[1]);
                }
                catch (Exception /* e */ )
                {
                    // Ignore duplicate localizations
                }
            }
            catch (Exception /* e */)
            {
                // Ignore lines that cannot be parsed
            }
        }
    }
    #region implements IResourceReader
    /// <summary>
    /// Get an IDictionaryEnumerator for the underlying hashtable
    /// </summary>
    /// <returns>Hashtable::GetEnumerator()</returns>
    public IDictionaryEnumerator GetEnumerator()
    {
        return mDict.GetEnumerator();
    }

    /// <summary>
    /// Free the internal hashtable of properties values.
    /// </summary>
    public void Close()
    {
        mDict = null;
    }

    /// <summary>
    /// Get an IEnumerator for the underlying hashtable
    /// </summary>
    /// <returns>Hashtable.IEnumerator</returns>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Release the resources used by the object
    /// </summary>
    public void Dispose()
    {
    }
    #endregion

    ///////////////////////////////////////////////////////////////////////////
    // Private member variables
    
    /// <summary>Add this extension to the resourceFolder to look for 
    /// properties files.
    /// </summary>
    private const string kExtension = ".properties";

    /// <summary>Properties files have comments starting with # or ! char
    /// Both are supported
    /// </summary>
    private const char kCommentChar = '#';
    /// <summary>Alternate comments support
    /// </summary>
    private const char kAltCommentChar = '!';

    /// <summary>Properties file keys/values have a key = value syntax
    /// Both : and = are supported
    /// </summary>
    private const char kKVSeparator = '=';
    /// <summary>Alternate keys/values file symbol
    /// </summary>
    private const char kAltKVSeparator = ':';

    /// <summary>The set of all Key/Value separators, strict ones and whitespace
    /// </summary>
    private const string kKeyValueSeparators = kStrictKeyValueSeparators + kWhiteSpaceChars;
    
    /// <summary>The set of Key/Value separators that can trim whitespace 
    /// </summary>
    private const string kStrictKeyValueSeparators = "=:";

    /// <summary>Characters that are special when saving a properties file
    /// </summary>
    private const string kSpecialSaveChars = kKeyValueSeparators + "#!";
    
    /// <summary>The set of whitespace characters used by java 
    /// to separate keys from values: space, tab, newline and form feed characters
    /// </summary>
    private const string kWhiteSpaceChars = " \t\r\n\f";
    
    /// <summary>Store the path to the allocated .properties file
    /// </summary>
    private string mPath;
    
    /// <summary>Hashtable of the key => value properties
    /// </summary>
    private Hashtable mDict;
}

/////////////////////////////////////////////////////////////////////////////

/// <remarks>
/// PropertiesResourceSet supports the modified properties reader derived from
/// ResourceSet and a PropertiesResourceReader. One advantage to using derived
/// ResourceSet is its GetDefaultReader factory method.
/// <para />
/// This derived ResourceSet is built to support Java based properties files
/// instead of resx XML Microsoft base resources.
/// </remarks>
public class PropertiesResourceSet : ResourceSet
{
    ///////////////////////////////////////////////////////////////////////////
    // Public properties.

    /// <summary>
    /// Get the BaseName of this resource set.
    /// </summary>
    public string BaseName {
        get {
            // Take the Reader.Path file name without the extension,
            // this is the basename or BaseName(iso.lang.cntry).
            string filename = System.IO.Path.GetFileNameWithoutExtension(((PropertiesResourceReader) Reader).Path);

            // Removes the "_locale" suffix so that "messages_fr_FR" reports the base name
            // "messages". A match at index 0 is ignored, so the result is never empty. The
            // invariant and null cultures keep the file name as it is.
            if (mCultureInfo != null && ! mCultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                // If we have culture info, figure out the '_isolangcountry' string
                // for the locale and trim the the locale portion of the file name.
                string locale = PropertiesResourceReader.GetLocaleFromCultureInfo(mCultureInfo);
                locale = '_' + locale;
                int lastIndex = filename.LastIndexOf(locale);
                if (lastIndex > -1 && lastIndex > 0)
                    filename = filename.Substring(0, lastIndex);
            }
            return filename;
        }
    }

    /// <summary>
    /// Get our parent's resource set
    /// </summary>
    public PropertiesResourceSet Parent { get { return mParent; } }

    /// <summary>
    /// Get the culture info of this resource set.
    /// </summary>
    public CultureInfo CultureInfo { get { return mCultureInfo; } }

    ///////////////////////////////////////////////////////////////////////////
    // Protected methods.

    /// <summary>
    /// Construct a new resource set
    /// </summary>
    /// <param name="path">the full path name for the properties file</param>
    /// <param name="cultureInfo">the associated culture info</param>
    protected PropertiesResourceSet (string path, CultureInfo cultureInfo)
        : base (new PropertiesResourceReader(path))
    {
        // Register this set in the shared list of all resource sets
        if (gAllSets == null)
            gAllSets = new ArrayList();
        // Every set is registered in a static list that is never pruned. This lets Find reuse sets
        // across all managers, and it also keeps them alive for the life of the process.
        gAllSets.Add(this);

        mCultureInfo = cultureInfo;
    }

    /// <summary>Find a resource set in our cached resource sets
    /// </summary>
    /// <param name="resourceFolder">the folder holding the properties file</param>
    /// <param name="baseName">the base name of the properties file without locale and extension</param>
    /// <param name="cultureInfo">the culture of the set, null for the invariant culture</param>
    /// <returns>the cached resource set, or null if not found</returns>
    private static PropertiesResourceSet Find (string resourceFolder, string baseName, CultureInfo cultureInfo)
    {
        if (gAllSets != null)
        {
            // A set read from another folder is another file, even under the same base name.
            string folder = System.IO.Path.GetFullPath(resourceFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar).ToLower();
            // first find any existing PropertiesResourceSet that matches this condition
            foreach(PropertiesResourceSet prs in gAllSets)
            {
                // A null culture matches sets created for the invariant culture or for no culture.
                // Base names compare case-insensitively, so "Messages" and "messages" share a set.
                if ((cultureInfo == null && (prs.CultureInfo == null || prs.CultureInfo == CultureInfo.InvariantCulture)
                     || (cultureInfo != null && cultureInfo.Equals(prs.CultureInfo)))
                    && baseName.ToLower().CompareTo(prs.BaseName.ToLower()) == 0
                    && folder == System.IO.Path.GetDirectoryName(((PropertiesResourceReader) prs.Reader).Path).ToLower())
                    return prs;
            }
        }

        return null;
    }

    ///////////////////////////////////////////////////////////////////////////
    // Public methods.

    /// <summary>Get a properties resource set for the culture.
    /// </summary>
    /// <param name="resourceFolder">the folder holding the properties files</param>
    /// <param name="baseName">the base name for the properties file
    /// When generating readers for the culture name, the baseName should 
    /// not include the culture name itself. See <see cref="PropertiesResourceReader.GetFileNameForBasePlusCulture"/> for 
    /// details about the format of the path created by combining base name and culture info. 
    /// </param>
    /// <param name="cultureInfo">pass the CultureInfo to find or create the correct
    /// properties resource set that corresponds to cultureInfo</param>
    /// <param name="createIfNotExists">true to load missing resource sets from
    /// their properties files</param>
    /// <param name="tryParents">true to fall back to resource sets for matching
    /// generic languages (ie en messages.properties) or the invariant file
    /// if the specific culture doesn't exist</param>
    /// <returns>PropertiesResourceSet (new or existing), or null if none was found</returns>
    static public PropertiesResourceSet Get (string resourceFolder, string baseName, CultureInfo cultureInfo, bool createIfNotExists, bool tryParents)
    {
        // Lookup order is: the specific culture file (basename_ll_CC), then the language file
        // (basename_ll), then the neutral file (basename). The sets found are chained child to
        // parent so that GetString can fall back through them. cultureInfo must not be null,
        // because it is dereferenced below.
        PropertiesResourceSet rs = Find(resourceFolder, baseName, cultureInfo);
        if (rs == null)
        {
            string filename = null;
            string nextName = null;
            // Two letter culture info
            PropertiesResourceSet nextRs = null;
            CultureInfo twoLetterCi = null;
            // Invariant culture info
            PropertiesResourceSet invRs = null;

            // If the requested passed in culture input is not neutral let's see for 
            // a foreignLang-country.propertiesExtension.
            if (createIfNotExists && ! cultureInfo.IsNeutralCulture)
            {
                filename = PropertiesResourceReader.GetFileNameForBasePlusCulture(baseName, cultureInfo.Name);
                nextName = System.IO.Path.Combine(resourceFolder, filename);
                if (System.IO.File.Exists(nextName))
                    rs = new PropertiesResourceSet(nextName, cultureInfo);
            }

            // If the passed in Culture Info isn't invariant, then look for a
            // generic language properties file named foreignLanguage.propertiesExtension
            if (! cultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                // extrapolate the language culture from the specified culture
                // Constructing a CultureInfo from a language code can throw for unsupported names.
                // That case simply skips the language tier.
                try
                {
                    twoLetterCi = new CultureInfo(cultureInfo.TwoLetterISOLanguageName);
                    
                    // reuse an existing set if possible
                    nextRs = Find(resourceFolder, baseName, twoLetterCi);
                    if (nextRs == null && createIfNotExists)
                    {
                        filename = PropertiesResourceReader.GetFileNameForBasePlusCulture(baseName, twoLetterCi.Name);
                        nextName = System.IO.Path.Combine(resourceFolder, filename);
                        if (System.IO.File.Exists(nextName))
                            nextRs = new PropertiesResourceSet(nextName, twoLetterCi);
                    }
                }
                catch (Exception /* ex */)
                {
                    // ignore: Culture name not supported
                }
            }

            // Find the next truly fallback (invariant) resource
            if (nextRs != null)
                invRs = nextRs.mParent;
            // if we didn't have a neutral lang culture or 
            // if the neutral lang culture parent wasn't set then grab the
            // invariant culture
            if (invRs == null && createIfNotExists)
            {
                invRs = Find(resourceFolder, baseName, null);
                if (invRs == null)
                {
                    filename = PropertiesResourceReader.GetFileNameForBasePlusCulture(baseName, null);
                    nextName = System.IO.Path.Combine(resourceFolder, filename);
                    if (System.IO.File.Exists(nextName))
                        invRs = new PropertiesResourceSet(nextName, CultureInfo.InvariantCulture);
                }
            }
            
            if (rs == null)
            {
                // Get either the two-letter culture or the invariant parent
                if (tryParents)
                {
                    // With no specific file, the language set (or else the neutral set) stands in
                    // for the requested culture. It is shared with that culture's own lookups, not
                    // copied.
                    if (nextRs != null)
                    {
                        rs = nextRs;
                        // grab the invariant culture as the parent
                        if (nextRs.mParent == null && invRs != null)
                            rs.mParent = invRs;
                    }
                    else if (invRs != null)
                    {
                        rs = invRs;
                    }
                }
            }
            else // rs not null
            {
                // Chain rs to its parents if not set
                if (rs.mParent == null)
                {
                    // set the resource set parent to the 'neighboring' culture
                    if (nextRs != null)
                        rs.mParent = nextRs;
                    // no neutral culture, so use invariant culture as the parent, unless rs is
                    // that set itself (the invariant culture loads the neutral file as its own)
                    else if (invRs != null && invRs != rs)
                        rs.mParent = invRs;
                }
            }

            // This keeps a language set reached as a parent linked to the neutral set, even when
            // it was not the returned set.
            if (nextRs != null && invRs != null)
            {
                // Chain the language set to the invariant set
                if (nextRs.mParent == null)
                    nextRs.mParent = invRs;
            }
        }
        return rs;
    }

    /// <summary>Get the string for the given resource name
    /// </summary>
    /// <param name="name">It should not be null. The name is case-sensitive.
    /// </param>
    /// <returns>If a resource with the specified name is found, the value 
    /// associated with the name; otherwise, null</returns>
    public override string GetString(string name)
    {
        // Walks this set, then each parent, returning the first match. A key defined as empty
        // still counts as found and stops the search.
        PropertiesResourceSet rs = this;

        // Walk this rs and all the parent resource sets
        // for this resource key
        do
        {
            // Reads the Table of each set directly, not through base.GetString, so the parent
            // chain rather than ResourceSet's own logic decides the fallback.
            if (rs.Table.ContainsKey(name))
                return (string) rs.Table[name];
            rs = rs.Parent;
        }
        while (rs != null);

        return null;
    }

    /// <summary>Get the properties resource reader type.
    /// </summary>
    /// <value>typeof(PropertiesResourceReader) not null</value>
    public override Type GetDefaultReader() {
        return typeof(PropertiesResourceReader);
    }
    
    ///////////////////////////////////////////////////////////////////////////
    // Private member variables

    /// <summary>The culture for this Resource set. Could be
    /// the invariant culture or a neutral culture if the file
    /// is neutral: image.properties or image_fr.properties
    /// </summary>
    private CultureInfo mCultureInfo;
    
    /// <summary>The parent PropertiesResourceSet that represents our generic language
    /// or invariant language parent instance
    /// </summary>
    private PropertiesResourceSet mParent;

    /// <summary>Track all allocated resource sets so we can find them once allocated
    /// </summary>
    static private ArrayList gAllSets = null;
}

/////////////////////////////////////////////////////////////////////////////

/// <remarks>
/// ResManagerEx supports the modified properties reader derived from
/// ResourceManager. This shadows a ResourceManager and supplies a set of methods
/// to query localized properties resource files.
/// <para />
/// This has been enhanced to support GetString of a resource
/// across multiple resource managers.
/// <para />
/// This class asumes a few things:
/// <para></para>
/// assemblyResourceDirectory - must be subdirectory name relative to the assembly directory, 
/// defaults to kAssemblyResourceDirectory which is ../Shared
/// <para />
/// Fundamental basename assumptions is that: properties file culture names and the basename
/// are separated by a _ character and are of the form:
/// <para />
/// basename.properties
/// basename_en_US.properties
/// </remarks>
public class ResManagerEx : System.Resources.ResourceManager
{
    ///////////////////////////////////////////////////////////////////////////
    // Public properties.

    /// <summary>Get the directory that the resources are kept in.  Should be
    /// null if the ResourceManagerEx is read from the assembly manifest.
    /// </summary>
    public string ResourceFolder { get { return mResourceFolder; } }

    /// <summary>
    /// Get the wrapped rscMgr used when the default .properties
    /// file is not found, and shadowed if it is found.
    /// </summary>
    public System.Resources.ResourceManager Shadow { get { return mShadow; } }

    /// <summary>
    /// Return the FacilityName of this resource manager
    /// </summary>
    public string FacilityName {  get { return mFacilityName; } }

    /// <summary>
    /// Get the calculated facility number corresponding to the facility name
    /// </summary>
    public UInt32 Facility { get { return mFacility; } }

    /// <summary>
    /// Get or set the culture shared by all resource managers.
    /// </summary>
    static public CultureInfo Culture { get { return mCultureInfo; } set { mCultureInfo = value; } }

    /// <summary>
    /// Returns true if this ResManagerEx can read .properties defined, false if not
    /// </summary>
    public bool PropertiesFileCapable { get { return mResourceFolder != null; } }

    /// <summary>See ResourceManager constructor
    /// </summary>
    public ResManagerEx (string baseName, System.Reflection.Assembly assembly, Type usingResourceSet)
    {
        // chain this ResManager and forward pretty much everything back
        mShadow = new System.Resources.ResourceManager(baseName, assembly, usingResourceSet);
    }
    /// <summary>See ResourceManager constructor
    /// </summary>
    public ResManagerEx (string baseName, System.Reflection.Assembly assembly)
    {
        // chain this ResManager and forward pretty much everything back
        mShadow = new System.Resources.ResourceManager(baseName, assembly);
    }

    /// <summary>Construct a ResManager that will look for resource folder.
    /// </summary>
    /// <param name="facilityName">The facility name for this
    /// resource manager. It is also the base name of the properties files.</param>
    /// <param name="resourceFolder">the absolute or relative file system
    /// folder name where property resource files are stored.
    /// You may also specify a relative file reference relative to any
    /// loaded assembly using "[MyDll]..\resource". The square brackets
    /// must be used.</param>
    /// <param name="baseName">base name of the shadowed assembly resources.</param>
    /// <param name="assembly"></param>
    /// <remarks>
    /// This can be used to load resources from any folder besides
    /// under the entry/executable path, this might happen when
    /// running in unit test cases or in automated/console tasks.
    /// </remarks>
    public ResManagerEx (string facilityName, string resourceFolder, string baseName, System.Reflection.Assembly assembly)
    {
        // chain this ResManager and forward pretty much everything back
        mShadow = new System.Resources.ResourceManager(baseName, assembly);

        mFacilityName = facilityName;
        mResourceFolder = ResolveFolder(resourceFolder);
        mFacility = CalcFacilityNumber();
        AddRscMgr(this);
    }

    /// <summary>Construct a ResManager that will look for resource folder.
    /// </summary>
    /// <param name="facilityName">The facility name for this
    /// resource manager. It is also the base name of the properties files.</param>
    /// <param name="resourceFolder">the absolute or relative file system
    /// folder name where property resource files are stored.
    /// You may also specify a relative file reference relative to any
    /// loaded assembly using "[MyDll]..\resource". The square brackets
    /// must be used.</param>
    /// <param name="baseName">base name of the shadowed assembly resources.</param>
    /// <param name="assembly"></param>
    /// <param name="usingResourceSet">The class type inheriting from ResourceSet
    /// used instead of ResourceSet.</param>
    /// <remarks>
    /// This can be used to load resources from any folder besides
    /// under the entry/executable path, this might happen when
    /// running in unit test cases or in automated/console tasks.
    /// </remarks>
    public ResManagerEx (string facilityName, string resourceFolder, string baseName, System.Reflection.Assembly assembly, Type usingResourceSet)
    {
        // chain this ResManager and forward pretty much everything back
        mShadow = new System.Resources.ResourceManager(baseName, assembly, usingResourceSet);

        mFacilityName = facilityName;
        mResourceFolder = ResolveFolder(resourceFolder);
        mFacility = CalcFacilityNumber();
        AddRscMgr(this);
    }

    /// <summary>
    /// Returns the shadow object.
    /// Call Shadow.GetObject(name);
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public override object GetObject(string name)
    {
        return mShadow.GetObject(name);
    }

    /// <summary>
    /// Returns the shadow object
    /// Call Shadow.GetObject(name, cultureInfo);
    /// </summary>
    /// <param name="name"></param>
    /// <param name="cultureInfo"></param>
    /// <returns></returns>
    public override object GetObject(string name, CultureInfo cultureInfo)
    {
        return mShadow.GetObject(name, cultureInfo);
    }

    /// <summary>
    /// Looks up a resource value in a ResManagerEx by searching the ResourceSets
    /// that this ResManagerEx has associated with it. 
    /// </summary>
    /// <param name="name">Name of the resource to look up</param>
    /// <returns></returns>
    /// <exception cref="MissingManifestResourceException">name not found</exception>
    public override string GetString(string name)
    {
        // Uses the static culture shared by all managers, not the thread's current UI culture.
        return this.GetString(name, Culture);
    }

    /// <summary>
    /// Looks up a resource value in a ResManagerEx by searching the ResourceSets
    /// that this ResManagerEx has associated with it, then the other resource managers.
    /// </summary>
    /// <param name="name">Name of the resource to look up</param>
    /// <param name="cultureInfo">The culture to look up the resource for.</param>
    /// <exception cref="MissingManifestResourceException">name not found</exception>
    public override string GetString(string name, CultureInfo cultureInfo)
    {
        // This manager is searched first, then every other registered manager in registration
        // order. The first hit wins, so a key defined in two facilities resolves by registration
        // order.
        string value = InternalGetString(name, cultureInfo);

        if (value == null && mFacilityName != null && gAllMgrs != null)
        {
            // At this point we have not found the name. Let's search other 
            // ResManagerEx's in the list for a matching name.
            foreach (ResManagerEx rm in gAllMgrs)
            {
                if (this != rm)
                {
                    value = rm.InternalGetString(name, cultureInfo);
                    if (value != null)
                        break;
                }
            }
        }

        // A miss is reported by throwing rather than by returning null, unlike
        // ResourceManager.GetString.
        if (value == null)
            throw new MissingManifestResourceException("String not found");

        return value;
    }

    /// <summary>
    /// Get the number of arguments for this string for the given string name.
    /// If string contains "{n}" the maximum 'n' is the maximum argument index.
    /// </summary>
    /// <param name="name">the resource name in the current culture</param>
    /// <returns>integer range 0 to 10</returns>
    public virtual int GetNumberArguments(string name)
    {
        // Throws MissingManifestResourceException when the name is unknown.
        return CountArguments(GetString(name));
    }

    /// <summary>
    /// Returns the facility name of the resource manager
    /// holding the resource string
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public virtual string GetFacilityName (string name)
    {
        if (name == null)
            return this.FacilityName;
        // Throws MissingManifestResourceException when no manager holds the name.
        return InternalGetRm(name).FacilityName;
    }

    /// <summary>
    /// Returns the facility number of the resource manager
    /// holding the resource string, 0 if not found
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public virtual UInt32 GetFacilityNumber(string name)
    {
        if (name == null)
            return this.Facility;
        try
        {
            return InternalGetRm(name).Facility;
        }
        catch (MissingManifestResourceException)
        {
            // 0 is the "not found" value. A real facility could also compute to 0 from the CRC
            // below.
            return 0;
        }
    }

    /// <summary>
    /// Looks up the resource in this resource manager only.
    /// </summary>
    /// <param name="name">Name of the resource to look up</param>
    /// <param name="cultureInfo">The culture to look up the resource for.</param>
    private string InternalGetString (string name, CultureInfo cultureInfo)
    {
        string ret = null;
        // Call GetResourceSet directly instead of base.GetString(name, cultureInfo) so we can use our
        // properties resource sets
        ResourceSet set = null;
        try
        {
            // call ourself to get properties reader
            set = this.GetResourceSet(cultureInfo, true, true);
        }
        catch (MissingManifestResourceException)
        {
            set = null;
        }
        if (set != null)
        {
            ret = set.GetString(name);
        }

        // Some resource managers don't have properties file associated with them in which
        // case we must use the default .resx resource file for fallback.
        if (ret == null)
        {
            // Falls back to the embedded resources when the properties set lacks the key, or when
            // this manager has no resource folder.
            try { ret = mShadow.GetString(name, cultureInfo); }
            catch (MissingManifestResourceException) {}
        }
        return ret;
    }

    /// <summary>
    /// Find the resource manager holding the resource.
    /// </summary>
    /// <param name="name"></param>
    /// <exception cref="MissingManifestResourceException">name not found</exception>
    private ResManagerEx InternalGetRm (string name)
    {
        ResManagerEx ret = null;

        // Resolution uses the shared Culture and the same search order as GetString, so both agree
        // on which manager owns a key.
        string value = InternalGetString(name, Culture);

        if (value != null)
            ret = this;

        if (value == null && mFacilityName != null && gAllMgrs != null)
        {
            // At this point we have not found the name. Let's search other 
            // ResManagerEx's in the list for a matching name.
            foreach (ResManagerEx rm in gAllMgrs)
            {
                if (this != rm)
                {
                    value = rm.InternalGetString(name, Culture);
                    if (value != null)
                    {
                        ret = rm;
                        break;
                    }
                }
            }
        }

        if (value == null)
            throw new MissingManifestResourceException("String not found");

        return ret;
    }
    private uint CalcFacilityNumber()
    {
        // The locale suffix is removed before building the key. "messages_zh_CN" drops 6
        // characters and "messages_fr" drops 3, and then the key "MESSAGES_FACILITY_NUMBER" is
        // looked up. The Chinese check has to come first because its suffix is longer. A name
        // that holds the language elsewhere, such as "my_french" in French, is kept whole.
        string facilityNameLocale = mFacilityName;
        // Remove the locale from the facility name
        // NOTE: ordering is important, local-zh_CN, local-zh_TW, other remove _xx
        if (mFacilityName.Contains("_" + Culture.TwoLetterISOLanguageName))
        {
            if ((Culture.LCID == CULTURE_ZH_CN_LCID ||
                Culture.LCID == CULTURE_ZH_TW_LCID) && mFacilityName.LastIndexOf("_zh") == mFacilityName.Length - 6)
            {
                facilityNameLocale = mFacilityName.Remove(mFacilityName.Length - 6, 6);
            }
            else if (mFacilityName.EndsWith("_" + Culture.TwoLetterISOLanguageName))
                facilityNameLocale = mFacilityName.Remove(mFacilityName.Length - 3, 3);
        }

        // Get the BASENAME_FACILITY_NUMBER value.
        string facilityNumberStr = InternalGetString(facilityNameLocale.ToUpper() + "_FACILITY_NUMBER", Culture);
        
        if (facilityNumberStr == null)
        {
            // Make a custom facility number: take the crc32 of the name
            // and keep the low 12 bits.
            Crc32 csum = new Crc32();
            csum.Update(Crc32.GetBytes(mFacilityName)); 
            // Keeping 12 bits gives a number from 0 to 4095, so unrelated names can collide. The
            // first registered manager with a given number is the one InternalGetRm(UInt32)
            // returns.
            return csum.GetValue() & 0xFFF;
        }
        else
            return UInt32.Parse(facilityNumberStr);
    }

    ///////////////////////////////////////////////////////////////////////////
    // Public mutating methods

    /// <summary>
    /// Create ResourceManagerEx objects for the properties files in the resource
    /// directory of every loaded non-GAC assembly
    /// </summary>
    /// <param name="regexName">a regular expression name or implicit name to search 
    /// for the applicable resource file. if the regular expression term is not wrapped in 
    /// RegularExpression marks ^$ then the name is wrapped with
    /// "^" + regular expression + ".properties$" to make sure
    /// we find only properties files.
    /// </param>
    static public int AddMatchingRscMgrs(string regexName)
    {
        System.Reflection.Assembly[] asmbs = AppDomain.CurrentDomain.GetAssemblies();
        int count = 0;
        foreach(System.Reflection.Assembly current in asmbs)
        {
            try
            {
                // GAC assemblies are skipped. A dynamic assembly can have an empty Location or
                // throw when it is read, and the catch below skips it.
                if (! current.GlobalAssemblyCache)
                {
                    if (current.Location.Length > 0)
                    {
                        // Each assembly's resources are looked for in "../Shared" relative to that
                        // assembly's directory.
                        count += AddMatchingRscMgrs(regexName,
                            System.IO.Path.Combine(System.IO.Path.GetDirectoryName(current.Location), kAssemblyResourceDirectory));
                    }
                }
            }
            catch
            {
            }
        }
        return count;
    }

    /// <summary>
    /// Create ResourceManagerEx objects for all the properties files in a given folder.
    /// </summary>
    /// <param name="regexName">a regular expression name or implicit name to search 
    /// for the applicable resource file. if the regular expression term is not wrapped in 
    /// RegularExpression marks ^$ then the name is wrapped with
    /// "^" + regular expression + ".properties$" to make sure
    /// we find only properties files.
    /// </param>
    /// <param name="resourceFolder">the resource folder</param>
    static public int AddMatchingRscMgrs(string regexName, string resourceFolder)
    {
        int addCount = 0;
        try
        {
            // A missing folder adds nothing and returns 0. Other I/O errors propagate.
            string[] dirFiles = System.IO.Directory.GetFiles(resourceFolder);

            System.Text.RegularExpressions.Regex matches = 
                new System.Text.RegularExpressions.Regex(FixupRegex(regexName), 
                (System.Text.RegularExpressions.RegexOptions) (kCaseInsensitiveOs ? System.Text.RegularExpressions.RegexOptions.IgnoreCase : 0));

            foreach (string filePath in dirFiles)
            {
                string file = System.IO.Path.GetFileName(filePath);
                // A file already registered for this folder is not loaded twice. Its name without
                // extension becomes the facility name and also the base name.
                if (matches.IsMatch(file) && GetRscMgr(System.IO.Path.GetFileNameWithoutExtension(file), resourceFolder) == null)
                {
                    string baseNameFile = System.IO.Path.GetFileNameWithoutExtension(file);
                    new ResManagerEx(baseNameFile, resourceFolder, baseNameFile + ".Strings", 
                        System.Reflection.Assembly.GetExecutingAssembly());
                    addCount++;
                }
            }
        }
        catch(System.IO.DirectoryNotFoundException) {}
        return addCount;
    }
    /// <summary>
    /// Replaces the resource managers with ones for the given resource files
    /// </summary>
    /// <param name="resourceFiles"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    static public int AddRscMgrs(List<string> resourceFiles, CultureInfo culture)
    {
        // Previous registrations are discarded before the given files are loaded.
        gAllMgrs = new ArrayList();

        if (Culture != culture || gAllMgrs.Count == 0)
        {
            Culture = culture;

            foreach(string fullPath in resourceFiles)
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(fullPath);
                if (fileInfo.Exists && fileInfo.Extension == PropertiesResourceReader.Extension)
                {
                    if (GetRscMgr(fileInfo.Name, fileInfo.DirectoryName) == null)
                    {
                        // Only existing files with exactly ".properties" as their extension
                        // (case-sensitive) are used. "messages.properties" gives the facility
                        // "messages".
                        string basename = fileInfo.Name.Remove(fileInfo.Name.Length - fileInfo.Extension.Length);
                        new ResManagerEx(basename, fileInfo.DirectoryName, basename + ".Strings",
                            System.Reflection.Assembly.GetExecutingAssembly());
                    }
                }
            }
        }
        return gAllMgrs.Count;
    }

    ///////////////////////////////////////////////////////////////////////////
    // Public Methods
    
    /// <summary>
    /// Get a ResourceManagerEx by FacilityName and folder where resources should
    /// be located.
    /// </summary>
    /// <param name="facilityName">The FacilityName for a resource, if the same
    /// name is used in multiple resource folders, then the first
    /// instance is returned.</param>
    /// <param name="resourceFolder">Directory name where resources 
    /// are located. null always matches.</param>
    /// <returns>Null if the resource is not found, non-null if it is.</returns>
    static public ResManagerEx GetRscMgr(string facilityName, string resourceFolder)
    {
        if (gAllMgrs != null)
        {
            if (resourceFolder != null)
                resourceFolder = ResolveFolder(resourceFolder);
            foreach (ResManagerEx rm in gAllMgrs)
            {
                // Folder paths are compared lower-cased because kCaseInsensitiveOs is set to true.
                // A null folder matches any folder.
                if ((rm.FacilityName == facilityName) &&
                        (resourceFolder == null || 
                            (kCaseInsensitiveOs == true  && resourceFolder.ToLower() == rm.ResourceFolder.ToLower()) || 
                            (kCaseInsensitiveOs == false && resourceFolder == rm.ResourceFolder)))
                {
                    return rm;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Get an array of ResManagers that match the regex specified.
    /// </summary>
    /// <param name="regexName">A regular expression to match against the facility names.</param>
    /// <param name="resourceFolder">A directory to match the resource against.</param>
    /// <returns>An empty array if no managers match, the matching managers otherwise</returns>
    static public ResManagerEx [] GetRscMgrs(string regexName, string resourceFolder)
    {
        System.Collections.ArrayList retMgrs = new System.Collections.ArrayList();

        if (gAllMgrs != null)
        {
            // regexName is used as given, without FixupRegex, and is matched against facility
            // names rather than file names.
            System.Text.RegularExpressions.Regex matches = 
                new System.Text.RegularExpressions.Regex(regexName, 
                (System.Text.RegularExpressions.RegexOptions) (kCaseInsensitiveOs ? System.Text.RegularExpressions.RegexOptions.IgnoreCase : 0));

            if (resourceFolder != null)
                resourceFolder = ResolveFolder(resourceFolder);

            foreach (ResManagerEx rm in gAllMgrs)
            {
                if (matches.IsMatch(rm.FacilityName))
                {
                    if (resourceFolder == null || 
                            (kCaseInsensitiveOs == true  && resourceFolder.ToLower() == rm.ResourceFolder.ToLower()) || 
                            (kCaseInsensitiveOs == false && resourceFolder == rm.ResourceFolder))
                    {
                        retMgrs.Add(rm);
                    }
                }
            }
        }
        return (ResManagerEx []) retMgrs.ToArray(typeof(ResManagerEx));
    }


    /// <summary>
    /// Get a resource string from the resource manager with the given facility number.
    /// </summary>
    /// <param name="name">The name of the properties resource for which to find the 
    /// resource value.</param>
    /// <param name="facility">The facility number for which to search for the properties 
    /// resource.</param>
    /// <returns>Returns a properties resource value if found, otherwise returns null.</returns>
    /// <exception cref="MissingManifestResourceException">facility not found</exception>
    static public string GetString(string name, UInt32 facility)
    {
        // Throws MissingManifestResourceException when no manager has the facility number. It
        // returns null when the manager exists but the key does not.
        return InternalGetRm(facility).InternalGetString(name, Culture);
    }

    /// <summary>Count how many arguments are embedded in the formatStr
    /// </summary>
    /// <param name="formatStr"></param>
    /// <returns></returns>
    static public int CountArguments(string formatStr)
    {
        if (formatStr == null)
            return 0;
        // Returns the highest single-digit index plus one: "{0} and {2}" gives 3, and text with no
        // "{n}" gives 0. Only the digit right after '{' is read, so "{12}" counts as index 1.
        int result = -1;
        for (int i = 0; i < formatStr.Length; i++)
        {
            char c = formatStr[i];
            if (c == '{' && i + 1 < formatStr.Length) 
            { 
                c = formatStr[++i];
                if (c >= '0' && c <= '9') result = Math.Max(result, (c - '0'));
            }
        }
        return result + 1;
    }

    ///////////////////////////////////////////////////////////////////////////
    // Protected methods.

    /// <summary>
    /// resolve folder
    /// 
    /// Bare resourceFolder string is resolved to a full path.
    /// Dll resourceFolder string means [MyDll]\..\resource where MyDll is the
    /// name of any loadable assembly; the path is resolved relative to its directory.
    /// </summary>
    /// <param name="resourceFolder">The resource name</param>
    static protected string ResolveFolder(string resourceFolder)
    {
        string fullPath = null;

        // resourceFolder must be non-empty. "[MyDll]..\res" resolves "..\res" against the
        // directory of the loaded MyDll assembly, and a separator right after ']' is dropped
        // first.
        if (resourceFolder[0] == '[')
        {
            int endBracket = resourceFolder.IndexOf(']');
            
            string assemblyName = resourceFolder.Substring(1, endBracket - 1);
            if (resourceFolder.Length > (endBracket + 1))
            {
                char pathSep = resourceFolder[endBracket + 1];
                if (pathSep == System.IO.Path.DirectorySeparatorChar ||
                    pathSep == System.IO.Path.AltDirectorySeparatorChar)
                    endBracket++;
            }
            
            resourceFolder = resourceFolder.Substring(endBracket + 1);

            // See if we can resolve the relative path to an actual file system name
            try
            {
                // If the assemblyName has a dll extension, drop it
                if (assemblyName.ToLower().EndsWith(".dll") ||
                    assemblyName.ToLower().EndsWith(".exe"))
                {
                    // ".dll" and ".exe" have the same length, so either suffix is removed
                    // correctly.
                    assemblyName = assemblyName.Substring(0, assemblyName.Length - ".dll".Length);
                }

                System.Reflection.Assembly asmbly = System.Reflection.Assembly.Load(assemblyName);
                if (asmbly != null)
                { 
                    fullPath = System.IO.Path.GetDirectoryName(asmbly.GetLoadedModules()[0].FullyQualifiedName);
                    fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(fullPath, resourceFolder));
                }
            }
            catch (Exception /* e */) { }
        }
        else
            fullPath = System.IO.Path.GetFullPath(resourceFolder);
        return fullPath;
    }


    /// <summary>
    /// This method looks up the appropriate ResourceSet.
    /// </summary>
    /// <param name="cultureInfo">CultureInfo to select the correct .properties file</param>
    /// <param name="createIfNotExists">Indicator to construct a new resource set if not found</param>
    /// <param name="tryParents">Indicator to search ResourceSet.Parent if the prior search fails</param>
    protected override ResourceSet InternalGetResourceSet(CultureInfo cultureInfo, 
        bool createIfNotExists, bool tryParents)
    {
        if (ResourceSets == null)
            ResourceSets = new System.Collections.Hashtable();

        // Results are cached per culture name, including null results. A properties file added
        // after the first lookup for a culture is not seen.
        if (! ResourceSets.ContainsKey(cultureInfo.Name))
        {
            ResourceSet resources = null;
            if (this.PropertiesFileCapable)
            {
                // Try .properties
                resources = PropertiesResourceSet.Get(mResourceFolder, mFacilityName, cultureInfo, 
                    createIfNotExists, tryParents);
                // A null here means no properties file exists at any fallback tier.
                if (resources == null) // could be 'not found' file case
                {
                    // Defaults to assembly .resx
                    resources = this.mShadow.GetResourceSet(cultureInfo, createIfNotExists, tryParents);
                }
            }

            // The culture name is the key in the resource set
            ResourceSets[cultureInfo.Name] = resources;
        }
        return (ResourceSet) ResourceSets[cultureInfo.Name];
    }

    /// <summary>
    /// Adds a new resource manager to the list. This method is used
    /// when we create the resource manager and it is called by the constructor.
    /// </summary>
    /// <param name="rscMgr">The resource to add</param>
    static private bool AddRscMgr(ResManagerEx rscMgr)
    {
        // Duplicate facility and folder pairs are not added, but the duplicate instance remains
        // usable on its own.
        if (GetRscMgr(rscMgr.FacilityName, rscMgr.ResourceFolder) == null)
        {
            if (gAllMgrs == null)
                gAllMgrs = new ArrayList();
            gAllMgrs.Add(rscMgr);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fixup incoming regex to include .properties$ when all we need is name$
    /// </summary>
    /// <param name="regex">A regular expression</param>
    static private string FixupRegex(string regex)
    {
        if (regex != null)
        {
            // Add the regular expression marks
            if (! regex.StartsWith("^"))
                regex = "^" + regex;
            // A bare name gets the file suffix and both anchors: "messages" becomes
            // "^messages.properties$". The '.' is not escaped, so it matches any character.
            if (! regex.EndsWith("$"))
                regex += ".properties$";
        }
        return regex;
    }
    /// <summary>
    /// Internal search for a resource manager by facility number
    /// </summary>
    /// <param name="facility"></param>
    /// <exception cref="MissingManifestResourceException">facility not found</exception>
    static ResManagerEx InternalGetRm(UInt32 facility)
    {
        if (gAllMgrs != null)
        {
            foreach (ResManagerEx rm in gAllMgrs)
            {
                // Returns the first registered manager with this number.
                if (facility == rm.Facility)
                    return rm;
            }
        }
        throw new MissingManifestResourceException("Facility not found");
    }


    ///////////////////////////////////////////////////////////////////////////
    // Private member variables

    public static int CULTURE_ZH_CN_LCID = 2052;
    public static int CULTURE_ZH_TW_LCID = 1028;

    // The assemblyResourceDirectory notes that all resource files should be 
    // installed into this shared directory
    private static string kAssemblyResourceDirectory = System.IO.Path.Combine("..", "Shared");
    /// <summary>Case sensitivity regardless of windows or linux
    /// </summary>
    private static bool kCaseInsensitiveOs = true;
    /// <summary>Class level list of all registered resource managers.
    /// </summary>
    static private ArrayList gAllMgrs = null;

    /// <summary>The wrapped resource manager that reads the assembly resources.
    /// </summary>
    private System.Resources.ResourceManager mShadow;
    
    /// <summary>The folder where resource files can be found for this
    /// resource manager
    /// </summary>
    private string mResourceFolder;
    /// <summary>The name of the facility, used for identification, and for
    /// looking up the facility number.
    /// </summary>
    private string mFacilityName;
    /// <summary>The facility number calculated for this resource manager.
    /// </summary>
    private UInt32 mFacility;

    /// <summary>ResManagerEx supports a globally shared culture info
    /// instance.
    /// </summary>
    static private CultureInfo mCultureInfo = CultureInfo.CurrentUICulture;
}

/////////////////////////////////////////////////////////////////////////////
