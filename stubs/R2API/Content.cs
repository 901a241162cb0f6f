// Stand-in for R2API's content modules (LanguageAPI, ItemAPI with CustomItem/CustomEquipment and
// ItemDisplayRuleDict, ContentAddition, SoundAPI, PrefabAPI): what they are given goes to the
// game's content load through one content pack.
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace R2API
{
    internal static class R2APIContent
    {
        internal static readonly ContentPack pack = Create();

        private static ContentPack Create()
        {
            var pack = new ContentPack { identifier = "R2API" };
            ContentManager.contentPacks.Add(pack);
            return pack;
        }

        // Content can only join before the game's content load, as with the real modules.
        internal static bool Add<T>(List<T> list, T asset, string what)
        {
            if (asset == null) return false;
            if (ItemCatalog.availability.available)
            {
                Log("Error", $"Can't add {what} {asset} after the content load");
                return false;
            }
            if (list.Contains(asset)) return false;
            list.Add(asset);
            return true;
        }

        internal static void Log(string level, object message) => Console.Out.WriteLine($"[{level,-7}:{"R2API",10}] {message}");
    }

    public static class LanguageAPI
    {
        /// <summary>
        /// The string goes only into the language that is current now, so a later language change
        /// loses it; R2API's LanguageAPI keeps the token and applies it to each language as it
        /// loads.
        /// </summary>
        public static void Add(string key, string value) => Language.currentLanguage.SetStringByToken(key, value);
    }

    public class ItemDisplayRuleDict
    {
        public ItemDisplayRule[] DefaultRules { get; }

        public ItemDisplayRuleDict(params ItemDisplayRule[] defaultRules)
        {
            DefaultRules = defaultRules ?? Array.Empty<ItemDisplayRule>();
        }
    }

    public class CustomItem
    {
        public ItemDef ItemDef;
        public ItemDisplayRuleDict ItemDisplayRules;

        public CustomItem(string name, string nameToken, string descriptionToken, string loreToken, string pickupToken, Sprite pickupIconSprite,
            GameObject pickupModelPrefab, ItemTier tier, ItemTag[] tags, bool canRemove, bool hidden, UnlockableDef unlockableDef = null,
            ItemDisplayRuleDict itemDisplayRules = null)
        {
            ItemDef = ScriptableObject.CreateInstance<ItemDef>();
            ItemDef.name = name;
            ItemDef.nameToken = nameToken;
            ItemDef.descriptionToken = descriptionToken;
            ItemDef.loreToken = loreToken;
            ItemDef.pickupToken = pickupToken;
            ItemDef.pickupIconSprite = pickupIconSprite;
            ItemDef.pickupModelPrefab = pickupModelPrefab;
            ItemDef.tier = tier;
            ItemDef.tags = tags ?? Array.Empty<ItemTag>();
            ItemDef.canRemove = canRemove;
            ItemDef.hidden = hidden;
            ItemDef.unlockableDef = unlockableDef;
            ItemDisplayRules = itemDisplayRules;
        }
    }

    public class CustomEquipment
    {
        public EquipmentDef EquipmentDef;
        public ItemDisplayRuleDict ItemDisplayRules;

        public CustomEquipment(EquipmentDef equipmentDef, ItemDisplayRuleDict itemDisplayRules)
        {
            EquipmentDef = equipmentDef;
            ItemDisplayRules = itemDisplayRules;
        }
    }

    public static class ItemAPI
    {
        /// <summary>
        /// Only the ItemDef joins the content pack, and ItemDisplayRules are never applied, whereas
        /// ItemAPI sets them up on the characters' display rule sets.
        /// </summary>
        public static bool Add(CustomItem item) => item != null && R2APIContent.Add(R2APIContent.pack.itemDefs, item.ItemDef, "item");

        public static bool Add(CustomEquipment equipment) => equipment != null && R2APIContent.Add(R2APIContent.pack.equipmentDefs, equipment.EquipmentDef, "equipment");
    }

    public static class ContentAddition
    {
        public static bool AddBuffDef(BuffDef buffDef) => R2APIContent.Add(R2APIContent.pack.buffDefs, buffDef, "buff");
        public static bool AddEffect(GameObject effect) => R2APIContent.Add(R2APIContent.pack.effectPrefabs, effect, "effect");
        public static bool AddNetworkSoundEventDef(NetworkSoundEventDef networkSoundEventDef) => R2APIContent.Add(R2APIContent.pack.networkSoundEventDefs, networkSoundEventDef, "network sound");
        public static bool AddBody(GameObject bodyPrefab) => R2APIContent.Add(R2APIContent.pack.bodyPrefabs, bodyPrefab, "body");
        public static bool AddMaster(GameObject masterPrefab) => R2APIContent.Add(R2APIContent.pack.masterPrefabs, masterPrefab, "master");
        public static bool AddProjectile(GameObject projectilePrefab) => R2APIContent.Add(R2APIContent.pack.projectilePrefabs, projectilePrefab, "projectile");

        public static EntityStates.SerializableEntityStateType AddEntityState<T>(out bool wasAdded) where T : EntityStates.EntityState
        {
            wasAdded = R2APIContent.Add(R2APIContent.pack.entityStateTypes, typeof(T), "entity state");
            return new EntityStates.SerializableEntityStateType(typeof(T));
        }
    }

    public static class SoundAPI
    {
        public static class SoundBanks
        {
            // The banks' paths, in the order added; nothing plays them here.
            public static readonly List<string> paths = new List<string>();

            public static uint Add(string path)
            {
                paths.Add(path);
                R2APIContent.Log("Info", "Sound bank added: " + path);
                // Returns the count of paths added so far, not the sound engine's ID for a loaded
                // bank, as SoundAPI does.
                return (uint)paths.Count;
            }
        }
    }

    public static class PrefabAPI
    {
        private static GameObject prefabParent;

        // A copy kept out of the running world (under an inactive parent), to serve as a prefab.
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            if (!prefabParent)
            {
                prefabParent = new GameObject("PrefabAPIPrefabParent");
                prefabParent.SetActive(false);
            }
            GameObject clone = UnityEngine.Object.Instantiate(g, prefabParent.transform);
            clone.name = nameToSet;
            return clone;
        }
    }
}

namespace R2API.Utils
{
    // The namespace holds the library's helpers; the plugin imports it but uses none of them.
    internal static class UtilsNamespace
    {
    }
}
