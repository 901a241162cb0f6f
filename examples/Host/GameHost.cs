// The host's part: lays out a game folder and starts the stand-in game on it, as the game's
// executable and BepInEx's preloader would. The tests start the game through this too.
using System;
using System.IO;
using BepInEx.Bootstrap;
using RoR2;

namespace Host
{
    public static class GameHost
    {
        public const string PluginFolder = "LostInTransitLegacy";
        public const string LookingGlassFolder = "LookingGlass";

        public static string PluginsPath(string gameDir) => Path.Combine(gameDir, "BepInEx", "plugins");
        public static string ConfigPath(string gameDir) => Path.Combine(gameDir, "BepInEx", "config");
        public static string ConfigFile(string gameDir) => Path.Combine(ConfigPath(gameDir), "Ixladex.LostInTransitLegacy.cfg");

        /// <summary>
        /// Copies the plugin with its bundles and soundbank into the plugins folder, and the
        /// LookingGlass stand-in beside it unless it is left out. A config already there stays.
        /// </summary>
        public static void LayOut(string gameDir, bool withLookingGlass)
        {
            string from = AppContext.BaseDirectory;
            string plugin = Path.Combine(PluginsPath(gameDir), PluginFolder);
            string lookingGlass = Path.Combine(PluginsPath(gameDir), LookingGlassFolder);
            Directory.CreateDirectory(plugin);
            Directory.CreateDirectory(ConfigPath(gameDir));
            foreach (string file in new[] { "LostInTransitLegacy.dll", "lostintransitlegacyassets", "lostintransitlegacyassets2", "LostInTransitLegacy.bnk" })
            {
                File.Copy(Path.Combine(from, file), Path.Combine(plugin, file), true);
            }
            if (withLookingGlass)
            {
                Directory.CreateDirectory(lookingGlass);
                File.Copy(Path.Combine(from, "LookingGlass.dll"), Path.Combine(lookingGlass, "LookingGlass.dll"), true);
            }
            else if (Directory.Exists(lookingGlass))
            {
                Directory.Delete(lookingGlass, true);
            }
        }

        /// <summary>Boots the game, runs the chainloader over the plugins folder, then the content load.</summary>
        public static void Start(string gameDir)
        {
            HostGame.Boot();
            Chainloader.Start(PluginsPath(gameDir), ConfigPath(gameDir));
            HostGame.LoadContent();
        }
    }
}
