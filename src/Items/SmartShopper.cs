/*
 * On each server-side death, gives the killer's master extra money. The amount is a share of the
 * victim's gold reward, scaled by the killer's stack count.
 */
using LostInTransitLegacy.Content;
using RoR2;
using UnityEngine;

namespace LostInTransitLegacy.Items
{
    public class SmartShopper : ItemBase
    {
        public override string Name => "Smart Shopper";

        public override string Token => "SMARTSHOPPER";

        public override ItemTier Tier => ItemTier.Tier2;

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupSmartShopper");

        public override Sprite Icon => LITAssets.LoadSprite("texIconPickupSmartShopperNew");

        public override string PickupText => "Monsters drop more gold.";

        public override string DescriptionText => $"Monsters drop <style=cIsUtility>{goldBonus}%</style> <style=cStack>(+{goldBonus}% per stack)</style> more gold.";

        public override string LoreText =>
@"Order: Wallet
Tracking Number: 100****
Estimated Delivery: 4/2/2057
Shipping Method: Priority
Shipping Address: PO Box 18789, Alcore, Mars
Shipping Details:

These were NOT meant to get out. Some kid is already showing off his ""magic wallet"" that prints money! It's all over the damned news! You're gonna pay for this, you hear? For every one that's missing when I see you, I'll take one of your fingers. See you soon, Alex.";

        /// <summary>
        /// Percent of the victim's gold reward per stack.
        /// </summary>
        internal float goldBonus;

        public override void Init()
        {
            goldBonus = Bind("Gold Bonus", 25f, "Extra gold from kills per stack, in percent of the monster's gold reward.");

            CreateItem();

            GlobalEventManager.onDeathProcServer += OnKill;
        }

        private void OnKill(DamageReport report)
        {
            int stack = GetCount(report.attackerBody);
            // Requires at least one stack, an attacker master to pay, and a victim body that
            // carries DeathRewards.
            if (stack <= 0 || !report.attackerMaster || !report.victimBody || !report.victimBody.TryGetComponent(out DeathRewards deathRewards))
            {
                return;
            }

            // For example, a reward of 40 with a 25% bonus and 2 stacks gives 40 * 25 * 0.01 * 2 =
            // 20. The cast drops fractions, so a reward of 3 with one stack yields 0.75 and then
            // 0, which is skipped below.
            uint gold = (uint)(deathRewards.goldReward * goldBonus * 0.01f * stack);
            if (gold == 0)
            {
                return;
            }

            report.attackerMaster.GiveMoney(gold, false);
        }
    }
}
