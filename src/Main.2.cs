using BepInEx;
using System.Collections.Generic;

namespace LostInTransitLegacy
{
    /// <summary>
    /// These dependencies make BepInEx load the listed R2API modules before this plugin.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("com.bepis.r2api")]
    [BepInDependency("com.bepis.r2api.items")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.recalculatestats")]
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInDependency("com.bepis.r2api.damagetype")]
    [BepInDependency("com.bepis.r2api.elites")]
    [BepInDependency("com.bepis.r2api.sound")]
    public class Main : BaseUnityPlugin
    {
        public const string PluginGUID = "Welvolor.LostInTransitLegacy";
        public const string PluginAuthor = "Welvolor";
        public const string PluginName = "LostInTransitLegacy";
        public const string PluginVersion = "1.0.0";

        internal static Main Instance { get; private set; }

        internal static readonly List<Content.ContentBase> EnabledContent = new List<Content.ContentBase>();

        public void Awake()
        {
            // Instance must be set before LITAssets.Init, because asset paths are built from it.
            Instance = this;
            Log.Init(Logger);
            // Assets load before any content, since each piece's Init reads from the bundle.
            LITAssets.Init();

            Content.ContentBase[] content = new Content.ContentBase[]
            {
                new Items.BeckoningCat(),
                new Items.TelescopicSight(),
                new Elites.Frenzying(),
                new Elites.Leeching(),
                new Elites.Volatile(),
            };

            foreach (Content.ContentBase piece in content)
            {
                // Each piece's config section gets its own Enabled entry, which is created with
                // the piece's default if it is absent.
                bool enabled = Config.Bind(piece.ConfigSection, "Enabled", piece.EnabledByDefault,
                    "Should " + piece.Name + " be loaded? Disabled content is never registered with the game.").Value;

                // A disabled piece is never initialised and never enters EnabledContent.
                if (!enabled)
                {
                    Log.Info(piece.Name + " is disabled in the config, skipping it");
                    continue;
                }

                piece.Init();
                EnabledContent.Add(piece);
                Log.Info(piece.Name + " loaded");
            }

            // This runs once after every piece, even when all of them are disabled.
            Elites.EliteDisplays.Init();
        }
    }
}
