using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EvmeDex.Platform.SourceControl
{
    /// <summary>
    /// This class is responsible for loading source control plugins via MEF.
    /// </summary>
    public static class SourceControlResolver
    {
        public const string PluginsSubFolder = @"Plugins";
        public const string PluginSubFolderExtension = @".Plugin";

        private static AggregateCatalog s_catalog;
        private static CompositionContainer s_container;
        private static ConcurrentDictionary<ISourceControlIdentity, SourceControlModule> s_modules;

        /// <summary>
        /// The executing, entry and calling assemblies are each added at most once; adding the same
        /// assembly twice would duplicate its exports.
        /// </summary>
        static SourceControlResolver()
        {
            s_modules = new ConcurrentDictionary<ISourceControlIdentity, SourceControlModule>();

            // Initialize MEF with the Plugin assemblies.
            s_catalog = new AggregateCatalog();

            var executingAssembly = Assembly.GetExecutingAssembly();
            if (executingAssembly != null)
            {
                s_catalog.Catalogs.Add(new AssemblyCatalog(executingAssembly));
            }

            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null && executingAssembly != entryAssembly)
            {
                s_catalog.Catalogs.Add(new AssemblyCatalog(entryAssembly));
            }

            // In a static constructor the calling assembly is whoever first touched this class, so
            // the catalog set depends on first use.
            var callingAssembly = Assembly.GetCallingAssembly();
            if (callingAssembly != null && executingAssembly != callingAssembly && entryAssembly != callingAssembly)
            {
                s_catalog.Catalogs.Add(new AssemblyCatalog(callingAssembly));
            }

            // The second argument enables thread-safe composition, since plugins can be added and
            // queried from different threads.
            s_container = new CompositionContainer(s_catalog, true);
            // All module registration flows through this handler; adding a catalog triggers it,
            // and nothing fills s_modules elsewhere.
            s_container.ExportsChanged += OnContainerExportsChanged;
        }

        /// <summary>
        /// Automatically scans the Plugins folder. 
        /// If there is a folder ending with ".Plugin" then it loads it.
        /// </summary>
        public static void LoadPlugins()
        {
            var path = Path.Combine(Path.GetDirectoryName(Util.GetExecutingAssemblyFilePath()), PluginsSubFolder);

            if (Directory.Exists(path))
            {
                // Only subfolders whose names end in ".Plugin", in any case, are loaded; other
                // folders under Plugins are ignored.
                var subFolders = from d in Directory.EnumerateDirectories(path)
                                 where d.EndsWith(PluginSubFolderExtension, StringComparison.InvariantCultureIgnoreCase)
                                 select d;

                foreach (var subFolder in subFolders)
                {
                    LoadModules(subFolder);
                }
            }
        }

        /// <summary>
        /// Finds the Plugins in the given path, and loads them.
        /// This will also look for new plugins as they are added to the 
        /// location, so it is safe to call this more than once, or to call
        /// it on very large directories/structures.
        /// </summary>
        /// <param name="path">The plugin folder to load from.</param>
        public static void LoadModules(string path)
        {
            try
            {
                // Adding the catalog raises ExportsChanged synchronously, which registers the new
                // modules before this returns.
                s_catalog.Catalogs.Add(new DirectoryCatalog(path));
            }
            catch (InvalidOperationException opEx)
            {
                Platform.Logging.Logger.Log.Exception(opEx);
                // MEF can wrap type-load failures in InvalidOperationException; the inner loader
                // exceptions name the actual missing dependencies.
                ReflectionTypeLoadException loadEx = opEx.InnerException as ReflectionTypeLoadException;
                if (loadEx != null)
                {
                    Platform.Logging.Logger.Log.Exception(loadEx);
                    // LoaderExceptions can contain null entries, hence the check.
                    foreach (var ex in loadEx.LoaderExceptions)
                    {
                        if (ex != null)
                        {
                            Platform.Logging.Logger.Log.Exception(ex);
                        }
                    }
                }
            }
            catch (ReflectionTypeLoadException loadEx)
            {
                Platform.Logging.Logger.Log.Exception(loadEx);
                foreach (var ex in loadEx.LoaderExceptions)
                {
                    if (ex != null)
                    {
                        Platform.Logging.Logger.Log.Exception(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Platform.Logging.Logger.Log.Exception(ex);
            }
        }

        /// <summary>
        /// Returns whether or not there are any modules loaded.
        /// </summary>
        public static bool HasModulesLoaded
        {
            get { return !s_modules.IsEmpty; }
        }

        /// <summary>
        /// Returns all the valid SourceControlPluginIdentity structs for the modules that are loaded.
        /// </summary>
        public static IList<ISourceControlIdentity> GetModuleIdentities()
        {
            return s_modules.Keys.ToList();
        }

        /// <summary>
        /// Returns the SourceControlModule for the given identity, or null if not loaded.
        /// </summary>
        /// <param name="identity"></param>
        /// <returns></returns>
        public static SourceControlModule GetSourceControlModule(ISourceControlIdentity identity)
        {
            SourceControlModule module;

            // The ContainsKey check is redundant with TryGetValue; TryGetValue alone decides the
            // result. A null identity throws.
            if (s_modules.ContainsKey(identity) && s_modules.TryGetValue(identity, out module))
            {
                return module;
            }

            return null;
        }

        /// <summary>
        /// Finds the matching repository.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <returns></returns>
        public static SourceControlRepository GetCurrentSourceControlRepository(string localPath)
        {
            if (string.IsNullOrWhiteSpace(localPath))
            {
                return null;
            }

            // Plugins are probed in dictionary order and the first that claims the path wins; that
            // order is not defined.
            foreach (ISourceControlIdentity identity in GetModuleIdentities())
            {
                SourceControlModule module = GetSourceControlModule(identity);
                if (module != null && module.IsUnderSourceControl(localPath))
                {
                    // Can still return null if the claiming plugin yields no repository; later
                    // plugins are not tried then.
                    return module.GetSourceControlRepository(localPath);
                }
            }
            return null;
        }

        private static void OnContainerExportsChanged(object sender, ExportsChangeEventArgs e)
        {
            foreach (ExportDefinition ex in e.RemovedExports)
            {
                // The removal key is rebuilt from metadata; this only works if
                // SourceControlIdentity compares by value.
                SourceControlIdentity id = new SourceControlIdentity(ex.Metadata["Identifier"] as string, ex.Metadata["Specifier"] as string);
                SourceControlModule removedModule;
                s_modules.TryRemove(id, out removedModule);
            }

            if (e.AddedExports.Any())
            {
                // A fresh loader re-imports every module, so existing entries are replaced with
                // new wrappers each time exports are added.
                SourceModuleLoader loader = new SourceModuleLoader();
                s_container.ComposeParts(loader);

                foreach (var module in loader.LoadSourceControlModules())
                {
                    // AddOrUpdate keeps one module per identity; a later plugin with the same
                    // identity overwrites the earlier one.
                    s_modules.AddOrUpdate(new SourceControlIdentity(module.Identity), module, (k, value) => module);
                }
            }
        }
    }
}
