/*
 * Gives a holder extra attack speed that grows with missing health and reaches its maximum at a
 * configured health threshold. Init reads the config, registers the item, attaches
 * EnergyCellBehaviour to holders and hooks stat recalculation. Each physics step, the behaviour
 * turns the body's combined health fraction into a 0–1 value in missingHealth and marks stats
 * dirty when it changes. The stat hook then reads that value from the component and multiplies it
 * by the stack-scaled maximum.
 */
using LostInTransitLegacy.Content;
using R2API;
using R2API.Utils;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace LostInTransitLegacy.Items
{
    public class EnergyCell : ItemBase
    {
        /// <summary>
        /// Percent values read from config in Init. maxBonus covers the first stack and
        /// maxBonusStack each stack after it.
        /// </summary>
        internal float maxBonus;
        internal float maxBonusStack;
        /// <summary>
        /// Remaining-health percent at or below which the full bonus applies. FixedUpdate converts
        /// it to a fraction and clamps it.
        /// </summary>
        internal float fullBonusHealth;

        public override string Name => "Energy Cell";

        public override string Token => "ENERGYCELL";

        public override ItemTier Tier => ItemTier.Tier2;

        public override ItemTag[] Tags => new ItemTag[] { ItemTag.Damage, ItemTag.LowHealth };

        public override GameObject PickupModel => LITAssets.LoadPrefab("PickupEnergyCell");

        public override Sprite Icon => LITAssets.LoadSprite("energyCellIcon");

        public override GameObject DisplayPrefab => LITAssets.LoadPrefab("DisplayEnergyCell");

        internal override ItemDisplays.Rule[] DisplayRules => ItemDisplays.EnergyCellRules;

        public override string PickupText => "Attack faster at lower health.";

        public override string DescriptionText => $"Gain <style=cIsDamage>attack speed</style> proportionate to <style=cIsHealth>percentage of missing health</style>, up to a maximum of <style=cIsDamage>+{maxBonus}%</style> <style=cStack>(+{maxBonusStack}% per stack)</style> <style=cIsDamage>attack speed</style> with <style=cIsHealth>{fullBonusHealth}% or less health remaining</style>.";

        public override string LoreText => "<style=cMono>\\\\CRONTECH LABS INCIDENT REPORT F2056-8-19-17-33-27\\\\</style>\n\nIncident summary: Power outage, caused by mainframe overload.\n\nLength of incident: Two hours.\n\nCause of incident: Some jackass thought they could get away with using some of the fusion-energy cells in the mainframe console to reboot it, instead of hooking it up like normal. Even though it says on the casing not to do that.\n\nAdditional notes: Keep an eye on Harv. And we're going to need a new shipment of those cells soon.\n\n<style=cMono>END OF INCIDENT REPORT.</style>";

        /// <summary>
        /// Set in Init after CreateItem. The behaviour reads fullBonusHealth through it, so Init
        /// must run before any behaviour updates.
        /// </summary>
        internal static EnergyCell Instance { get; private set; }

        public override void Init()
        {
            maxBonus = Bind("Maximum Attack Speed", 40f,
                "Attack speed bonus at low health, in percent.");
            maxBonusStack = Bind("Maximum Attack Speed per Stack", 20f,
                "Extra attack speed bonus at low health per extra stack, in percent.");
            fullBonusHealth = Bind("Full Bonus Health", 10f,
                "Health percentage at or below which the full bonus applies.");

            CreateItem();
            Instance = this;

            AddBehaviour<EnergyCellBehaviour>();

            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            int itemCount = GetCount(sender);
            // The bonus needs both at least one stack and the behaviour component, because the
            // health value is stored on the component.
            if (itemCount > 0 && sender.TryGetComponent(out EnergyCellBehaviour component))
            {
                // Example: with 2 stacks and the defaults, the maximum is 40 + 20 = 60, and 60 ×
                // 0.01 × 0.5 adds 0.3 to the attack speed multiplier, which is +30%.
                args.attackSpeedMultAdd += (maxBonus + maxBonusStack * (itemCount - 1)) * 0.01f * component.missingHealth;
            }
        }

        private class EnergyCellBehaviour : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// Scaled bonus from 0 to 1, rounded to hundredths. FixedUpdate writes it and the stat
            /// hook reads it.
            /// </summary>
            public float missingHealth;

            private void FixedUpdate()
            {
                if (!body.healthComponent)
                    return;
                // The upper clamp of 0.99 keeps the divisor on the next line at 0.01 or more, so a
                // threshold of 100% or higher cannot divide by zero.
                float minHealth = Mathf.Clamp(Instance.fullBonusHealth * 0.01f, 0f, 0.99f);
                // Example: a threshold of 10 gives minHealth 0.1. At 55% combined health, (1 −
                // 0.55) / 0.9 = 0.5. At 10% health or below, the value clamps to 1.
                float bonus = Mathf.Clamp01((1f - body.healthComponent.combinedHealthFraction) / (1f - minHealth));
                // Rounding to hundredths means stats are only recalculated when the bonus moves by
                // a whole step, not on every small health change.
                bonus = Mathf.Round(bonus * 100f) / 100f;
                if (bonus != missingHealth)
                {
                    missingHealth = bonus;
                    body.MarkAllStatsDirty();
                }
            }

            /// <summary>
            /// Forces another stat recalculation when the behaviour is disabled, so the hook runs
            /// again against the current state.
            /// </summary>
            private void OnDisable()
            {
                if (body)
                    body.MarkAllStatsDirty();
            }
        }
    }
}
