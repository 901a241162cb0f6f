// Stand-in for RoR2's content definitions and catalogs (ItemDef, EquipmentDef, BuffDef, EliteDef,
// ItemCatalog, EquipmentCatalog, BuffCatalog, EliteCatalog, BodyCatalog, MasterCatalog,
// EntityStateCatalog, PickupCatalog, ContentManager): registered content gets its index at the
// host's content load.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum EliteIndex { None = -1 }
    public enum BodyIndex { None = -1 }

    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss, AssignedAtRuntime }

    public enum ItemTag { Any, Damage, Healing, Utility, OnKillEffect, EquipmentRelated, SprintRelated, AIBlacklist, Scrap, WorldUnique, LowHealth }

    public static class ColorCatalog
    {
        public enum ColorIndex { None, Tier1Item, Tier2Item, Tier3Item, LunarItem, Equipment, BossItem }
    }

    public partial class UnlockableDef : ScriptableObject
    {
    }

    public partial class ItemTierDef : ScriptableObject
    {
        public ItemTier tier;
    }

    public partial class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public ItemTag[] tags = Array.Empty<ItemTag>();
        public bool canRemove = true;
        public bool hidden;
        public UnlockableDef unlockableDef;
        public ItemTierDef _itemTierDef;
        private ItemTier deprecatedTier;

        public ItemTier tier
        {
            get => _itemTierDef ? _itemTierDef.tier : deprecatedTier;
            set { _itemTierDef = null; deprecatedTier = value; }
        }
    }

    public partial class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public GameObject pickupModelPrefab;
        public Sprite pickupIconSprite;
        public float cooldown;
        public ColorCatalog.ColorIndex colorIndex;
        public bool canDrop, enigmaCompatible, canBeRandomlyTriggered, isBoss, isLunar;
        public bool appearsInSinglePlayer, appearsInMultiPlayer;
        public BuffDef passiveBuffDef;
        public float dropOnDeathChance;
    }

    public partial class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Sprite iconSprite;
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isCooldown;
        public EliteDef eliteDef;
        public NetworkSoundEventDef startSfx;

        public bool isElite => eliteDef;
    }

    public partial class EliteDef : ScriptableObject
    {
        public EliteIndex eliteIndex = EliteIndex.None;
        public string modifierToken;
        public Color32 color;
        public EquipmentDef eliteEquipmentDef;
        public float healthBoostCoefficient = 1f;
        public float damageBoostCoefficient = 1f;
    }

    // Like the game's ResourceAvailability: callbacks run once the catalog is ready.
    public class ResourceAvailability
    {
        private Action onAvailable;
        public bool available { get; private set; }

        public void CallWhenAvailable(Action callback)
        {
            if (available) callback();
            else onAvailable += callback;
        }

        public void MakeAvailable()
        {
            if (available) return;
            available = true;
            Action callbacks = onAvailable;
            onAvailable = null;
            callbacks?.Invoke();
        }
    }

    public static class ItemCatalog
    {
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        public static ItemDef[] itemDefs = Array.Empty<ItemDef>();
        public static int itemCount => itemDefs.Length;

        public static ItemDef GetItemDef(ItemIndex index) => index >= 0 && (int)index < itemDefs.Length ? itemDefs[(int)index] : null;
        public static ItemIndex FindItemIndex(string name) => (ItemIndex)Array.FindIndex(itemDefs, d => d.name == name);

        internal static void SetItemDefs(List<ItemDef> defs)
        {
            itemDefs = defs.ToArray();
            for (int i = 0; i < itemDefs.Length; i++) itemDefs[i].itemIndex = (ItemIndex)i;
        }
    }

    public static class EquipmentCatalog
    {
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        public static EquipmentDef[] equipmentDefs = Array.Empty<EquipmentDef>();
        public static int equipmentCount => equipmentDefs.Length;

        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => index >= 0 && (int)index < equipmentDefs.Length ? equipmentDefs[(int)index] : null;
        public static EquipmentIndex FindEquipmentIndex(string name) => (EquipmentIndex)Array.FindIndex(equipmentDefs, d => d.name == name);

        internal static void SetEquipmentDefs(List<EquipmentDef> defs)
        {
            equipmentDefs = defs.ToArray();
            for (int i = 0; i < equipmentDefs.Length; i++) equipmentDefs[i].equipmentIndex = (EquipmentIndex)i;
        }
    }

    public static class BuffCatalog
    {
        public static BuffDef[] buffDefs = Array.Empty<BuffDef>();
        public static BuffIndex[] eliteBuffIndices = Array.Empty<BuffIndex>();
        public static int buffCount => buffDefs.Length;

        public static BuffDef GetBuffDef(BuffIndex index) => index >= 0 && (int)index < buffDefs.Length ? buffDefs[(int)index] : null;
        public static BuffIndex FindBuffIndex(string name) => (BuffIndex)Array.FindIndex(buffDefs, d => d.name == name);

        internal static void SetBuffDefs(List<BuffDef> defs)
        {
            buffDefs = defs.ToArray();
            for (int i = 0; i < buffDefs.Length; i++) buffDefs[i].buffIndex = (BuffIndex)i;
            eliteBuffIndices = buffDefs.Where(d => d.isElite).Select(d => d.buffIndex).ToArray();
        }
    }

    public static class EliteCatalog
    {
        public static EliteDef[] eliteDefs = Array.Empty<EliteDef>();

        internal static void SetEliteDefs(List<EliteDef> defs)
        {
            eliteDefs = defs.ToArray();
            for (int i = 0; i < eliteDefs.Length; i++) eliteDefs[i].eliteIndex = (EliteIndex)i;
        }
    }

    public static class BodyCatalog
    {
        public static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        public static GameObject GetBodyPrefab(BodyIndex index) => index >= 0 && (int)index < bodyPrefabs.Length ? bodyPrefabs[(int)index] : null;
        public static BodyIndex FindBodyIndex(string name) => (BodyIndex)Array.FindIndex(bodyPrefabs, p => p.name == name);
    }

    public static class MasterCatalog
    {
        public enum MasterIndex { none = -1 }

        public static GameObject[] masterPrefabs = Array.Empty<GameObject>();

        public static GameObject GetMasterPrefab(MasterIndex index) => index >= 0 && (int)index < masterPrefabs.Length ? masterPrefabs[(int)index] : null;
        public static MasterIndex FindMasterIndex(string name) => (MasterIndex)Array.FindIndex(masterPrefabs, p => p.name == name);
    }

    public static class EntityStateCatalog
    {
        public static Type[] stateTypes = Array.Empty<Type>();

        public static EntityStates.EntityState InstantiateState(EntityStates.SerializableEntityStateType type) =>
            type.stateType != null ? (EntityStates.EntityState)Activator.CreateInstance(type.stateType) : null;
    }

    public struct PickupIndex : IEquatable<PickupIndex>
    {
        public static readonly PickupIndex none = new PickupIndex(-1);
        public readonly int value;

        public PickupIndex(int value)
        {
            this.value = value < 0 ? -1 : value;
        }

        public bool Equals(PickupIndex other) => value == other.value;
        public override bool Equals(object obj) => obj is PickupIndex other && Equals(other);
        public override int GetHashCode() => value;
        public override string ToString() => PickupCatalog.GetPickupDef(this)?.internalName ?? "None";
    }

    public class PickupDef
    {
        public PickupIndex pickupIndex;
        public string internalName;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public ItemTier itemTier = ItemTier.NoTier;
    }

    // Items first, then equipment, as the game orders them.
    public static class PickupCatalog
    {
        private static PickupDef[] pickupDefs = Array.Empty<PickupDef>();

        public static PickupDef GetPickupDef(PickupIndex index) => index.value >= 0 && index.value < pickupDefs.Length ? pickupDefs[index.value] : null;

        public static PickupIndex FindPickupIndex(ItemIndex index) =>
            index == ItemIndex.None ? PickupIndex.none : new PickupIndex(Array.FindIndex(pickupDefs, d => d.itemIndex == index));

        /// <summary>
        /// Only items and equipment become pickups here; the game's catalog also holds other
        /// pickups, such as lunar coins and artifacts.
        /// </summary>
        internal static void Build()
        {
            var defs = new List<PickupDef>();
            foreach (ItemDef item in ItemCatalog.itemDefs)
                defs.Add(new PickupDef { pickupIndex = new PickupIndex(defs.Count), internalName = "ItemIndex." + item.name, itemIndex = item.itemIndex, itemTier = item.tier });
            foreach (EquipmentDef equipment in EquipmentCatalog.equipmentDefs)
                defs.Add(new PickupDef { pickupIndex = new PickupIndex(defs.Count), internalName = "EquipmentIndex." + equipment.name, equipmentIndex = equipment.equipmentIndex });
            pickupDefs = defs.ToArray();
        }
    }
}

namespace RoR2.ContentManagement
{
    // What content providers (R2API) hand to the game's content load.
    public class ContentPack
    {
        /// <summary>
        /// The collections are plain List fields here, whereas the game's ContentPack holds
        /// NamedAssetCollection fields.
        /// </summary>
        public string identifier;
        public readonly List<ItemDef> itemDefs = new List<ItemDef>();
        public readonly List<EquipmentDef> equipmentDefs = new List<EquipmentDef>();
        public readonly List<BuffDef> buffDefs = new List<BuffDef>();
        public readonly List<EliteDef> eliteDefs = new List<EliteDef>();
        public readonly List<Type> entityStateTypes = new List<Type>();
        public readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        public readonly List<GameObject> masterPrefabs = new List<GameObject>();
        public readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        public readonly List<GameObject> effectPrefabs = new List<GameObject>();
        public readonly List<ScriptableObject> networkSoundEventDefs = new List<ScriptableObject>();
    }

    public static class ContentManager
    {
        /// <summary>
        /// Packs join the load by being added to this list; the game instead gathers them from
        /// content pack providers through ContentManager.collectContentPackProviders.
        /// </summary>
        public static readonly List<ContentPack> contentPacks = new List<ContentPack>();
    }
}
