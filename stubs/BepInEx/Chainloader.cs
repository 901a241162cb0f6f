// Stand-in for BepInEx's chainloader (the mod loader's plugin loading): loads every [BepInPlugin] class from the DLLs of a plugins folder, dependencies first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;
#if NET
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.Loader;
#endif

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        internal static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        internal static PluginInfo loading;
        private static readonly ManualLogSource log = new ManualLogSource("BepInEx");

        // Host side: loads the plugins found in pluginsPath (and its subfolders); each plugin's config is configPath/<GUID>.cfg.
        // Dependencies that are present load first; hard dependencies are not enforced.
        public static void Start(string pluginsPath, string configPath)
        {
            ConfigPath = configPath;
            var found = new Dictionary<string, PluginInfo>();
            foreach (string dll in Directory.GetFiles(pluginsPath, "*.dll", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal))
            {
                foreach (Type type in PluginTypes(dll))
                {
                    if (PluginInfo.For(type, dll) is PluginInfo info && !found.ContainsKey(info.Metadata.GUID))
                    {
                        found[info.Metadata.GUID] = info;
                    }
                }
            }
            var sorted = new List<PluginInfo>();
            void Visit(PluginInfo info)
            {
                if (found.Remove(info.Metadata.GUID))
                {
                    foreach (BepInDependency dependency in info.type.GetCustomAttributes(typeof(BepInDependency), true))
                    {
                        if (found.TryGetValue(dependency.DependencyGUID, out PluginInfo needed))
                        {
                            Visit(needed);
                        }
                    }
                    sorted.Add(info);
                }
            }
            found.Values.ToList().ForEach(Visit);

            var manager = new GameObject("BepInEx_Manager");
            foreach (PluginInfo info in sorted)
            {
                log.LogInfo($"Loading [{info.Metadata.Name} {info.Metadata.Version}]");
                PluginInfos[info.Metadata.GUID] = info;
                loading = info;
                try
                {
                    info.Instance = (BaseUnityPlugin)manager.AddComponent(info.type);
                }
                finally
                {
                    loading = null;
                }
            }
        }

        private static IEnumerable<Type> PluginTypes(string path)
        {
            Assembly assembly;
            try
            {
                assembly = Load(path);
            }
            catch (Exception e) when (e is BadImageFormatException || e is IOException)
            {
                assembly = null;
            }
            Type[] types;
            try
            {
                types = assembly?.GetTypes() ?? Type.EmptyTypes;
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => t.IsClass && !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t));
        }

        // Only DLLs referencing BepInEx can hold plugins; others are skipped (null) without being loaded.
        private static Assembly Load(string path)
        {
#if NET
            string name;
            using (var pe = new PEReader(File.OpenRead(path)))
            {
                MetadataReader md = pe.HasMetadata ? pe.GetMetadataReader() : null;
                if (md == null || !md.IsAssembly || !md.AssemblyReferences.Any(r => md.GetString(md.GetAssemblyReference(r).Name) == "BepInEx"))
                {
                    return null;
                }
                name = md.GetString(md.GetAssemblyDefinition().Name);
            }
            // Into the load context holding BepInEx, reusing an assembly of that name it already holds.
            AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(typeof(Chainloader).Assembly);
            return context.Assemblies.FirstOrDefault(a => a.GetName().Name == name) ?? context.LoadFromAssemblyPath(Path.GetFullPath(path));
#else
            return Assembly.LoadFrom(path);
#endif
        }
    }
}
