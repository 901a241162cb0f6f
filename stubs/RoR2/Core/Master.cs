// Stand-in for RoR2's CharacterMaster, Inventory, PlayerCharacterMasterController, NetworkUser,
// LocalUser, DeathRewards and CharacterMasterNotificationQueue.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterMaster : MonoBehaviour
    {
        private static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();
        public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = instancesList.AsReadOnly();

        public TeamIndex teamIndex = TeamIndex.Neutral;
        public uint money;
        public float luck;
        public GameObject bodyInstanceObject;

        public Inventory inventory => GetComponent<Inventory>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
        public bool hasBody => bodyInstanceObject;

        private void OnEnable() => instancesList.Add(this);
        private void OnDisable() => instancesList.Remove(this);

        public void GiveMoney(uint amount, bool isFromKill = false)
        {
            money += amount;
        }
    }

    public partial class Inventory : MonoBehaviour
    {
        private int[] permanentStacks = Array.Empty<int>();
        private int[] tempStacks = Array.Empty<int>();

        public event Action onInventoryChanged;

        public EquipmentIndex currentEquipmentIndex { get; private set; } = EquipmentIndex.None;

        public int GetItemCountPermanent(ItemIndex itemIndex) => Count(permanentStacks, itemIndex);
        public int GetItemCountPermanent(ItemDef itemDef) => itemDef ? GetItemCountPermanent(itemDef.itemIndex) : 0;
        public int GetItemCountEffective(ItemIndex itemIndex) => Count(permanentStacks, itemIndex) + Count(tempStacks, itemIndex);
        public int GetItemCountEffective(ItemDef itemDef) => itemDef ? GetItemCountEffective(itemDef.itemIndex) : 0;

        public void GiveItemPermanent(ItemIndex itemIndex, int count = 1) => Change(ref permanentStacks, itemIndex, count);
        public void GiveItemPermanent(ItemDef itemDef, int count = 1) => GiveItemPermanent(itemDef ? itemDef.itemIndex : ItemIndex.None, count);
        public void RemoveItemPermanent(ItemIndex itemIndex, int count = 1) => Change(ref permanentStacks, itemIndex, -count);
        public void RemoveItemPermanent(ItemDef itemDef, int count = 1) => RemoveItemPermanent(itemDef ? itemDef.itemIndex : ItemIndex.None, count);
        public void GiveItemTemp(ItemIndex itemIndex, int count = 1) => Change(ref tempStacks, itemIndex, count);
        public void GiveItemTemp(ItemDef itemDef, int count = 1) => GiveItemTemp(itemDef ? itemDef.itemIndex : ItemIndex.None, count);

        public void SetEquipmentIndex(EquipmentIndex equipmentIndex)
        {
            if (currentEquipmentIndex == equipmentIndex) return;
            currentEquipmentIndex = equipmentIndex;
            onInventoryChanged?.Invoke();
        }

        public float CalculateEquipmentCooldownScale() => On.RoR2.Inventory.calculateEquipmentCooldownScale.Invoke(this);

        // No game item changes the scale here.
        internal float CalculateEquipmentCooldownScaleOrig() => 1f;

        private static int Count(int[] stacks, ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < stacks.Length ? stacks[(int)itemIndex] : 0;

        private void Change(ref int[] stacks, ItemIndex itemIndex, int count)
        {
            if (itemIndex < 0 || (int)itemIndex >= ItemCatalog.itemCount || count == 0) return;
            if (stacks.Length < ItemCatalog.itemCount) Array.Resize(ref stacks, ItemCatalog.itemCount);
            int old = stacks[(int)itemIndex];
            stacks[(int)itemIndex] = Mathf.Max(0, old + count);
            if (stacks[(int)itemIndex] != old) onInventoryChanged?.Invoke();
        }
    }

    public partial class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;
    }

    public partial class NetworkUser : MonoBehaviour
    {
        public LocalUser localUser;
    }

    public partial class LocalUser
    {
        public bool isUIFocused;
    }

    public partial class DeathRewards : MonoBehaviour
    {
        public uint goldReward;

        // The killer's master gets the gold.
        public void OnKilledServer(DamageReport damageReport)
        {
            // Only gold is handed out here, and at once, while the game's DeathRewards also grants
            // experience for the kill.
            if (damageReport.attackerMaster) damageReport.attackerMaster.GiveMoney(goldReward, true);
        }
    }

    public partial class CharacterMasterNotificationQueue : MonoBehaviour
    {
        public enum TransformationType { Default, ContagiousVoid, CloverVoid, Suppressed, LunarSun, RegeneratingScrapRegen, SaleStar }

        // Nothing is shown on a screen here: the notification is written to the log.
        public static void SendTransformNotification(CharacterMaster characterMaster, ItemIndex oldIndex, ItemIndex newIndex, TransformationType transformationType)
        {
            GameLog.Info($"Notification for {(characterMaster ? characterMaster.name : "nobody")}: {ItemCatalog.GetItemDef(oldIndex)?.name} became {ItemCatalog.GetItemDef(newIndex)?.name} ({transformationType})");
        }
    }
}
