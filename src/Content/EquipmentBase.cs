/*
 * Gives activatable equipment a shared setup. CreateEquipment binds a cooldown, registers language
 * tokens, builds an EquipmentDef and maps it to this instance in a static dictionary. A single
 * hook on EquipmentSlot.PerformEquipmentAction, installed when the first equipment registers,
 * sends each use of a mapped def to that instance's Activate and leaves every other def to the
 * game's own handler.
 */
using BepInEx.Configuration;
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace LostInTransitLegacy.Content
{
    public abstract class EquipmentBase : ContentBase
    {
        public abstract string Token { get; }
        public abstract string PickupText { get; }
        public abstract string DescriptionText { get; }
        public abstract string LoreText { get; }
        public abstract GameObject PickupModel { get; }
        public abstract Sprite Icon { get; }

        /// <summary>
        /// The return value becomes the result of the equipment action in place of the game's
        /// handling.
        /// </summary>
        protected abstract bool Activate(EquipmentSlot slot);

        /// <summary>
        /// Shared by all subclasses; registering the same EquipmentDef again replaces the earlier
        /// entry.
        /// </summary>
        private static readonly Dictionary<EquipmentDef, EquipmentBase> active = new Dictionary<EquipmentDef, EquipmentBase>();
        
        public EquipmentDef EquipmentDef { get; private set; }

        public override string ConfigSection => "Equipment: " + ConfigName;

        protected void CreateEquipment(float defaultCooldown)
        {
            // The def receives the bound value, not defaultCooldown, so the config controls the
            // cooldown.
            var cooldown = Bind("Cooldown", defaultCooldown, "Equipment cooldown, in seconds.");

            var token = "LITLEGACY_EQUIP_" + Token;
            LanguageAPI.Add(token + "_NAME", Name);
            LanguageAPI.Add(token + "_PICKUP", PickupText);
            LanguageAPI.Add(token + "_DESC", DescriptionText);
            LanguageAPI.Add(token + "_LORE", LoreText);

            EquipmentDef = ScriptableObject.CreateInstance<EquipmentDef>();
            EquipmentDef.name = "LITLegacy" + Token;
            EquipmentDef.nameToken = token + "_NAME";
            EquipmentDef.pickupToken = token + "_PICKUP";
            EquipmentDef.descriptionToken = token + "_DESC";
            EquipmentDef.loreToken = token + "_LORE";
            EquipmentDef.pickupModelPrefab = PickupModel;
            EquipmentDef.pickupIconSprite = Icon;
            EquipmentDef.cooldown = cooldown;
            EquipmentDef.colorIndex = ColorCatalog.ColorIndex.Equipment;
            EquipmentDef.canDrop = true;
            EquipmentDef.enigmaCompatible = true;
            EquipmentDef.canBeRandomlyTriggered = true;
            EquipmentDef.isBoss = false;
            EquipmentDef.isLunar = false;
            EquipmentDef.appearsInSinglePlayer = true;
            EquipmentDef.appearsInMultiPlayer = true;

            ItemAPI.Add(new CustomEquipment(EquipmentDef, new ItemDisplayRuleDict(System.Array.Empty<ItemDisplayRule>())));

            // An empty dictionary means the hook is not installed yet, so it is added once however
            // many equipment register.
            if (active.Count == 0)
            {
                On.RoR2.EquipmentSlot.PerformEquipmentAction += EquipmentSlot_PerformEquipmentAction;
            }
            active[EquipmentDef] = this;
        }

        private static bool EquipmentSlot_PerformEquipmentAction(On.RoR2.EquipmentSlot.orig_PerformEquipmentAction orig, EquipmentSlot self, EquipmentDef equipmentDef)
        {
            // For mapped equipment orig is never called, so the game's own action for that def
            // does not run.
            if (equipmentDef && active.TryGetValue(equipmentDef, out var equipment))
            {
                return equipment.Activate(self);
            }
            return orig(self, equipmentDef);
        }
    }
}
