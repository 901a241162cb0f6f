/*
 * Attaches elite equipment display models to character display rule sets and can add extra named
 * attachment points to body models. Callers register an equipment, its display prefab and an array
 * of placement rules, may queue setup actions, and then call Init. Init hooks
 * ItemDisplayRuleSet.Init only if something was registered. When the game runs that
 * initialization, the hook first runs the queued actions, then Apply groups each registration's
 * rules by rule-set name, finds or loads the matching set, and appends one parented-prefab display
 * rule per Rule. The registration and action lists are shared static state that must be filled
 * before the hook fires.
 */
using BepInEx.Bootstrap;
using HG;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LostInTransitLegacy.Elites
{
    /// <summary>
    /// Nothing registered here reaches the game until the hooked initialization runs; until then
    /// every call only appends to the static lists below.
    /// </summary>
    internal static class EliteDisplays
    {
        /// <summary>
        /// Register adds to this list in call order, and Apply walks it in that order, so an
        /// equipment registered twice gets its rules added twice.
        /// </summary>
        private static readonly List<Registration> registrations = new List<Registration>();
        /// <summary>
        /// Callbacks run by the hook before Apply, in the order they were added, so anything they
        /// change, such as ChildLocator entries added through AddChild, is already in place when
        /// rules are resolved.
        /// </summary>
        private static readonly List<Action> beforeApply = new List<Action>();

        /// <summary>
        /// Reflection handle on the static instancesList field of ItemDisplayRuleSet; Apply reads
        /// it with a null target to learn which sets already exist. If the lookup found no field,
        /// this is null, and GetValue in Apply throws; the hook's try/catch logs that exception.
        /// </summary>
        private static readonly FieldInfo idrsInstancesField = typeof(ItemDisplayRuleSet).GetField("instancesList", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Reflection handle on the instance field transformPairs, the array of name/transform
        /// pairs a ChildLocator uses to resolve child names; AddChild reads it, appends to it and
        /// writes it back.
        /// </summary>
        private static readonly FieldInfo childLocatorPairsField = typeof(ChildLocator).GetField("transformPairs", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

        // Keys are strings because of the hack to support non-vanilla displays.
        // If we use the actual ItemDisplayRuleSet objects as keys, then the loading screen takes several minutes because it loads
        // all the vanilla display rule sets (which trigger the loading of everything else). Instead, we find out the right
        // display rule set just before adding the displays.
        public static void Register(EquipmentDef equipmentDef, GameObject displayPrefab, Rule[] rules)
        {
            // A missing or destroyed prefab fails Unity's bool check, so the registration is
            // dropped with a warning and its rules are not stored.
            if (!displayPrefab) { Log.Warning(equipmentDef.name + " has no display prefab, it won't show on characters"); return; }
            // There is no check for a repeated equipment or for a null rules array; a null array
            // makes the GroupBy in Apply throw, which the hook logs, and the registrations after
            // it are then not processed.
            registrations.Add(new Registration { equipmentDef = equipmentDef, displayPrefab = displayPrefab, rules = rules });
        }

        /// <summary>
        /// Queues an action for the hook to run just before Apply; the list is read only when the
        /// hook fires.
        /// </summary>
        public static void BeforeApply(Action action)
        {
            beforeApply.Add(action);
        }

        /// <summary>
        /// Must be called after every Register call that should take effect, because the hook is
        /// installed only if at least one registration exists at this moment; with an empty list
        /// the BeforeApply actions are not run either.
        /// </summary>
        internal static void Init()
        {
            // Each call adds another subscription, so calling Init twice would run the actions and
            // Apply once for each subscription.
            if (registrations.Count > 0)
                On.RoR2.ItemDisplayRuleSet.Init += ItemDisplayRuleSet_Init;
        }

        /// <summary>
        /// Wraps the game's display-rule-set initialization. Its own work runs synchronously when
        /// the hook is invoked, and only then is orig called and its enumerator returned unchanged,
        /// so the added rules are on the sets before the game's own initialization proceeds.
        /// </summary>
        private static System.Collections.IEnumerator ItemDisplayRuleSet_Init(On.RoR2.ItemDisplayRuleSet.orig_Init orig)
        {
            // Each action has its own try/catch, so a failing action is logged and the remaining
            // actions, and Apply, still run.
            foreach (var action in beforeApply)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }

            // Apply is guarded separately; if it throws partway, rules already added stay on their
            // sets, the rest are skipped, and the game's initialization below still runs.
            try
            {
                Apply();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            // Reached after both guarded steps whatever they did, so an exception above cannot
            // keep the game's initialization from running.
            return orig();
        }

        /// <summary>
        /// Resolves each registration's rule-set names to ItemDisplayRuleSet objects and appends
        /// the display rules. A name is looked up first among sets already in instancesList, then
        /// through the asset-address map, which loads the set on demand. Example: registering
        /// LeechingRules yields one group for idrsGrandparent holding four rules, so that set
        /// receives four ParentedPrefab rules for the equipment and count rises by one.
        /// </summary>
        private static void Apply()
        {
            // Case-insensitive cache from set name to set, seeded from the live instances; sets
            // loaded later are added too, so a name is loaded at most once across all
            // registrations.
            var cache = new Dictionary<string, ItemDisplayRuleSet>(StringComparer.OrdinalIgnoreCase);
            // The cast assumes the field holds a List<ItemDisplayRuleSet>; any other type throws
            // InvalidCastException, which the hook logs.
            foreach (ItemDisplayRuleSet idrs in (List<ItemDisplayRuleSet>) idrsInstancesField.GetValue(null))
            {
                // Unity's bool check skips null or destroyed entries, and when two live sets share
                // a name, ignoring case, the first in list order is the one cached.
                if (idrs && !cache.ContainsKey(idrs.name))
                    cache.Add(idrs.name, idrs);
            }
            // Stays null until some name is missing from the cache. The reflection scan therefore
            // runs at most once per Apply, and not at all when every name is already loaded.
            Dictionary<string, string> vanillaIDRSAddresses = null;

            // Counts (registration, set name) groups that were updated, not distinct sets: three
            // registrations that all target idrsCommando add three.
            int count = 0;
            foreach (Registration registration in registrations)
            {
                // Grouping per set name means each set is resolved and updated once per
                // registration. The comparer matches the cache's, so idrsNebbyArchwisp in one
                // table and idrsNebbyArchWisp in another reach the same cached set.
                foreach (var group in registration.rules.GroupBy(rule => rule.idrs, StringComparer.OrdinalIgnoreCase))
                {
                    // A cache hit skips all loading; a miss falls through to the address map.
                    if (!cache.TryGetValue(group.Key, out ItemDisplayRuleSet idrs))
                    {
                        if (vanillaIDRSAddresses is null)
                            vanillaIDRSAddresses = FindVanillaIDRSAddresses();
                        // A name with no address entry is skipped silently, with no warning and no
                        // change to count. This covers every name that was neither loaded at hook
                        // time nor listed among the scanned asset paths.
                        if (!vanillaIDRSAddresses.TryGetValue(group.Key, out string address))
                            continue;
                        // WaitForCompletion blocks until the load finishes, so the set can be
                        // edited right away inside the hook.
                        idrs = Addressables.LoadAssetAsync<ItemDisplayRuleSet>(address).WaitForCompletion();
                        // A failed load skips the group without caching anything, so a later
                        // registration naming the same set tries to load it again.
                        if (!idrs)
                            continue;

                        // Caching the loaded set lets later registrations that use the same name
                        // reuse it without another load.
                        cache[group.Key] = idrs;
                    }

                    // Starts from the group the set currently returns for this equipment and
                    // appends to it, rather than building a new group.
                    DisplayRuleGroup rules = idrs.FindDisplayRuleGroup(registration.equipmentDef);
                    // One display rule per Rule in the group; childName must match an entry in the
                    // target model's ChildLocator, a list that AddChild can extend.
                    foreach (Rule rule in group)
                    {
                        // Each added rule parents the prefab object given to Register, so all
                        // rules of one registration share the same prefab. Position, Euler angles
                        // and scale are copied from the Rule as they are.
                        rules.AddDisplayRule(new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = registration.displayPrefab,
                            followerPrefabAddress = new AssetReferenceGameObject(string.Empty),
                            childName = rule.childName,
                            localPos = rule.localPos,
                            localAngles = rule.localAngles,
                            localScale = rule.localScale,
                        });
                    }
                    // The extended group is handed back to the set for this equipment once, after
                    // every rule of the group has been appended.
                    idrs.SetDisplayRuleGroup(registration.equipmentDef, rules);

                    count++;
                }
            }
            // Logs the group count from above; skipped names do not add to it.
            Log.Info($"Added elite displays to {count} item display rule sets");
        }

        // Addressables, hooray! This creates a dictionary of string -> string with 'string' being the name of the IDRS, and 'string' being the asset path for said IDRS.
        // This way, we can load the IDRS outside of the registration loop instead of preloading all of them.
        private static Dictionary<string, string> FindVanillaIDRSAddresses()
        {
            // Case-insensitive, so a Rule.idrs that differs from a path constant's name only by
            // letter case still finds its address.
            Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The assembly and namespace are taken from one asset-path type, so every sibling type
            // in that namespace is scanned, not just this one.
            Assembly assembly = typeof(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Commando).Assembly;
            string ns = typeof(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Commando).Namespace;

            // GetTypes lists every type of the assembly, and the namespace filter narrows that to
            // the asset-path classes. If GetTypes throws, the exception leaves Apply and the hook
            // logs it.
            foreach (Type type in assembly.GetTypes().Where(t => t.Namespace == ns))
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    // Only public static string fields whose names start with idrs and end with
                    // _asset are taken; every other constant in these classes is ignored.
                    if (field.FieldType == typeof(string) && field.Name.StartsWith("idrs") && field.Name.EndsWith("_asset"))
                    {
                        // The key is the field name without the _asset suffix, so a field named
                        // idrsCommando_asset would give the key idrsCommando, the same form
                        // Rule.idrs uses.
                        string key = field.Name.Substring(0, field.Name.Length - "_asset".Length);
                        // When two fields give the same key, ignoring case, the first one found
                        // keeps its address; that order comes from GetTypes and GetFields.
                        if (!dictionary.ContainsKey(key))
                            dictionary.Add(key, (string) field.GetValue(null));
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Gives a body model a new ChildLocator name, newChild, that points at the transform found
        /// at path below the existing child parentChild, so display rules can name newChild as
        /// their childName. It changes the ChildLocator on the loaded body prefab itself. Queue it
        /// with BeforeApply, or call it before the hook fires, so the name exists before rules that
        /// use it are added.
        /// </summary>
        public static void AddChild(string bodyAddress, string parentChild, string newChild, string path)
        {
            // Blocking load of the body prefab by address; if it yields no object, the checks
            // below return without a warning.
            GameObject body = Addressables.LoadAssetAsync<GameObject>(bodyAddress).WaitForCompletion();

            ModelLocator modelLocator = body ? body.GetComponent<ModelLocator>() : null;
            // Walks body, then ModelLocator, then modelTransform, then ChildLocator; a missing
            // link at any step leaves childLocator null.
            ChildLocator childLocator = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<ChildLocator>() : null;
            // Returns without change when there is no ChildLocator or when newChild is already
            // listed (an index of 0 or more), so a repeat call leaves the array as it is.
            if (!childLocator || childLocator.FindChildIndex(newChild) >= 0)
                return;

            // parentChild is resolved through the existing ChildLocator names, not through the
            // transform hierarchy.
            Transform parent = childLocator.FindChild(parentChild);
            // Transform.Find searches path relative to the parent and accepts a slash-separated
            // path to a deeper descendant; a missing parent makes child null.
            Transform child = parent ? parent.Find(path) : null;
            if (!child)
            {
                // A missing parent or path only logs a warning. body is non-null here because a
                // ChildLocator was found on it.
                Log.Warning($"Could not find {parentChild}/{path} on {body.name}, displays on {newChild} won't show");
                return;
            }

            // Reads the current pairs. ArrayAppend puts the new pair after the existing ones, so a
            // locator with 12 pairs gets newChild at index 12.
            ChildLocator.NameTransformPair[] pairs = (ChildLocator.NameTransformPair[]) childLocatorPairsField.GetValue(childLocator);
            HG.ArrayUtils.ArrayAppend(ref pairs, new ChildLocator.NameTransformPair { name = newChild, transform = child });
            // Assigning the local array back makes the field hold the grown array, whatever
            // ArrayAppend did with the reference.
            childLocatorPairsField.SetValue(childLocator, pairs);
        }

        /// <summary>
        /// One placement of a display on one body's rule set, passed to Register inside an array;
        /// Apply turns each Rule into one ItemDisplayRule.
        /// </summary>
        internal readonly struct Rule
        {
            /// <summary>
            /// Rule-set name, matched with OrdinalIgnoreCase against both the loaded set names and
            /// the asset-path keys.
            /// </summary>
            public readonly string idrs;
            /// <summary>
            /// Must name an entry in the target body's ChildLocator; AddChild is how this class
            /// adds entries to that list.
            /// </summary>
            public readonly string childName;
            /// <summary>
            /// localPos, localAngles and localScale are copied as they are into the ItemDisplayRule
            /// that Apply builds.
            /// </summary>
            public readonly Vector3 localPos;
            public readonly Vector3 localAngles;
            public readonly Vector3 localScale;

            public Rule(string idrs, string childName, Vector3 localPos, Vector3 localAngles, Vector3 localScale)
            {
                this.idrs = idrs;
                this.childName = childName;
                this.localPos = localPos;
                this.localAngles = localAngles;
                this.localScale = localScale;
            }
        }

        /// <summary>
        /// Record of one accepted Register call. It is private, so only Register creates entries
        /// and only Apply reads them.
        /// </summary>
        private struct Registration
        {
            public EquipmentDef equipmentDef;
            public GameObject displayPrefab;
            /// <summary>
            /// Apply splits this array by rule-set name; entries with the same name become one
            /// group.
            /// </summary>
            public Rule[] rules;
        }

        /// <summary>
        /// Placement table for one elite display, ready to pass to Register, with one rule per set
        /// name and equal x, y and z scale in each entry. Apply skips, without an error, any entry
        /// whose name resolves neither to a loaded set nor to an asset address.
        /// </summary>
        internal static readonly Rule[] FrenziedRules =
        {
            new Rule("idrsBandit2", "Hat", new Vector3(0.08974f, 0.10545f, 0.20664f), new Vector3(19.66007f, 103.8748f, 305.1916f), new Vector3(0.13329f, 0.13329f, 0.13329f)),
            new Rule("idrsCommando", "Head", new Vector3(-0.10882f, 0.28656f, -2E-05f), new Vector3(16.89391f, 26.6832f, 315.852f), new Vector3(0.18829f, 0.18829f, 0.18829f)),
            new Rule("idrsCaptain", "Head", new Vector3(-0.0971f, 0.23454f, 0.12376f), new Vector3(12.5164f, 23.53003f, 333.5402f), new Vector3(0.15938f, 0.15938f, 0.15938f)),
            new Rule("idrsCroco", "Head", new Vector3(1.43183f, 1.90979f, 1.60243f), new Vector3(0f, 131.7732f, 343.9997f), new Vector3(1.15528f, 1.15528f, 1.15528f)),
            new Rule("idrsEngi", "HeadCenter", new Vector3(-0.1577f, 0.08624f, 0.17353f), new Vector3(23.0457f, 51.30429f, 342.5899f), new Vector3(0.19791f, 0.19791f, 0.19791f)),
            new Rule("idrsHuntress", "HeadCenter", new Vector3(-0.10123f, 0.08743f, 0.06946f), new Vector3(352.2075f, 40.43784f, 324.1241f), new Vector3(0.12099f, 0.12099f, 0.12099f)),
            new Rule("idrsLoader", "HeadCenter", new Vector3(-0.14988f, 0.07244f, 0.13101f), new Vector3(348.0771f, 44.41277f, 317.6945f), new Vector3(0.15598f, 0.15598f, 0.15598f)),
            new Rule("idrsMage", "HeadCenter", new Vector3(-0.06033f, 0.0453f, 0.0504f), new Vector3(0f, 62.92982f, 327.9778f), new Vector3(0.13293f, 0.13293f, 0.13293f)),
            new Rule("idrsMerc", "HeadCenter", new Vector3(-0.06012f, 0.04804f, 0.07298f), new Vector3(22.25735f, 30.90237f, 327.6738f), new Vector3(0.12764f, 0.12764f, 0.12764f)),
            new Rule("idrsToolbotBody", "HeadCenter", new Vector3(1.67402f, 1.91757f, 0.00017f), new Vector3(0f, 0f, 228.8764f), new Vector3(1.55257f, 1.55257f, 1.55257f)),
            new Rule("idrsTreebot", "Eye", new Vector3(-0.19391f, 0.81869f, -0.12099f), new Vector3(331.2386f, 321.5512f, 307.5296f), new Vector3(0.49692f, 0.49692f, 0.49692f)),
            new Rule("idrsBell", "BellEnd", new Vector3(0f, 4E-05f, -1.8462f), new Vector3(0f, 270f, 9.82952f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsBeetle", "Head", new Vector3(0.45909f, 0.50325f, -0.23519f), new Vector3(0f, 207.126f, 315.7073f), new Vector3(0.49146f, 0.49146f, 0.49146f)),
            new Rule("idrsBeetleGuard", "Head", new Vector3(0.94592f, 0.81146f, 0.70831f), new Vector3(18.76561f, 336.6687f, 216.7174f), new Vector3(1.52671f, 1.52671f, 1.52671f)),
            new Rule("idrsBeetleQueen", "Head", new Vector3(2.27976f, 2.39876f, -0.79778f), new Vector3(0f, 199.2867f, 315.196f), new Vector3(2.57993f, 2.57993f, 2.57993f)),
            new Rule("idrsBison", "Head", new Vector3(0.37809f, 0.18691f, 0.50989f), new Vector3(10.98356f, 325.5843f, 205.4416f), new Vector3(0.48693f, 0.48693f, 0.48693f)),
            new Rule("idrsClayboss", "Center", new Vector3(-0.8494f, 1.24136f, 1.67323f), new Vector3(2.71684f, 31.685f, 328.3929f), new Vector3(0.75f, 0.75f, 0.75f)),
            new Rule("idrsClayBruiser", "Head", new Vector3(-0.3168f, 0.42085f, 0.2941f), new Vector3(0.17126f, 47.09046f, 324.5157f), new Vector3(0.33554f, 0.33554f, 0.33554f)),
            new Rule("idrsGolem", "Head", new Vector3(-0.60861f, 0.91172f, 0.23795f), new Vector3(3.09443f, 48.90314f, 330.0192f), new Vector3(0.68106f, 0.68106f, 0.68106f)),
            new Rule("idrsGrandparent", "Head", new Vector3(0f, 8.41629f, 0.4261f), new Vector3(0f, 90f, 0f), new Vector3(3f, 3f, 3f)),
            new Rule("idrsGravekeeperBody", "Mask", new Vector3(1.04885f, 0.33413f, 1.37011f), new Vector3(0f, 37.42749f, 270f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsGreaterWisp", "MaskBase", new Vector3(-0.37336f, 0.67009f, 0.44159f), new Vector3(0f, 49.78561f, 336.6306f), new Vector3(0.80363f, 0.80363f, 0.80363f)),
            new Rule("idrsHermitCrab", "Muzzle", new Vector3(-0.20806f, -0.67986f, 0.23273f), new Vector3(0f, 48.20382f, 335.3376f), new Vector3(0.75f, 0.75f, 0.75f)),
            new Rule("idrsImp", "Neck", new Vector3(0.15653f, 0.05053f, -0.16651f), new Vector3(348.8095f, 229.2758f, 347.2959f), new Vector3(0.17206f, 0.17206f, 0.17206f)),
            new Rule("idrsImpBoss", "Neck", new Vector3(0.74587f, -0.51562f, -0.98497f), new Vector3(0f, 232.8652f, 335.1035f), new Vector3(0.68115f, 0.68115f, 0.68115f)),
            new Rule("idrsJellyfish", "Hull2", new Vector3(-0.34185f, 0.87674f, -0.03635f), new Vector3(0f, 0f, 301.5861f), new Vector3(0.75f, 0.75f, 0.75f)),
            new Rule("idrsLemurian", "Head", new Vector3(-0.89894f, 3.26086f, -0.71809f), new Vector3(346.4797f, 349.813f, 307.5465f), new Vector3(1.25f, 1.25f, 1.25f)),
            new Rule("idrsLemurianBruiser", "Head", new Vector3(1.2478f, 3.16592f, 0.35568f), new Vector3(14.97527f, 337.3306f, 218.4818f), new Vector3(1.59919f, 1.59919f, 1.59919f)),
            new Rule("idrsMiniMushroom", "Head", new Vector3(-0.01874f, -0.99547f, -0.76526f), new Vector3(24.39329f, 342.541f, 59.25598f), new Vector3(0.5f, 0.5f, 0.5f)),
            new Rule("idrsNullifier", "Muzzle", new Vector3(-1.03905f, 0.0003f, 2.11674f), new Vector3(0f, 52.84411f, 0f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsParent", "Head", new Vector3(-25.9652f, 136.8653f, 21.81479f), new Vector3(326.2988f, 231.967f, 255.1075f), new Vector3(47.48817f, 47.48817f, 47.48817f)),
            new Rule("idrsRoboballBoss", "MainEyeMuzzle", new Vector3(0f, 0f, -0.18278f), new Vector3(13.80187f, 90f, 0f), new Vector3(0.58022f, 0.58022f, 0.58022f)),
            new Rule("idrsRoboballMini", "ROOT", new Vector3(-0.50079f, 0.45401f, 0.58105f), new Vector3(0f, 49.24311f, 353.8405f), new Vector3(0.76359f, 0.76359f, 0.76359f)),
            new Rule("idrsTitan", "Head", new Vector3(-1.35232f, 4.64578f, 1.81258f), new Vector3(3.02f, 46.32784f, 345.8343f), new Vector3(1.75183f, 1.75183f, 1.75183f)),
            new Rule("idrsVagrant", "HullCenter", new Vector3(-0.54434f, 0.13842f, 1.04761f), new Vector3(359.3163f, 61.89576f, 332.2689f), new Vector3(0.75f, 0.75f, 0.75f)),
            new Rule("idrsVulture", "Head", new Vector3(0.30848f, 2.93338f, -0.95916f), new Vector3(326.4444f, 24.23308f, 231.2234f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsWisp", "Head", new Vector3(0.31525f, 0.30564f, 0.39702f), new Vector3(10.3731f, 350.8943f, 239.4679f), new Vector3(0.5f, 0.5f, 0.5f)),
            new Rule("idrsScav", "Chest", new Vector3(3.38131f, 5.72098f, -6.27938f), new Vector3(323.0511f, 335.4919f, 259.8373f), new Vector3(3f, 3f, 3f)),
            new Rule("idrsMoffeinAncientWisp", "Head", new Vector3(-0.33169f, 0.27867f, 0.38885f), new Vector3(8.12595f, 55.16859f, 332.1334f), new Vector3(0.31715f, 0.31715f, 0.31715f)),
            new Rule("idrsMoffeinClayMan", "Head", new Vector3(-0.10958f, 0.29057f, 0.08991f), new Vector3(9.61765f, 56.03909f, 330.8455f), new Vector3(0.31885f, 0.31885f, 0.31885f)),
            new Rule("idrsNebbyArchWisp", "DisplayMask", new Vector3(-0.61772f, 1.73818f, 1.00651f), new Vector3(6.52602f, 68.88582f, 332.3875f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsChef", "Head", new Vector3(-0.00473f, 0.01034f, 0.00571f), new Vector3(319.1285f, 74.11437f, 329.9974f), new Vector3(0.00575f, 0.00575f, 0.00575f)),
            new Rule("idrsHand", "Head", new Vector3(-1.64351f, 1.37415f, 1.88725f), new Vector3(0f, 48.94975f, 331.2297f), new Vector3(1.46635f, 1.46635f, 1.46635f)),
            new Rule("idrsMiner", "Head", new Vector3(0.00068f, 0.00218f, -0.00037f), new Vector3(0f, 213.5366f, 318.8299f), new Vector3(0.00248f, 0.00248f, 0.00248f)),
            new Rule("idrsNemesisEnforcer", "Head", new Vector3(-0.00232f, 0.00635f, -0.00202f), new Vector3(353.177f, 326.9874f, 328.6262f), new Vector3(0.0075f, 0.0075f, 0.0075f)),
            new Rule("idrsSniperClassic", "Head", new Vector3(-0.04223f, 0.2166f, -0.15216f), new Vector3(338.7646f, 340.8388f, 313.8116f), new Vector3(0.17031f, 0.17031f, 0.17031f)),
            new Rule("idrsExecutioner", "Head", new Vector3(-0.00069f, -0.0004f, 0.00099f), new Vector3(0f, 55.12426f, 322.411f), new Vector3(0.00151f, 0.00151f, 0.00151f)),
            new Rule("idrsNemmando", "HeadCenter", new Vector3(-0.00085f, 0.00297f, 0.00064f), new Vector3(1E-05f, 37.07076f, 323.0984f), new Vector3(0.00193f, 0.00193f, 0.00193f)),
            new Rule("idrsSecurityDrone", "EliteDisplay", new Vector3(-0.44765f, 0.44688f, -0.47721f), new Vector3(0f, 313.1695f, 325.6675f), new Vector3(0.75f, 0.75f, 0.75f)),
            new Rule("idrsPaladin", "Head", new Vector3(-0.07597f, 0.38895f, 0.10051f), new Vector3(17.05813f, 40.11826f, 340.8055f), new Vector3(0.25f, 0.25f, 0.25f)),
        };

        /// <summary>
        /// Unlike the other two tables, several sets get more than one rule here: idrsBell,
        /// idrsParent and idrsNebbyArchwisp two each, and idrsGrandparent four. Apply groups these,
        /// so each such set receives all its rules and adds one to the count. Most entries scale x,
        /// y and z differently.
        /// </summary>
        internal static readonly Rule[] LeechingRules =
        {
            new Rule("idrsBandit2", "Hat", new Vector3(-0.00296f, 0.07684f, 0.25673f), new Vector3(286.5711f, 185.1139f, 352.8005f), new Vector3(0.02f, 0.02f, 0.02f)),
            new Rule("idrsCommando", "Head", new Vector3(-0.0001f, 0.34396f, 0.12604f), new Vector3(297.5942f, 179.6773f, 0.46493f), new Vector3(0.02f, 0.0162f, 0.03377f)),
            new Rule("idrsCaptain", "Head", new Vector3(0f, 0.15192f, 0.16848f), new Vector3(270.5661f, 249.5511f, 289.4948f), new Vector3(0.02f, 0.02f, 0.03307f)),
            new Rule("idrsCroco", "HeadCenter", new Vector3(1E-05f, 3.8569f, -0.06125f), new Vector3(0f, 0f, 0f), new Vector3(0.16085f, 0.16085f, 0.3f)),
            new Rule("idrsEngi", "HeadCenter", new Vector3(0f, 0.13422f, 0.11111f), new Vector3(292.4788f, 180f, 0f), new Vector3(0.02912f, 0.06183f, 0.04938f)),
            new Rule("idrsHuntress", "HeadCenter", new Vector3(0f, 0.11053f, -0.00827f), new Vector3(335.3411f, 180f, 0f), new Vector3(0.01922f, 0.03294f, 0.05f)),
            new Rule("idrsLoader", "HeadCenter", new Vector3(0f, 0.11061f, 0.09488f), new Vector3(300.284f, 180f, 0f), new Vector3(0.02236f, 0.04092f, 0.0471f)),
            new Rule("idrsMage", "Head", new Vector3(0f, 0.12845f, 0.096f), new Vector3(291.4278f, 180f, 0f), new Vector3(0.0126f, 0.01602f, 0.025f)),
            new Rule("idrsMerc", "HeadCenter", new Vector3(-0.00101f, 0.11018f, 0.08674f), new Vector3(306.3394f, 180.2737f, 0f), new Vector3(0.01681f, 0.01623f, 0.03371f)),
            new Rule("idrsToolbotBody", "HeadCenter", new Vector3(0.16261f, 1.998f, 0.00023f), new Vector3(0f, 0f, 0f), new Vector3(0.29558f, 0.21625f, 0.4f)),
            new Rule("idrsTreebot", "PlatformBase", new Vector3(0f, 0.16132f, 0.60128f), new Vector3(270f, 180f, 0f), new Vector3(0.1f, 0.1f, 0.14974f)),
            new Rule("idrsBell", "ShieldR", new Vector3(-0.58548f, 2.76704f, 0f), new Vector3(90f, 270f, 0f), new Vector3(0.26704f, 0.22156f, 0.4f)),
            new Rule("idrsBell", "ShieldL", new Vector3(0.58548f, 2.76704f, 1E-05f), new Vector3(90f, 90f, 0f), new Vector3(0.26704f, 0.22156f, 0.4f)),
            new Rule("idrsBeetle", "Head", new Vector3(0f, 0.52498f, -0.2889f), new Vector3(290.7759f, 356.2821f, 4.96486f), new Vector3(0.1f, 0.1f, 0.1f)),
            new Rule("idrsBeetleGuard", "Head", new Vector3(0f, 0.57629f, 1.06993f), new Vector3(55.18219f, 3.1013f, 6.64726f), new Vector3(0.12708f, 0.1f, 0.4f)),
            new Rule("idrsBeetleQueen", "Head", new Vector3(0f, 2.75405f, -1.37888f), new Vector3(302.9106f, 1E-05f, -1E-05f), new Vector3(0.30098f, 0.27579f, 0.50319f)),
            new Rule("idrsBison", "Head", new Vector3(0f, 0.50329f, 0.43731f), new Vector3(37.51827f, 3.14302f, 1.31356f), new Vector3(0.07089f, 0.1f, 0.1f)),
            new Rule("idrsClayboss", "PotLidTop", new Vector3(0f, 0.34052f, 1.73708f), new Vector3(349.1262f, 180f, 0f), new Vector3(0.14984f, 0.1f, 0.41383f)),
            new Rule("idrsClayBruiser", "Head", new Vector3(-4E-05f, 0.48896f, 0.19644f), new Vector3(317.3055f, 180f, 0f), new Vector3(0.02366f, 0.06557f, 0.06513f)),
            new Rule("idrsGolem", "Head", new Vector3(0f, 1.0223f, 0.29887f), new Vector3(286.917f, 180f, 0f), new Vector3(0.13925f, 0.06581f, 0.14715f)),
            new Rule("idrsGrandparent", "RingTop", new Vector3(0f, 4.33875f, 1.70508f), new Vector3(321.1376f, 180f, 0f), new Vector3(0.5f, 0.5f, 0.5f)),
            new Rule("idrsGrandparent", "RingMiddle", new Vector3(-7.12676f, 2.23582f, 0.62922f), new Vector3(350.6506f, 216.278f, 273.7339f), new Vector3(0.58143f, 0.58143f, 0.58143f)),
            new Rule("idrsGrandparent", "RingMiddle", new Vector3(7.12676f, 2.23582f, 0.62922f), new Vector3(342.0572f, 151.3101f, 86.62997f), new Vector3(0.58143f, 0.58143f, 0.58143f)),
            new Rule("idrsGrandparent", "Head", new Vector3(0f, -2.03736f, -0.38876f), new Vector3(51.59029f, 178.9474f, 178.6941f), new Vector3(0.32876f, 0.5f, 0.78675f)),
            new Rule("idrsGravekeeperBody", "Mask", new Vector3(-1E-05f, 0.12769f, 1.05664f), new Vector3(12.51616f, 0f, 0f), new Vector3(0.25318f, 0.26736f, 0.47475f)),
            new Rule("idrsGreaterWisp", "MaskBase", new Vector3(0f, 1.04345f, 0.56038f), new Vector3(288.4669f, 180f, -2E-05f), new Vector3(0.09319f, 0.13827f, 0.22663f)),
            new Rule("idrsHermitCrab", "Muzzle", new Vector3(0.02866f, 0.02457f, 0.1311f), new Vector3(297.728f, 170.3057f, 20.98157f), new Vector3(0.03582f, 0.09683f, 0.18024f)),
            new Rule("idrsImp", "Neck", new Vector3(0f, 0.04674f, -0.05131f), new Vector3(312.3057f, 0f, 0f), new Vector3(0.03656f, 0.05376f, 0.1f)),
            new Rule("idrsImpBoss", "Neck", new Vector3(0f, -0.70381f, -1.09149f), new Vector3(305.325f, 7E-05f, -7E-05f), new Vector3(0.15307f, 0.18328f, 0.31631f)),
            new Rule("idrsJellyfish", "Hull2", new Vector3(0f, 0.47539f, 0.67741f), new Vector3(54.82596f, 292.5841f, 294.5264f), new Vector3(0.15203f, 0.15203f, 0.23226f)),
            new Rule("idrsLemurian", "MuzzleMouth", new Vector3(-0.02518f, 0.97405f, -0.66589f), new Vector3(270f, 180f, 0f), new Vector3(0.15863f, 0.11661f, 0.33493f)),
            new Rule("idrsLemurianBruiser", "Head", new Vector3(0f, 4.16755f, -0.1643f), new Vector3(0f, 0f, 0f), new Vector3(0.28894f, 0.28894f, 0.5f)),
            new Rule("idrsMiniMushroom", "Head", new Vector3(0.16215f, -1.04916f, -0.07452f), new Vector3(359.4716f, 269.9815f, 175.9287f), new Vector3(0.18353f, 0.10233f, 0.17451f)),
            new Rule("idrsNullifier", "Muzzle", new Vector3(-0.00445f, 0.15476f, 1.96374f), new Vector3(304.5861f, 4.40385f, 173.1898f), new Vector3(0.23592f, 0.37911f, 0.37911f)),
            new Rule("idrsParent", "Head", new Vector3(32.67874f, 64.71168f, 42.56717f), new Vector3(45.72789f, 300.6242f, 291.309f), new Vector3(16f, 10f, 12f)),
            new Rule("idrsParent", "Head", new Vector3(32.67874f, 64.71168f, -42.56717f), new Vector3(51.04952f, 250.2276f, 72.38507f), new Vector3(16f, 10f, 12f)),
            new Rule("idrsRoboballBoss", "MainEyeMuzzle", new Vector3(-0.06385f, 0.62788f, -0.50236f), new Vector3(333.9702f, 182.7433f, 347.1753f), new Vector3(0.1f, 0.1f, 0.2f)),
            new Rule("idrsRoboballMini", "ROOT", new Vector3(-0.00286f, 0.46996f, 0.65937f), new Vector3(343.3967f, 180.0398f, 359.9442f), new Vector3(0.1f, 0.1f, 0.2f)),
            new Rule("idrsTitan", "Head", new Vector3(0f, 5.76489f, 1.40275f), new Vector3(284.5208f, 180f, 1E-05f), new Vector3(0.2427f, 0.36309f, 0.70228f)),
            new Rule("idrsVagrant", "Hull", new Vector3(0f, 0.33588f, 1.17454f), new Vector3(276.6792f, 359.5343f, 180.3693f), new Vector3(0.17102f, 0.22686f, 0.3f)),
            new Rule("idrsVulture", "MouthMuzzle", new Vector3(-0.00153f, 0.1911f, 2.50689f), new Vector3(275.782f, 358.0522f, 179.3977f), new Vector3(0.0853f, 0.12987f, 0.3652f)),
            new Rule("idrsWisp", "Muzzle", new Vector3(0.05368f, 0.14199f, -0.08813f), new Vector3(280.3765f, 359.8243f, 186.7697f), new Vector3(0.0441f, 0.08795f, 0.11981f)),
            new Rule("idrsScav", "Head", new Vector3(0.23907f, 1.212f, -6.87497f), new Vector3(37.30244f, 176.5596f, 354.3346f), new Vector3(1f, 1f, 1.27922f)),
            new Rule("idrsMoffeinAncientWisp", "Head", new Vector3(7E-05f, 0.3354f, 0.13612f), new Vector3(303.5266f, 180.0309f, 0f), new Vector3(0.05213f, 0.0602f, 0.1f)),
            new Rule("idrsMoffeinClayMan", "Head", new Vector3(-0.00331f, 0.31723f, 0.12242f), new Vector3(291.2462f, 178.4516f, 0f), new Vector3(0.02545f, 0.03547f, 0.04916f)),
            new Rule("idrsChef", "Chef", new Vector3(0f, -0.00555f, 0.03141f), new Vector3(355.4503f, 359.9826f, 180.2189f), new Vector3(0.0006f, 0.001f, 0.001f)),
            new Rule("idrsHand", "Head", new Vector3(0.00401f, 0.3288f, 2.27225f), new Vector3(282.1041f, 352.6601f, 185.3194f), new Vector3(0.30295f, 0.2007f, 0.27131f)),
            new Rule("idrsMiner", "Head", new Vector3(0f, 0.00236f, -0.00132f), new Vector3(298.6057f, 0f, 0f), new Vector3(0.00017f, 0.00017f, 0.00035f)),
            new Rule("idrsNemesisEnforcer", "Head", new Vector3(-0.00349f, 0.00729f, 0.00046f), new Vector3(286.3019f, 102.5859f, 356.669f), new Vector3(0.00058f, 0.001f, 0.00126f)),
            new Rule("idrsSniperClassic", "Head", new Vector3(0f, 0.17229f, -0.17609f), new Vector3(23.08068f, 180f, 0f), new Vector3(0.0164f, 0.01f, 0.024f)),
            new Rule("idrsExecutioner", "Head", new Vector3(-5E-05f, -0.00018f, 0.00156f), new Vector3(291.4471f, 179.9999f, 357.9479f), new Vector3(0.0001f, 0.00021f, 0.00032f)),
            new Rule("idrsNemmando", "Head", new Vector3(6E-05f, 0.00339f, 0.00114f), new Vector3(308.2152f, 182.8021f, 0f), new Vector3(0.00019f, 0.00019f, 0.00037f)),
            new Rule("idrsSecurityDrone", "EliteDisplay", new Vector3(-1.04976f, -0.12445f, -0.06037f), new Vector3(287.4604f, 266.7087f, 180f), new Vector3(0.10576f, 0.11797f, 0.17216f)),
            new Rule("idrsPaladin", "Head", new Vector3(0.00463f, 0.33857f, 0.19801f), new Vector3(287.9035f, 181.3404f, 0f), new Vector3(0.02013f, 0.06366f, 0.06366f)),
            new Rule("idrsNebbyArchwisp", "DisplayMask", new Vector3(0.29958f, -0.29178f, 0.53362f), new Vector3(0.17745f, 166.9659f, 92.6403f), new Vector3(0.12163f, 0.05686f, 0.15f)),
            new Rule("idrsNebbyArchwisp", "DisplayMask", new Vector3(-0.29958f, -0.29178f, 0.53362f), new Vector3(0f, 166.9659f, 270.5457f), new Vector3(0.12163f, 0.05686f, 0.15f)),
        };

        /// <summary>
        /// Same shape as FrenziedRules: one rule per set name, with equal x, y and z scale in every
        /// entry.
        /// </summary>
        internal static readonly Rule[] VolatileRules =
        {
            new Rule("idrsBandit2", "Hat", new Vector3(0.01332f, 0.08063f, -0.05186f), new Vector3(327.2307f, 0f, 0f), new Vector3(0.0879f, 0.0879f, 0.0879f)),
            new Rule("idrsCommando", "Head", new Vector3(0f, 0.35121f, 0.0075f), new Vector3(0f, 0f, 0f), new Vector3(0.1f, 0.1f, 0.1f)),
            new Rule("idrsCaptain", "Head", new Vector3(0f, 0.23571f, -0.00827f), new Vector3(329.3352f, 0f, 0f), new Vector3(0.1f, 0.1f, 0.1f)),
            new Rule("idrsCroco", "HeadCenter", new Vector3(0.01844f, 0.13459f, 0.96418f), new Vector3(277.9591f, 177.6658f, 3.39686f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsEngi", "HeadCenter", new Vector3(0f, 0.15667f, 1E-05f), new Vector3(0f, 0f, 0f), new Vector3(0.1f, 0.1f, 0.1f)),
            new Rule("idrsHuntress", "Head", new Vector3(0f, 0.28657f, -0.03808f), new Vector3(0f, 0f, 0f), new Vector3(0.1f, 0.1f, 0.1f)),
            new Rule("idrsLoader", "Head", new Vector3(0f, 0.22052f, 0.01997f), new Vector3(0f, 0f, 0f), new Vector3(0.125f, 0.125f, 0.125f)),
            new Rule("idrsMage", "HeadCenter", new Vector3(0f, 0.09544f, 1E-05f), new Vector3(21.34826f, 0f, 0f), new Vector3(0.09543f, 0.09543f, 0.09543f)),
            new Rule("idrsMerc", "HeadCenter", new Vector3(0f, 0.10847f, 0.00429f), new Vector3(0f, 0f, 0f), new Vector3(0.10085f, 0.10085f, 0.10085f)),
            new Rule("idrsToolbotBody", "HeadCenter", new Vector3(-1E-05f, 0.39777f, 0.51166f), new Vector3(307.9438f, 184.4826f, 356.4622f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsTreebot", "HeadBase", new Vector3(0f, -0.97968f, 0f), new Vector3(-1E-05f, 180f, 180f), new Vector3(0.42316f, 0.42316f, 0.42316f)),
            new Rule("idrsBell", "BellEnd", new Vector3(0f, -1.03717f, 0f), new Vector3(0f, 180f, 180f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsBeetle", "Head", new Vector3(0f, 0.39622f, 0.34231f), new Vector3(335.2211f, 180f, 0f), new Vector3(0.35f, 0.35f, 0.35f)),
            new Rule("idrsBeetleGuard", "Head", new Vector3(-0.00962f, 0.31786f, 1.12327f), new Vector3(310.6685f, 180.1122f, 359.3626f), new Vector3(0.57384f, 0.57384f, 0.57384f)),
            new Rule("idrsBeetleQueen", "Head", new Vector3(0f, 3.40601f, -9E-05f), new Vector3(12.12358f, 180f, 0f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsBison", "Head", new Vector3(0f, 0.1267f, 0.51461f), new Vector3(270f, 180f, 0f), new Vector3(0.25f, 0.25f, 0.25f)),
            new Rule("idrsClayboss", "PotLidTop", new Vector3(0f, 0.31516f, 1.19245f), new Vector3(0f, 0f, 0f), new Vector3(0.53035f, 0.53035f, 0.53035f)),
            new Rule("idrsClayBruiser", "Head", new Vector3(0.00189f, 0.46475f, 0.08132f), new Vector3(0f, 0f, 0f), new Vector3(0.23479f, 0.23479f, 0.23479f)),
            new Rule("idrsGolem", "Head", new Vector3(0f, 0.98831f, 0.03556f), new Vector3(0f, 0f, 0f), new Vector3(0.37796f, 0.37796f, 0.37796f)),
            new Rule("idrsGrandparent", "Head", new Vector3(-0.00103f, -1.14961f, -0.81659f), new Vector3(35.39537f, 0.04486f, 359.9838f), new Vector3(2f, 2f, 2f)),
            new Rule("idrsGravekeeperBody", "Head", new Vector3(-1E-05f, 2.24414f, -0.60637f), new Vector3(341.7246f, 0f, 0f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsGreaterWisp", "MaskBase", new Vector3(0f, 0.98213f, 0.52905f), new Vector3(48.6563f, 0f, 0f), new Vector3(0.37249f, 0.37249f, 0.37249f)),
            new Rule("idrsHermitCrab", "Muzzle", new Vector3(-0.02536f, 3E-05f, 0.01601f), new Vector3(0f, 0f, 0f), new Vector3(0.24756f, 0.24756f, 0.24756f)),
            new Rule("idrsImp", "Neck", new Vector3(0f, 0.04231f, 1E-05f), new Vector3(0f, 180f, 0f), new Vector3(0.15114f, 0.15114f, 0.15114f)),
            new Rule("idrsImpBoss", "Neck", new Vector3(0f, 0.09536f, 1E-05f), new Vector3(0f, 180f, 0f), new Vector3(0.72925f, 0.72925f, 0.72925f)),
            new Rule("idrsJellyfish", "Hull2", new Vector3(0.01367f, 0.45507f, -0.86919f), new Vector3(282.1551f, 0f, 0f), new Vector3(0.5f, 0.5f, 0.5f)),
            new Rule("idrsLemurian", "Head", new Vector3(0f, 1.67074f, -1.08618f), new Vector3(270.2315f, 0f, 0f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsLemurianBruiser", "Head", new Vector3(0f, 1.96664f, 0.51707f), new Vector3(270f, 180f, 0f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsMiniMushroom", "Head", new Vector3(-0.29765f, 0f, 0f), new Vector3(90f, 270f, 0f), new Vector3(0.54445f, 0.54445f, 0.54445f)),
            new Rule("idrsNullifier", "Muzzle", new Vector3(0f, 1.01155f, 0.07019f), new Vector3(14.84576f, 0f, 0f), new Vector3(0.75f, 0.75f, 0.75f)),
            new Rule("idrsParent", "Head", new Vector3(-83.0517f, 132.2572f, -0.00013f), new Vector3(309.9993f, 89.62286f, 0.2889f), new Vector3(36.1141f, 36.1141f, 36.1141f)),
            new Rule("idrsRoboballBoss", "MainEyeMuzzle", new Vector3(0f, 0.94633f, -1.01487f), new Vector3(0f, 0f, 0f), new Vector3(0.5f, 0.5f, 0.5f)),
            new Rule("idrsRoboballMini", "ROOT", new Vector3(0f, 0.94158f, 0f), new Vector3(0f, 0f, 0f), new Vector3(0.5f, 0.5f, 0.5f)),
            new Rule("idrsTitan", "Head", new Vector3(0f, 5.75371f, 0.28066f), new Vector3(0f, 0f, 0f), new Vector3(1.18087f, 1.18087f, 1.18087f)),
            new Rule("idrsVagrant", "HullCenter", new Vector3(0f, 0.7031f, 0f), new Vector3(0f, 0f, 0f), new Vector3(0.5f, 0.5f, 0.5f)),
            new Rule("idrsVulture", "Head", new Vector3(0.00012f, 1.1144f, -0.55067f), new Vector3(276.5814f, 180f, 180f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsWisp", "Head", new Vector3(0f, 0.17274f, 0.52916f), new Vector3(320.2195f, 177.0836f, 1.86699f), new Vector3(0.40878f, 0.40878f, 0.40878f)),
            new Rule("idrsScav", "Chest", new Vector3(0.15733f, 4.92097f, 1.40138f), new Vector3(334.4718f, 185.7457f, 358.3457f), new Vector3(3f, 3f, 3f)),
            new Rule("idrsMoffeinAncientWisp", "Head", new Vector3(0f, 0.44231f, -0.00256f), new Vector3(17.05706f, 0f, 0f), new Vector3(0.17247f, 0.17247f, 0.17247f)),
            new Rule("idrsMoffeinClayMan", "Head", new Vector3(0f, 0.37574f, -0.01413f), new Vector3(0f, 0f, 0f), new Vector3(0.14255f, 0.14255f, 0.14255f)),
            new Rule("idrsNebbyArchWisp", "DisplayMask", new Vector3(0f, 2.24507f, 0.77472f), new Vector3(32.63882f, 0f, 0f), new Vector3(0.29575f, 0.29575f, 0.29575f)),
            new Rule("idrsChef", "Hat", new Vector3(0f, 0.00848f, 0f), new Vector3(0f, 0f, 0f), new Vector3(0.0075f, 0.0075f, 0.0075f)),
            new Rule("idrsHand", "Head", new Vector3(-0.63314f, 2.65928f, 0.58902f), new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f)),
            new Rule("idrsMiner", "HeadCenter", new Vector3(0f, 0.00281f, 0f), new Vector3(0f, 180f, 0f), new Vector3(0.00096f, 0.00096f, 0.00096f)),
            new Rule("idrsNemesisEnforcer", "Head", new Vector3(0.0009f, 0.00764f, 0.00037f), new Vector3(0f, 270f, 0f), new Vector3(0.00628f, 0.00628f, 0.00628f)),
            new Rule("idrsSniperClassic", "Head", new Vector3(1E-05f, 0.05008f, -0.21924f), new Vector3(270f, 0f, 0f), new Vector3(0.14916f, 0.14916f, 0.14916f)),
            new Rule("idrsExecutioner", "Head", new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f), new Vector3(0.00103f, 0.00103f, 0.00103f)),
            new Rule("idrsNemmando", "HeadCenter", new Vector3(0f, 0.00351f, 0f), new Vector3(0f, 0f, 0f), new Vector3(0.00158f, 0.00158f, 0.00158f)),
            new Rule("idrsSecurityDrone", "EliteDisplay", new Vector3(0.6191f, 0.76038f, 0f), new Vector3(0f, 270f, 0f), new Vector3(0.42585f, 0.42585f, 0.42585f)),
            new Rule("idrsPaladin", "Head", new Vector3(0.00459f, 0.36417f, 0.06903f), new Vector3(0f, 0f, 0f), new Vector3(0.14948f, 0.14948f, 0.14948f)),
        };
    }
}
