/*
 * Slows the attack speed of enemies hit by a holder of this item. On the server, each damage event
 * with a positive proc coefficient gives the victim a timed debuff whose length grows with the
 * attacker's stack count. A separate stat hook checks each recalculating body for that debuff and
 * applies the slow, so the two handlers share only the buff definition made in Init.
 */
using RoR2;
using UnityEngine;
using LostInTransitLegacy.Content;

namespace LostInTransitLegacy.Items
{
    public class PrisonShackles : ItemBase
    {
        internal float slow;
        internal float duration;
        internal float durationStack;

        /// <summary>
        /// Created in Init before either handler is subscribed, so both handlers see a defined
        /// buff.
        /// </summary>
        private BuffDef shackledBuff;

        public override string Name => "Prison Shackles";
        public override string Token => "PRISONSHACKLES";
        public override ItemTier Tier => ItemTier.Tier2;
        public override ItemTag[] Tags => new[] { ItemTag.Utility };

        public override GameObject PickupModel => LITAssets.LoadPrefab("pickupPrisonShackles");
        public override Sprite Icon => LITAssets.LoadSprite("texIconPrisonShacklesGroove");

        public override string PickupText => "Slow enemy attacks on hit.";
        public override string DescriptionText => $"<style=cIsUtility>Slow</style> enemies on hit for <style=cIsUtility>-{slow}% attack speed</style> for <style=cIsUtility>{duration}s</style> <style=cStack>(+{durationStack}s per stack)</style>.";
        public override string LoreText => @"Three figures sat huddled outside the outer wall of the fort. Each one was holding some object, all of which were wired together to assemble some greater device.

One of the figures attached a wire to his part of the device, then spoke up. ""Are we good to go?""

The one holding the control panel replied. ""Aye, we're all rigged up. Once I pull the switch, this little piece should disable every pair of holocuffs in a three-mile radius.""

""Great. Awesome! Kult'll be out in no time!

The third figure whispered to the first. ""Hey, keep it down.""

As the three spoke, the second figure finished his final checks, and threw the switch on his device.

...

And nothing happened.

Each figure fidgeted with their piece of the device, then the switch was thrown again.

...

And nothing happened.

The trio began to bicker among themselves. Cries of sabotage and incompetence rang into the darkness. In the end, none of them seemed to realize exactly why the EMP wasn't working.

In hindsight, it's rather obvious why the EMP wasn't working. After all, it's rather difficult to deactivate shackles that don't need to be activated to begin with.";

        public override void Init()
        {
            slow = Bind("Attack Speed Slow", 30f, "Attack speed removed from shackled enemies, in percent.");
            duration = Bind("Duration", 2f, "Seconds the slow lasts.");
            durationStack = Bind("Duration per Stack", 2f, "Extra seconds per extra stack.");

            CreateItem();

            shackledBuff = CreateBuff("Shackled", LITAssets.LoadSprite("texIconBuffShackled"), new Color(0.455f, 0.485f, 0.5f), false, true, false);
            
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            R2API.RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private void OnServerDamageDealt(DamageReport report)
        {
            // Hits with a proc coefficient of zero or less, and reports with no victim body, apply
            // nothing.
            if (report.damageInfo.procCoefficient <= 0f || !report.victimBody)
                return;
            var count = GetCount(report.attackerBody);
            if (count > 0)
            {
                // The first stack gives the base duration and each extra stack adds durationStack:
                // with defaults, 3 stacks give 2 + 2 × 2 = 6 seconds.
                report.victimBody.AddTimedBuff(shackledBuff, duration + durationStack * (count - 1));
            }
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, R2API.RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.HasBuff(shackledBuff))
            {
                // Clamping keeps the fraction between 0 and 0.95, so a configured 100% or more
                // can't cause division by zero below, and negative values give no slow.
                var value = Mathf.Clamp(slow * 0.01f, 0.0f, 0.95f);
                // R2API divides attack speed by one plus the summed reduction, so adding v / (1 −
                // v) cuts speed by exactly v: 30% gives 0.3 / 0.7 ≈ 0.43, and 1 / 1.43 ≈ 0.7 of
                // the original speed.
                args.attackSpeedReductionMultAdd += value / (1 - value);
            }
        }
    }
}
