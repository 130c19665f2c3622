/*
 * Resolves localized strings by resource key from one merged lookup table. A single instance,
 * built lazily, registers the entry assembly and, recursively, the referenced assemblies that pass
 * ResourceLocator's namespace filter. It creates one ResManagerEx per assembly and copies that
 * manager's strings for the current UI culture into the table, and the first assembly to supply a
 * key keeps it. GetString and the Format overloads read that table, ChangeCulture rebuilds it
 * after the thread's UI culture changes, and ResourceLocation must be set before the first lookup
 * to affect the entry assembly.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace Resources
{
    public class StringTable
    {
        static object resourceLocationLock = new object();
        static object instanceLock = new object();

        /// <summary>
        /// Workstation installation
        /// </summary>
        static string theResourceLocation = "[{0}]../Shared";

        /// <summary>
        /// Managed SSR installation
        /// </summary>
        static string SSRMonitorResourceLocation = "[{0}]";
        /// <summary>
        /// Assemblies whose simple name matches one of these exactly and case-sensitively use the
        /// template without the relative folder instead of ResourceLocation.
        /// </summary>
        static string[] SSRMonitorAssemblies = { "SSRMonitor", "Widget.ClassLibrary", "ProtectionServiceHelper",
                                                   "PublishSubscribeService" };



        /// <summary>
        /// Return the localized string identified by the specified name.
        /// </summary>
        /// <param name="name">Resource Id</param>
        /// <returns>Localized string</returns>
        public static string GetString(string name)
        {
            return Instance.GetLocalizedString(name);
        }

        /// <summary>
        /// Use string.Format to wrap the GetString mechanism.
        /// </summary>
        /// <param name="name">Resource Id</param>
        /// <param name="param">Parameter to replace into the Id string</param>
        /// <returns>Localized string</returns>
        public static string Format(string name, object param)
        {
            // A missing key yields the "Missing String ID" text, which has no placeholders, so the
            // arguments are ignored.
            return string.Format(StringTable.GetString(name), param);
        }

        /// <summary>
        /// Use string.Format to wrap the GetString mechanism.
        /// </summary>
        /// <param name="name">Resource Id</param>
        /// <param name="param1">First parameter to replace into the Id string</param>
        /// <param name="param2">Second parameter to replace into the Id string</param>
        /// <returns>Localized string</returns>
        public static string Format(string name, object param1, object param2)
        {
            return string.Format(StringTable.GetString(name), param1, param2);
        }

        /// <summary>
        /// Use string.Format to wrap the GetString mechanism.
        /// </summary>
        /// <param name="name">Resource Id</param>
        /// <param name="param1">First parameter to replace into the Id string</param>
        /// <param name="param2">Second parameter to replace into the Id string</param>
        /// <param name="param3">Third parameter to replace into the Id string</param>
        /// <returns>Localized string</returns>
        public static string Format(string name, object param1, object param2, object param3)
        {
            return string.Format(StringTable.GetString(name), param1, param2, param3);
        }


        public static string Format(string name, params object[] parameters)
        {
            return string.Format(StringTable.GetString(name), parameters);
        }

        /// <summary>
        /// Reads the culture from the calling thread's CurrentUICulture, so set that first; the
        /// table is cleared and refilled from every registered manager.
        /// </summary>
        public static void ChangeCulture()
        {
            Instance.RebuildStringLookupTable();
        }

        public static void AddDynamicallyLoadedAssembly(Assembly dynamicAssembly)
        {
            // Takes the same lock that guards creation of the instance, so registrations from
            // different threads are serialized; Monitor locks are reentrant, so the nested lock in
            // Instance does not block.
            lock (instanceLock)
            {
                Instance.AddAssembly(dynamicAssembly);
            }
        }

        public static void DisableEntryAssembly()
        {
            // Lets GetLocalizedString search the table even when no entry assembly was found,
            // instead of echoing the key back.
            disableEntryAssembly = true;
        }

        private Dictionary<Assembly, ResManagerEx> mAssemblyToManagerMap =
            new Dictionary<Assembly, ResManagerEx>();

        private static StringTable msStringTable = null;
        private static bool disableEntryAssembly = false;
        private Assembly mEntryAssembly = null;
        /// <summary>
        /// Maps each key to localized text for the current culture; filled incrementally as
        /// assemblies are added and fully rebuilt by ChangeCulture.
        /// </summary>
        private Dictionary<string, string> mStringLookupTable = new Dictionary<string, string>();

        /// <summary>
        /// Constructor privatized for singleton
        /// </summary>
        private StringTable()
        {
            mEntryAssembly = Assembly.GetEntryAssembly();
            if (mEntryAssembly == null)
            {
                return;
            }
            AddAssembly(Assembly.GetEntryAssembly());
        }

        /// <summary>
        /// Return the string identified by name from the strings collected
        /// from all registered assemblies.
        /// </summary>
        private string GetLocalizedString(string name)
        {
            // Without an entry assembly, and unless DisableEntryAssembly was called, the key
            // itself comes back unchanged, so GetString("Title") returns "Title".
            if (!disableEntryAssembly && mEntryAssembly == null)
            {
                return name;
            }

            // check all loaded resources
            string translatedString;
            mStringLookupTable.TryGetValue(name, out translatedString);

            if (translatedString == null)
            {
                Trace.WriteLine(string.Format("[dotNetBase]: String < {0} > not found", name));
                // An unknown key is traced and returned as readable text, so this method never
                // returns null.
                translatedString = "Missing String ID: " + name;
            }

            return translatedString;
        }

        private void RebuildStringLookupTable()
        {
            mStringLookupTable.Clear();
            foreach (KeyValuePair<Assembly, ResManagerEx> item in mAssemblyToManagerMap)
            {
                AddAssemblyStringsToLookupTable(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Adds only keys not already present, so across assemblies the first registered wins and
        /// later duplicates are only traced. The Shadow set is then read for keys still missing,
        /// and each one is logged as an untranslated fallback. Any exception, including a cast
        /// failure on a non-string key or value, ends the scan for this assembly and keeps the
        /// entries added so far.
        /// </summary>
        private void AddAssemblyStringsToLookupTable(Assembly assembly, ResManagerEx assemblyResManager)
        {
            try
            {
                // Reads the set for the current UI culture, allowing it to be created and to fall
                // back to parent cultures.
                ResourceSet resources = assemblyResManager.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true);

                if (resources != null)
                    {
                        IDictionaryEnumerator resourceEnumerator = resources.GetEnumerator();
                        while (resourceEnumerator.MoveNext())
                        {
                            string resourceKey = (string)resourceEnumerator.Key;
                            if (!mStringLookupTable.ContainsKey(resourceKey))
                            {
                                mStringLookupTable[resourceKey] = (string)resourceEnumerator.Value;
                            }
                            else
                            {
                                Trace.WriteLine(string.Format("[dotNetBase]: Duplicate string '{0}' found in '{1}'.", resourceKey, assembly.CodeBase));
                            }
                        }
                    }
                
                resources = assemblyResManager.Shadow.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true);

                if (resources != null)
                {
                    IDictionaryEnumerator resourceEnumerator = resources.GetEnumerator();
                    while (resourceEnumerator.MoveNext())
                    {
                        string resourceKey = (string)resourceEnumerator.Key;
                        if (!mStringLookupTable.ContainsKey(resourceKey))
                        {
                            Trace.WriteLine(string.Format("[dotNetBase]: Missing translated string '{0}' found in '{1}'.", resourceKey, assembly.CodeBase));
                            mStringLookupTable[resourceKey] = (string)resourceEnumerator.Value;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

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

        private static StringTable Instance
        {
            get
            {
                // Built once, by one thread while the others wait. An entry assembly that is null
                // at that moment is not looked up again.
                lock (instanceLock)
                {
                    if (msStringTable == null)
                    {
                        // Lazy initialization will break
                        // if the initial invocation of
                        // GetString occurs but the
                        // EntryAssembly has not been set.

                        msStringTable = new StringTable();
                    }
                }
                return msStringTable;
            }
        }
        /// <summary>
        /// Register the string resources of an assembly and of the assemblies it references.
        /// </summary>
        private void AddAssembly(Assembly assembly)
        {
            if (ResourceLocator.IsAssembly(assembly))
            {
                AssemblyName assemblyName = assembly.GetName();

                string locationString = ResourceLocation;
                // Members of the fixed name list get a location made of the module name alone;
                // other assemblies use the ResourceLocation template.
                if (IsSSRMonitorAssembly(assemblyName.Name))
                {
                    locationString = string.Format(SSRMonitorResourceLocation, assembly.ManifestModule.Name);
                }
                else
                {
                    locationString = string.Format(ResourceLocation, assembly.ManifestModule.Name);
                }

                // The map keeps one manager per assembly, so an assembly reached again through
                // another reference is not loaded twice, though its references are still walked.
                if (!mAssemblyToManagerMap.ContainsKey(assembly))
                {
                    // Falls back to the assembly's simple name when no string resource matches.
                    string stringResourceName = GetStringResourceName(assembly);
                    if (stringResourceName == null)
                    {
                        stringResourceName = assemblyName.Name;
                    }

                    {
                        ResManagerEx resManager =
                            new ResManagerEx(assemblyName.Name, locationString,
                                stringResourceName, assembly);

                        mAssemblyToManagerMap[assembly] = resManager;
                        AddAssemblyStringsToLookupTable(assembly, resManager);
                    }
                }

                AssemblyName[] referencedAssemblies = assembly.GetReferencedAssemblies();
                foreach (AssemblyName referencedAssemblyName in referencedAssemblies)
                {
                    // Uses the same name-then-file fallback as ResourceLocator; references that
                    // fail to load are skipped.
                    Assembly referencedAssembly = ResourceLocator.LoadReferencedAssembly(assembly, referencedAssemblyName);
                    if (referencedAssembly != null)
                    {
                        AddAssembly(referencedAssembly);
                    }
                }
            }
        }

        private bool IsSSRMonitorAssembly(string assemblyName)
        {
            foreach( string name in SSRMonitorAssemblies )
            {
                if ( string.Compare(name, assemblyName, false) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first manifest resource whose name ends with "Strings.resources", ignoring
        /// case, with the ".resources" suffix removed; "App.Strings.resources" gives "App.Strings".
        /// Returns null when none match.
        /// </summary>
        private string GetStringResourceName(Assembly assembly)
        {
            string[] resourceNames = assembly.GetManifestResourceNames();
            foreach (string resourceName in resourceNames)
            {
                if (resourceName.EndsWith("Strings.resources", true, null))
                {
                    return resourceName.Substring(0, resourceName.Length - ".resources".Length);
                }
            }
            return null;
        }
    }
}
