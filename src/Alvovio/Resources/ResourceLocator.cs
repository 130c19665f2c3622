  /*
   * Maps manifest resource names to the assemblies that embed them, so a caller can open a
   * resource stream by name alone. A single instance, created on first use, scans the entry
   * assembly and then, recursively, the referenced assemblies of every qualifying assembly. An
   * assembly qualifies only if one of its exported types has a namespace starting with "alvovio"
   * in lower case. Assemblies loaded at runtime go through the same walk via
   * AddDynamicallyLoadedAssembly, and any later assembly with a duplicate resource name replaces
   * the earlier map entry.
   */
  using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;

namespace Alvovio.Resources
{
    public class ResourceLocator
    {
        /// <summary>
        /// Created by GetReference on the first call of either public method; the constructor
        /// performs the initial scan at that moment.
        /// </summary>
        private static ResourceLocator msResourceLocator;

        private Assembly mEntryAssembly;

        /// <summary>
        /// When two assemblies embed the same resource name, the one scanned last wins.
        /// </summary>
        private Dictionary<string, Assembly> mResourceNameToAssemblyMap = new Dictionary<string, Assembly>();
        /// <summary>
        /// Assemblies already scanned, so reference cycles and shared references are walked once.
        /// </summary>
        private List<Assembly> mAlvovioResourceAssemblies = new List<Assembly>();

        public static Stream GetManifestResourceStream(string resourceName)
        {
            // Returns null when no scanned assembly holds the name.
            return GetReference().GetManifestResourceStreamImpl(resourceName);
        }

        public static void AddDynamicallyLoadedAssembly(Assembly dynamicAssembly)
        {
            GetReference().FindAlvovioResources(dynamicAssembly);
        }

        /// <summary>
        /// Any exception while reading exported types makes the assembly count as non-qualifying
        /// rather than propagating.
        /// </summary>
        internal static bool IsAlvovioAssembly(Assembly assembly)
        {
            try
            {
                Type[] types = assembly.GetExportedTypes();

                foreach (Type type in types)
                {
                    if (type.Namespace != null && type.Namespace.ToLower().StartsWith("alvovio"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Tries normal resolution by name first, then a file "&lt;Name&gt;.dll" beside the
        /// referencing assembly; returns null when both fail.
        /// </summary>
        internal static Assembly LoadReferencedAssembly(Assembly assembly, AssemblyName referencedAssemblyName)
        {
            Assembly referencedAssembly = null;

            try
            {
                referencedAssembly = Assembly.Load(referencedAssemblyName);
            }
            catch (Exception)
            {
            }

            if (referencedAssembly == null)
            {
                try
                {
                    string path = Path.Combine(Path.GetDirectoryName(assembly.Location), referencedAssemblyName.Name + ".dll");
                    referencedAssembly = Assembly.LoadFrom(path);
                }
                catch (Exception)
                {
                }
            }

            return referencedAssembly;
        }

        private ResourceLocator()
        {
            mEntryAssembly = Assembly.GetEntryAssembly();
            // With no entry assembly the map starts empty and is filled only by
            // AddDynamicallyLoadedAssembly.
            if (mEntryAssembly == null)
            {
                return;
            }
            FindAlvovioResources(mEntryAssembly);
        }

        private Stream GetManifestResourceStreamImpl(string resourceName)
        {
            if (mResourceNameToAssemblyMap.ContainsKey(resourceName))
            {
                return mResourceNameToAssemblyMap[resourceName].GetManifestResourceStream(resourceName);
            }
            return null;
        }

        private void FindAlvovioResources(Assembly assembly)
        {
            if (IsAlvovioAssembly(assembly))
            {
                if (!mAlvovioResourceAssemblies.Contains(assembly))
                {
                    mAlvovioResourceAssemblies.Add(assembly);

                    string[] resourceNames = assembly.GetManifestResourceNames();

                    foreach (string resourceName in resourceNames)
                    {
                        mResourceNameToAssemblyMap[resourceName] = assembly;
                    }

                    // References are followed only from qualifying assemblies, so a non-qualifying
                    // assembly ends the walk along that branch.
                    AssemblyName[] refAssemblies = assembly.GetReferencedAssemblies();

                    foreach (AssemblyName refAssemblyName in refAssemblies)
                    {
                        Assembly refAssembly = LoadReferencedAssembly(assembly, refAssemblyName);

                        if (refAssembly != null)
                        {
                            FindAlvovioResources(refAssembly);
                        }
                    }
                }
            }
        }

        private static ResourceLocator GetReference()
        {
            if (msResourceLocator == null)
            {
                msResourceLocator = new ResourceLocator();
            }
            return msResourceLocator;
        }
    }
}
