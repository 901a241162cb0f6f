// Stand-in for BepInEx's plugin API (the mod loader): [BepInPlugin], [BepInDependency], PluginInfo and BaseUnityPlugin (Info, Config, Logger set before Awake).
using System;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out Version v) ? v : null;
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        internal Type type;
        internal ConfigFile config;
        internal ManualLogSource logger;

        internal static PluginInfo For(Type type, string location)
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
            return metadata == null ? null : new PluginInfo { Metadata = metadata, Location = location, type = type };
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            // The chainloader prepares the plugin it is creating; a plugin added any other way gets the same from its attribute.
            PluginInfo info = Chainloader.loading != null && Chainloader.loading.type == GetType() ? Chainloader.loading : PluginInfo.For(GetType(), GetType().Assembly.Location);
            // If the class has no [BepInPlugin], info is null and this line throws
            // NullReferenceException. BepInEx throws InvalidOperationException naming the missing
            // attribute.
            info.config ??= new ConfigFile(Path.Combine(Chainloader.ConfigPath, info.Metadata.GUID + ".cfg"), true, info.Metadata);
            info.logger ??= new ManualLogSource(info.Metadata.Name);
            Info = info;
            Config = info.config;
            Logger = info.logger;
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}
