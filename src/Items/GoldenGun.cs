/*
 * Gives a holder a damage bonus proportional to the gold its master holds, reaching its maximum at
 * a gold cap. The cap grows with stacks and with difficulty. On the server, GoldenGunBehaviour
 * recomputes the bonus each physics step and stores it as the stack count of damageBuff. The stat
 * hook converts that buff count into a damage multiplier, so the bonus only ever reaches stats
 * through the buff. Init must run before any behaviour updates, because the behaviour reads its
 * config and buff through the static Instance.
 */
using LostInTransitLegacy.Content;
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace LostInTransitLegacy.Items
{
    public class GoldenGun : ItemBase
    {
        /// <summary>
        /// Config values: bonuses are whole percents and caps are gold before difficulty scaling.
        /// Each ...Stack value applies per stack beyond the first.
        /// </summary>
        internal int maxBonus;
        internal int maxBonusStack;
        internal int goldCap;
        internal int goldCapStack;

        /// <summary>
        /// Its stack count equals the damage bonus in whole percent.
        /// </summary>
        internal BuffDef damageBuff;

        public override string Name => "Golden Gun";

        public override string Token => "GOLDENGUN";

        public override ItemTier Tier => ItemTier.Tier2;

        public override ItemTag[] Tags => new ItemTag[] { ItemTag.Damage, ItemTag.OnKillEffect };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupGoldenGun");

        public override Sprite Icon => LITAssets.LoadSprite("texIconGoldenGunGroove");

        public override string PickupText => "More gold, more damage.";

        public override string DescriptionText => $"Deal <style=cIsDamage>extra damage</style> based on held <style=cIsUtility>gold</style>, up to an extra <style=cIsDamage>+{maxBonus}% damage</style> <style=cStack>(+{maxBonusStack}% per stack)</style> at <style=cIsUtility>{goldCap} gold</style> <style=cStack>(+{goldCapStack} per stack, scaling with time)</style>.";

        public override string LoreText => "Order: Venusian Firearm Artifact\nTracking Number: 420****\nEstimated Delivery: 2/19/2056\nShipping Method: Priority\nShipping Address: 3017 Turnbuckle Lane, Old York, Earth\nShipping Details:\n\nNever seen anything like this. Hoping you and your team could take a look.\n\nCarbon dated back over a thousand years, we found it in the ruins of Hazard Sector M-Four, surrounded by a large, crumbled structure. Compared to surrounding artifacts, it is double their age, and carries much higher levels of radiation.\n\nIt appears to be a modified Desert Eagle - Terran production, likely late twentieth century - edited to be top-fed coins, and fire them through its much taller than average barrel. Plated in pure, twenty four karat gold, it'll likely be the most valuable artifact we've ever collected - but I'd like to hold on putting it up for auction.\n\nI'm mystified by two specific details upon the firearm. At the bottom of the stock, a strange triangular symbol, which resembles the \"Eye of Providence\" used on American currency, as well as a pair of initials: \"Y.V.\" Our records do not show any individuals with those specific initials living in M-Four before the collapse. Perhaps your more experienced staff could take a deeper look?\n\nAll the best, Doctor Harold Deluca";

        internal static GoldenGun Instance { get; private set; }

        public override void Init()
        {
            maxBonus = Bind("Maximum Damage Bonus", 40,
                "Damage bonus at the gold cap, in percent.");
            maxBonusStack = Bind("Maximum Damage Bonus per Stack", 20,
                "Extra damage bonus per extra stack, in percent.");
            goldCap = Bind("Gold Cap", 300,
                "Gold needed for the full bonus, before scaling with time like chest prices.");
            goldCapStack = Bind("Gold Cap per Stack", 150,
                "Extra gold needed per extra stack, before scaling with time.");

            CreateItem();
            Instance = this;

            damageBuff = CreateBuff("GoldenGun", LITAssets.LoadSprite("dfghfdhdfhgdhdfgh"),
                new Color(0.839f, 0.573f, 0.259f), true, false, false);

            AddBehaviour<GoldenGunBehaviour>();

            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        /// <summary>
        /// Example: for 3 stacks, the cap is 300 + 150 × 2 = 600 before scaling. Outside a run,
        /// that unscaled value is returned.
        /// </summary>
        internal int GoldCap(int stack)
        {
            int goldCap = this.goldCap + goldCapStack * (stack - 1);
            if (Run.instance)
            {
                // Uses the coefficient captured when the stage began, so the cap stays fixed for
                // the stage. It falls back to the run's current coefficient when no stage exists.
                float coefficient = Stage.instance ? Stage.instance.entryDifficultyCoefficient : Run.instance.difficultyCoefficient;
                goldCap = Run.instance.GetDifficultyScaledCost(goldCap, coefficient);
            }
            // Keeps the divisor in FixedUpdate at 1 or more, even if the config produces a zero or
            // negative cap.
            return Mathf.Max(1, goldCap);
        }

        /// <summary>
        /// Example: for 2 stacks, 40 + 20 = 60 percent.
        /// </summary>
        internal int MaxBonus(int stack) => maxBonus + maxBonusStack * (stack - 1);

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Each buff stack adds 1% damage.
            args.damageMultAdd += 0.01f * sender.GetBuffCount(damageBuff);
        }

        private class GoldenGunBehaviour : CharacterBody.ItemBehavior
        {
            private void FixedUpdate()
            {
                // Only the server sets buff counts, and the calculation needs the master's money
                // and the run's difficulty.
                if (!NetworkServer.active || !body.master || !Run.instance)
                {
                    return;
                }
                // Example: with 2 stacks, a scaled cap of 450 and 225 gold held, 60 × 0.5 = 30
                // buff stacks. Any gold above the cap clamps the ratio to 1. The result is floored
                // to whole percents.
                int bonus = Mathf.FloorToInt(Instance.MaxBonus(stack) * Mathf.Clamp01((float)body.master.money / Instance.GoldCap(stack)));
                // The buff count is only set when it differs, avoiding a buff update on every
                // physics step.
                if (bonus != body.GetBuffCount(Instance.damageBuff))
                {
                    body.SetBuffCount(Instance.damageBuff.buffIndex, bonus);
                }
            }

            private void OnDisable()
            {
                // When the behaviour is disabled, the server clears the buff so the damage bonus
                // does not persist.
                if (NetworkServer.active && body)
                {
                    body.SetBuffCount(Instance.damageBuff.buffIndex, 0);
                }
            }
        }
    }
}
