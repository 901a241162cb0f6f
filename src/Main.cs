/*
 * BepInEx entry point for the mod. Awake stores the plugin instance and logger, then loads assets
 * before any content is built, since asset paths are resolved from that instance. Each content
 * piece is gated by its own config entry. Enabled pieces are initialised in array order and
 * recorded in EnabledContent, and disabled ones are skipped entirely. Item displays follow, and
 * LookingGlass support starts only when its config entry is on and the mod is installed.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using LostInTransitLegacy.Compatibility;
using LostInTransitLegacy.Content;
using LostInTransitLegacy.Elites;
using LostInTransitLegacy.Equipment;
using LostInTransitLegacy.Items;
using LostInTransitLegacy.Monsters;

namespace LostInTransitLegacy
{
    /// <summary>
    /// The hard dependencies make BepInEx load these R2API modules first and refuse to load this
    /// plugin without them. LookingGlass is soft, so the plugin still loads when it is absent.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.damagetype", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.director", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.dot", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.elites", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.items", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("droppod.lookingglass", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Main : BaseUnityPlugin
    {
        public const string PluginGUID = "Ixladex.LostInTransitLegacy";
        public const string PluginAuthor = "Ixladex";
        public const string PluginName = "LostInTransitLegacy";
        public const string PluginVersion = "1.1.4";

        /// <summary>
        /// Assigned at the start of Awake. LITAssets reads it to find the plugin's folder.
        /// </summary>
        internal static Main Instance { get; private set; }
        /// <summary>
        /// Holds only content that passed its config check, in the order it was initialised.
        /// </summary>
        internal static readonly List<ContentBase> EnabledContent = new List<ContentBase>();

        public void Awake()
        {
            // This has to come before LITAssets.Init, which resolves bundle paths through
            // Instance.
            Instance = this;
            Log.Init(Logger);

            LITAssets.Init();

            // The order of this array is the order of Init calls and of EnabledContent.
            ContentBase[] all =
            {
                new BeckoningCat(),
                new TelescopicSight(),

                new Frenzying(),
                new Leeching(),
                new Volatile(),

                new SmartShopper(),
                new BitterRoot(),
                new LifeSavings(),
                new MeatNugget(),
                new MysteriousVial(),
                new EnergyCell(),
                new GoldenGun(),
                new GuardiansHeart(),
                new PrisonShackles(),
                new RustyJetpack(),
                new HitList(),
                new Lopper(),
                new RapidMitosis(),
                new RepulsionArmor(),
                new Thallium(),
                new WickedRing(),

                new GiganticAmethyst(),
                new Prescriptions(),
                new Thqwib(),

                new MechanicalSpider()
            };

            foreach (ContentBase content in all)
            {
                // Bind creates the entry with the content's default on first run, and reads the
                // saved value afterwards.
                bool enabled = Config.Bind(content.ConfigSection, "Enabled", content.EnabledByDefault,
                    "Should " + content.Name + " be loaded? Disabled content is never registered with the game.").Value;

                // Disabled content is never given an Init call, so none of its game registration
                // runs.
                if (!enabled)
                {
                    Log.Info(content.Name + " is disabled in the config, skipping it");
                    continue;
                }

                content.Init();
                EnabledContent.Add(content);
                Log.Info(content.Name + " loaded");
            }

            // Runs after the loop, so every enabled piece has already had its Init call.
            ItemDisplays.Init();

            // The config value is read first, so its entry is created even when LookingGlass is
            // not installed.
            if (Config.Bind("Mod Compatibility: LookingGlass", "Enabled", true,
                "Show item stats in LookingGlass, if it's installed.").Value && LookingGlassCompat.IsLookingGlassInstalled)
            {
                LookingGlassCompat.Init();
            }
        }
    }
}
