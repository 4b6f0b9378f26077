/*
 * Keeps export configurations as .ecf JSON files and finds them in three kinds of folder: one
 * beside the executing assembly, a fixed per-user folder under the application data folder, and
 * any folders registered through AddStorePath. StoredConfigurations rescans these folders on every
 * read. Retrieve checks a path against that listing, and Save checks it for an existing name. Save
 * writes into the per-user folder, so configurations found in the other folders can be read but
 * are not replaced by it.
 */
using Welteria.LandaTor.Export.Layouts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Reflection;
using Newtonsoft.Json;

using Welteria.CCTVModel;
using Newtonsoft.Json.Converters;

namespace Welteria.LandaTor.Export
{
    public class ExportConfigurationStore
    {
        /// <summary>
        /// Runs before any static member is used, so storePaths exists before the first
        /// AddStorePath or StoredConfigurations call.
        /// </summary>
        static ExportConfigurationStore()
        {
            storePaths = new List<string>();
        }

        /// <summary>
        /// Paths are kept in the order they are added, and duplicates are not filtered, so a folder
        /// added twice lists its files twice. The path is not checked here; a folder that does not
        /// exist is skipped when listing.
        /// </summary>
        public static void AddStorePath(string path)
        {
            storePaths.Add(path);
            // Changed is never set back to false, so it stays set after the first added path.
            Changed = true;
        }

        public static bool Changed
        {
            get;
            private set;
        }

        private static List<String> storePaths;

        private static String CustomConfigurationStorePath
        {
            get
            {
                // The fixed subfolder is written with backslashes and converted to the platform
                // separator, so the same text gives a nested folder on any system.
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Welteria Defence and Security\LandaTor\ExportConfigurations".Replace('\\', Path.DirectorySeparatorChar));
            }
        }

        private static String DefaultExportConfigurationStorePath
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                if (assembly != null)
                {
                    string assemblyFile = assembly.Location;
                    string assemblyPath = Path.GetDirectoryName(assemblyFile);
                    if (assemblyPath != null)
                    {
                        return Path.Combine(assemblyPath, "ExportConfigurations");
                    }
                }
                // When no assembly folder is found the property is null; Directory.Exists returns
                // false for null, so StoredConfigurations then skips this store.
                return null;
            }
        }

        public static String[] StoredConfigurations
        {
            get
            {
                // The result lists the assembly-folder files first, then the per-user files, then
                // each added store in the order added. It is rebuilt from disk on each get.
                List<String> configurationPaths = new List<string>();
                if (Directory.Exists(DefaultExportConfigurationStorePath))
                {
                    foreach (string path in Directory.EnumerateFiles(DefaultExportConfigurationStorePath, "*.ecf"))
                    {
                        // EnumerateFiles yields paths that already include the absolute store
                        // folder, and Path.Combine returns a rooted second argument unchanged, so
                        // each entry here and in the per-user loop is the full file path.
                        configurationPaths.Add(Path.Combine(DefaultExportConfigurationStorePath, path));
                    }
                }
                if (!Directory.Exists(CustomConfigurationStorePath))
                {
                    Directory.CreateDirectory(CustomConfigurationStorePath);
                }
                foreach (string path in Directory.EnumerateFiles(CustomConfigurationStorePath, "*.ecf"))
                {
                    configurationPaths.Add(Path.Combine(CustomConfigurationStorePath, path));
                }
                foreach (string store in storePaths)
                {
                    if (Directory.Exists(store))
                    {
                        foreach (string path in Directory.EnumerateFiles(store, "*.ecf"))
                        {
                            configurationPaths.Add(Path.Combine(store, path));
                        }
                    }
                }
                return configurationPaths.ToArray();
            }
        }

        /// <summary>
        /// path must be a full path exactly as returned by StoredConfigurations, not a bare
        /// configuration name. A path that is not listed throws; a file that exists but fails to
        /// read or parse is logged and null is returned.
        /// </summary>
        public static ExportConfiguration Retrieve(String path)
        {
            // The path is compared exactly, including case and separators, against a fresh
            // listing.
            String[] paths = StoredConfigurations;
            if (!paths.Contains(path))
            {
                throw new KeyNotFoundException("ExportConfiguration with that name was not found");
            }
            FileStream fs = null;
            try
            {
                // The stream is closed on success here, and in the catch below if reading throws.
                fs = File.Open(path, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs);
                string json = sr.ReadToEnd();
                fs.Close();
                return (ExportConfiguration)JsonConvert.DeserializeObject(json, typeof(ExportConfiguration));
            }
            catch (Exception e)
            {
                if (fs != null)
                    fs.Close();
                Logger.WriteLine(LogLevel.ERROR, "Error deserialising export configuration {0}", path);
                Logger.WriteLine(LogLevel.ERROR, e.ToString());
                return null;
            }
        }

        public static void Save(ExportConfiguration configuration, bool overwrite)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            // The file name is the configuration name plus .ecf; for example, a name of Daily
            // gives Daily.ecf in the per-user folder.
            string path = System.IO.Path.Combine(CustomConfigurationStorePath, configuration.Name + ".ecf");
            // Only the per-user path is compared, so a file with the same name in another store
            // does not block saving. Reading StoredConfigurations here also creates the per-user
            // folder, which File.Open with CreateNew below needs.
            if (StoredConfigurations.Contains(path) && !overwrite)
            {
                throw new ArgumentException("ExportConfiguration with that name already exists");
            }
            // With overwrite set, the old file is deleted first because CreateNew throws if the
            // file still exists. Without overwrite, an existing listed file has already been
            // rejected above.
            if (overwrite && System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
            FileStream fs = System.IO.File.Open(path, FileMode.CreateNew, FileAccess.ReadWrite);
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ExportConfiguration));
            serializer.WriteObject(fs, configuration);
            fs.Close();
        }
    }
}
