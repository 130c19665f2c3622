using System;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Alvovio.Resources
{
    /// <summary>
    /// This class holds all the strings in dotnet that gets translated as part of dotnet localization.
    /// Using dotnet classes ResourceManager, an instance of this class navigates to the
    /// desired resources, decompiles them and aggregates them into one large private variable.
    /// When needed for localization, this class can be referenced from whatever dotnet
    /// local instance exists and can be passed in for reading. In such a case, this class
    /// will be able to read all the entries and will know how to decipher all the strings
    /// that were localized.
    /// </summary>
    public class StringTable
    {
        /// <summary>
        /// Lookups use the lazily built shared instance. An unknown name gives "Missing String ID:
        /// &lt;name&gt;" rather than null or an exception.
        /// </summary>
        public static string GetString(string name)
        {
            return Instance.GetLocalizedString(name);
        }

        /// <summary>
        /// The looked-up translation is the format string. If a translation uses {1} with this
        /// one-argument overload, string.Format throws FormatException.
        /// </summary>
        public static string Format(string name, object param)
        {
            return string.Format(GetString(name), param);
        }

        public static string Format(string name, object param1, object param2)
        {
            return string.Format(GetString(name), param1, param2);
        }

        public static string Format(string name, object param1, object param2, object param3)
        {
            return string.Format(GetString(name), param1, param2, param3);
        }

        public static string Format(string name, params object[] parameters)
        {
            return string.Format(GetString(name), parameters);
        }

        /// <summary>
        /// Call this after changing the thread's CurrentUICulture. The table is rebuilt for that
        /// culture from every assembly registered so far.
        /// </summary>
        public static void ChangeCulture()
        {
            Instance.RebuildStringLookupTable();
        }

        /// <summary>
        /// Registers the assembly and the Alvovio assemblies it references. An assembly already in
        /// the map is not read again, but its references are still walked.
        /// </summary>
        public static void AddDynamicallyLoadedAssembly(Assembly dynamicAssembly)
        {
            lock (instanceLock)
                Instance.AddAlvovioAssembly(dynamicAssembly);
        }

        /// <summary>
        /// Once set, lookups read the table even when there is no entry assembly. Dynamically added
        /// assemblies can then still be used.
        /// </summary>
        public static void DisableEntryAssembly()
        {
            disableEntryAssembly = true;
        }

        private Dictionary<Assembly, ResManagerEx> mAssemblyToManagerMap = new Dictionary<Assembly, ResManagerEx>();
        private Dictionary<string, string> mStringLookupTable = new Dictionary<string, string>();
        private StringTable()
        {
            mEntryAssembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly can return null, for example when the process was started from
            // unmanaged code. In that case nothing is registered here.
            if (mEntryAssembly == null) return;
            AddAlvovioAssembly(Assembly.GetEntryAssembly());
        }

        private String GetLocalizedString(String name)
        {
            // With no entry assembly and the flag unset, the key itself comes back as the display
            // text.
            if (!disableEntryAssembly && mEntryAssembly == null) return name;
            string val;
            mStringLookupTable.TryGetValue(name, out val);
            if (val == null)
            {
                Trace.WriteLine(string.Format("[dotNetBase]: String < {0} > not found", name));
                val = "Missing String ID: " + name;
            }
            return val;
        }

        /// <summary>
        /// Clearing first stops strings of the previous culture from surviving. Entries are
        /// re-added in map order, so for a duplicate key the first assembly enumerated wins.
        /// </summary>
        private void RebuildStringLookupTable()
        {
            mStringLookupTable.Clear();
            foreach (KeyValuePair<Assembly, ResManagerEx> pair in mAssemblyToManagerMap)
                AddAssemblyStringsToLookupTable(pair.Key, pair.Value);
        }

	/// <summary>
	/// Helper function used to navigate the current Assembly (whose reference has been
	/// passed into this function) and translate all the strings stored within.
	/// </summary>
	/// <param name="assembly"></param>
	/// <param name="assemblyResManager"></param>
        private void AddAssemblyStringsToLookupTable(Assembly assembly, ResManagerEx assemblyResManager)
        {
            try
            {
                // createIfNotExists and tryParents are both true, so a missing specific culture
                // falls back through its parents to the neutral resources.
                ResourceSet resourceSet = assemblyResManager.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true);
                if (resourceSet != null)
                {
                    System.Collections.IDictionaryEnumerator enumerator = resourceSet.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        // A non-string resource value makes the value cast throw. The catch below
                        // then drops the rest of this assembly's strings.
                        string key = (string)enumerator.Key;
                        // The first assembly to supply a key keeps it; later duplicates are only
                        // traced.
                        if (!mStringLookupTable.ContainsKey(key))
                        {
                            mStringLookupTable[key] = (string)enumerator.Value;
                        }
                        else
                        {
                            Trace.WriteLine(string.Format("[dotNetBase]: Duplicate string '{0}' found in '{1}'.", key, assembly.CodeBase));
                        }
                    }
                }

                // Add "shadow" (missing) strings
                resourceSet = assemblyResManager.Shadow.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true);
                if (resourceSet != null)
                {
                    System.Collections.IDictionaryEnumerator enumerator = resourceSet.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        string key = (string)enumerator.Key;
                        // Shadow values fill only keys still absent, so a translated string from
                        // any assembly already loaded takes precedence.
                        if (!mStringLookupTable.ContainsKey(key))
                        {
                            Trace.WriteLine(string.Format("[dotNetBase]: Missing translated string '{0}' found in '{1}'.", key, assembly.CodeBase));
                            mStringLookupTable[key] = (string)enumerator.Value;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // absorb the exception because it most likely means that there are no string;
                // tables for the assembly
                return;
            }
        }

        /// <summary>
        /// {0} receives the assembly's manifest module name, e.g. "Foo.dll" gives
        /// "[Foo.dll]../Shared". Set it before the first lookup, because assemblies registered
        /// earlier keep the location they were built with.
        /// </summary>
        public static string ResourceLocation
        {
            get
            {
                lock (resourceLocationLock)
                {
                    return theResourceLocation;
                }
            }
            set
            {
                lock (resourceLocationLock)
                {
                    theResourceLocation = value;
                }
            }
        }

        /// <summary>
        /// Recursively search through the referenced assemblies of a given assembly looking for
        /// new Alvovio assemblies.  Create a ResManager for each one found.
        /// </summary>
        /// <param name="assembly"></param>
        private void AddAlvovioAssembly(Assembly assembly)
        {
            // Assemblies that are not Alvovio assemblies are neither registered nor walked.
            if (ResourceLocator.IsAlvovioAssembly(assembly))
            {
                AssemblyName assemblyName = assembly.GetName();
                string resLoc = string.Format(ResourceLocation, assembly.ManifestModule.Name);

                if (!mAssemblyToManagerMap.ContainsKey(assembly))
                {
                    // Falls back to the simple assembly name when no manifest resource ends in
                    // "Strings.resources".
                    string baseName = GetStringResourceName(assembly);
                    if (baseName == null) baseName = assemblyName.Name;

                    ResManagerEx rm = new ResManagerEx(assemblyName.Name, resLoc, baseName, assembly);

                    mAssemblyToManagerMap[assembly] = rm;
                    // Strings are read for the UI culture current at registration time.
                    AddAssemblyStringsToLookupTable(assembly, rm);
                }

                foreach (AssemblyName referencedAssembly in assembly.GetReferencedAssemblies())
                {
                    Assembly refAssembly = ResourceLocator.LoadReferencedAssembly(assembly, referencedAssembly);
                    if (refAssembly != null)
                        AddAlvovioAssembly(refAssembly);
                }
            }
        }

        /// <summary>
        /// Find the main string table name for a given assembly.
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        private string GetStringResourceName(Assembly assembly)
        {
            string[] resourceNames = assembly.GetManifestResourceNames();
            foreach (string name in resourceNames)
            {
                // The match ignores case. "Foo.Properties.Strings.resources" gives the base name
                // "Foo.Properties.Strings", and the first match in manifest order wins.
                if (name.EndsWith("Strings.resources", true, null))
                {
                    return name.Substring(0, name.Length - ".resources".Length);
                }
            }
            return null;
        }

        static StringTable msStringTable = null;
        static object instanceLock = new Object();
        static object resourceLocationLock = new Object();

        static string theResourceLocation = "[{0}]../Shared";
        static bool disableEntryAssembly = false;

	/// <summary>
	/// Instance property used to control the launching or refreshing of the translation of all
	/// the strings within the assemblies found in the entry assembly.
	/// </summary>
        static StringTable Instance
        {
            get
            {
                // One table for all threads: the first lookups or registrations wait for it.
                lock (instanceLock)
                {
                    // Construction runs under the lock, so the entry assembly is registered only
                    // once.
                    if (msStringTable == null) msStringTable = new StringTable();
                }
                return msStringTable;
            }
        }

	/// <summary>
	/// Controls the reference of the entry assembly, which simply references the
	/// assembly that launched the calling code.
	/// </summary>
        Assembly mEntryAssembly;
    }
}
