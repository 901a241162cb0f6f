/*
 * Tests that boot the game in a sandbox folder with the plugin loaded, then inspect what it
 * registered: shaders and copied materials on its prefabs, behaviour when its asset bundles are
 * missing, config section names, the spawnable monster, item display rules, LookingGlass stat
 * lines and a looping scale curve. Each test runs inside Sandbox.Run, which hands it the sandbox
 * folder. Config values are written with TestGame.Configure before TestGame.Start, so the
 * assertions see what the plugin read on load. Capture and ThreadLog record console output from
 * the test's own thread only, so logs from tests running in parallel do not leak into the
 * assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Host;
using LookingGlass;
using LookingGlass.ItemStatsNameSpace;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using Paths = RoR2BepInExPack.GameAssetPathsBetter;

namespace LostInTransitLegacy.Tests
{
    public class ContentTests
    {
        /// <summary>
        /// Loads an Addressables asset synchronously through WaitForCompletion; the tests compare
        /// the result with Assert.Same, so they rely on one address giving back one instance.
        /// </summary>
        private static T Game<T>(string address) => Addressables.LoadAssetAsync<T>(address).WaitForCompletion();

        /// <summary>
        /// Includes renderers on inactive children (the true argument). ToDictionary throws on a
        /// repeated material name, so a prefab with two materials of the same name fails the test
        /// here rather than in an assertion.
        /// </summary>
        private static Dictionary<string, Material> Materials(GameObject prefab) =>
            prefab.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.sharedMaterials).ToDictionary(m => m.name);

        /// <summary>
        /// Indexes LookingGlass's list by the item's catalog index, so the lookup only works if
        /// each item keeps its own slot; the disabled-entries test checks that other entries still
        /// sit at their own index.
        /// </summary>
        private static ItemStatsDef Stats(ItemDef item) => ItemDefinitions.allItemDefinitions[(int)item.itemIndex];

        private static ItemStatsDef Stats(EquipmentDef equipment) => ItemDefinitions.allEquipmentDefinitions[(int)equipment.equipmentIndex];

        /// <summary>The console lines this test's thread writes while the action runs (tests of other classes run alongside).</summary>
        private static string Capture(Action action)
        {
            // The previous writer is restored in finally, so a throwing action still leaves the
            // real console in place for later tests.
            TextWriter previous = Console.Out;
            var log = new ThreadLog();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(previous); }
            return log.Text.ToString();
        }

        private sealed class ThreadLog : TextWriter
        {
            /// <summary>
            /// Set when the writer is constructed, which is on the thread that calls Capture.
            /// </summary>
            private readonly int thread = Environment.CurrentManagedThreadId;
            public readonly StringBuilder Text = new StringBuilder();
            public override Encoding Encoding => Encoding.UTF8;

            /// <summary>
            /// Only Write(char) is overridden; TextWriter's base Write(string) and WriteLine
            /// overloads end up calling it once per character, so every line passes this thread
            /// check.
            /// </summary>
            public override void Write(char value)
            {
                if (Environment.CurrentManagedThreadId == thread) Text.Append(value);
            }
        }

        [Fact]
        public void Plugin_prefabs_get_the_games_shaders_and_copied_materials() => Sandbox.Run(dir =>
        {
            // The game's material is changed before Start, so the red colour can only appear on
            // the copy if the copy is made during start and takes over the colour.
            Material tazer = Game<Material>(Paths.RoR2_Base_Captain.matCaptainTazerCore_mat);
            var red = new Color(1f, 0f, 0f);
            tazer.color = red; // a property the copy must take over
            TestGame.Start(dir);

            Shader standard = Game<Shader>(Paths.RoR2_Base_Shaders.HGStandard_shader);
            Shader cloud = Game<Shader>(Paths.RoR2_Base_Shaders.HGCloudRemap_shader);
            // By the material's name (its own shader is the blank "Standard") and by its stub shader's name.
            Assert.Same(standard, Materials(TestGame.Item("BECKONINGCAT").pickupModelPrefab)["matBeckoningCat"].shader);
            Assert.Same(standard, Materials(TestGame.Item("GUARDIANSHEART").pickupModelPrefab)["matGuardiansHeart"].shader);
            Dictionary<string, Material> cell = Materials(TestGame.Item("ENERGYCELL").pickupModelPrefab);
            Assert.Same(cloud, cell["matCellEnergy"].shader);
            // The copy must share the game material's shader instance and take its colour, not
            // just its name.
            Assert.Same(tazer.shader, cell["matCopyCaptainTazerCore"].shader);
            Assert.Equal(red, cell["matCopyCaptainTazerCore"].color);
            // A registered effect's particle trail, outside sharedMaterials.
            GameObject tracer = ContentManager.contentPacks.SelectMany(p => p.effectPrefabs).Single(e => e.name == "TracerLeeching");
            Assert.Same(cloud, tracer.GetComponentInChildren<ParticleSystemRenderer>(true).trailMaterial.shader);
            // A material in no table keeps its own shader.
            Assert.Equal("Standard", Materials(TestGame.Item("LOPPER").pickupModelPrefab)["matLopper"].shader.name);
        });

        [Fact]
        public void Missing_bundles_are_logged_and_content_still_registers_without_models() => Sandbox.Run(dir =>
        {
            // Both bundle files are removed from the plugin folder before start; the log must name
            // the second bundle's path.
            string plugin = Path.Combine(GameHost.PluginsPath(dir), GameHost.PluginFolder);
            File.Delete(Path.Combine(plugin, "lostintransitlegacyassets"));
            File.Delete(Path.Combine(plugin, "lostintransitlegacyassets2"));
            string log = Capture(() => TestGame.Start(dir));

            Assert.Contains("[Error  :LostInTransitLegacy] Could not load the asset bundle at " + Path.Combine(plugin, "lostintransitlegacyassets2"), log);
            // The missing bundle must surface only as the plugin's own error line, with no error
            // logged on Unity's side.
            Assert.DoesNotContain("[Error  :     Unity]", log);
            // The counts match a normal run (the run without LookingGlass also finds 19 items), so
            // a missing bundle costs models but no registrations.
            Assert.Equal(19, ItemCatalog.itemCount);
            Assert.Equal(6, EquipmentCatalog.equipmentCount);
            Assert.Equal(6, EliteCatalog.eliteDefs.Length);
            Assert.Null(TestGame.Item("BITTERROOT").pickupModelPrefab);
            Assert.Null(TestGame.Equipment("PRESCRIPTIONS").pickupModelPrefab);
            // No prefab: no displays, and the spider is not registered at all.
            Assert.All(ItemDisplayRuleSet.instancesList, set => Assert.Empty(set.keyAssetRuleGroups));
            // The body index lookup returns None, and after a stage begins the Basic Monsters
            // category has no card, showing the spider was never added.
            Assert.Equal(BodyIndex.None, BodyCatalog.FindBodyIndex("MechanicalSpiderBody"));
            HostGame.BeginStage();
            Assert.Empty(ClassicStageInfo.instance.monsterCategories["Basic Monsters"]);
        });

        [Fact]
        public void Config_sections_are_named_by_kind_without_quote_marks() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);

            // Keeps only the section header lines, the ones starting with '['.
            string[] sections = File.ReadAllLines(GameHost.ConfigFile(dir)).Where(l => l.StartsWith("[")).ToArray();
            Assert.Contains("[Item: Ol Lopper]", sections);
            Assert.Contains("[Item: The Hit List]", sections);
            Assert.Contains("[Equipment: Gigantic Amethyst]", sections);
            Assert.Contains("[Elite: Frenzying]", sections);
            Assert.Contains("[Monster: Mechanical Spider]", sections);
            // Names such as "Ol Lopper" must appear without an apostrophe in the header.
            Assert.DoesNotContain(sections, s => s.Contains('\''));
        });

        [Fact]
        public void Mechanical_spider_is_registered_and_joins_each_stages_basic_monsters() => Sandbox.Run(dir =>
        {
            // Cost 45 and weight 3 are set before start; the loop below expects them on the
            // director card.
            TestGame.Configure(dir, "Monster: Mechanical Spider", "Director Cost", "45");
            TestGame.Configure(dir, "Monster: Mechanical Spider", "Selection Weight", "3");
            TestGame.Start(dir);

            GameObject body = BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex("MechanicalSpiderBody"));
            GameObject master = MasterCatalog.GetMasterPrefab(MasterCatalog.FindMasterIndex("MechanicalSpiderMaster"));
            Assert.NotNull(body);
            Assert.NotNull(master);
            Assert.Equal("Mechanical Spider", Language.GetString(body.GetComponent<CharacterBody>().baseNameToken));

            // Two stages: Single fails if the card is missing at a stage start or has been added
            // twice by the second stage.
            for (int stage = 1; stage <= 2; stage++)
            {
                HostGame.BeginStage();
                DirectorCard card = ClassicStageInfo.instance.monsterCategories["Basic Monsters"].Single();
                Assert.Same(master, card.spawnCard.prefab);
                Assert.Equal(45, card.spawnCard.directorCreditCost);
                Assert.Equal(3, card.selectionWeight);
            }
        });

        [Fact]
        public void Display_rules_join_the_vanilla_rule_sets_with_the_grandparent_ring_children() => Sandbox.Run(dir =>
        {
            // The host's start, with Commando's rule set not loaded yet: it is reached through its address.
            HostGame.Boot();
            // Finds a rule set by name; Single fails if none or several share that name.
            ItemDisplayRuleSet Set(string name) => ItemDisplayRuleSet.instancesList.Single(s => s.name == name);
            ItemDisplayRuleSet commando = Set("idrsCommando");
            // Commando's set is taken out of instancesList before Chainloader.Start runs the
            // plugins, so the plugin cannot find it in the list during load.
            ItemDisplayRuleSet.instancesList.Remove(commando);
            BepInEx.Bootstrap.Chainloader.Start(GameHost.PluginsPath(dir), GameHost.ConfigPath(dir));
            HostGame.LoadContent();

            // Commando's set held no reference in instancesList at load, yet its group for the
            // vial holds exactly one rule.
            ItemDisplayRule vial = commando.FindDisplayRuleGroup(TestGame.Item("MYSTERIOUSVIAL")).rules.Single();
            Assert.Equal(ItemDisplayRuleType.ParentedPrefab, vial.ruleType);
            Assert.Equal("Pelvis", vial.childName);
            Assert.Equal("DisplayMysteriousVial", vial.followerPrefab.name);
            Assert.Equal(new Vector3(0.25f, 0.25f, 0.25f), vial.localScale);

            // The Leeching affix's four Grandparent rules form one group, on children Leeching adds first.
            ItemDisplayRule[] crown = Set("idrsGrandparent").FindDisplayRuleGroup(TestGame.Equipment("AffixLEECHING")).rules;
            // Order matters here: the sequence comparison checks the four rules in this exact
            // order of child names.
            Assert.Equal(new[] { "RingTop", "RingMiddle", "RingMiddle", "Head" }, crown.Select(r => r.childName));
            Assert.All(crown, r => Assert.Equal("DisplayLeechingCrown", r.followerPrefab.name));
            ChildLocator locator = Game<GameObject>(Paths.RoR2_Base_Grandparent.GrandParentBody_prefab)
                .GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>();
            // The Grandparent model's ChildLocator must map RingBottom to head.2, RingMiddle to
            // head.3, and RingTop to the transform at head.2/head.3/head.4 under Head;
            // Transform.Find walks that path one child name at a time.
            Assert.Equal("head.2", locator.FindChild("RingBottom").name);
            Assert.Equal("head.3", locator.FindChild("RingMiddle").name);
            Assert.Same(locator.FindChild("Head").Find("head.2/head.3/head.4"), locator.FindChild("RingTop"));

            // The game's own Init still ran over the sets afterwards.
            Assert.All(ItemDisplayRuleSet.instancesList, set => Assert.True(set.runtimeReady));
        });

        [Fact]
        public void LookingGlass_stat_lines_follow_config_and_stack_count() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Item: Bitter Root", "Regen per Kill", "2.5");
            TestGame.Configure(dir, "Item: Meat Nugget", "Proc Chance", "25");
            TestGame.Configure(dir, "Equipment: Prescriptions", "Duration", "8");
            TestGame.Start(dir);
            CharacterMaster master = TestGame.Player().master;
            // One luck adds one extra roll to the proc chance below; 225 gold is half of the 450
            // needed for Golden Gun's maximum.
            master.luck = 1f;
            master.money = 225;

            // Every item but the hidden used Life Savings, and the two equipment with stats.
            Assert.Equal(18, ItemDefinitions.allItemDefinitions.Count);
            Assert.Equal(2, ItemDefinitions.allEquipmentDefinitions.Count);
            // Flat: 3 s per stack.
            Assert.Equal(new[] { "Regen per Kill: 2.5 HP/s", "Duration: 9s" },
                LookingGlassPlugin.GetStatLines(Stats(TestGame.Item("BITTERROOT")), null, 3));
            // Proc: 25% with one luck is 1 - 0.75^2; duration 3 + 1.5 per extra stack.
            Assert.Equal(new[] { "Nugget Chance: 43.75%", "Regen per Nugget: 2 HP/s", "Duration: 4.5s", "Max Nugget Stacks: 1" },
                LookingGlassPlugin.GetStatLines(Stats(TestGame.Item("MEATNUGGET")), master, 2));
            // Master: 2 stacks give 40 + 20 = 60% at 300 + 150 = 450 gold (difficulty 1); 225 gold is half of it.
            Assert.Equal(new[] { "Current Damage: 30%", "Max Damage: 60%", "Gold for Max: $450" },
                LookingGlassPlugin.GetStatLines(Stats(TestGame.Item("GOLDENGUN")), master, 2));
            // Prescriptions at one stack shows the configured 8 s duration unchanged.
            Assert.Equal(new[] { "Attack Speed: 70%", "Damage: 20%", "Armor: 20", "Duration: 8s" },
                LookingGlassPlugin.GetStatLines(Stats(TestGame.Equipment("PRESCRIPTIONS")), master, 1));
        });

        [Fact]
        public void LookingGlass_chances_round_luck_to_whole_rolls_and_clamp_first() => Sandbox.Run(dir =>
        {
            TestGame.Configure(dir, "Item: Meat Nugget", "Proc Chance", "25");
            TestGame.Configure(dir, "Item: Thallium", "Proc Chance", "200");
            TestGame.Start(dir);
            // The first value calculateValuesNew returns for one stack is the proc chance, as a
            // fraction.
            float Chance(string item, float luck, float procCoefficient) =>
                Stats(TestGame.Item(item)).calculateValuesNew(luck, 1, procCoefficient)[0];

            // With luck −1 the worse of two rolls is taken: 0.25 × 0.25 = 0.0625.
            Assert.Equal(0.0625f, Chance("MEATNUGGET", -1f, 1f), 5); // both rolls must succeed
            Assert.Equal(0.4375f, Chance("MEATNUGGET", 0.5f, 1f), 5); // rounded up to one extra roll
            // −0.5 counts as no extra roll, so 0.25 is kept; together with 0.5 becoming one extra
            // roll, luck is rounded up.
            Assert.Equal(0.25f, Chance("MEATNUGGET", -0.5f, 1f), 5);
            // A proc coefficient of 0.5 halves the chance, 0.25 × 0.5 = 0.125, with no luck roll.
            Assert.Equal(0.125f, Chance("MEATNUGGET", 0f, 0.5f), 5);
            // If 200% were clamped only after the luck roll, the result would still be 1, but an
            // unclamped 2 would show; the test expects exactly 1.
            Assert.Equal(1f, Chance("THALLIUM", 1f, 1f), 5); // 200% clamps to 100% before luck
        });

        [Fact]
        public void LookingGlass_stats_skip_disabled_entries_and_need_the_setting_and_the_mod()
        {
            Sandbox.Run(dir =>
            {
                TestGame.Configure(dir, "Item: Beckoning Cat", "Enabled", "false");
                TestGame.Configure(dir, "Item: Bitter Root", "Enabled", "false");
                TestGame.Configure(dir, "Equipment: Prescriptions", "Enabled", "false");
                TestGame.Start(dir);

                // The others keep their own slots, and those after a disabled entry are still registered.
                Assert.Equal(16, ItemDefinitions.allItemDefinitions.Count);
                // Vial and Wicked Ring come after disabled entries yet still have their own stat
                // descriptions.
                Assert.Equal("Regen: ", Stats(TestGame.Item("MYSTERIOUSVIAL")).descriptions.Single());
                Assert.Equal("Cooldown Reduction per Kill: ", Stats(TestGame.Item("WICKEDRING")).descriptions.Single());
                Assert.Equal("Thqwibs: ", Stats(TestGame.Equipment("THQWIB")).descriptions[0]);
                // Of the two equipment with stats, Prescriptions is disabled, leaving only Thqwib.
                Assert.Single(ItemDefinitions.allEquipmentDefinitions);
            });
            Sandbox.Run(dir =>
            {
                // With the compatibility setting off, LookingGlass is present but no definitions
                // are added at all.
                TestGame.Configure(dir, "Mod Compatibility: LookingGlass", "Enabled", "false");
                TestGame.Start(dir);

                Assert.Empty(ItemDefinitions.allItemDefinitions);
                Assert.Empty(ItemDefinitions.allEquipmentDefinitions);
            });
            Sandbox.Run(dir =>
            {
                // This run has no LookingGlass mod: start must log no error, register all 19
                // items, add no stat definitions, and still write the compatibility section to the
                // config file.
                string log = Capture(() => TestGame.Start(dir));

                Assert.DoesNotContain("[Error", log);
                Assert.Equal(19, ItemCatalog.itemCount);
                Assert.Empty(ItemDefinitions.allItemDefinitions);
                Assert.Contains("[Mod Compatibility: LookingGlass]", File.ReadAllText(GameHost.ConfigFile(dir)));
            }, withLookingGlass: false);
        }

        [Fact]
        public void LoopObjectScaleCurve_restarts_its_curve_past_timeMax() => Sandbox.Run(dir =>
        {
            TestGame.Start(dir);
            // Nothing in the plugin attaches it yet; it brings its ObjectScaleCurve along.
            Type loop = Type.GetType("LostInTransit.Components.LoopObjectScaleCurve, LostInTransitLegacy", true);
            // GetComponent<ObjectScaleCurve> returns the curve the loop component brings along,
            // which is the one whose time is checked.
            ObjectScaleCurve looped = new GameObject("Looped").AddComponent(loop).GetComponent<ObjectScaleCurve>();
            ObjectScaleCurve plain = new GameObject("Plain").AddComponent<ObjectScaleCurve>();
            looped.timeMax = plain.timeMax = 0.5f;

            // 1.3 s is over twice the 0.5 s timeMax: the plain curve's time keeps growing to about
            // 1.3, while the looped one must have restarted.
            TestGame.Seconds(1.3f);

            // The range 0 to 0.52 accepts both a reset to zero and a wrap past timeMax, plus about
            // one frame of time.
            Assert.InRange(looped.time, 0f, 0.52f);
            Assert.InRange(plain.time, 1.29f, 1.31f);
            // A restarted curve is back near its start, where the scale is below 1.
            Assert.True(looped.transform.localScale.x < 1f);
        });
    }
}
