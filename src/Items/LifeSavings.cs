/*
 * Turns one stack of the item into gold at the start of each stage. The gold is scaled by that
 * stage's difficulty, and the stack is swapped for a broken, tierless item. Init registers both
 * the item and its broken form, giving the broken form its own language tokens and the same pickup
 * model. The server stage-start hook then handles every master holding the item, so a stack of N
 * pays out over N stages.
 */
using LostInTransitLegacy.Content;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using R2API;
using RoR2;
using System;
using System.Reflection;
using UnityEngine;

namespace LostInTransitLegacy.Items
{
    public class LifeSavings : ItemBase
    {
        /// <summary>
        /// Gold per broken stack before difficulty scaling.
        /// </summary>
        internal int money;

        /// <summary>
        /// The tierless item given in place of each broken stack.
        /// </summary>
        private ItemDef brokenItemDef;

        public override string Name => "Life Savings";

        public override string Token => "LIFESAVINGS";

        public override ItemTier Tier => ItemTier.Tier1;

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupLifeSavings");

        public override Sprite Icon => LITAssets.LoadSprite("texIconLifeSavingsGroove");

        public override string PickupText => "Break open for money at the start of the next stage.";

        public override string DescriptionText => $"<style=cIsUtility>Breaks 1 stack</style> for <style=cIsUtility>${money}</style> at the start of the next <style=cIsUtility>1</style> <style=cStack>(+1 per stack)</style> stages. <style=cIsUtility>Scales over time.</style>";

        public override string LoreText => "This kid had no idea what he sent for his mom, did he? Sure, there's some change rattling around in here, but that is by no means the prize. It's a bygone era that most people used physical money. Pretty much the only ones that do use physical are people that don't want to be traced or something. With the advancement of electronic currency, there's hardly been a use for piggy-banks anymore. Even children have their own cards and accounts now.\n\nWhat the kid sent was an antique! It's probably been passed down his family for generations. A pristine condition relic from centuries ago? Collectors would do next to anything to get this on their mantel. This thing has more value than my house, and it's only going to increase.\n\nWe're gonna be mooning any day now!";

        public override void Init()
        {
            money = Bind("Money per Life Savings", 75,
                "Gold each stack breaks open for, before scaling with time like chest prices.");

            CreateItem();

            // The broken item is registered separately, so its text tokens are added here rather
            // than by CreateItem.
            LanguageAPI.Add("LITLEGACY_ITEM_LIFESAVINGSUSED_NAME", "Life Savings (Broken)");
            LanguageAPI.Add("LITLEGACY_ITEM_LIFESAVINGSUSED_PICKUP", "Don't spend it all in one place!");
            LanguageAPI.Add("LITLEGACY_ITEM_LIFESAVINGSUSED_DESC", "Don't spend it all in one place!");
            LanguageAPI.Add("LITLEGACY_ITEM_LIFESAVINGSUSED_LORE", "");
            // A separate custom item with no tier and no tags, reusing the intact item's pickup
            // model and using a distinct icon.
            var customItem = new CustomItem("LITLegacyLifeSavingsUsed", "LITLEGACY_ITEM_LIFESAVINGSUSED_NAME", "LITLEGACY_ITEM_LIFESAVINGSUSED_DESC", "LITLEGACY_ITEM_LIFESAVINGSUSED_LORE", "LITLEGACY_ITEM_LIFESAVINGSUSED_PICKUP",
                LITAssets.LoadSprite("texIconLifeSavingsUsed"),
                PickupModel, ItemTier.NoTier, Array.Empty<ItemTag>(), false, false, null, new ItemDisplayRuleDict(Array.Empty<ItemDisplayRule>()));
            brokenItemDef = customItem.ItemDef;
            // Sets the non-public deprecatedTier field through reflection so it agrees with
            // NoTier. If the field is not found, the null-conditional skips the call.
            typeof(ItemDef).GetField("deprecatedTier", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(brokenItemDef, ItemTier.NoTier);
            ItemAPI.Add(customItem);

            Stage.onServerStageBegin += OnServerStageBegin;
        }

        /// <summary>
        /// Same scaling as the stage hook, but it uses the run's current coefficient when no stage
        /// exists and returns the unscaled value outside a run.
        /// </summary>
        internal int ScaledMoney()
        {
            if (!Run.instance)
                return money;
            return Run.instance.GetDifficultyScaledCost(money, Stage.instance ? Stage.instance.entryDifficultyCoefficient : Run.instance.difficultyCoefficient);
        }

        private void OnServerStageBegin(Stage stage)
        {
            // Scaled once per stage using the coefficient captured when the stage began, so every
            // master receives the same amount.
            int money = Run.instance.GetDifficultyScaledCost(this.money, stage.entryDifficultyCoefficient);
            foreach (var master in CharacterMaster.readOnlyInstancesList)
            {
                // Skips masters without an inventory or without a permanent stack of the item.
                if (!master.inventory || master.inventory.GetItemCountPermanent(ItemDef) <= 0)
                    continue;

                // Only one stack breaks per stage. Removing it and giving the broken item keeps
                // the player's total item count the same.
                master.inventory.RemoveItemPermanent(ItemDef, 1);
                master.inventory.GiveItemPermanent(brokenItemDef, 1);
                master.GiveMoney((uint)money, false);
                // Shows the player the item turning into its broken form.
                CharacterMasterNotificationQueue.SendTransformNotification(master, ItemDef.itemIndex, brokenItemDef.itemIndex, CharacterMasterNotificationQueue.TransformationType.Default);
            }
        }
    }
}
