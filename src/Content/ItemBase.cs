/*
 * Abstract base for items. Subclasses supply the token, text, tier, model and icon, then call
 * CreateItem to register language strings, the ItemDef and optional display rules. They call
 * AddBehaviour to attach an item behaviour sized by the current stack count, refreshed on every
 * inventory change. The behaviour list is static and shared by all items.
 */
using HGCSharpUtils;
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace LostInTransitLegacy.Content {
    public abstract class ItemBase : ContentBase {
        public ItemDef ItemDef { get; private set; }
        public override string ConfigSection => "Item: " + ConfigName;

        public abstract string Token { get; }
        public virtual ItemTag[] Tags => System.Array.Empty<ItemTag>();
        public abstract ItemTier Tier { get; }
        public abstract string PickupText { get; }
        public abstract string DescriptionText { get; }
        public abstract string LoreText { get; }

        public virtual GameObject DisplayPrefab => null;
        public abstract GameObject PickupModel { get; }
        public abstract Sprite Icon { get; }
        internal virtual ItemDisplays.Rule[] DisplayRules => null;

        protected void CreateItem() {
            // For example, Token "FOO" yields keys such as LITLEGACY_ITEM_FOO_NAME, which must
            // match the keys passed to CustomItem below.
            string prefix = "LITLEGACY_ITEM_" + Token;
            LanguageAPI.Add($"{prefix}_NAME", Name);
            LanguageAPI.Add($"{prefix}_PICKUP", PickupText);
            LanguageAPI.Add($"{prefix}_DESC", DescriptionText);
            LanguageAPI.Add($"{prefix}_LORE", LoreText);

            var item = new R2API.CustomItem("LITLegacy" + Token, $"{prefix}_NAME",
                $"{prefix}_DESC", $"{prefix}_LORE", $"{prefix}_PICKUP", Icon,
                PickupModel, Tier, Tags, true, false, null, new ItemDisplayRuleDict());
            // ItemDef is stored so GetCount and display registration can use it.
            ItemDef = item.ItemDef;

            ItemAPI.Add(item);

            // Display rules are registered only when a subclass overrides DisplayRules.
            if (DisplayRules != null) {
                ItemDisplays.Register(ItemDef, DisplayPrefab, DisplayRules);
            }
        }

        static readonly List<System.Action<CharacterBody>> behaviourUpdates = new List<System.Action<CharacterBody>>();

        protected void AddBehaviour<T>() where T : CharacterBody.ItemBehavior {
            // The hook is installed only when the first behaviour is added, so one subscription
            // serves every item.
            if (behaviourUpdates.Count == 0) On.RoR2.CharacterBody.OnInventoryChanged += CharacterBody_OnInventoryChanged;
            // Each closure captures this item, so GetCount reads this item's stack count.
            behaviourUpdates.Add((body) => body.AddItemBehavior<T>(GetCount(body)));
        }

        private static void CharacterBody_OnInventoryChanged(On.RoR2.CharacterBody.orig_OnInventoryChanged orig, CharacterBody self) {
            // The original handler runs first, then every registered behaviour is updated for the
            // body.
            orig(self);
            foreach (var action in behaviourUpdates) {
                action(self);
            }
        }

        /// <summary>
        /// Returns 0 when the body or its inventory is missing.
        /// </summary>
        protected int GetCount(CharacterBody body) => body ? body.inventory ? body.inventory.GetItemCountEffective(ItemDef) : 0 : 0;
        protected int GetCount(CharacterMaster master) => master ? master.inventory ? master.inventory.GetItemCountEffective(ItemDef) : 0 : 0;
    }
}
