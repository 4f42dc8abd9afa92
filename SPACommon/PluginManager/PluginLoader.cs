using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PluginManager
{
    /// <summary>
    /// Finds the plug-ins in the assemblies of the application folder.
    /// </summary>
    public class PluginLoader
    {
        /// <summary>
        /// One instance of each public concrete type implementing T; types that cannot load here are skipped.
        /// </summary>
        public List<T> GetPluginList<T>(Type pluginType)
        {
            List<T> plugins = new List<T>();
            string folder = AppDomain.CurrentDomain.BaseDirectory;

            // Files are sorted so plug-ins come back in the same order every run. GetFiles gives
            // no order of its own.
            foreach (string file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // The types that did load are kept. Those that failed are null in the array
                    // and skipped below.
                    types = ex.Types;
                }
                catch (Exception)
                {
                    // Any other load failure, such as a DLL that is not a .NET assembly, skips the
                    // whole file.
                    continue;
                }

                foreach (Type type in types)
                {
                    try
                    {
                        // A public parameterless constructor is required because
                        // Activator.CreateInstance below takes no arguments.
                        if (type == null || !type.IsPublic || type.IsAbstract || type.IsInterface || !pluginType.IsAssignableFrom(type)
                            || type.GetConstructor(Type.EmptyTypes) == null)
                        {
                            continue;
                        }
                        // If the type implements pluginType but not T, the cast throws and the
                        // catch skips it. Each call makes new instances.
                        plugins.Add((T)Activator.CreateInstance(type));
                    }
                    catch (Exception)
                    {
                        // a type that cannot load on this runtime is not a plug-in here
                    }
                }
            }
            return plugins;
        }
    }
}
