/*
 * Maps embedded resource names to the assemblies that contain them, so a resource can be opened by
 * name alone. A single instance, created lazily, scans the entry assembly and, recursively, every
 * referenced assembly that passes a namespace-prefix filter, recording each manifest resource
 * name. Further assemblies can be added later through AddDynamicallyLoadedAssembly. StringTable
 * reuses the filter and the referenced-assembly loader.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Resources
{
    public class ResourceLocator
    {
        /// <summary>
        /// Get a reference to a specific resource embedded in an assembly  
        /// </summary>
        public static System.IO.Stream GetManifestResourceStream(string resourceName)
        {
            // Returns null when no scanned assembly carries the name, including when the entry
            // assembly was null and nothing has been added.
            return GetReference().GetManifestResourceStreamImpl(resourceName);
        }

        public static void AddDynamicallyLoadedAssembly(Assembly dynamicAssembly)
        {
            GetReference().FindResources(dynamicAssembly);
        }

        /// <summary>
        /// True when at least one exported type has a namespace starting with one of a fixed set of
        /// prefixes; the first four are compared after lower-casing, the rest case-sensitively. An
        /// assembly whose exported types cannot be read counts as false, and a rejected assembly's
        /// references are not scanned either.
        /// </summary>
        internal static bool IsAssembly(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetExportedTypes();
            }
            catch (System.Exception)
            {
                return false; // Skip assemblies that don't have any exports
            }
            foreach (Type exportedType in types)
            {
                if (exportedType.Namespace != null)
                {
                    if (
                        exportedType.Namespace.ToLower().StartsWith("vpro") || 
                        exportedType.Namespace.ToLower().StartsWith("ui") ||
                        exportedType.Namespace.ToLower().StartsWith("security") ||
                        exportedType.Namespace.ToLower().StartsWith("framework") ||
                        exportedType.Namespace.StartsWith("VSRVxUpdate") ||
                        exportedType.Namespace.StartsWith("GIR") ||
                        exportedType.Namespace.StartsWith("Com.SSRMonitor") ||
                        exportedType.Namespace.StartsWith("ProtectionServiceHelper") ||
                        exportedType.Namespace.StartsWith("VProService.Client") ||
                        exportedType.Namespace.StartsWith("PublishSubscribeService") ||
                        exportedType.Namespace.StartsWith("HostService")
                        )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tries loading by name first, then falls back to a file named after the reference with a
        /// .dll extension in the referencing assembly's directory; both failures are swallowed and
        /// yield null.
        /// </summary>
        internal static Assembly LoadReferencedAssembly(Assembly assembly, AssemblyName referencedAssemblyName)
        {
            Assembly referencedAssembly = null;
            try
            {
                referencedAssembly = Assembly.Load(referencedAssemblyName);
            }
            catch (System.Exception)
            {
            }
            if (referencedAssembly == null)
            {
                try
                {
                    referencedAssembly = Assembly.LoadFrom(
                        System.IO.Path.Combine(System.IO.Path.GetDirectoryName(assembly.Location), referencedAssemblyName.Name + ".dll"));
                }
                catch (System.Exception)
                {
                }
            }
            return referencedAssembly;
        }

        /// <summary>
        /// When two assemblies embed the same resource name, the one scanned last wins.
        /// </summary>
        private Dictionary<string, Assembly> mResourceNameToAssemblyMap = new Dictionary<string, Assembly>();
        /// <summary>
        /// Assemblies already scanned; each is added before recursing, so reference cycles and
        /// shared references are visited once.
        /// </summary>
        private List<Assembly> mResourceAssemblies = new List<Assembly>();

        private static ResourceLocator msResourceLocator = null;
        private Assembly mEntryAssembly = null;

        /// <summary>
        /// Constructor privatized for singleton
        /// </summary>
        private ResourceLocator()
        {
            mEntryAssembly = Assembly.GetEntryAssembly();
            if (mEntryAssembly == null)
            {
                // Without an entry assembly nothing is scanned here, and lookups return null until
                // assemblies are added explicitly.
                return;
            }

            FindResources(mEntryAssembly);
        }

        /// <summary>
        /// Locate the specified embedded resource within the registered assemblies.
        /// </summary>
        private System.IO.Stream GetManifestResourceStreamImpl(string resourceName)
        {
            if (mResourceNameToAssemblyMap.ContainsKey(resourceName))
            {
                return mResourceNameToAssemblyMap[resourceName].GetManifestResourceStream(resourceName);
            }
            return null;
        }

        private void FindResources(Assembly assembly)
        {
            if (IsAssembly(assembly) && !mResourceAssemblies.Contains(assembly))
            {
                mResourceAssemblies.Add(assembly);

                // Locate all embedded resources associated with this assembly...
                {
                    string[] resourceNames = assembly.GetManifestResourceNames();
                    foreach (string resourceName in resourceNames)
                    {
                        mResourceNameToAssemblyMap[resourceName] = assembly;
                    }
                }

                // Recursively scan all referenced assemblies as well...
                {
                    AssemblyName[] referencedAssemblies = assembly.GetReferencedAssemblies();
                    foreach (AssemblyName referencedAssemblyName in referencedAssemblies)
                    {
                        // A reference that cannot be loaded is skipped without stopping the scan
                        // of the others.
                        Assembly referencedAssembly = LoadReferencedAssembly(assembly, referencedAssemblyName);
                        if (referencedAssembly != null)
                        {
                            FindResources(referencedAssembly);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Get a reference to the singleton
        /// </summary>
        private static ResourceLocator GetReference()
        {
            // Created on the first call of either public method and kept afterwards; its scan of
            // the entry assembly happens only at that moment.
            if (msResourceLocator == null)
            {
                // Lazy initialization will break
                // if the initial invocation of
                // GetManifestResourceStream occurs
                // but the EntryAssembly has not
                // been set.
                msResourceLocator = new ResourceLocator();
            }
            return msResourceLocator;
        }
    }
}
