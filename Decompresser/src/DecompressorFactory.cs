/*
 * Keeps one shared, case-insensitive map from file extension to a Decompressor plugin found by
 * reflection. The constructor scans the Plugins folder under the current directory and its direct
 * subfolders, loads each DLL there, and instantiates every non-interface type assignable to
 * Decompressor that can be created without arguments. A folder holding removeplugin.txt is deleted
 * during that first scan and only skipped on later rescans. Callers then look up a plugin by the
 * extension in a CompressedFileInfo's snapshot; the first plugin found for an extension wins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FileHolder;
using Plugin;

// ReSharper disable MemberCanBePrivate.Global PossibleMultipleEnumeration

namespace Decompresser
{
    public class DecompressorFactory
    {
        private readonly Dictionary<string, Decompressor> _decompressors;
        /// <summary>
        /// True only while the constructor's scan runs; Assemblies reads it to choose between
        /// deleting and skipping a marked folder.
        /// </summary>
        private bool _isFirstLoad = true;
        private static DecompressorFactory _instance;
        private static readonly object _lockObj = new object();
        public string PluginPath
        {
 
            // Same path as PluginDirectoryPath; both depend on the process's current directory at
            // the time of the call.
            get { return string.Format("{0}\\{1}", Environment.CurrentDirectory, "Plugins"); }
        }

        public static DecompressorFactory Instance
        {
            get
            {
                // The outer check avoids taking the lock once the instance exists; the inner check
                // stops two threads that both saw null from each building a factory.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new DecompressorFactory();
                        }
                    }
                }

                return _instance;
            }
        }

        private DecompressorFactory()
        {
            _decompressors = new Dictionary<string, Decompressor>(StringComparer.InvariantCultureIgnoreCase);
            LoadDecompressors();
            _isFirstLoad = false;
        }

        public void RescanDecompressors()
        {
            // Clearing must come first: Decompressors returns the cached values whenever the map
            // is non-empty, so without it a rescan would only re-add the existing plugins and find
            // no new ones.
            _decompressors.Clear();
            LoadDecompressors();
        }

        private void LoadDecompressors()
        {
            foreach (var decompressor in Decompressors)
            {
                // With a duplicate extension, the first plugin enumerated is kept; because the key
                // comparison ignores case, ".ZIP" and ".zip" count as the same key.
                if (!_decompressors.ContainsKey(decompressor.Extension))
                    _decompressors.Add(decompressor.Extension, decompressor);
            }
        }

        public IEnumerable<Decompressor> Decompressors
        {
            get
            {
                // A lazy iterator: the scan happens only as the caller enumerates, and each
                // enumeration while the map is empty loads assemblies and creates fresh instances
                // again.
                if (_decompressors != null && _decompressors.Values.Count > 0)
                {
                    foreach (var dc in _decompressors.Values)
                    {
                        yield return dc;
                    }
                }
                else
                {
                    var baseType = typeof(Decompressor);

                    foreach (var assembly in Assemblies)
                    {
                        if (assembly == null)
                            continue;

                        var types = new List<Type>();
                        // If GetTypes throws, for example because a dependency cannot be resolved,
                        // the list stays empty and that whole assembly contributes nothing.
                        try
                        {
                            // its because External Files
                            types.AddRange(assembly.GetTypes());
                        }
                        catch (Exception)
                        {
                            // ignored
                        }

                        foreach (var type in types)
                        {
                            var isAssignable = baseType.IsAssignableFrom(type);
                            // IsAssignableFrom is also true for Decompressor itself, so the base
                            // type is tried too whenever it appears in a scanned assembly.
                            if (!isAssignable || type.IsInterface) continue;

                            Decompressor decompresser = null;
                            try
                            {
                                // Types with no parameterless constructor, or abstract ones, make
                                // CreateInstance throw; the exception is swallowed and the type is
                                // skipped.
                                decompresser = Activator.CreateInstance(type) as Decompressor;
                            }
                            catch (Exception)
                            {
                                // ignored
                            }
                            if (decompresser == null) continue;

                            yield return decompresser;
                        }
                    }
                }
            }
        }

        private IEnumerable<Assembly> Assemblies
        {
            get
            {
                DirectoryUtility.EnsureDirectoryExist(PluginDirectoryPath);

                var dirConfig = new DirectoryInfo(PluginDirectoryPath);
                // Only the root folder and its direct children are searched; DLLs nested deeper
                // are never loaded.
                var dirs = new List<DirectoryInfo> { dirConfig };
                // add child directory
                dirs.AddRange(dirConfig.GetDirectories());

                foreach (var dir in dirs)
                {
                    // The marker match is exact and case-sensitive, so "RemovePlugin.txt" does not
                    // count.
                    var removePluginFile = dir.GetFiles().FirstOrDefault(f => f.Name.Equals("removeplugin.txt"));

                    // remove this plugin files
                    if (_isFirstLoad && removePluginFile != null)
                    {
                        DirectoryUtility.DeleteFolder(dir.FullName);
                        continue;
                    }

                    // check if remove plugin file available
                    if (removePluginFile != null) continue;

                    foreach (var item in dir.GetFiles("*.dll"))
                    {
                        Assembly assembly = null;
                        try
                        {
                            // A file that fails to load as an assembly is ignored, so one bad DLL
                            // does not stop the rest of the scan.
                            assembly = Assembly.LoadFrom(item.FullName);
                        }
                        catch (Exception)
                        {
                        }

                        if (assembly == null) continue;

                        yield return assembly;
                    }
                }
            }
        }

        private string PluginDirectoryPath { get { return Environment.CurrentDirectory + "\\Plugins"; } }

        public bool IsThereAnAvilablePluginForThisFileType(string extension)
        {
            // A null or empty extension returns false instead of reaching the dictionary; any
            // other value must equal a plugin's Extension, ignoring case.
            return !string.IsNullOrEmpty(extension) && _decompressors.ContainsKey(extension);
        }

        public Decompressor GetDecompressor(CompressedFileInfo compressedFileInfo)
        {
            // Every missing piece yields null instead of an exception, so callers must check the
            // result before unpacking.
            if (compressedFileInfo == null || compressedFileInfo.CompactFileInfo == null || string.IsNullOrEmpty(compressedFileInfo.CompactFileInfo.FileExtension)) return null;

            Decompressor decompressor;
            return _decompressors.TryGetValue(compressedFileInfo.CompactFileInfo.FileExtension, out decompressor) ? decompressor : null;
        }

    }
}
